using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VideoShow2.Events;
using VideoShow2.Models;

namespace VideoShow2.Views.Userconctrl
{
    /// <summary>
    /// 录屏结束后：保存、删除、打开所在文件夹
    /// </summary>
    public partial class SaveRecord : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first because the handlers below use the named XAML
        /// elements it connects.
        /// </summary>
        public SaveRecord()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reloads the path every time visibility flips, so the box shows the file from the
            // latest recording rather than the one present at construction.
            txtPath.Text = StaticShareDatas.CurrenSavePath;
        }

        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void Btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // A file that no longer exists is skipped without error; the panel is hidden in both
            // cases.
            if (File.Exists(StaticShareDatas.CurrenSavePath))
            {
                File.Delete(StaticShareDatas.CurrenSavePath);
            }
            this.Visibility = Visibility.Hidden;
        }

        private void Btn_open_Click(object sender, RoutedEventArgs e)
        {
            // Opens the folder that holds the recording, not the file itself.
            Process.Start("explorer.exe", Path.GetDirectoryName(StaticShareDatas.CurrenSavePath));
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            GlobalEvents.RaiseGlobalEvent_Fankui(this, "RecordExit");
        }
    }
}
