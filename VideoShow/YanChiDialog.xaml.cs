/*
 * Lets the user pick a delay in seconds by pressing one of several buttons. The pick is stored in
 * Second and the dialog closes with DialogResult true; the close button leaves Second at 0.
 */
using CameraControl;
using System.Windows;
using System.Windows.Controls;
using VideoShow.controls;

namespace VideoShow
{
    /// <summary>
    /// YanChiDialog.xaml 的交互逻辑
    /// </summary>
    public partial class YanChiDialog : Window
    {
        public int Second=0;
        public YanChiDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            // The button's content must be an integer string, since int.Parse throws on anything
            // else.
            this.Second =int.Parse(btn.Content.ToString());
            this.DialogResult = true;
            Close();
        }
    }
}
