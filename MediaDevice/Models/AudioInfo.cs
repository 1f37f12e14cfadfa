/*
 * Audio input device description, filled from DirectShow enumeration; the constructor starts both
 * strings empty rather than null.
 */
using System.Runtime.InteropServices.ComTypes;

namespace MediaDevice.Models
{
    public class AudioInfo : IDeviceInfo
    {
        public string DeviceName { get; set; }
        public string DevicePath { get; set; }
        public IMoniker Moniker { get; set; }

        public AudioInfo()
        {
            DevicePath = string.Empty;
            DeviceName = string.Empty;
        }
    }
}
