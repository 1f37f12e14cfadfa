/*
 * Device enumeration contract shared by the audio and video services.
 */
using System.Collections.Generic;
using MediaDevice.Models;

namespace MediaDevice.Services
{
    public interface IDeviceInputService
    {
        IList<IDeviceInfo> GetDevicesInfo();
    }
}
