/*
 * Shared single instances of the video and audio services, created when the class is first used.
 */
using MediaDevice.Services.Audios;
using MediaDevice.Services.Videos;

namespace MediaDevice.Services
{
    public class DeviceServiceManager
    {
        public static IVideoInputService VideoInputService = new VideoInputService();
        public static IAudioInputService AudioInputService = new AudioInputService();
    }
}
