/*
 * Checks the display path by asking the Desktop Window Manager whether desktop composition is
 * enabled: enabled gives WorkingWell, disabled gives Exceptional.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using VideoShow.lang;

namespace VideoShow.check
{
    public class DisplayDriverOnlineCheckItem : CheckItem
    {
        /// <summary>
        /// With PreserveSig = false the interop layer returns the out value as bool and turns a
        /// failing HRESULT into an exception, which CheckItemStatus reports as Exceptional.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        public static extern bool DwmIsCompositionEnabled();

        public DisplayDriverOnlineCheckItem()
        {
            // Resources are read at construction, so an Application holding these keys must exist.
            Name = LanguageCommon.getLanguage("Lang.EnvironmentCheck.DisplayDriver");
            CurrentNoticeText = LanguageCommon.getLanguage("Lang.EnvironmentCheck.DisplayDriver.NotStartNotice");
            Icon = Application.Current.FindResource("Gemotry.EnvironmentCheck.DisplayDriver") as Geometry;
            InnerBriviroEventId = "EnviromentCheck_DisplayDriver";
        }

        /// <summary>
        /// 检查显示驱动是否在线
        /// </summary>
        /// <returns></returns>
        protected override CheckingResultStatus Check()
        {
            if (!DwmIsCompositionEnabled())
            {
                return CheckingResultStatus.Exceptional;
            }
            return CheckingResultStatus.WorkingWell;
        }

        /// <summary>
        /// 获取本次检查通知通知宣传
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected override string GetResultStatusNoticeText(CheckingResultStatus status)
        {
            // Any status other than WorkingWell gets the failure text.
            if (status != CheckingResultStatus.WorkingWell)
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.DisplayDriver.Exceptional");
            }
            else
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.DisplayDriver.WorkingWell");
            }
        }
    }
}
