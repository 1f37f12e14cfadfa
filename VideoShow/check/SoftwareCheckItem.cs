/*
 * Software version item whose Check performs no test and always returns WorkingWell, so a run
 * shows the success text after the one-second minimum that CheckItemStatus enforces.
 */
using System.Windows;
using System.Windows.Media;
using VideoShow.lang;

namespace VideoShow.check
{
    /// <summary>
    ///  软件版本检查项
    /// </summary>
    public class SoftwareCheckItem : CheckItem
    {
        public SoftwareCheckItem()
        {
            // Name, notices and icon are looked up in application resources when the item is
            // built, which happens on every dialog load.
            Name = LanguageCommon.getLanguage("Lang.EnvironmentCheck.SoftwareVersion");
            CurrentNoticeText = LanguageCommon.getLanguage("Lang.EnvironmentCheck.SoftwareVersion.NotStartNotice");
            Icon = Application.Current.FindResource("Gemotry.EnvironmentCheck.Version") as Geometry;
            InnerBriviroEventId = "EnviromentCheck_SoftwareVersion";
        }

        /// <summary>
        /// 检查软件版本
        /// </summary>
        /// <returns></returns>
        protected override CheckingResultStatus Check()
        {
            return CheckingResultStatus.WorkingWell;
        }

        /// <summary>
        /// 获取检查的结果
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected override string GetResultStatusNoticeText(CheckingResultStatus status)
        {
            if (status != CheckingResultStatus.WorkingWell)
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.SoftwareVersion.Exceptional");
            }
            else
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.SoftwareVersion.WorkingWell");
            }
        }
    }
}
