using CamHelper;
using System.Windows;

namespace VideoShow.game
{
    /// <summary>
    /// 画面调节：亮度、对焦
    /// </summary>
    public partial class CamAdjustment : Window
    {
        public CamAdjustment()
        {
            InitializeComponent();
        }

        private void Btn_brightness_minus_Click(object sender, RoutedEventArgs e)
        {
            // These buttons act on the shared CameraHelper.cameraElement, so they adjust whichever
            // camera it currently holds.
            CameraHelper.cameraElement.BrightnessMinus();
        }

        private void Btn_brightness_plus_Click(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.BrightnessPlus();
        }

        private void Btn_brightness_auto_Click(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.BrightnessAuto();
        }

        /// <summary>
        /// Checked fires only when the button becomes checked, so repeated clicks do not resend the
        /// command.
        /// </summary>
        private void Rad_focus_lock_Checked(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.LockFocus();
        }

        private void Rad_focus_auto_Checked(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.SetToAutoFocus();
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
