/*
 * Base class for one environment check shown in a bound list. CheckItemStatus drives each run: it
 * shows a checking notice and sets Running, calls the subclass's Check, pads the run to at least
 * one second so the UI animation is visible, and stores the result. It then sets Completed and
 * asks the subclass for the notice matching the result. Properties raise PropertyChanged for
 * binding; subclasses fill Name, Icon, the initial notice and InnerBriviroEventId in their
 * constructors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Media;
using VideoShow.lang;

namespace VideoShow.check
{
    /// <summary>
    /// 设备检查项
    /// </summary>
    public abstract class CheckItem : INotifyPropertyChanged
    {
        /// <summary>
        ///  检查状态
        /// </summary>
        private CheckingStatus _checkingStatus;

        /// <summary>
        ///  检查结果状态
        /// </summary>
        private CheckingResultStatus _resultStatus;

        /// <summary>
        ///  当前通知文本
        /// </summary>
        private string _currentNoticeText;

        /// <summary>
        ///  检查项名称
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        ///  检查项状态
        /// </summary>
        public CheckingStatus CheckingStatus
        {
            get
            {
                return _checkingStatus;
            }
            set
            {
                if (_checkingStatus != value)
                {
                    _checkingStatus = value;
                    OnPropertyChanged("CheckingStatus");
                }
            }
        }

        /// <summary>
        ///  检查项结果状态
        /// </summary>
        public CheckingResultStatus ResultStatus
        {
            get
            {
                return _resultStatus;
            }
            set
            {
                // Unlike the other properties this setter notifies even for an unchanged value, so
                // bindings refresh on each run.
                _resultStatus = value;
                OnPropertyChanged("ResultStatus");
            }
        }

        /// <summary>
        ///  检查项状态文本
        /// </summary>
        public string CurrentNoticeText
        {
            get
            {
                return _currentNoticeText;
            }
            set
            {
                if (_currentNoticeText != value)
                {
                    _currentNoticeText = value;
                    OnPropertyChanged("CurrentNoticeText");
                }
            }
        }

        /// <summary>
        ///  检查项Icon
        /// </summary>
        public Geometry Icon
        {
            get;
            protected set;
        }

        protected string GetInnerBriviroEventId()
        {
            // Null, empty or whitespace ids all throw, so each subclass constructor has to set
            // one.
            if (string.IsNullOrWhiteSpace(InnerBriviroEventId))
            {
                throw new InvalidOperationException("Field InnerBriviroEventId must be initialized in constructor function");
            }
            return InnerBriviroEventId;
        }

        /// <summary>
        ///  应用程序内的事件Id
        /// </summary>
        protected string InnerBriviroEventId;

        /// <summary>
        /// 开始检查然后返回检查结果
        /// </summary>
        /// <returns></returns>
        public CheckingResultStatus CheckItemStatus()
        {
            // Runs on the calling thread and blocks it for at least one second; the dialog calls
            // it from a worker task.
            var stopWatch = new Stopwatch();
            CurrentNoticeText = LanguageCommon.getLanguage("Lang.EnvironmentCheck.ItemChecking");
            this.CheckingStatus = CheckingStatus.Running;
            try
            {
                stopWatch.Start();

                // 进行环境设备检查 
                var checkResult = Check();
                stopWatch.Stop();
                // 小于1s等待1s让用动画展示结果
                if (stopWatch.ElapsedMilliseconds < 1000)
                {
                    // Example: a check taking 300 ms sleeps 700 ms more; one taking 1500 ms adds
                    // no delay.
                    Thread.Sleep((int)(1000 - stopWatch.ElapsedMilliseconds));
                }
                ResultStatus = checkResult;
            }
            catch (Exception exception)
            {
                // An exception from Check skips the delay and reports Exceptional.
                ResultStatus = CheckingResultStatus.Exceptional;
            }
            // Reached on success and failure alike, so every run ends Completed with a matching
            // notice.
            this.CheckingStatus = CheckingStatus.Completed;
            CurrentNoticeText = GetResultStatusNoticeText(ResultStatus);
            return ResultStatus;
        }

        /// <summary>
        /// 检查的抽象方法必须实现
        /// </summary>
        protected abstract CheckingResultStatus Check();

        /// <summary>
        /// 获取检查通知文本的方法必须实现
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected abstract string GetResultStatusNoticeText(CheckingResultStatus status);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Copying to a local means a handler removed on another thread between the test and
            // the call cannot cause a null invocation.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}, {2}:{3}, {4}:{5}", "Name", Name, "CheckingStatus", CheckingStatus, "ResultStatus", ResultStatus);
        }
    }
}
