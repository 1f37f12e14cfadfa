using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VideoShow2.Events;

namespace VideoShow2.Views.Userconctrl
{
    /// <summary>
    /// 录屏设置：声音来源、存储目录
    /// </summary>
    public partial class SetRecordContorl : UserControl
    {
        public SetRecordContorl()
        {
            InitializeComponent();
            // Shows the SavePath app setting as it was when the control was built.
            txtSavePath.Text = ConfigurationManager.AppSettings["SavePath"];
        }

        /// <summary>
        /// 录音设置 0仅系统声音 1仅麦克风 2系统声音和麦克风
        /// </summary>
        private void Rb_audio_Checked(object sender, RoutedEventArgs e)
        {
            // Each radio button's XAML Tag holds the audio mode as text (0, 1 or 2 as listed
            // above); Convert.ToInt32 turns it into that number.
            GlobalEvents.RaiseGlobalEvent_UpdateRecord(this, Convert.ToInt32(((RadioButton)sender).Tag));
        }

        /// <summary>
        /// 更改存储目录，写入 App.config 并刷新 appSettings
        /// </summary>
        private void Btn_change_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = txtSavePath.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The SavePath key must already exist in appSettings, because only its value
                    // is replaced here.
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    config.AppSettings.Settings["SavePath"].Value = dialog.SelectedPath;
                    config.Save(ConfigurationSaveMode.Modified);
                    // Without RefreshSection, later AppSettings reads in this process would keep
                    // returning the cached old path.
                    ConfigurationManager.RefreshSection("appSettings");
                    txtSavePath.Text = dialog.SelectedPath;
                }
            }
        }

        private void Btn_open_Click(object sender, RoutedEventArgs e)
        {
            // CreateDirectory does nothing if the folder exists. Creating it first means explorer
            // opens the configured folder even before any recording has been written to it.
            Directory.CreateDirectory(txtSavePath.Text);
            Process.Start("explorer.exe", txtSavePath.Text);
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
