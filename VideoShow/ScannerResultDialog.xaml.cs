/*
 * Window that shows the text given to its constructor in the txt_res control until the user
 * presses its close button.
 */
using CameraControl;
using System.Windows;
using System.Windows.Controls;
using VideoShow.controls;

namespace VideoShow
{
    /// <summary>
    /// ScannerResultDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ScannerResultDialog : Window
    {
        public ScannerResultDialog(string txt)
        {
            InitializeComponent();
            txt_res.Text = txt;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
