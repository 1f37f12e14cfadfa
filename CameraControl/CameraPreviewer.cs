/*
 * Extends the DirectShow capture element with a snapshot of the current frame and an accessor for
 * its image element. It adds FreeResource, which closes the capture player on that player's
 * dispatcher and then forces garbage collection.
 */
using WPFMediaKit.DirectShow.Controls;

namespace CameraControl
{
    public class CameraPreviewer : VideoCaptureElement
    {
        /// <summary>
        /// 获取当前播放帧截图，用于图像处理
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CameraImage
        {
            get
            {
                // Reads the frame from the element's D3DImage at the moment of the call.
                return D3DImage.GetBitmapSource();
            }
        }

        /// <summary>
        /// 提供一种能够直接把屏幕上显示内容输出到远程端的captureRender方案
        /// </summary>
        public System.Windows.Controls.Image VideoImages => this.VideoImage;

        /// <summary>
        /// 2020-10-17 add 释放资源方法，与Mjpeg保持统一接口
        /// </summary>
        public void FreeResource()
        {
            // Runs asynchronously, so the player may still be open when this method returns.
            this.VideoCapturePlayer.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                base.VideoCapturePlayer.Close();

                // Collect, wait for finalizers, then collect again, so objects freed only by their
                // finalizers after Close are reclaimed in the second pass.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }));
        }
    }
}
