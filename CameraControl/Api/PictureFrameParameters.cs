/*
 * Holds picture settings (auto brightness, auto focus, pause and usage mode) as an
 * INotifyPropertyChanged object. Each setter stores the new value only when it differs from the
 * current one, then raises PropertyChanged with that property's name, so assigning an equal value
 * raises nothing. The constructor writes the backing fields directly, so its defaults reach
 * listeners without any event. The enums give the status codes reported for an external camera and
 * the usage modes a preset can choose.
 */
using System.ComponentModel;

namespace CameraControl.Api
{
    public class PictureFrameParameters : INotifyPropertyChanged
    {
        private bool _autoBrightness;

        public bool AutoBrightness
        {
            get { return _autoBrightness; }
            set
            {
                if (_autoBrightness != value)
                {
                    _autoBrightness = value;
                    // Copying the delegate to a local first means a handler removed between the
                    // null check and the call cannot turn the call into a null invocation.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    // This return only skips notification; the new value is already stored above.
                    if (handler == null) return;
                    handler(this, new PropertyChangedEventArgs(nameof(AutoBrightness)));
                }
            }
        }

        private bool _autoFocus;

        public bool AutoFocus
        {
            get { return _autoFocus; }
            set
            {
                if (_autoFocus != value)
                {
                    _autoFocus = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler == null) return;
                    handler(this, new PropertyChangedEventArgs(nameof(AutoFocus)));
                }
            }
        }

        private bool _isPause;

        public bool IsPause
        {
            get { return _isPause; }
            set
            {
                if (_isPause != value)
                {
                    _isPause = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler == null) return;
                    handler(this, new PropertyChangedEventArgs(nameof(IsPause)));
                }
            }
        }

        /// <summary>
        /// Holds the current mode; any UsageMode value is accepted, including NoMode.
        /// </summary>
        private UsageMode _usageMode;

        public UsageMode UserUsageMode
        {
            get { return _usageMode; }
            set
            {
                if (_usageMode != value)
                {
                    _usageMode = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler == null) return;
                    handler(this, new PropertyChangedEventArgs(nameof(UserUsageMode)));
                }
            }
        }

        /// <summary>
        /// Defaults bypass the setters, so no PropertyChanged fires here. Auto focus and auto
        /// brightness start on, IsPause stays false, and the mode is PhotoMode rather than NoMode,
        /// which is the enum's zero value.
        /// </summary>
        public PictureFrameParameters()
        {
            _autoFocus = true;
            _autoBrightness = true;
            _usageMode = UsageMode.PhotoMode;
        }
        #region NotifyPropertyChanged Implementation

        /// <summary>
        /// Raised by every property setter above, only after a real change, with the changed
        /// property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// The status from external camera
    /// </summary>
    public enum CameraStatus : uint
    {
        /// <summary>
        /// Unknow problem occupied.
        /// </summary>
        Unknow = 0x000,

        /// <summary>
        /// normal status, includes: no device or no problem.
        /// </summary>
        Normal = 0x1,

        /// <summary>
        /// device occupided by other apps.
        /// </summary>
        Occupied = 0x800705AA
    }

    /// <summary>
    /// The fit image mode in preset.
    /// </summary>
    public enum UsageMode
    {
        /// <summary>
        /// mode not clearly set.
        /// </summary>
        NoMode = 0,

        /// <summary>
        /// 动态，书写某某公式，演示化学实验步骤
        /// </summary>
        DynamicMode = 1,

        /// <summary>
        /// 固定文本，阅读，习题，形体动作，教师对镜朗读，感受，练习演讲，自己的作品作品展示，演示生物实验动态过程，动物解剖观察果的生长过程，绘画的创作过程，植物观察
        /// </summary>
        TextMode = 2,

        /// <summary>
        /// 拍照片，英语拍单词发音，口型入画，描述物体，配套教材显示，化学生物物理物体显示，历史，古生物，美术教材，实物展示
        /// </summary>
        PhotoMode = 3
    }
}
