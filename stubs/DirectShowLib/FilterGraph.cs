// Stand-in for DirectShowLib's filter graph (FilterGraph/IFilterGraph2, IBaseFilter, DsFindPin, IPin,
// IEnumMediaTypes, AMMediaType, FormatType, VideoInfoHeader, BitmapInfoHeader, DsUtils.FreeAMMediaType): the
// stand-in camera's capture pin enumerates its formats as AMMediaTypes of FormatType.VideoInfo whose formatPtr
// holds a real unmanaged VIDEOINFOHEADER (the BITMAPINFOHEADER size, width, height and bit count filled in).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IPin
    {
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    public class FilterGraph : IFilterGraph2
    {
        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            DsDevice device = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice)
                .FirstOrDefault(d => d.Mon == pMoniker && d.Name == lpcwstrFilterName);
            ppFilter = device == null ? null : new CaptureFilter(device);
            return device == null ? unchecked((int)0x80040216) : 0; // VFW_E_NOT_FOUND
        }
    }

    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter vSource, Guid pinCategory, int iIndex)
        {
            var filter = vSource as CaptureFilter;
            return filter != null && pinCategory == PinCategory.Capture && iIndex == 0 ? new CapturePin(filter.Device) : null;
        }
    }

    public class AMMediaType
    {
        public Guid formatType;
        public IntPtr formatPtr;
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        private Rect _srcRect;
        private Rect _targetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;

        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }
    }

    internal class CaptureFilter : IBaseFilter
    {
        public CaptureFilter(DsDevice device)
        {
            Device = device;
        }

        public DsDevice Device { get; }
    }

    internal class CapturePin : IPin
    {
        private readonly DsDevice _device;

        public CapturePin(DsDevice device)
        {
            _device = device;
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            ppEnum = new MediaTypeEnumerator(_device.Formats);
            return 0;
        }
    }

    internal class MediaTypeEnumerator : IEnumMediaTypes
    {
        private readonly VideoFormat[] _formats;
        private int _next;

        public MediaTypeEnumerator(VideoFormat[] formats)
        {
            _formats = formats;
        }

        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            int fetched = 0;
            for (; fetched < cMediaTypes && _next < _formats.Length; fetched++, _next++)
            {
                // Each media type carries only formatType and formatPtr; a real capture pin's
                // AMMediaType also has majortype, subtype, formatSize and the sample settings,
                // which this class lacks.
                ppMediaTypes[fetched] = new AMMediaType { formatType = FormatType.VideoInfo, formatPtr = ToVideoInfoHeader(_formats[_next]) };
            }
            for (int i = fetched; i < cMediaTypes; i++)
            {
                ppMediaTypes[i] = null;
            }
            if (pcFetched != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcFetched, fetched);
            }
            return fetched == cMediaTypes ? 0 : 1; // S_OK / S_FALSE
        }

        // 格式块用CoTaskMem分配，由调用方用DsUtils.FreeAMMediaType释放
        private static IntPtr ToVideoInfoHeader(VideoFormat format)
        {
            // Only the bitmap header's size, width, height and bit count are set; rectangles, bit
            // rate, frame time, planes, compression and image size stay zero, where a camera
            // driver's format block fills them in.
            var header = new VideoInfoHeader
            {
                BmiHeader = new BitmapInfoHeader
                {
                    Size = Marshal.SizeOf(typeof(BitmapInfoHeader)),
                    Width = format.Width,
                    Height = format.Height,
                    BitCount = format.BitCount
                }
            };
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader)));
            Marshal.StructureToPtr(header, ptr, false);
            return ptr;
        }
    }
}
