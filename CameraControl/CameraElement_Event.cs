/*
 * Handles the capture element's events and keeps the control's camera state in step with them.
 * When preview starts, independent asynchronous queries fill the brightness, zoom, pan and tilt
 * ranges and current values, which the control methods in CameraElement_Function.cs then rely on.
 * ResetCameraParameters returns all of these to zero and fresh range objects. Status and the
 * first-frame flag are updated from the error and frame events, and property changes are raised
 * through OnPropertyChanged.
 */
using DirectShowLib;
using PritaZa;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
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
        #region 属性变化通知Event

        /// <summary>
        /// 属性变化使用这个事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性变化通知方法，该方法会将PropertyChanged挨个通知一遍
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // With no subscribers this does nothing; a null name is passed through, which WPF
            // bindings treat as every property having changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Starts as a default object so readers see a non-null range before preview; the
        /// PreviewStart range query replaces the whole object.
        /// </summary>
        public WPFMediaKit.CameraControlRangeParameter PanRangeProperty { get; private set; }=new WPFMediaKit.CameraControlRangeParameter();

        public WPFMediaKit.CameraControlRangeParameter TiltRangeProperty { get; private set; }=new WPFMediaKit.CameraControlRangeParameter();

        #region reset current camera parameters
        /// <summary>
        /// 重置摄像头参数
        /// </summary>
        public void ResetCameraParameters()
        {
            // Only the zoom properties raise PropertyChanged when they change; brightness, pan and
            // tilt are zeroed silently.
            CurrentBrightness = 0;
            MaxBrightness = 0;
            MinBrightness = 0;
            DefaultStepBrightness = 0;

            CurrentZoomScale = 0;
            MaxZoomScale = 0;
            MinZoomScale = 0;

            CurrentPanValue = 0;
            CurrentTiltValue = 0;
            // New objects are created, so references read before the reset keep their old range
            // values.
            this.PanRangeProperty = new WPFMediaKit.CameraControlRangeParameter();
            this.TiltRangeProperty = new WPFMediaKit.CameraControlRangeParameter();
        }
        #endregion

        #region directshow actions.

        private void Camera_FirstVideoFrameCame(object sender, EventArgs e)
        {
            Console.WriteLine($"Camera FirstVideoFrameCame!");
            // Stop and StartPreview clear this again, so it only reflects the current preview
            // session.
            HasVideoFrame = true;
        }
        private void Camera_PlayerRenderFailed(object sender, PlayerRenderErrorEventArgs e)
        {
        }

        private void Camera_DirectshowErrorNotify(object sender, DirectshowErrorEventArgs e)
        {
            Console.WriteLine($"Directshow error notify. Device name:{e.DeviceName}, device path:{e.DevicePath}, error code:{e.ErrorCode}, error text:{e.ErrorText}");
            // Only codes 0 and 1 mark the camera Normal; any other code leaves the status as it
            // was, for example Unknow after StartPreview.
            if (e.ErrorCode == 1 || e.ErrorCode == 0)
            {
                this.CurrentStatus = CameraStatus.Normal;
            }
        }

        //在Camera控件连接Presenter之后先查询基础状态，随后在会控调用Property的时候有参数来源
        private void Camera_PreviewStart(object sender, EventArgs e)
        {
            //获取亮度参数和亮度参数表，确保他们都不为空
            Console.WriteLine($"[DirectShow] CameraPreviewStart!");
            // Each callback runs whenever its own query finishes, and none depends on another; a
            // null range leaves the earlier values in place, so after a reset brightness stays at
            // zero.
            this.camera.GetVideoProcAmpRangeParameterAsync(DirectShowLib.VideoProcAmpProperty.Brightness, x =>
            {
                if (x != null)//如果无法获取亮度属性，则控制器不可调节
                {
                    //设置一个默认的步进值等于最大值+最小值的绝对值，并刚好让步进数量小于等于20，当然，亮度最小值+1, 最大值-1才是真实的有效的亮度调整步进
                    int total = Math.Abs(x.MinValue + 1) + Math.Abs(x.MaxValue - 1);
                    DefaultStepBrightness = total <= 20 ? 1 : total / 20;
                    MinBrightness = x.MinValue;//亮度允许值最小绝对值
                    MaxBrightness = x.MaxValue;//亮度允许值最大绝对值,  大多数情况下两者绝对值并不相等
                    CurrentBrightness = x.DefaultValue;//该相机设备所支持亮度大小,但该值并不就是当前相机亮度。当前相机亮度需要通过Get Brightness获取
                    // Kept so BrightnessAuto can restore CurrentBrightness to this device default.
                    _originalBirghtness = x.DefaultValue;
                }
            });
            this.camera.GetCameraControlRangeParameterAsync(DirectShowLib.CameraControlProperty.Zoom, p =>//获取缩放参数
            {
                if (p != null)
                {
                    MaxZoomScale = p.MaxValue;
                    MinZoomScale = p.MinValue;
                    CurrentZoomScale = p.DefaultValue;
                }
            });
            // Both this callback and the range callback above assign CurrentZoomScale, so
            // whichever completes later sets the final value.
            this.camera.GetCameraControlParameterAsync(DirectShowLib.CameraControlProperty.Zoom, p =>
            {
                CurrentZoomScale = p;
            });
            //获取摇摄参数
            this.camera.GetCameraControlRangeParameterAsync(DirectShowLib.CameraControlProperty.Pan, p =>
            {
                if (p != null)
                {
                    this.PanRangeProperty = p;
                }
            });
            // Unlike the range callbacks, the current-value callbacks assign their result without
            // a null check.
            this.camera.GetCameraControlParameterAsync(DirectShowLib.CameraControlProperty.Pan, p =>
            {
                this.CurrentPanValue = p;
            });
            this.camera.GetCameraControlRangeParameterAsync(DirectShowLib.CameraControlProperty.Tilt, t =>
            {
                if (t != null)
                {
                    this.TiltRangeProperty = t;
                }
            });
            this.camera.GetCameraControlParameterAsync(DirectShowLib.CameraControlProperty.Tilt, t =>
            {
                this.CurrentTiltValue = t;
            });
        }

        private void Camera_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            Console.WriteLine("Camera_MediaFailed:" + e.Message + " ex:" + e.Exception?.Message);
            
        }

        #endregion

    }

}
