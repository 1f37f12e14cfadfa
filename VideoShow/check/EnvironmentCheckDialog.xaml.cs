/*
 * Dialog that runs the environment checks and binds to itself. Each time it loads it refills
 * CheckItems with four new items. The check button marks the dialog Running and runs the items one
 * after another on a pool thread, each blocking for at least a second. A continuation then sets
 * Completed and an overall notice. AllCheckItemPass is set to true before each run and cleared by
 * any Exceptional item.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VideoShow.lang;

namespace VideoShow.check
{
    /// <summary>
    ///  设备监测弹窗
    /// </summary>
    public partial class EnvironmentCheckDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 取消任务
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// 当前通知文本
        /// </summary>
        private string currentNoticeText;

        public EnvironmentCheckDialog()
        {
            InitializeComponent();
            // With the window as DataContext, XAML bindings reach CheckItems, CheckingStatus and
            // CurrentNoticeText directly.
            this.DataContext = this;
            this.Loaded += EnvironmentCheckDialog_Loaded;
            // The field already starts as NotStart, so this assignment raises no change event.
            this.CheckingStatus = CheckingStatus.NotStart;
            CheckItems = new ObservableCollection<CheckItem>();
        }

        /// <summary>
        /// 重置检查
        /// </summary>
        private void resetCheck()
        {
            // Clearing first keeps repeated loads from piling up items; new instances start with
            // their not-started notices.
            CheckItems.Clear();
            CurrentNoticeText = LanguageCommon.getLanguage("Lang.EnvironmentCheck.NotStartNotice");
            CheckItems.Add(new CameraDeviceConnnectedCheckItem());
            CheckItems.Add(new DisplayDriverOnlineCheckItem());
            CheckItems.Add(new CameraInUsingCheckItem());
            CheckItems.Add(new SoftwareCheckItem());
        }

        /// <summary>
        /// dialog_窗口加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnvironmentCheckDialog_Loaded(object sender, RoutedEventArgs e)
        {
            resetCheck();
        }

        /// <summary>
        /// task检查状态
        /// </summary>
        private CheckingStatus checkingStatus = CheckingStatus.NotStart;

        /// <summary>
        /// 设置所有检查结果
        /// </summary>
        private bool AllCheckItemPass = false;

        /// <summary>
        /// 检查列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCheckNow_Click(object sender, RoutedEventArgs e)
        {
            // Reset before starting so a previous run's failure does not carry over.
            AllCheckItemPass = true;
            this.CheckingStatus = CheckingStatus.Running;
            //开启线程处理
            cancellationTokenSource = new CancellationTokenSource();
            // The token passed to Task.Run only prevents a start if already cancelled; inside, the
            // loop polls the same source. ContinueWith runs endCheckTask after the task ends in
            // any state, on a pool thread.
            Task.Run(beginCheckTask, cancellationTokenSource.Token).ContinueWith(endCheckTask);
        }

        /// <summary>
        /// 完成检查
        /// </summary>
        /// <param name="task"></param>
        private void endCheckTask(Task task)
        {
            // Because beginCheckTask absorbs every other exception, only a cancelled run skips
            // this update, leaving the dialog in Running.
            if (!task.IsCanceled && task.Exception == null)
            {
                this.CheckingStatus = CheckingStatus.Completed;
                CurrentNoticeText = AllCheckItemPass == true ? LanguageCommon.getLanguage("Lang.EnvironmentCheck.WorkingWellNotice") : LanguageCommon.getLanguage("Lang.EnvironmentCheck.ExceptionalMainNotice");
            }
        }

        /// <summary>
        /// task检查状态
        /// </summary>
        private void beginCheckTask()
        {
            try
            {
                var index = 0;
                // Items run strictly in order; cancellation is checked between items, never during
                // one.
                while (!cancellationTokenSource.IsCancellationRequested && index < CheckItems.Count)
                {
                    var checkPass = CheckItems[index].CheckItemStatus();
                    // Only Exceptional clears the flag; any other result counts as a pass.
                    if (checkPass == CheckingResultStatus.Exceptional)
                    {
                        AllCheckItemPass = false;
                    }
                    index++;
                }
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    // Throwing with the token given to Task.Run marks the task Canceled rather
                    // than Faulted.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                // Caught first so cancellation escapes; the handler below absorbs every other
                // exception, so the task still completes normally.
                throw;
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// 关闭Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        ///  所有检查项
        /// </summary>
        public ObservableCollection<CheckItem> CheckItems
        {
            get;
            private set;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        ///  检查状态
        /// </summary>
        public CheckingStatus CheckingStatus
        {
            get { return checkingStatus; }
            set
            {
                // Raises the change event only when the value actually changes.
                if (checkingStatus != value)
                {
                    checkingStatus = value;
                    OnPropertyChanged("CheckingStatus");
                }
            }
        }

        public string CurrentNoticeText
        {
            get
            {
                return currentNoticeText;
            }
            set
            {
                if (currentNoticeText != value)
                {
                    currentNoticeText = value;
                    OnPropertyChanged("CurrentNoticeText");
                }
            }
        }
    }
}
