/*
 * Drives the preview lifecycle and the camera controls the user operates. StartPreview validates
 * the size, records its arguments and configures the capture element through SetCameraParameters,
 * then calls Play. SetCameraParameters selects the device by path, turns on automatic exposure,
 * focus, brightness, contrast and sharpness, and applies the powerline frequency. Stop hides the
 * element, stops it and frees its resources. Brightness steps use DefaultStepBrightness, which the
 * PreviewStart handler computes, so they only move by a real step after a preview has started;
 * presenter connection toggles IsFreeze.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PritaZa;
using DirectShowLib;
using CameraControl.Api;
using WPFMediaKit;
using WPFMediaKit.DirectShow;
using WPFMediaKit.DirectShow.MediaPlayers;
using WPFMediaKit.DirectShow.Controls;
using System.ComponentModel;
namespace CameraControl
{
    /// <summary>
    /// 摄像头Preview控件
    /// </summary>
    public partial class CameraElement : UserControl, INotifyPropertyChanged
    {
        #region custom properties
        #region camera status

        /// <summary>
        /// 当前缩放比例
        /// </summary>
        public int CurrentZoomScale 
        { 
            get => _currentZoomScale; 
            set 
            {
                // The equality check suppresses PropertyChanged for unchanged values, so repeated
                // writes such as those from PreviewStart cause no redundant binding updates.
                if(value!=_currentZoomScale)
                {
                    _currentZoomScale = value;
                    OnPropertyChanged("CurrentZoomScale");
                }
            }
        }
        /// <summary>
        /// 缩放比例最大值
        /// </summary>
        public int MaxZoomScale
        {
            get => _maxZoomScale;
            set
            {
                if (value != _maxZoomScale)
                {
                    _maxZoomScale = value;
                    OnPropertyChanged("MaxZoomScale");
                }
            }
        }


        /// <summary>
        /// 缩放比例最小值
        /// </summary>
        public int MinZoomScale
        {
            get => _minZoomScale;
            set
            {
                if (value != _minZoomScale)
                {
                    _minZoomScale = value;
                    OnPropertyChanged("MinZoomScale");
                }
            }
        }

        /// <summary>
        /// 存储截图的参数
        /// </summary>
        public PictureFrameParameters PictureFrameParatmeters { get; }

        /// <summary>
        /// StartPreview sets this to Unknow, and only a DirectShow notification with code 0 or 1
        /// sets it to Normal.
        /// </summary>
        public CameraStatus CurrentStatus { get; private set; }

        public int CurrentPanValue { get; private set; }
        public int CurrentTiltValue { get; private set; }


        /// <summary>
        /// The PreviewStart range query fills these; after that the step methods adjust
        /// CurrentBrightness locally instead of reading it back from the device.
        /// </summary>
        public Double MaxBrightness { get; private set; }
        public Double MinBrightness { get; private set; }
        public Double CurrentBrightness { get; private set; }
        #endregion
        #region flip action
        /// <summary>
        /// One transform instance is reused, so each flip multiplies its ScaleX by -1 and toggles
        /// it between 1 and -1.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform();
        /// <summary>
        /// Holds the last requested flip state; FlipHorizontal returns early when asked for the
        /// state it already has.
        /// </summary>
        private bool FlipOn;
        private double _currentScaleX = 1;
        #endregion
        /// <summary>
        /// These fields record the arguments of the most recent StartPreview call.
        /// </summary>
        private string _path;
        private int _width;
        private int _height;
        private int _framerate;
        private bool _useYuv;
        private int _currentZoomScale;
        private int _maxZoomScale;
        private int _minZoomScale;
        private readonly bool _isInvalidFrequecyValue;



        /// <summary>
        /// Holds the device default brightness captured at preview start; BrightnessAuto restores
        /// it into CurrentBrightness.
        /// </summary>
        private int _originalBirghtness;
        #endregion

        #region public methods
        /// <summary>
        /// 获取Camera控件的视频是否已有画面
        /// </summary>
        public bool HasVideoFrame
        {
            get;
            set;
        }

        /// <summary>
        /// 停止预览摄像头
        /// </summary>
        public void Stop()
        {
            // Cleared before stopping, so callers see no frame until FirstVideoFrameCame fires in
            // a later session.
            HasVideoFrame = false;
            this.Stop(System.Windows.Visibility.Hidden);
        }

        /// <summary>
        /// 停止预览摄像头
        /// </summary>
        /// <param name="visibilityOfElement">停止之后元素的可见性</param>
        public void Stop(System.Windows.Visibility visibilityOfElement)
        {
            // Hides the element, stops the capture, then frees its resources; after this,
            // StartPreview is needed to show video again.
            this.camera.Visibility = visibilityOfElement;
            this.camera?.Stop();
            Console.WriteLine($"[Stop] Stop Camera Preview!");
            camera.FreeResource();
        }

        /// <summary>
        /// 启动摄像头预览
        /// </summary>
        /// <param name="path">摄像头路径</param>
        /// <param name="width">视频宽度</param>
        /// <param name="height">视频高度</param>
        /// <param name="framerate">视频图像采集帧率</param>
        /// <param name="useYuv">是否使用YUV格式</param>
        public void StartPreview(string path, uint width, uint height, int framerate, bool useYuv) => StartPreview(path, (int)width, (int)height, framerate, useYuv);
        public void StartPreview(string path, int width, int height, int framerate, bool useYuv = false)
        {
            // A zero in either dimension throws. Negative sizes pass this check but fail the
            // positive check below, so nothing is configured or played, while status,
            // HasVideoFrame and IsFreeze are still reset.
            if (width == 0 || height == 0)
            {
                throw new ArgumentOutOfRangeException($"width or height must be greater than zero");
            }
            _path = path;
            _width = width;
            _height = height;
            _framerate = framerate;
            _useYuv = useYuv;
            HasVideoFrame = false;
            camera.Visibility = System.Windows.Visibility.Visible;
            // Stays Unknow until the DirectShow error notify handler reports code 0 or 1.
            this.CurrentStatus = CameraStatus.Unknow;
            if (width > 0 && height > 0)
            {
                // Parameters are set before Play so the device, size, frame rate and format apply
                // to the new preview.
                SetCameraParameters(path, width, height, framerate, useYuv);
                this.camera.Play();
            }

            this.IsFreeze = false;
        }

        /// <summary>
        /// 进行相机参数设定
        /// </summary>
        /// <param name="cameraPath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="framerate"></param>
        /// <param name="useYuv"></param>
        private void SetCameraParameters(string cameraPath, int width, int height, int framerate, bool useYuv)
        {
            this.camera.FPS = framerate;
            // Goes through the UseYuv property, which writes straight to the capture element.
            this.UseYuv = useYuv;
            this.camera.DesiredPixelHeight = height;
            this.camera.DesiredPixelWidth = width;
            this.EnableLavDecoder = true;
                        
            UpdateCurrentDevice(cameraPath);
            //曝光、对焦、亮度、对比度、锐度参数自动设置
            this.SetAuto();
            if (!_isInvalidFrequecyValue)
            {
                // Uses PowerlineFreq, which is 50 Hz unless a caller changed it after
                // construction.
                camera.SetPowerlineFrequency(PowerlineFreq);
            }

        }
        /// <summary>
        /// 设定所有相机参数自动设定
        /// </summary>
        public void SetAuto()
        {
            camera.SetAutoCameraControlParameter(DirectShowLib.CameraControlProperty.Exposure);//曝光自动
            camera.SetAutoCameraControlParameter(DirectShowLib.CameraControlProperty.Focus);//自动对焦
            camera.SetAutoVideoProcAmpParameter(DirectShowLib.VideoProcAmpProperty.Brightness);//亮度自动设置
            camera.SetAutoVideoProcAmpParameter(DirectShowLib.VideoProcAmpProperty.Contrast);//对比度自动设置
            camera.SetAutoVideoProcAmpParameter(DirectShowLib.VideoProcAmpProperty.Sharpness);//锐度自动设置
        }

        /// <summary>
        /// 根据参数更新当前相机
        /// </summary>
        /// <param name="cameraPath"></param>
        private void UpdateCurrentDevice(string cameraPath)
        {
            // Path comparison is exact and case-sensitive, and the first match wins; with no
            // match, the previously selected capture device is kept.
            foreach (var item in WPFMediaKit.DirectShow.Controls.MultimediaUtil.PhysicsVideoInputDevices)
            {
                if (item.DevicePath == cameraPath)
                {
                    Console.WriteLine($"To update device, device name:" + item.Name + ", path:" + item.DevicePath);
                    camera.VideoCaptureDevice = item;
                    break;
                }
            }
        }

        /// <summary>
        /// 增加摄像头亮度一步 
        /// </summary>
        public void BrightnessPlus()
        {
            // The step value itself is passed to the device, and CurrentBrightness moves by the
            // same amount without clamping to MinBrightness or MaxBrightness. With a step of 6 and
            // a current value of 0 it becomes 6; while DefaultStepBrightness is 0 it does not
            // change.
            this.Camera.SetVideoProcAmpParameter(DirectShowLib.VideoProcAmpProperty.Brightness, DefaultStepBrightness);
            // Any manual step marks the snapshot parameters as not using automatic brightness;
            // BrightnessAuto sets the flag back.
            this.PictureFrameParatmeters.AutoBrightness = false;
            CurrentBrightness += DefaultStepBrightness;
        }
        /// <summary>
        /// 降低摄像头亮度一步
        /// </summary>
        public void BrightnessMinus()
        {
            // Mirrors BrightnessPlus with the negated step.
            this.Camera.SetVideoProcAmpParameter(DirectShowLib.VideoProcAmpProperty.Brightness, -1 * DefaultStepBrightness);
            this.PictureFrameParatmeters.AutoBrightness = false;
            CurrentBrightness -= DefaultStepBrightness;
        }
        /// <summary>
        /// 亮度自动化
        /// </summary>
        public void BrightnessAuto()
        {
            this.Camera.SetAutoVideoProcAmpParameter(DirectShowLib.VideoProcAmpProperty.Brightness);
            this.PictureFrameParatmeters.AutoBrightness = true;
            // Restores the device default recorded at preview start instead of reading the current
            // automatic value.
            this.CurrentBrightness = _originalBirghtness;
        }
        #endregion

        #region 控制方法
        /// <summary>
        /// 连接Presenter
        /// </summary>
        public void ConnectToPresenter()
        {
            this.camera?.ConnectToPresenter();
            // IsFreeze is true only from LooseConnectToPresenter until the next ConnectToPresenter
            // or StartPreview.
            this.IsFreeze = false;
        }
        /// <summary>
        /// 松开Presenter
        /// </summary>
        public void LooseConnectToPresenter()
        {
            this.camera?.LooseConnectToPresenter();
            this.IsFreeze = true;
        }

        public void FlipHorizontal(bool on)
        {
            //横向翻转摄像头图像
            if (FlipOn == on) return;
            FlipOn = on;
            // Example: starting unflipped, FlipHorizontal(true) turns ScaleX from 1 to -1 and
            // FlipHorizontal(false) turns it back to 1; calling true twice changes nothing the
            // second time.
            _scaleTransform.ScaleX *= -1;
            _currentScaleX = _scaleTransform.ScaleX;
            // A LayoutTransform is applied before layout, unlike a RenderTransform, so the
            // mirrored element is measured and arranged in its flipped form.
            camera.LayoutTransform = _scaleTransform;
        }

        public void LockFocus()
        {
            // Holds focus at its current value until SetToAutoFocus, or the SetAuto call made by
            // the next StartPreview, returns it to automatic.
            this.camera.LockCurrentCameraControlParameterValue(DirectShowLib.CameraControlProperty.Focus);
        }

        public void SetToAutoFocus()
        {
            this.camera.SetAutoCameraControlParameter(DirectShowLib.CameraControlProperty.Focus);
        }
        #endregion
    }
}
