/*
 * Shows two picture sources on one drawing board: a local camera previewed through the camera
 * element, and a wireless MJPEG stream decoded frame by frame into the cameraWifi image. The
 * wireless path begins in startCamWifi, which resets zoom and pan before it starts decoding. Each
 * decoded frame is then pushed to the UI thread, mirrored if needed. On a decoder error the stream
 * is torn down and rebuilt after a delay, unless stopMjpegDecoder runs in the meantime. The local
 * path picks a supported resolution before the preview starts.
 */
using CamHelper;
using CameraControl;
using PritaZa.Media;
using PritaZa.Media.Mjpeg;
using PritaZa.Windows;
using SharpVectors.Converters;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CameraUILib
{
    /// <summary>
    /// 摄像头界面
    /// </summary>
    public partial class BoardViewSmall : BaseBoard
    {
        /// <summary>
        /// Only a default: the constructor, startCamWifi and ReStartCamWifi all overwrite it from
        /// the "videoUrl" config entry.
        /// </summary>
        public static string videoUrl = "http://192.168.15.1:8080/?action=stream";
        MjpegDecoder mjpegDecoder;
        /// <summary>
        /// While true, frames are still stored in bitmapImage but are not shown.
        /// </summary>
        public bool isLock=false;//是否是锁定线程状态,默认关闭

        public bool isJingXiang = false;//是否是镜像状态,默认关闭
        private int wifiStopCount = 0;//无线展台画面关闭次数，断线重连前据此判断等待期间是否又被关闭

        public BitmapImage bitmapImage = null;
        /// <summary>
        /// 绘制屏幕显示区域
        /// </summary>
        public BoardViewSmall()
        {
            InitializeComponent();
            base.gd_stroke = this.gd_stroke;
            base.vbox = this.vbox;
            this.zhezhao = this.zheZhao;
            base.img_eraser = this.img_eraser;

            // Hands the camera element to the shared helper so the static camera helpers can reach
            // it.
            CameraHelper.cameraElement = camera;
            videoUrl = configHelper.SelectConfig("videoUrl");
        }
        private int scannerWidth = 600;
        private int scannerHeight = 400;
        public void StartCamera(CameraInfo cameraInfo)
        {
            // 获取当前分辨率
            CamResolution camResolution = CameraHelper.GetCurrentInitResolution(cameraInfo);

            // 开启摄像头
            StartCam(cameraInfo, camResolution, true);
        }


        public void CamWifishow(bool isShow)
        {
            if (isShow)
            {
                //开启无线摄像头
                cameraWifi.Visibility = Visibility.Visible;
            }
            else
            {
                //关闭无线摄像头
                cameraWifi.Visibility = Visibility.Collapsed;
            }
        }

        public void startCamWifi()
        {
            #region 启动无线摄像头
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Reads the scale the viewbox currently applies to its content and stores it in
                // VboxScale. It is posted to the dispatcher, so it runs after this method returns.
                var mainContainer = VisualTreeHelper.GetChild(vbox, 0) as ContainerVisual;
                var transform = mainContainer.Transform as ScaleTransform;
                VboxScale = transform.ScaleX;

            }));

            // Animates any zoom back to exactly 1 before the stream starts, so the first frames
            // are not shown zoomed.
            if (!(Math.Abs(ContentScale - 1d) < double.Epsilon))
            {

                UpdateScaleWithOffset(ContentScale, 1d, null,
                    (s, v) =>
                    {
                        ContentScale = s;
                        ContentOffset = v;
                        // The transform is cloned with its current values so a modifiable copy can
                        // be edited and reassigned. Child 1 of the group is taken to be the scale
                        // transform.
                        var newTransform = vbox.RenderTransform.CloneCurrentValue() as TransformGroup;
                        var scaleTransform = newTransform.Children[1] as ScaleTransform;
                        scaleTransform.ScaleX = ContentScale;
                        scaleTransform.ScaleY = ContentScale;
                        vbox.RenderTransform = newTransform;
                    });
            }

            // Clears any pan offset as well, so the view starts unshifted.
            gd_transform.X = 0;
            gd_transform.Y = 0;

            //开启无线摄像头
            mjpegDecoder = new MjpegDecoder();
            mjpegDecoder.FrameReady += MjpegDecoder_FrameReady;
            mjpegDecoder.Error += MjpegDecoder_Error;
            // The URL is read again from config on every start, so a changed setting takes effect
            // without recreating the view.
            videoUrl = configHelper.SelectConfig("videoUrl");
            mjpegDecoder.ParseStream(new Uri(videoUrl));
            #endregion


        }

        /// <summary>
        /// Repeats only the decoder setup from startCamWifi. Zoom and pan are left as they are, so
        /// a reconnect does not disturb the user's view.
        /// </summary>
        public void ReStartCamWifi()
        {
            Console.WriteLine("重新实例化解析mjpeg流");
            //开启无线摄像头
            mjpegDecoder = new MjpegDecoder();
            mjpegDecoder.FrameReady += MjpegDecoder_FrameReady;
            mjpegDecoder.Error += MjpegDecoder_Error;
            videoUrl = configHelper.SelectConfig("videoUrl");
            mjpegDecoder.ParseStream(new Uri(videoUrl));
        }

        /// <summary>
        /// 解码获取到的图片流
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MjpegDecoder_FrameReady(object sender, FrameReadyEventArgs e)
        {
            // The last frame is kept even while locked or mirrored, so other code can read the
            // latest unmirrored picture.
            bitmapImage = e.BitmapImage;
            if (isLock == false)
            {
                if (isJingXiang == false)
                {
                    // Background priority lets input and rendering run before frame updates, so
                    // frames can queue behind UI work instead of blocking it.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        cameraWifi.Source = e.BitmapImage;
                    }, System.Windows.Threading.DispatcherPriority.Background);//优化加载速度 使用Invoke异步


                }
                else
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        cameraWifi.Source = MirrorImage(e.BitmapImage);
                    }, System.Windows.Threading.DispatcherPriority.Background);//优化加载速度 使用Invoke异步
                }

            }
        }

        public ImageSource MirrorImage(BitmapImage originalImage)
        {
 

            var transform = new TransformedBitmap();
            transform.BeginInit();
            transform.Source = originalImage;
            // A scale of -1 on X flips the image horizontally; Y is unchanged.
            transform.Transform = new ScaleTransform(-1, 1, 0.5, 0);
            transform.EndInit();

            return transform;
        }



        private async void MjpegDecoder_Error(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("无线展台画面回调错误"+e.Message);
            // Stopping first raises wifiStopCount, so the snapshot below already includes this
            // call. For example, the count goes from 3 to 4 and 4 is kept. If the user closes the
            // view during the wait, the count becomes 5 and the reconnect is skipped.
            stopMjpegDecoder();
            Console.WriteLine("连接发生错误，回收后，尝试重连");
            int stopCount = wifiStopCount;
            await Task.Delay(5000);
            if (stopCount == wifiStopCount)
            {
                ReStartCamWifi();
            }
        }

        public void stopMjpegDecoder()
        {
            // Counted even when no decoder exists, so a pending reconnect is cancelled in that
            // case too.
            wifiStopCount++;
            if (mjpegDecoder == null)
            {
                return;
            }


            mjpegDecoder.StopStream();
            // Handlers are detached so a stopped decoder can no longer update this view or trigger
            // another reconnect.
            mjpegDecoder.FrameReady -= MjpegDecoder_FrameReady;
            mjpegDecoder.Error -= MjpegDecoder_Error;
            mjpegDecoder = null;
            System.GC.Collect();
        }

        public void ChangeCameraResolution(CameraInfo cameraInfo, CamResolution resolution)
        {
            // 开启摄像头
            StartCam(cameraInfo, resolution, true);
        }


        /// <summary>
        /// 停止摄像头
        /// </summary>
        public void StopCamera()
        {
            ClearBoardData();
            camera.Stop();
        }


        /// <summary>
        /// 开启摄像头
        /// </summary>
        private void StartCam(CameraInfo cameraInfo, CamResolution res, bool resetViewport = true)
        {
            CamResolution resolution;
            if (cameraInfo != null && camera != null)
            {
                if (CameraHelper.TryGetFitestResolution(cameraInfo, res, out resolution))
                {
                    cameraInfo.CurrentResolution = resolution;
                    // Detaching before attaching keeps exactly one handler when StartCam runs
                    // repeatedly, for example on each resolution change.
                    camera.Camera.FirstVideoFrameCame-=Camera_FirstVideoFrameCame;
                    camera.Camera.FirstVideoFrameCame+=Camera_FirstVideoFrameCame;
                    camera.StartPreview(cameraInfo.DevicePath, (int)resolution.Width, (int)resolution.Height, 20);
                }                
                // Runs even if no fitting resolution was found and the preview was not started.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(1000);
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                     camera.Camera.Opacity = 1;//延时是为防止初次初始化摄像头时闪屏
                    }));
                });
     
            }
        }


        /// <summary>
        /// 获取当前摄像头抓图
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap GetCameraGrap()
        {
            System.Drawing.Bitmap bitmap;
            System.Windows.Media.Imaging.BitmapSource source;
                try
                {
                    // Captures a scannerWidth by scannerHeight area centered in can_main. For a
                    // 1000×800 canvas the origin is (200, 200). Both sizes are multiplied by the X
                    // DPI factor.
                    source = Snapshot.Take((can_main.ActualWidth - scannerWidth) / 2, (can_main.ActualHeight - scannerHeight) / 2, scannerWidth* Dpi.System.FactorX, scannerHeight* Dpi.System.FactorX);

                    bitmap = GetBitmap(source);

            }                

                catch (System.Exception)
                {
                    bitmap = null;
                }

         
            return bitmap;
        }

        /// <summary>
        /// 视频初始化之后回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Camera_FirstVideoFrameCame(object sender, EventArgs e)
        {
            // Reads the viewbox scale again once video actually arrives, because the viewbox only
            // has its final scale after the frame size is known.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainContainer = VisualTreeHelper.GetChild(vbox, 0) as ContainerVisual;
                var transform = mainContainer.Transform as ScaleTransform;
                VboxScale = transform.ScaleX;

            }));
        }
    }
}
