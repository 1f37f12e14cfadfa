/*
 * Reports whether the camera is occupied by comparing the shared camera element's current status
 * against one fixed code.
 */
using System.Windows;
using System.Windows.Media;
using VideoShow.lang;

namespace VideoShow.check
{
    /// <summary>
    ///  摄像头是否被占用 检查
    /// </summary>
    public class CameraInUsingCheckItem : CheckItem
    {
        /// <summary>
        ///  摄像头被占用的状态值
        /// </summary>
        private const int CameraOccupiedStatus = -2147023446;

        public CameraInUsingCheckItem()
        {
            // Name, notices and icon come from application resources, so construction needs a
            // running Application with those resources loaded.
            Name = LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraInUsing");
            CurrentNoticeText = LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraInUsing.NotStartNotice");
            Icon = Application.Current.FindResource("Gemotry.EnvironmentCheck.CameraInUsing") as Geometry;
            InnerBriviroEventId = "EnviromentCheck_CameraInUsing";
        }

        /// <summary>
        ///  是否被占用检查
        /// </summary>
        /// <returns></returns>
        protected override CheckingResultStatus Check()
        {
            // A missing element counts as WorkingWell, and the null test comes first so the status
            // is read only when an element exists; only a status that equals CameraOccupiedStatus
            // when cast to int gives Exceptional.
            if (CamHelper.CameraHelper.cameraElement == null || (int)CamHelper.CameraHelper.cameraElement.CurrentStatus != CameraOccupiedStatus)
            {
                return CheckingResultStatus.WorkingWell;
            }
            return CheckingResultStatus.Exceptional;
        }

        /// <summary>
        /// 获取本次检查通知宣传
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected override string GetResultStatusNoticeText(CheckingResultStatus status)
        {
            if (status != CheckingResultStatus.WorkingWell)
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraInUsing.Exceptional");
            }
            else
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraInUsing.WorkingWell");
            }
        }
    }
}
