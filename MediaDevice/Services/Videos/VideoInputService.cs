/*
 * Enumerates DirectShow video capture devices and reports the resolutions each offers. The path
 * overload re-enumerates devices and delegates to the device overload. That overload builds a
 * temporary filter graph, walks the capture pin's media types and keeps only sizes at the highest
 * bit depth. Failures are swallowed and yield an empty or partial list.
 */
using DirectShowLib;
using MediaDevice.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MediaDevice.Services.Videos
{
    public class VideoInputService : IVideoInputService
    {
       

        public IList<IDeviceInfo> GetDevicesInfo()
        {
            var devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            IList<IDeviceInfo> videos = new List<IDeviceInfo>();
            foreach (var device in devices)
            {
                videos.Add(new VideoInfo
                {
                    DeviceName = device.Name,
                    DevicePath = device.DevicePath,
                    Moniker = device.Mon
                });
            }
            return videos;
        }

        /// <summary>
        /// Matches by exact path string; an unknown path or an exception returns an empty list.
        /// </summary>
        public IList<VideoInfo.Resolution> GetAllAvailableResolution(string devicePath)
        {
            try
            {
                foreach (var videoInfo in GetDevicesInfo())
                {
                    if (videoInfo.DevicePath == devicePath)
                    {
                        return GetAllAvailableResolution(videoInfo);
                    }
                }
            }
            catch (Exception exception)
            {
            }

            return new List<VideoInfo.Resolution>();
        }

        /// <summary>
        /// Example: types 640x480 at 16 bits, 1280x720 at 24 and 640x480 at 24 clear the list at 24
        /// and return 640x480 then 1280x720.
        /// </summary>
        public IList<VideoInfo.Resolution> GetAllAvailableResolution(IDeviceInfo videoInfo)
        {
            var resolutions = new List<VideoInfo.Resolution>();
            try
            {
                IBaseFilter filter = null;
                var graph2 = new FilterGraph() as IFilterGraph2;
                // A failed cast to IFilterGraph2 returns the empty list before any COM calls.
                if (graph2 == null) return resolutions;
                graph2.AddSourceFilterForMoniker(videoInfo.Moniker, null, videoInfo.DeviceName, out filter);
                // Reads the first capture pin only; without one, no formats are read and only the
                // filter and graph are released.
                var outpin = DsFindPin.ByCategory(filter, PinCategory.Capture, 0);
                if (outpin != null)
                {
                    IEnumMediaTypes mediaTypes;
                    outpin.EnumMediaTypes(out mediaTypes);
                    var mediaTypeses = new AMMediaType[1];
                    IntPtr pointer = IntPtr.Zero;
                    // Next fills slot 0; the loop runs while it leaves a media type there.
                    mediaTypes.Next(1, mediaTypeses, pointer);
                    var infoHeader = new VideoInfoHeader();
                    int maxWidthHeight = 0;
                    int maxBitCount = 0;
                    while (mediaTypeses.Any() && mediaTypeses[0] != null)
                    {
                        // Recreated each pass so a non-VideoInfo format does not reuse the
                        // previous type's header.
                        infoHeader = new VideoInfoHeader();
                        if (mediaTypeses[0].formatType == FormatType.VideoInfo)
                        {
                            Marshal.PtrToStructure(mediaTypeses[0].formatPtr, infoHeader);
                        }
                        if (infoHeader.BmiHeader.Size != 0 && infoHeader.BmiHeader.BitCount != 0)
                        {
                            // A deeper bit count discards sizes collected at lower depths.
                            if (infoHeader.BmiHeader.BitCount > maxBitCount)
                            {
                                resolutions.Clear();
                                maxWidthHeight = 0;
                                maxBitCount = infoHeader.BmiHeader.BitCount;
                            }

                            resolutions.Add(new VideoInfo.Resolution
                            {
                                Width = infoHeader.BmiHeader.Width,
                                Height = infoHeader.BmiHeader.Height
                            });
                            if (infoHeader.BmiHeader.Width > maxWidthHeight ||
                                infoHeader.BmiHeader.Height > maxWidthHeight)
                                maxWidthHeight = Math.Max(infoHeader.BmiHeader.Width, infoHeader.BmiHeader.Height);
                        }
                        // Each media type is freed before the slot is reused by the next fetch.
                        DsUtils.FreeAMMediaType(mediaTypeses[0]);
                        mediaTypes.Next(1, mediaTypeses, pointer);
                    }
                    Marshal.ReleaseComObject(mediaTypes);
                    Marshal.ReleaseComObject(outpin);
                }
                Marshal.ReleaseComObject(filter);
                Marshal.ReleaseComObject(graph2);
            }
            catch (Exception exception)
            {
            }
            // Distinct drops repeated sizes by value; the sort by width keeps ties in enumeration
            // order.
            return resolutions.Distinct().OrderBy(d => d.Width).ToList();
        }
    }
}
