// Stand-in for the WPFMediaKit fork's controls (D3DRenderer with D3DImage.GetBitmapSource(),
// MediaElementBase, VideoCaptureElement, MultimediaUtil): the capture element plays the stand-in
// camera through its VideoCapturePlayer, shows the player's still frame, raises PreviewStart and
// FirstVideoFrameCame, and hands the shown frame out as the snapshot.
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        private static DsDevice[] _videoInputDevices;

        public static DsDevice[] VideoInputDevices =>
            _videoInputDevices ?? (_videoInputDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice));

        // 物理设备：即插即用设备路径（虚拟摄像头没有）
        public static DsDevice[] PhysicsVideoInputDevices =>
            VideoInputDevices.Where(d => d.DevicePath != null && d.DevicePath.StartsWith("@device:pnp:", StringComparison.OrdinalIgnoreCase)).ToArray();

        public static void Clear()
        {
            _videoInputDevices = null;
        }
    }

    public class RendererSurface
    {
        internal BitmapSource Frame { get; set; }

        public BitmapSource GetBitmapSource()
        {
            return Frame;
        }
    }

    public class D3DRenderer : Decorator
    {
        protected D3DRenderer()
        {
            VideoImage = new Image { Stretch = Stretch.Uniform };
            Child = VideoImage;
        }

        protected Image VideoImage { get; }

        /// <summary>
        /// A plain holder of the last presented frame, not WPF's D3DImage backed by a Direct3D
        /// surface, so GetBitmapSource hands back exactly what Present last stored, or null after
        /// Stop.
        /// </summary>
        protected RendererSurface D3DImage { get; } = new RendererSurface();

        internal void Present(BitmapSource frame)
        {
            D3DImage.Frame = frame;
            VideoImage.Source = frame;
        }
    }

    public abstract class MediaElementBase : D3DRenderer
    {
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public event EventHandler FirstVideoFrameCame;

        public abstract void Play();

        public abstract void Stop();

        protected void OnMediaFailed(MediaFailedEventArgs e)
        {
            MediaFailed?.Invoke(this, e);
        }

        protected void OnFirstVideoFrameCame()
        {
            FirstVideoFrameCame?.Invoke(this, EventArgs.Empty);
        }
    }

    public class VideoCaptureElement : MediaElementBase
    {
        private bool _presenterConnected = true;

        public event EventHandler PreviewStart;

        public event EventHandler<DirectshowErrorEventArgs> DirectshowErrorNotify;

        public event EventHandler<PlayerRenderErrorEventArgs> PlayerRenderFailed;

        public DsDevice VideoCaptureDevice { get; set; }

        public int DesiredPixelWidth { get; set; }

        public int DesiredPixelHeight { get; set; }

        public int FPS { get; set; }

        public bool UseYuv { get; set; }

        public bool DisableMjpegAsDefault { get; set; }

        public string GraphFileSaveFolderPath { get; set; }

        protected VideoCapturePlayer VideoCapturePlayer { get; } = new VideoCapturePlayer();

        /// <summary>
        /// Instead of building a DirectShow capture graph, this opens the player at the desired
        /// size and shows its drawn frame. FPS, UseYuv, DisableMjpegAsDefault and
        /// GraphFileSaveFolderPath are ignored, and DirectshowErrorNotify and PlayerRenderFailed
        /// are never raised. An unset or non-positive size falls back per side, so width 0 with
        /// height 720 opens at 640x720.
        /// </summary>
        public override void Play()
        {
            DsDevice device = VideoCaptureDevice;
            int width = DesiredPixelWidth > 0 ? DesiredPixelWidth : 640;
            int height = DesiredPixelHeight > 0 ? DesiredPixelHeight : 480;
            if (device == null)
            {
                OnMediaFailed(new MediaFailedEventArgs("No video capture device", null));
                return;
            }
            OnPlayer(() =>
            {
                VideoCapturePlayer.Open(device, width, height);
                ShowFrame();
                PreviewStart?.Invoke(this, EventArgs.Empty);
                OnFirstVideoFrameCame();
            });
        }

        /// <summary>
        /// Only blanks the shown image; the player keeps its device, values and frame, whereas the
        /// real element stops its DirectShow graph.
        /// </summary>
        public override void Stop()
        {
            OnPlayer(() => Present(null));
        }

        /// <summary>重新连接Presenter：画面恢复跟随摄像头</summary>
        public void ConnectToPresenter()
        {
            _presenterConnected = true;
            OnPlayer(ShowFrame);
        }

        /// <summary>松开Presenter：画面停在当前帧</summary>
        public void LooseConnectToPresenter()
        {
            _presenterConnected = false;
        }

        public void GetVideoProcAmpRangeParameterAsync(VideoProcAmpProperty property, Action<CameraControlRangeParameter> callback)
        {
            OnPlayer(() => callback(VideoCapturePlayer.GetRange(property)));
        }

        public void GetCameraControlRangeParameterAsync(CameraControlProperty property, Action<CameraControlRangeParameter> callback)
        {
            OnPlayer(() => callback(VideoCapturePlayer.GetRange(property)));
        }

        public void GetCameraControlParameterAsync(CameraControlProperty property, Action<int> callback)
        {
            OnPlayer(() => callback(VideoCapturePlayer.GetValue(property)));
        }

        /// <summary>按步进值相对调整</summary>
        public void SetVideoProcAmpParameter(VideoProcAmpProperty property, int step)
        {
            OnPlayer(() => SetValue(property, VideoCapturePlayer.GetValue(property) + step));
        }

        public void SetAutoVideoProcAmpParameter(VideoProcAmpProperty property)
        {
            OnPlayer(() => SetValue(property, VideoCapturePlayer.GetRange(property)?.DefaultValue ?? 0));
        }

        public void SetAutoCameraControlParameter(CameraControlProperty property)
        {
            OnPlayer(() => SetValue(property, VideoCapturePlayer.GetRange(property)?.DefaultValue ?? 0));
        }

        // 静帧不随对焦变化：锁定即保持当前值
        public void LockCurrentCameraControlParameterValue(CameraControlProperty property)
        {
            OnPlayer(() => SetValue(property, VideoCapturePlayer.GetValue(property)));
        }

        // 静帧没有电源频闪
        public void SetPowerlineFrequency(PowerlineFrequency frequency)
        {
        }

        private void SetValue(Enum property, int value)
        {
            VideoCapturePlayer.SetValue(property, value);
            ShowFrame();
        }

        private void ShowFrame()
        {
            if (_presenterConnected && VideoCapturePlayer.Frame != null)
            {
                Present(VideoCapturePlayer.Frame);
            }
        }

        // 所有对播放器的操作都在它的Dispatcher上按顺序执行
        private void OnPlayer(Action action)
        {
            VideoCapturePlayer.Dispatcher.BeginInvoke(action);
        }
    }
}
