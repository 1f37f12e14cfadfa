/*
 * Extends the MJPEG element with the same snapshot and image accessors as CameraPreviewer, and
 * adds a plain Visibility auto-property of its own.
 */
using PritaZa.Media.Mjpeg;

namespace CameraControl
{
    public class MjpegPreviewer : MjpegElement
    {
        /// <summary>
        /// 获取当前播放帧截图，用于图像处理
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CameraImage
        {
            get
            {
                // Reads the frame from the base element at the moment of the call.
                return GetBitmapSource();
            }
        }

        /// <summary>
        /// MJPEG解码器接口，封装原生API后，需要一个参数来接入UI界面以使用原生事件
        /// </summary>
        public System.Windows.Visibility Visibility { get; set; }

        /// <summary>
        /// 提供一种能够直接把屏幕上显示内容输出到远程端的captureRender方案
        /// </summary>
        public System.Windows.Controls.Image VideoImages => this.VideoImage;
    }
}
