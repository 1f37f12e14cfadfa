// Stand-in for DirectShowLib (DsDevice, FilterCategory, PinCategory, the VideoProcAmp/CameraControl
// property ids): the system device enumerator lists one stand-in USB capture camera and no audio device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11d0-BD43-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public enum VideoProcAmpProperty
    {
        Brightness = 0,
        Contrast = 1,
        Sharpness = 4
    }

    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt = 1,
        Zoom = 3,
        Exposure = 4,
        Focus = 6
    }

    public class DsDevice
    {
        // 替身摄像头：24位RGB的几种格式，以及一种16位格式
        private static readonly DsDevice StandInCamera = new DsDevice(
            "Stand-in USB Camera",
            @"@device:pnp:\\?\usb#vid_0000&pid_0001&mi_00#standin#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global",
            new[] { new VideoFormat(800, 600, 16), new VideoFormat(640, 480, 24), new VideoFormat(1280, 720, 24),
                    new VideoFormat(1920, 1080, 24), new VideoFormat(2592, 1944, 24), new VideoFormat(5472, 3648, 24) });

        private DsDevice(string name, string devicePath, VideoFormat[] formats)
        {
            Name = name;
            DevicePath = devicePath;
            Formats = formats;
        }

        public string Name { get; }

        public string DevicePath { get; }

        // 替身设备没有COM moniker；FilterGraph按设备名找到设备
        public IMoniker Mon => null;

        internal VideoFormat[] Formats { get; }

        /// <summary>
        /// Returns the one built-in camera for VideoInputDevice and an empty array for any other
        /// category, including AudioInputDevice, unlike DirectShowLib, which asks the system device
        /// enumerator for the devices actually installed.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            var devices = new List<DsDevice>();
            if (filterCategory == FilterCategory.VideoInputDevice)
            {
                devices.Add(StandInCamera);
            }
            return devices.ToArray();
        }
    }

    internal struct VideoFormat
    {
        public VideoFormat(int width, int height, short bitCount)
        {
            Width = width;
            Height = height;
            BitCount = bitCount;
        }

        public int Width { get; }
        public int Height { get; }
        public short BitCount { get; }
    }
}
