/*
 * Checks resolution choice, device listing, config writes, the thumbnail path round trip, lookups
 * for an unknown device path and audio peak computation in the camera and media helpers. The
 * device test needs exactly one video input device to be present, offering the formats it lists.
 * The audio test does not record: it calls the private data handler by reflection with a
 * hand-built buffer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using CamHelper;
using MediaDevice.Services.Audios;
using MediaDevice.Services.Videos;
using NAudio.Wave;
using WPFMediaKit.DirectShow.Controls;
using Xunit;

namespace VideoShow.Tests
{
    public class CamHelperTests
    {
        private static CamResolution Res(uint width, uint height) => new CamResolution { Width = width, Height = height };

        [Fact]
        public void FitestResolutionWithList_TakesOnlyAListedValidResolution()
        {
            var info = new CameraInfo();
            // Res(0, 720) is listed but has zero width, and even an exact request for it must be
            // rejected. 1280x720 is a valid size but is not listed, so it is rejected too.
            var listed = new List<CamResolution> { Res(1920, 1080), Res(0, 720) };

            Assert.True(CameraHelper.TryGetFitestResolutionWithList(info, Res(1920, 1080), listed, out CamResolution r));
            Assert.Equal(Res(1920, 1080), r);
            Assert.False(CameraHelper.TryGetFitestResolutionWithList(info, Res(1280, 720), listed, out r));
            Assert.False(CameraHelper.TryGetFitestResolutionWithList(info, Res(0, 720), listed, out r));
        }

        [Fact]
        public void ListedCamera_OffersItsHighestBitDepthResolutions()
        {
            var device = Assert.Single(MultimediaUtil.VideoInputDevices);
            var info = new CameraInfo(device);
            // VideoInputService must report the same single device, matched by device path, as
            // MultimediaUtil does.
            Assert.Equal(device.DevicePath, Assert.Single(new VideoInputService().GetDevicesInfo()).DevicePath);

            // 16位的800x600被24位格式取代，按宽度排序
            Assert.Equal(new[] { "640*480", "1280*720", "1920*1080", "2592*1944", "5472*3648" },
                CameraHelper.GetCameraResolutions(info.DevicePath).Select(r => r.ToString()));
            Assert.True(CameraHelper.TryGetFitestResolution(info, Res(1920, 1080), out CamResolution r));
            Assert.Equal(Res(1920, 1080), r);
            // 800x600 is not among the resolutions listed above, so asking for it fails.
            Assert.False(CameraHelper.TryGetFitestResolution(info, Res(800, 600), out r));
        }

        [Fact]
        public void UpdateConfig_AddsAKeyThatAppSettingsLacks()
        {
            // A random key cannot already be in appSettings, so UpdateConfig has to add it rather
            // than change it. The finally block removes the key from the executable's config file
            // again, so repeated runs leave the file as it was.
            string key = "camHelperTest" + Guid.NewGuid().ToString("N");
            try
            {
                configHelper.UpdateConfig(key, "http://127.0.0.1:8080/?action=stream");
                Assert.Equal("http://127.0.0.1:8080/?action=stream", configHelper.SelectConfig(key));
            }
            finally
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Remove(key);
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        [Fact]
        public void TargetPathFromThumb_IsTheSourceEvenWhenItsFolderHoldsTheMarker()
        {
            string source = Path.Combine("pics_thumbs", "a.jpg");
            // The folder name pics_thumbs is chosen to contain the marker text. Turning the source
            // into a thumbnail name and back must still give the source path unchanged.
            Assert.Equal(source, ImageHelper.GetTargetPathFromThumb(ImageHelper.GetThumbName(source)));
        }

        [Fact]
        public void UnknownDevicePath_HasNoResolutions()
        {
            Assert.Empty(new VideoInputService().GetAllAvailableResolution("@device:pnp:missing"));
        }

        [Fact]
        public void AudioPeak_CountsNegativeSwings()
        {
            var service = new AudioInputService();
            float peak = -1;
            service.AudioDataAvailable += (s, e) => peak = e.LastPeak;
            // 4410个-0.5的16位采样（0xC000，低字节在前）
            var buffer = new byte[4410 * 2];
            for (int i = 1; i < buffer.Length; i += 2)
            {
                buffer[i] = 0xC0;
            }
            typeof(AudioInputService).GetMethod("_waveIn_DataAvailable", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(service, new object[] { null, new WaveInEventArgs(buffer, buffer.Length) });
            // Every sample is -0.5 of full scale, and the handler must report 50 as LastPeak. So a
            // negative swing counts by its magnitude, and 0.5 scaled by 100 gives 50.
            Assert.Equal(50f, peak);
        }
    }
}
