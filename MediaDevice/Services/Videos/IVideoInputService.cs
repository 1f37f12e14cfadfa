/*
 * Video service contract adding resolution lookup by device path or by an already enumerated
 * device.
 */
using System.Collections.Generic;
using MediaDevice.Models;

namespace MediaDevice.Services.Videos
{
    public interface IVideoInputService : IDeviceInputService
    {
        IList<VideoInfo.Resolution> GetAllAvailableResolution(string devicePath);
        IList<VideoInfo.Resolution> GetAllAvailableResolution(IDeviceInfo videoInfo);

    }
}
