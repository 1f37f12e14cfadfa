/*
 * A countdown display that shows a number; its exit button asks the main window to stop the
 * countdown.
 */
using System.Windows;
using System.Windows.Controls;

namespace VideoShow.controls
{
    /// <summary>
    /// YanChiControl.xaml 的交互逻辑
    /// </summary>
    public partial class YanChiControl : UserControl

    {
        public YanChiControl()
        {
            InitializeComponent();
            
        }
        public void UpdateTextNum(int num)
        {
            txt_num.Text = num.ToString();
        }
        public void Clear()
        {
            // Clearing leaves the text empty rather than showing zero.
            txt_num.Text = "";
        }

        private void Btn_out_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).StopCountdown();
        }
    }
}
