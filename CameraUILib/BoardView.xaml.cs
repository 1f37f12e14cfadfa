/*
 * Hosts a drawing board over two video sources: a local camera preview started through
 * CameraHelper, and a network MJPEG stream decoded into frames shown in cameraWifi. Camera starts
 * and resolution changes both go through StartCam. StartCam hides the preview, picks a resolution
 * and restarts it, resets any zoom when a resolution fits, then fades the preview back in. The
 * stream path runs startCamWifi, then MjpegDecoder_FrameReady for each frame. On a decoder error
 * the decoder is torn down and rebuilt after a delay, unless stopMjpegDecoder ran in the meantime,
 * which wifiStopCount tracks. GetGrapOne captures the centred scanner area of the screen for code
 * recognition.
 */
using CamHelper;
using CameraControl;
using PritaZa.Media.Mjpeg;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading.Tasks;
using PritaZa.Media;
using System.IO.Pipes;
using System.Linq.Expressions;

namespace CameraUILib
{
    /// <summary>
    /// BoardView.xaml 的交互逻辑
    /// </summary>
    public partial class BoardView : BaseBoard
    {
        /// <summary>
        /// Current stream decoder; null whenever the stream is stopped, which lets stopMjpegDecoder
        /// skip teardown when there is nothing to stop.
        /// </summary>
        private MjpegDecoder mjpegDecoder;
        /// <summary>
        /// Latest decoded stream frame, updated even while isLock freezes the displayed picture.
        /// </summary>
        public BitmapImage bitmapImage;
        /// <summary>
        /// Default stream address; the constructor and every stream start overwrite it with the
        /// videoUrl config entry.
        /// </summary>
        public static string videoUrl = "http://192.168.15.1:8080/?action=stream";
        /// <summary>
        /// When true, incoming frames are still stored in bitmapImage but cameraWifi keeps showing
        /// the last picture.
        /// </summary>
        public bool isLock = false;
        public bool isJingXiang = false;//是否镜像
        private int wifiStopCount = 0;//无线展台画面关闭次数，断线重连前据此判断等待期间是否又被关闭

        public BoardView()
        {
            // Hands the XAML-named elements to BaseBoard, whose drawing, eraser and mask logic
            // works on these base fields, so they must be assigned after InitializeComponent has
            // created them.
            InitializeComponent();
            base.gd_stroke = gd_stroke;
            base.vbox = vbox;
            base.img_eraser = img_eraser;
            this.zhezhao = this.zheZhao;
            base.zhezhaotop = this.zhezhaotop;
            base.zhezhaobottom = this.zhezhaobottom;
            base.zhezhaoleft = this.zhezhaoleft;
            base.zhezhaoright = this.zhezhaoright;
            base.zhezhaohorcenter = this.zhezhaohorcenter;
            base.zhezhaovercenter = this.zhezhaovercenter;
            CameraHelper.cameraElement = this.camera;
            videoUrl = configHelper.SelectConfig("videoUrl");
        }

        /// <summary>
        /// Scanner region size in device-independent units; GetGrapOne scales it to pixels by the
        /// screen DPI.
        /// </summary>
        private int scannerWidth = 600;//二维码扫描区域的宽
        private int scannerHeight = 400;//二维码扫描区域的高

        /// <summary>
        /// 开启摄像头，使用指定分辨率，如果没有指定分辨率，那么将使用U3设置的那个分辨率
        /// </summary>
        /// <param name="cameraInfo"></param>
        public void StartCamera(CameraInfo cameraInfo)
        {
            // CameraHelper supplies the resolution for this device, and StartCam then looks for
            // the fittest supported match before starting the preview.
            var resolution = CameraHelper.GetCurrentInitResolution(cameraInfo);
            StartCam(cameraInfo, resolution, true);
        }

        public void CamWifishow(bool isShow)
        {
            if (isShow)
            {
                cameraWifi.Visibility = Visibility.Visible;
            }
            else
            {
                cameraWifi.Visibility = Visibility.Collapsed;
            }
        }

        //开启无线展台画面
        public void startCamWifi()
        {
            // Posted to the UI thread, so VboxScale is read from the Viewbox's scale transform
            // only after this method has returned, not before the zoom reset below.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var contain = VisualTreeHelper.GetChild(vbox, 0) as ContainerVisual;
                ScaleTransform trans = contain.Transform as ScaleTransform;
                VboxScale = trans.ScaleX;
            }));
            if (ContentScale != 1.0)
            {
                // Zoom is brought back to 1 before the stream starts; the callback receives each
                // new scale and offset and writes the scale into the second child of vbox's
                // TransformGroup.
                UpdateScaleWithOffset(ContentScale, 1, null, (s, v) =>
                {
                    ContentScale = s;
                    ContentOffset = v;
                    // CloneCurrentValue gives a modifiable copy holding the current values, so the
                    // scale can be set on it even if the live group is frozen; the copy is then
                    // assigned back as a whole.
                    TransformGroup vboxTransformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
                    ScaleTransform st = vboxTransformGroup.Children[1] as ScaleTransform;
                    st.ScaleX = ContentScale;
                    st.ScaleY = ContentScale;
                    //关键语句，提交新的变换矩阵
                    vbox.RenderTransform = vboxTransformGroup;
                });
            }

            // Clears any pan offset so the stream is shown from the origin.
            gd_transform.X = 0;
            gd_transform.Y = 0;
            // A fresh decoder is built on each start, and the URL is reread from config so a
            // changed address takes effect on the next start.
            mjpegDecoder = new MjpegDecoder();
            mjpegDecoder.FrameReady += MjpegDecoder_FrameReady;
            mjpegDecoder.Error += MjpegDecoder_Error;
            videoUrl = configHelper.SelectConfig("videoUrl");
            mjpegDecoder.ParseStream(new Uri(videoUrl));
        }

        /// <summary>
        /// Reconnect path used by MjpegDecoder_Error: the same decoder setup as startCamWifi, but
        /// zoom and pan are left untouched.
        /// </summary>
        public void ReStartCamWifi()
        {
            Console.WriteLine("重新实例化解析mjpeg流");
            mjpegDecoder = new MjpegDecoder();
            mjpegDecoder.FrameReady += MjpegDecoder_FrameReady;
            mjpegDecoder.Error += MjpegDecoder_Error;
            videoUrl = configHelper.SelectConfig("videoUrl");
            mjpegDecoder.ParseStream(new Uri(videoUrl));
        }

        /// <summary>
        /// Display updates are queued on the application dispatcher at Background priority, behind
        /// input and rendering work.
        /// </summary>
        private void MjpegDecoder_FrameReady(object sender, FrameReadyEventArgs e)
        {
            bitmapImage = e.BitmapImage;
            if (!isLock)
            {
                if (!isJingXiang)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        cameraWifi.Source = e.BitmapImage;
                    }, DispatcherPriority.Background);
                }
                else
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // Mirror mode flips each frame horizontally before display; the stored
                        // bitmapImage stays unmirrored.
                        cameraWifi.Source = MirrorImage(e.BitmapImage);
                    }, DispatcherPriority.Background);
                }

            }
        }

        public ImageSource MirrorImage(BitmapImage originalImage)
        {
            // TransformedBitmap applies the -1 X scale to the pixels, producing a horizontally
            // flipped copy while the source bitmap is left as it is.
            TransformedBitmap mirroredImage = new TransformedBitmap();
            mirroredImage.BeginInit();
            mirroredImage.Source = originalImage;
            mirroredImage.Transform = new ScaleTransform(-1, 1, 0.5, 0);
            mirroredImage.EndInit();
            return mirroredImage;
        }

        /// <summary>
        /// stopMjpegDecoder bumps wifiStopCount before the snapshot below, so only a later stop
        /// invalidates the reconnect. Example: the count goes from 3 to 4 here and 4 is saved. If
        /// the stream is closed within the 5 s wait, the count reaches 5 and no restart happens;
        /// otherwise ReStartCamWifi runs.
        /// </summary>
        private async void MjpegDecoder_Error(object sender, ErrorEventArgs e)
        {
            //关闭无线展台画面，关闭并回收
            Console.WriteLine("无线展台画面回调错误" +e.Message);
            stopMjpegDecoder();
            Console.WriteLine("连接发生错误，回收后，尝试重连");
            int stopCount = wifiStopCount;
            await Task.Delay(5000);
            if (stopCount == wifiStopCount)
            {
                ReStartCamWifi();
            }
        }

        //停止无线展台解析视频
        public void stopMjpegDecoder()
        {
            // Counted even when no decoder exists, so any stop cancels a pending reconnect from
            // MjpegDecoder_Error.
            wifiStopCount++;
            if (mjpegDecoder != null)
            {
                mjpegDecoder.StopStream();
                // Handlers are detached so events from the old decoder no longer reach this view
                // or start another reconnect.
                mjpegDecoder.FrameReady -= MjpegDecoder_FrameReady;
                mjpegDecoder.Error -= MjpegDecoder_Error;
                mjpegDecoder = null;
                GC.Collect(); // 统一开启垃圾回收机制
            }
        }

        public void ChangeCameraResolution(CameraInfo cameraInfo, CamResolution resolution)
        {
            //切换分辨率意味着重新开启摄像头，参数要保持可用分辨率
            StartCam(cameraInfo, resolution, true);
        }

        public void StopCamera()
        {
            // Board data is cleared before the preview stops, in the same order as StartCam.
            ClearBoardData();
            camera.Stop();
        }

        private void StartCam(CameraInfo cameraInfo, CamResolution res, bool resetViewport = true)
        {
            // Does nothing when either the device info or the preview control is missing.
            if (cameraInfo != null && camera != null)
            {
                CamResolution resolution;
                camera.Stop();
                this.ClearBoardData();
                this.camera.Camera.Opacity = 0;//如果不同步到ui线程，会黑屏，假死等
                // When no fitting resolution is found, the preview stays stopped, but the opacity
                // is still restored below.
                if (CameraHelper.TryGetFitestResolution(cameraInfo, res, out resolution))
                {
                    cameraInfo.CurrentResolution = resolution;
                    // Removing before adding keeps exactly one subscription across repeated
                    // starts.
                    camera.Camera.FirstVideoFrameCame -= Camera_FirstVideoFrameCame;
                    camera.Camera.FirstVideoFrameCame += Camera_FirstVideoFrameCame;
                    var devicePath = cameraInfo.DevicePath;
                    this.camera.StartPreview(devicePath, resolution.Width, resolution.Height, 20, false);
                    this.camera.Camera.Width = resolution.Width;
                    this.camera.Camera.Height = resolution.Height;
                    // Resetting the viewport repeats startCamWifi's zoom-to-1 and pan clearing.
                    if (resetViewport)
                    {
                        if (ContentScale != 1.0)
                        {
                            UpdateScaleWithOffset(ContentScale, 1, null, (s, v) =>
                            {
                                ContentScale = s;
                                ContentOffset = v;
                                TransformGroup vboxTransformGroup = (vbox.RenderTransform as TransformGroup).CloneCurrentValue();
                                ScaleTransform st = vboxTransformGroup.Children[1] as ScaleTransform;
                                st.ScaleX = ContentScale;
                                st.ScaleY = ContentScale;
                                //关键语句，提交新的变换矩阵
                                vbox.RenderTransform = vboxTransformGroup;
                            });
                        }
                        gd_transform.X = 0;
                        gd_transform.Y = 0;
                    }
                }
                // The preview is faded back in one second later from a pool task, which marshals
                // the opacity change to the UI thread.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(1000);
                    await this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.camera.Camera.Opacity = 1;
                    }));
                });
            }
        }

        /// <summary>
        /// 从扫描到截图一张
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap GetGrapOne()
        {
            System.Drawing.Bitmap bitmap;
            try
            {
                // Board origin in main-window coordinates, still in device-independent units.
                Point p = can_main.TranslatePoint(new System.Windows.Point(0, 0), Application.Current.MainWindow);
                //获取屏幕缩放比例
                PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.Static | BindingFlags.NonPublic);
                PropertyInfo dpiProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic);
                // DpiX is read from a non-public SystemParameters property through reflection; if
                // it cannot be read, the exception is caught and null is returned.
                int dpiX = (int)dpiXProperty.GetValue(null, null);
                int dpi = (int)dpiProperty.GetValue(null, null);
                // Only the horizontal DPI is used, for both axes. Example: DpiX 144 gives scale
                // 1.5. With the origin at (100, 50) and can_main at 1000 by 800, the area is X =
                // (100 + 200) × 1.5 = 450 and Y = (50 + 200) × 1.5 = 375, with a size of 900 by
                // 600 pixels.
                double scaleX = dpiX / 96D;
                double scaleY = scaleX;
                double X = (p.X + (can_main.ActualWidth - this.scannerWidth) / 2) * scaleX;
                double Y = (p.Y + (can_main.ActualHeight - this.scannerHeight) / 2) * scaleY;
                double Width = this.scannerWidth * scaleX;
                double Height = this.scannerHeight * scaleY;
                //计算扫描框框的位置，将此区域截图识别
                BitmapSource bitmapSource = PritaZa.Media.Snapshot.Take(X, Y, Width, Height);
                bitmap = GetBitmap(bitmapSource);
            }
            catch (Exception e)
            {
                // Any failure in locating, scaling or capturing yields null, so callers must check
                // for it.
                bitmap = null;
            }
            return bitmap;
        }

        /// <summary>
        /// Runs once a StartCam preview delivers its first frame, updating VboxScale on the UI
        /// thread the same way startCamWifi does.
        /// </summary>
        private void Camera_FirstVideoFrameCame(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var contain = VisualTreeHelper.GetChild(vbox, 0) as ContainerVisual;
                ScaleTransform trans = contain.Transform as ScaleTransform;
                VboxScale = trans.ScaleX;
            }));
        }
    }
}
