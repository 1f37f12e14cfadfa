/*
 * Wraps an MJPEG camera element in a WPF user control and tracks its preview state. StartPreview
 * checks the frame size and records the arguments. It makes the element visible and resets
 * CurrentStatus to Unknow, then passes frame rate and desired size to the element through
 * SetCameraParameters, and finally clears IsFreeze. Stop hides the element and stops it.
 * ConnectToPresenter and LooseConnectToPresenter call the element and set IsFreeze off or on.
 * State for zoom, brightness, pan and tilt lives in properties that ResetCameraParameters returns
 * to zero. The first frame event sets HasVideoFrame; StartPreview and Stop() clear it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PritaZa.Media.Mjpeg;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Timers;
using Clipboard = System.Windows.Clipboard;
using DataFormat = System.Windows.DataFormats;
using System.IO;
using DirectShowLib;
using System.ComponentModel;

namespace CameraControl
{
    /// <summary>
    /// CameraMjpeg.xaml
    /// </summary>
    public partial class CameraMjpeg : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Last path, size, frame rate and YUV flag given to StartPreview; written there and not
        /// read elsewhere in this class.
        /// </summary>
        private string _path;
        private int _width;
        private int _height;
        private int _framerate;
        private bool _useYuv;

        /// <summary>
        /// 当前放大倍数
        /// </summary>
        private int _currentZoomScale;

        /// <summary>
        /// 最大放大倍数
        /// </summary>
        private int _maxZoomScale;

        /// <summary>
        /// 最小放大倍数
        /// </summary>
        private int _minZoomScale;

        /// <summary>
        /// 原始亮度
        /// </summary>
        private int _originalBirghtness;

        /// <summary>
        /// 限制过高读取频率
        /// </summary>
        private readonly bool _isInvalidFrequecyValue;

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the CLR PropertyChanged event for the given name; the zoom setters and IsFreeze
        /// use it.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Dependency property backing Stretch, default Stretch.None.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StretchProperty =
            System.Windows.DependencyProperty.Register("Stretch", typeof(Stretch), typeof(CameraMjpeg),
                                        new PropertyMetadata(Stretch.None));

        /// <summary>
        /// Dependency property backing IsFreeze, default false; only this control writes it,
        /// through the private setter.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsFreezeProperty =
            System.Windows.DependencyProperty.Register("IsFreeze", typeof(bool), typeof(CameraMjpeg),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for the selected DirectShow device, default null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DeviceProperty =
            System.Windows.DependencyProperty.Register("Device", typeof(DsDevice), typeof(CameraMjpeg),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Desired capture width, default 0; nothing in this class reads it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ResolutionDesireWidthProperty =
             System.Windows.DependencyProperty.Register("ResolutionDesireWidth", typeof(int), typeof(CameraMjpeg),
                                                         new PropertyMetadata(0));

        public static readonly System.Windows.DependencyProperty ResolutionDesireHeightProperty =
             System.Windows.DependencyProperty.Register("ResolutionDesireHeight", typeof(int), typeof(CameraMjpeg),
                                                         new PropertyMetadata(0));

        /// <summary>
        /// Default false; SetCameraParameters sets it true on each preview start.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EnableLavDecoderProperty =
             System.Windows.DependencyProperty.Register("EnableLavDecoder", typeof(bool), typeof(CameraMjpeg),
                                                         new PropertyMetadata(false));

        /// <summary>
        /// Dependency property backing CanAutoPreview, default false.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CanAutoPreviewProperty =
             System.Windows.DependencyProperty.Register("CanAutoPreview", typeof(bool), typeof(CameraMjpeg),
                                                         new PropertyMetadata(false));

        #endregion

        public System.Windows.Media.Stretch Stretch
        {
            get { return (Stretch)GetValue(CameraMjpeg.StretchProperty); }
            set { SetValue(CameraMjpeg.StretchProperty, value); }
        }

        public bool IsFreeze
        {
            get { return (bool)GetValue(CameraMjpeg.IsFreezeProperty); }
            // Writes the dependency property and also raises PropertyChanged, so both kinds of
            // listener see it. The event fires even when the value does not change.
            private set
            {
                SetValue(CameraMjpeg.IsFreezeProperty, value);
                OnPropertyChanged("IsFreeze");
            }
        }

        public DsDevice Device
        {
            get { return (DsDevice)GetValue(CameraMjpeg.DeviceProperty); }
            set { SetValue(CameraMjpeg.DeviceProperty, value); }
        }

        public int ResolutionDesireWidth
        {
            get { return (int)GetValue(CameraMjpeg.ResolutionDesireWidthProperty); }
            set { SetValue(CameraMjpeg.ResolutionDesireWidthProperty, value); }
        }

        public int ResolutionDesireHeight
        {
            get { return (int)GetValue(CameraMjpeg.ResolutionDesireHeightProperty); }
            set { SetValue(CameraMjpeg.ResolutionDesireHeightProperty, value); }
        }

        public bool EnableLavDecoder
        {
            get { return (bool)GetValue(CameraMjpeg.EnableLavDecoderProperty); }
            set { SetValue(CameraMjpeg.EnableLavDecoderProperty, value); }
        }

        public bool CanAutoPreview
        {
            get { return (bool)GetValue(CameraMjpeg.CanAutoPreviewProperty); }
            set { SetValue(CameraMjpeg.CanAutoPreviewProperty, value); }
        }

        /// <summary>
        /// 默认的步进亮度
        /// </summary>
        public int DefaultStepBrightness { get; set; }

        /// <summary>
        /// 只用于Onenote只能读取内存区域的截图
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CurrentSnap
        {
            get
            {
                // Null when there is no camera element; otherwise the element's current frame.
                return camera?.CameraImage;
            }
        }

        /// <summary>
        /// camera
        /// </summary>
        public MjpegElement Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// Set to Unknow at the start of each StartPreview.
        /// </summary>
        public CameraControl.Api.CameraStatus CurrentStatus { get; private set; }

        /// <summary>
        /// 当前的p值
        /// </summary>
        public int CurrentPanValue { get; private set; }

        /// <summary>
        /// 当前的t值
        /// </summary>
        public int CurrentTiltValue { get; private set; }

        /// <summary>
        /// 最大亮度
        /// </summary>
        public double MaxBrightness { get; private set; }

        /// <summary>
        /// 最小亮度
        /// </summary>
        public double MinBrightness { get; private set; }

        /// <summary>
        /// 当前亮度
        /// </summary>
        public double CurrentBrightness { get; private set; }

        /// <summary>
        /// 是否有像素数据
        /// </summary>
        public bool HasVideoFrame { get; set; }

        /// <summary>
        /// 是否采用YUV颜色编码
        /// </summary>
        public bool UseYuv { get; set; } = false;

        /// <summary>
        /// 当前视频放大倍数
        /// </summary>
        public int CurrentZoomScale
        {
            get { return _currentZoomScale; }
            set
            {
                // Notifies only on a real change, so ResetCameraParameters on an already-zero
                // scale raises nothing.
                if (value != _currentZoomScale)
                {
                    _currentZoomScale = value;
                    OnPropertyChanged(nameof(CurrentZoomScale));
                }
            }
        }

        /// <summary>
        /// 最大的视频放大倍数
        /// </summary>
        public int MaxZoomScale
        {
            get { return _maxZoomScale; }
            set
            {
                if (value != _maxZoomScale)
                {
                    _maxZoomScale = value;
                    OnPropertyChanged(nameof(MaxZoomScale));
                }
            }
        }

        /// <summary>
        /// 最小的视频放大倍数
        /// </summary>
        public int MinZoomScale
        {
            get { return _minZoomScale; }
            set
            {
                if (value != _minZoomScale)
                {
                    _minZoomScale = value;
                    OnPropertyChanged(nameof(MinZoomScale));
                }
            }
        }

        /// <summary>
        /// pan range
        /// </summary>
        public CameraControlRangeParameter PanRangeProperty { get; private set; } = new CameraControlRangeParameter();

        /// <summary>
        /// tile range
        /// </summary>
        public CameraControlRangeParameter TiltRangeProperty { get; private set; } = new CameraControlRangeParameter();

        /// <summary>
        /// picture related formations.
        /// </summary>
        public Api.PictureFrameParameters PictureFrameParatmeters { get; }
        
        /// <summary>
        /// Records whether the horizontal flip is applied, so FlipHorizontal can skip repeat
        /// requests.
        /// </summary>
        private bool FlipOn = false;

        /// <summary>
        /// Sets DataContext to the control itself so XAML bindings resolve against its own
        /// properties. A screenshot subfolder under My Pictures is created if it does not exist.
        /// </summary>
        public CameraMjpeg()
        {
            InitializeComponent();

            this.DataContext = this;

            // Get-only property, so it can be assigned only here; the instance lasts as long as
            // the control.
            this.PictureFrameParatmeters = new Api.PictureFrameParameters();

            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\无线展台截图";
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
        }

        /// <summary>
        /// Zeroes brightness, zoom and pan/tilt state. Only the three zoom setters can raise
        /// PropertyChanged, and only if the value was non-zero. The range objects are replaced by
        /// fresh instances, so code still holding the old ones keeps the old values.
        /// </summary>
        public void ResetCameraParameters()
        {
            // 当前亮度
            this.CurrentBrightness = 0;

            // 最大亮度
            this.MaxBrightness = 0;

            // 最小亮度
            this.MinBrightness = 0;

            // 默认步进亮度
            this.DefaultStepBrightness = 0;

            // 当前缩放倍数
            CurrentZoomScale = 0;

            // 最大放大倍数
            MaxZoomScale = 0;

            // 最小放大倍数
            MinZoomScale = 0;

            // 当前P
            CurrentPanValue = 0;

            // 当前T
            CurrentTiltValue = 0;

            // p值
            PanRangeProperty = new CameraControlRangeParameter();

            // t值
            TiltRangeProperty = new CameraControlRangeParameter();
        }

        /// <summary>
        /// 获取摄像头输出的可用数据帧后触发
        /// </summary>
        /// <param name="sender">Ignore</param>
        /// <param name="e">Ignore</param>
        private void Camera_FirstVideoFrameCame(object sender, EventArgs e)
        {
            Console.WriteLine("Camera FirstVideoFrameCame!");
            // Stays true until StartPreview or Stop() clears it.
            this.HasVideoFrame = true;
        }

        private void Camera_PreviewStart(object sender, EventArgs e)
        {
            Console.WriteLine("[Mjpeg] CameraPreviewStart!");
        }

        /// <summary>
        /// 摄像头预览失败
        /// </summary>
        /// <param name="sender">Ignore</param>
        /// <param name="e">Ignore</param>
        private void Camera_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            Console.WriteLine("Camera_MediaFailed:" + e.Message + " ex:" + e.Exception.Message);
        }

        /// <summary>
        /// Stop Camera
        /// </summary>
        public void Stop()
        {
            // Only this overload clears HasVideoFrame; Stop(Visibility) leaves it as it was.
            this.HasVideoFrame = false;

            Stop(Visibility.Hidden);
        }

        /// <summary>
        /// 暂停摄像头停止，提供选项设置控件是否可见
        /// </summary>
        /// <param name="visibilityOfElement"></param>
        public void Stop(Visibility visibilityOfElement)
        {
            // The element is given the requested visibility before it is stopped, so
            // Stop(Visibility.Visible) stops the stream but leaves the element shown.
            this.camera.Visibility = visibilityOfElement;

            this.camera?.Stop();

            Console.WriteLine("[Stop] Stop Camera Preview!");
        }

        public void StartPreview(string path, int width, int height, int framerate, bool useYuv)
        {
            // Only zero is rejected. A negative size such as width -1 passes this check but fails
            // the positive test below: SetCameraParameters is skipped, while the status reset and
            // IsFreeze = false still happen.
            if (width == 0 || height == 0) throw new ArgumentOutOfRangeException("width or height must be greater than zero");
            this._path = path;
            this._width = width;
            this._height = height;
            this._framerate = framerate;
            this._useYuv = useYuv;

            // Cleared so it turns true only when the new stream delivers its first frame.
            this.HasVideoFrame = false;

            this.camera.Visibility = Visibility.Visible;

            CurrentStatus = Api.CameraStatus.Unknow;
            if (width > 0 && height > 0)
            {
                this.SetCameraParameters(path, width, height, framerate, useYuv);
            }

            this.IsFreeze = false;
        }

        /// <summary>
        /// 设置摄像头参数
        /// </summary>
        /// <param name="cameraPath">摄像头路径</param>
        /// <param name="width">分辨率 - 宽度</param>
        /// <param name="height">分辨率 - 长度</param>
        /// <param name="framerate">视频流帧率</param>
        /// <param name="useYuv">使用yuv颜色编码格式</param>
        private void SetCameraParameters(string cameraPath, int width, int height, int framerate, bool useYuv)
        {
            // Applies frame rate, then the YUV flag (to the public UseYuv property), then the
            // desired height and width. It then turns EnableLavDecoder on before the device lookup
            // and auto settings run.
            this.camera.FPS = framerate;
            this.UseYuv = useYuv;

            // 设置分辨率
            this.camera.DesiredPixelHeight = height;
            this.camera.DesiredPixelWidth = width;

            this.EnableLavDecoder = true;

            // 查询摄像头状态
            UpdateCurrentDevice(cameraPath);

            // 设置自动属性，亮度，自动对焦
            this.SetAuto();
        }

        /// <summary>
        /// 设置自动属性
        /// </summary>
        public void SetAuto()
        {
        }

        /// <summary>
        /// Update CurrentDevice
        /// </summary>
        /// <param name="cameraPath"></param>
        private void UpdateCurrentDevice(string cameraPath)
        {
        }

        #region new exn 模式，调整曝光和亮度

        /// <summary>
        /// 亮度增加
        /// </summary>
        public void BrightnessPlus()
        {
        }

        /// <summary>
        /// 亮度减少
        /// </summary>
        public void BrightnessMinus()
        {
        }

        /// <summary>
        /// 亮度自动调整，已失效使用，亮度当前由无人机那边调整
        /// </summary>
        public void BrightnessAuto()
        {
        }

        #endregion

        /// <summary>
        /// connect上无人机，启用switch图像
        /// </summary>
        public void ConnectToPresenter()
        {
            // IsFreeze is cleared even when there is no camera element to connect.
            this.camera?.Connect();

            this.IsFreeze = false;
        }

        /// <summary>
        /// connect准备脱离无人机
        /// </summary>
        public void LooseConnectToPresenter()
        {
            // IsFreeze is set even when there is no camera element.
            this.camera?.LooseConnect();

            this.IsFreeze = true;
        }

        /// <summary>
        /// 水平反转
        /// </summary>
        public void FlipHorizontal(bool on)
        {
            // Returns early when already in the requested state. Otherwise ScaleX is negated: the
            // first FlipHorizontal(true) turns 1 into -1, and a later FlipHorizontal(false) turns
            // it back to 1.
            if (FlipOn == on)
                return;
            FlipOn = on;
            _scaleTransform.ScaleX *= -1;
            _currentScaleX = _scaleTransform.ScaleX;
        }

        /// <summary>
        /// Transform whose ScaleX sign FlipHorizontal toggles.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform();

        /// <summary>
        /// Mirrors _scaleTransform.ScaleX after each flip; starts at 1, which is unflipped.
        /// </summary>
        private double _currentScaleX = 1.0;

        #region control, temporarily for mjpeg version use

        /// <summary>
        /// 锁定焦点
        /// </summary>
        public void LockFocus() { }

        /// <summary>
        /// 设置自动对焦
        /// </summary>
        public void SetToAutoFocus() { }

        #endregion
    }
}
