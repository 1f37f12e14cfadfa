/*
 * Common shape of audio and video devices: name, path and COM moniker.
 */
using System.Runtime.InteropServices.ComTypes;

namespace MediaDevice.Models
{
    public interface IDeviceInfo
    {
        string DeviceName { get; set; }
        string DevicePath { get; set; }
        IMoniker Moniker { get; set; }
    }
}
