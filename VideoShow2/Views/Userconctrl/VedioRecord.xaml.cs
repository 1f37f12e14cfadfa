using System;
using System.Windows;
using System.Windows.Controls;
using VideoShow2.Events;

namespace VideoShow2.Views.Userconctrl
{
    /// <summary>
    /// 录屏工具条：开始、暂停、继续、停止、设置、关闭、退出
    /// </summary>
    public partial class VedioRecord : UserControl
    {
        public VedioRecord()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 录像按钮，Tag 为录像指令 0开始 1暂停 2继续 3停止
        /// </summary>
        private void Btn_record_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the command as text in XAML; the same command is sent out first, then the
            // buttons are updated.
            int code = Convert.ToInt32(((Button)sender).Tag);
            GlobalEvents.RaiseGlobalEvent_Record(this, code);

            // 按钮状态 0未录制 1录制中 2已暂停
            int state = code == 3 ? 0 : code == 1 ? 2 : 1;
            btnStart.Visibility = state == 0 ? Visibility.Visible : Visibility.Collapsed;
            btnPause.Visibility = state == 1 ? Visibility.Visible : Visibility.Collapsed;
            btnContinue.Visibility = state == 2 ? Visibility.Visible : Visibility.Collapsed;
            btnStop.IsEnabled = state != 0;
            if (code == 3)
            {
                // The save panel is requested only after the stop command has already been raised.
                GlobalEvents.RaiseGlobalEvent_Fankui(this, "saveRecord");
            }
        }

        private void Btn_set_Click(object sender, RoutedEventArgs e)
        {
            GlobalEvents.RaiseGlobalEvent_Fankui(this, "setRecordContorl");
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            GlobalEvents.RaiseGlobalEvent_Fankui(this, "RecordExit");
        }

        private void Btn_exit_Click(object sender, RoutedEventArgs e)
        {
            GlobalEvents.RaiseGlobalEvent_Tuichu(this, "");
        }
    }
}
