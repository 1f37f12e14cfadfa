// Stand-in for the WPFMediaKit fork's player side (WorkDispatcherObject, VideoCapturePlayer, the event
// args, CameraControlRangeParameter, PowerlineFrequency): the player opens the stand-in camera and
// draws its one still frame in code (a lit page on a dark desk) at the asked size; the camera's
// VideoProcAmp/CameraControl properties are kept in memory and brightness shows in the frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DirectShowLib;
using WPFMediaKit.DirectShow;

namespace WPFMediaKit
{
    public class CameraControlRangeParameter
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int DefaultValue { get; set; }
    }
}

namespace WPFMediaKit.DirectShow
{
    public enum PowerlineFrequency
    {
        Frequency50Hz = 1
    }
}

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }

    public class DirectshowErrorEventArgs : EventArgs
    {
        public string DeviceName { get; set; }
        public string DevicePath { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; }
    }

    public class PlayerRenderErrorEventArgs : EventArgs
    {
    }

    /// <summary>
    /// WPFMediaKit's WorkDispatcherObject runs player work on a separate worker thread with its own
    /// Dispatcher; this one reuses the creating thread's, so every queued call shares that thread.
    /// </summary>
    public class WorkDispatcherObject
    {
        // 替身播放器在创建它的线程（界面线程）上排队执行
        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;
    }

    public class VideoCapturePlayer : WorkDispatcherObject
    {
        /// <summary>
        /// These fixed ranges stand for what a camera reports through IAMVideoProcAmp and
        /// IAMCameraControl. Set values are clamped and kept only in memory, never reaching a
        /// device; for example, setting brightness to 100 stores 64.
        /// </summary>
        private static readonly Dictionary<Enum, CameraControlRangeParameter> Ranges = new Dictionary<Enum, CameraControlRangeParameter>
        {
            { VideoProcAmpProperty.Brightness, Range(-64, 64, 0) },
            { VideoProcAmpProperty.Contrast, Range(0, 64, 32) },
            { VideoProcAmpProperty.Sharpness, Range(0, 6, 3) },
            { CameraControlProperty.Pan, Range(-180, 180, 0) },
            { CameraControlProperty.Tilt, Range(-180, 180, 0) },
            { CameraControlProperty.Zoom, Range(100, 500, 100) },
            { CameraControlProperty.Exposure, Range(-13, -1, -6) },
            { CameraControlProperty.Focus, Range(0, 1023, 300) }
        };

        private readonly Dictionary<Enum, int> _values = new Dictionary<Enum, int>();
        private int _width;
        private int _height;

        internal DsDevice Device { get; private set; }

        internal BitmapSource Frame { get; private set; }

        internal void Open(DsDevice device, int width, int height)
        {
            Device = device;
            _width = width;
            _height = height;
            _values.Clear();
            DrawFrame();
        }

        public void Close()
        {
            Device = null;
            Frame = null;
        }

        internal CameraControlRangeParameter GetRange(Enum property)
        {
            CameraControlRangeParameter range;
            return Device != null && Ranges.TryGetValue(property, out range) ? range : null;
        }

        internal int GetValue(Enum property)
        {
            int value;
            CameraControlRangeParameter range = GetRange(property);
            return range == null ? 0 : _values.TryGetValue(property, out value) ? value : range.DefaultValue;
        }

        internal void SetValue(Enum property, int value)
        {
            CameraControlRangeParameter range = GetRange(property);
            if (range == null)
            {
                return;
            }
            _values[property] = Math.Max(range.MinValue, Math.Min(range.MaxValue, value));
            DrawFrame();
        }

        private static CameraControlRangeParameter Range(int min, int max, int defaultValue)
        {
            return new CameraControlRangeParameter { MinValue = min, MaxValue = max, DefaultValue = defaultValue };
        }

        private static Color Gray(int level)
        {
            byte b = (byte)Math.Max(0, Math.Min(255, level));
            return Color.FromRgb(b, b, b);
        }

        // 画出替身摄像头的静帧：深色桌面上的一页文稿
        private void DrawFrame()
        {
            int brightness = GetValue(VideoProcAmpProperty.Brightness);
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new SolidColorBrush(Gray(70 + brightness)), null, new Rect(0, 0, _width, _height));
                double pageHeight = _height * 0.8;
                var page = new Rect((_width - pageHeight * 0.7) / 2, _height * 0.1, pageHeight * 0.7, pageHeight);
                dc.DrawRectangle(new SolidColorBrush(Gray(235 + brightness)), null, page);
                var ink = new SolidColorBrush(Gray(30 + brightness));
                for (int line = 2; line < 16; line++)
                {
                    dc.DrawRectangle(ink, null, new Rect(page.X + page.Width * 0.1, page.Y + page.Height * line / 18, page.Width * (line % 4 == 0 ? 0.5 : 0.8), page.Height / 60));
                }
                var caption = new FormattedText($"{Device.Name} {_width}x{_height}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    new Typeface("Arial"), Math.Max(8, page.Height / 30), ink, 1.0);
                dc.DrawText(caption, new Point(page.X + page.Width * 0.1, page.Y + page.Height / 30));
            }
            var bitmap = new RenderTargetBitmap(_width, _height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            Frame = bitmap;
        }
    }
}
