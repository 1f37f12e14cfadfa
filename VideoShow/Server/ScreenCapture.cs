/*
 * Screen capture is handed to the Windows snipping overlay: explorer.exe is started with the
 * ms-screenclip: URI, the user picks the area, and nothing is returned to the caller. Both methods
 * log and swallow any exception.
 */
using System;
using System.Diagnostics;

namespace VideoShow.Server
{
    /// <summary>
    ///  屏幕截取方法
    /// </summary>
    public class ScreenCapture
    {
        /// <summary>
        /// 截取屏幕
        /// </summary>
        public static void CaptureScreen()
        {
            try
            {
                // 使用工具方式
                CaptureScreenTool();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error capturing screen: " + ex.Message);
            }
        }

        /// <summary>
        ///  使用WINDOWS提供的工具进行截图,有弹窗
        /// </summary>
        public static void CaptureScreenTool()
        {
            try
            {
                //粗犷的方式进行激活截图程序
                Process.Start("explorer.exe", "ms-screenclip:");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error capturing screen: " + ex.Message);
            }
        }
    }
}
