/*
 * Image enhancement popup whose radio buttons forward to MainWindow. It sets the focus mode
 * through CameraHelper.cameraElement, turns enhancement on and off, and sets the cut mode and the
 * AI histogram equalisation mode, the last two read as integers from each button's Tag.
 */
using CamHelper;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VideoShow.menu
{
    /// <summary>
    /// EnhanceMenu.xaml 的交互逻辑
    /// </summary>
    public partial class EnhanceMenu : PopupEx
    {
        /// <summary>
        /// Tracks whether enhancement is on. The on and off handlers call MainWindow only when this
        /// changes, so checking the current option again does nothing.
        /// </summary>
        private bool isTilting = false;
        private bool init = false;
        int cuttype = 0;
        public EnhanceMenu()
        {
            InitializeComponent();
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

        }

        private void Rad_focus_auto_Checked(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.SetToAutoFocus();
        }

        private void Rad_focus_lock_Checked(object sender, RoutedEventArgs e)
        {
            CameraHelper.cameraElement.LockFocus();
        }

        private void Rad_fip_normal_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Rad_fip_hight_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Tilting_do_checed(object sender, RoutedEventArgs e)
        {
            if (!isTilting)
            {
                isTilting = !isTilting;
                ((MainWindow)Application.Current.MainWindow).ImageEnhance();
            }



        }

        private void Tilting_no_Checked(object sender, RoutedEventArgs e)
        {
            if (isTilting)
            {
                isTilting = !isTilting;
                ((MainWindow)Application.Current.MainWindow).ImagenoEnhance();
            }
        }

        private void Rad_cut_Checked(object sender, RoutedEventArgs e)
        {
            var item = sender as RadioButton;

            if (item.Tag != null)
            {
                // The Tag must hold an integer string or int.Parse throws; a button without a Tag
                // is ignored.
                var index = int.Parse(item.Tag.ToString());
                ((MainWindow)Application.Current.MainWindow).SetCutMode(index);
            }
        }

        private void AiEnhance_checed(object sender, RoutedEventArgs e)
        {
            var item = sender as RadioButton;

            if (item.Tag != null)
            {
                // Same Tag rule as the cut buttons; the parsed number goes to SetAIEqualizeHist
                // unchanged.
                var mode = int.Parse(item.Tag.ToString());
                ((MainWindow)Application.Current.MainWindow).SetAIEqualizeHist(mode);
            }

        }
    }
}
