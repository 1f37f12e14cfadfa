/*
 * Hosts a WPF video capture element and prepares it when the control is built. It binds the
 * control to itself, makes sure a snapshot folder exists under the user's Pictures folder, and
 * points the capture element at that folder. It also wires the capture element's events to
 * handlers in CameraElement_Event.cs. Dependency properties expose the stretch mode, freeze state,
 * device and resolution hints to XAML, and the plain properties forward to or wrap the capture
 * element named camera.
 */
using DirectShowLib;
using PritaZa;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFMediaKit.DirectShow;
using WPFMediaKit.DirectShow.MediaPlayers;
using WPFMediaKit.DirectShow.Controls;
using CameraControl.Api;
namespace CameraControl
{
    /// <summary>
    /// 摄像头Preview控件
    /// </summary>
    public partial class CameraElement : UserControl, INotifyPropertyChanged
    {
        public CameraElement()
        {
            InitializeComponent();
            // Binding to itself lets the XAML markup reach this control's own properties, such as
            // Stretch and IsFreeze, without a separate view model.
            this.DataContext = this;
            PictureFrameParatmeters = new PictureFrameParameters();
            //截图保存目录
            string snapFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\展台截图";
            // Because the folder is created before it is assigned, the capture element receives a
            // path that exists at construction time; an I/O failure here throws out of the
            // constructor.
            if (!Directory.Exists(snapFolder))
            {
                Directory.CreateDirectory(snapFolder);
            }
            camera.GraphFileSaveFolderPath = snapFolder;
            camera.DisableMjpegAsDefault = false;
            // The PreviewStart handler fills the brightness, zoom, pan and tilt values, and
            // FirstVideoFrameCame sets HasVideoFrame.
            camera.MediaFailed += Camera_MediaFailed;
            camera.PreviewStart += Camera_PreviewStart;
            camera.DirectshowErrorNotify += Camera_DirectshowErrorNotify;
            camera.PlayerRenderFailed += Camera_PlayerRenderFailed;
            camera.FirstVideoFrameCame += Camera_FirstVideoFrameCame;
            // SetCameraParameters applies this value on every StartPreview, so a caller that wants
            // another frequency must change it before starting a preview.
            PowerlineFreq = PowerlineFrequency.Frequency50Hz;
        }

        #region dependence properties



        /// <summary>
        /// Defaults to Stretch.None, so the video is shown at its native pixel size until a caller
        /// chooses another mode.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(CameraElement), new PropertyMetadata(Stretch.None));
        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        public static readonly DependencyProperty IsFreezeProperty = DependencyProperty.Register("IsFreeze", typeof(bool), typeof(CameraElement), new PropertyMetadata(false));
        /// <summary>
        /// Only the control can change this: StartPreview and ConnectToPresenter clear it, and
        /// LooseConnectToPresenter sets it.
        /// </summary>
        public bool IsFreeze
        {
            get => (bool)GetValue(IsFreezeProperty);
            private set
            {
                SetValue(IsFreezeProperty, value);
                // Raises PropertyChanged as well as the dependency property change, so plain
                // INotifyPropertyChanged listeners see the update along with WPF bindings.
                OnPropertyChanged("IsFreeze");
            }
        }

        /// <summary>
        /// 该属性用来绑定摄像头设备
        /// </summary>
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(DsDevice), typeof(CameraElement), new PropertyMetadata(null));
        /// <summary>
        /// 获取设置摄像头设备
        /// </summary>
        public DirectShowLib.DsDevice Device
        {
            get => (DsDevice)GetValue(DeviceProperty);
            set => SetValue(DeviceProperty, value);
        }

        /// <summary>
        /// Both resolution hints default to 0; StartPreview takes its width and height as arguments
        /// instead of reading these.
        /// </summary>
        public static readonly DependencyProperty ResolutionDesireWidthProperty = DependencyProperty.Register("ResolutionDesireWidth", typeof(int), typeof(CameraElement), new PropertyMetadata(0));
        public int ResolutionDesireWidth
        {
            get => (int)GetValue(ResolutionDesireWidthProperty);
            set => SetValue(ResolutionDesireWidthProperty, value);
        }

        public static readonly DependencyProperty ResolutionDesireHeightProperty = DependencyProperty.Register("ResolutionDesireHeight", typeof(int), typeof(CameraElement), new PropertyMetadata(0));
        public int ResolutionDesireHeight
        {
            get => (int)GetValue(ResolutionDesireHeightProperty);
            set => SetValue(ResolutionDesireHeightProperty, value);
        }

        /// <summary>
        /// SetCameraParameters sets this to true on every preview start, so a false value set
        /// earlier does not last past StartPreview.
        /// </summary>
        public static readonly DependencyProperty EnableLavDecoderProperty = DependencyProperty.Register("EnableLavDecoder", typeof(bool), typeof(CameraElement), new PropertyMetadata(false));
        public bool EnableLavDecoder
        {
            get { return (bool)GetValue(EnableLavDecoderProperty); }
            set { SetValue(EnableLavDecoderProperty, value); }
        }

        public static readonly DependencyProperty CanAutoPreviewProperty = DependencyProperty.Register("CanAutoPreview", typeof(bool), typeof(CameraElement), new PropertyMetadata(false));
        public bool CanAutoPreview
        {
            get { return (bool)GetValue(CanAutoPreviewProperty); }
            set { SetValue(CanAutoPreviewProperty, value); }
        }
        #endregion
        #region 定义属性

        /// <summary>
        /// 设置一个跳步单位数值，该值将在首次Preview的时候自动计算
        /// </summary>
        public int DefaultStepBrightness { get; set; }

        /// <summary>
        /// 是否使用YUV格式的视频
        /// </summary>
        public bool UseYuv 
        { 
            // Forwards to the capture element with no separate backing value; SetCameraParameters
            // writes the YUV choice through this property.
            get => camera.UseYuv;
            set => camera.UseYuv = value;
        }

        /// <summary>
        /// Null when camera is null; otherwise the capture element's latest image.
        /// </summary>
        public BitmapSource CurrentSnap => camera?.CameraImage;


        /// <summary>
        /// 电力线频率
        /// </summary>
        public PowerlineFrequency PowerlineFreq { get; set; }//电力线频率

        /// <summary>
        /// Camera DirectShow Preview元素
        /// </summary>
        public VideoCaptureElement Camera => camera;
        #endregion
    }
}
