/*
 * Checks that a camera is attached and usable. Check first asks WPFMediaKit for physical video
 * input devices, then asks the main window on the UI thread for its cameras; only when both lists
 * are non-empty is the result WorkingWell. Any other status gets the localized failure text.
 * CheckConnectedDeviceStatus is a separate WMI probe of Plug and Play entities in one device
 * class.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Media;
using VideoShow.lang;

namespace VideoShow.check
{
    /// <summary>
    /// 摄像头设备已连接检查项
    /// </summary>
    public class CameraDeviceConnnectedCheckItem : CheckItem
    {
        /// <summary>
        /// Device class GUID used to filter Win32_PnpEntity; the {0:B} format writes it in braces
        /// inside the query.
        /// </summary>
        private readonly Guid ImageDeviceGuid = Guid.Parse("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");

        public CameraDeviceConnnectedCheckItem()
        {
            Name = LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraDisconnected");
            CurrentNoticeText = LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraDisconnected.NotStartNotice");
            Icon = Application.Current.FindResource("Gemotry.EnvironmentCheck.DeviceConnected") as Geometry;
            InnerBriviroEventId = "EnviromentCheck_CameraConnected";
        }

        /// <summary>
        /// 设备检查 
        /// </summary>
        /// <returns></returns>
        protected override CheckingResultStatus Check()
        {
            CheckingResultStatus statusFlag;
            // 检查摄像头是否已经连接
            bool isCameraAvailable = WPFMediaKit.DirectShow.Controls.MultimediaUtil.PhysicsVideoInputDevices.Length > 0;
            if (!isCameraAvailable)
            {
                statusFlag = CheckingResultStatus.Exceptional;
            }
            else
            {
                // 检查摄像头是否有视频功能
                bool hasVideo = false;
                // Check runs on the dialog's worker task, and MainWindow may only be used on the
                // UI thread, so the call is made synchronously through the Dispatcher; a failing
                // cast or call surfaces as an exception that CheckItemStatus turns into
                // Exceptional.
                Application.Current.Dispatcher.Invoke(() => { hasVideo = ((MainWindow)Application.Current.MainWindow).GetCameras().Count > 0; });
                if (hasVideo)
                {
                    statusFlag = CheckingResultStatus.WorkingWell;
                }
                else
                {
                    statusFlag = CheckingResultStatus.Exceptional;
                }
            }
            return statusFlag;
        }

        /// <summary>
        /// 通过检查状态获取本次检查的通知文本
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected override string GetResultStatusNoticeText(CheckingResultStatus status)
        {
            if (status != CheckingResultStatus.WorkingWell)
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraDisconnected.Exceptional");
            }
            else
            {
                return LanguageCommon.getLanguage("Lang.EnvironmentCheck.CameraDisconnected.WorkingWell");
            }
        }

        private CheckingResultStatus CheckConnectedDeviceStatus()
        {
            CheckingResultStatus resultFlag = CheckingResultStatus.Exceptional;
            try
            {
                var managementObjectSearcher = new ManagementObjectSearcher(String.Format("Select ClassGuid, Name, Status from Win32_PnpEntity where ClassGuid = '{0:B}'", ImageDeviceGuid));
                var managementBaseObjects = managementObjectSearcher.Get();
                foreach (var managementBaseObject in managementBaseObjects)
                {
                    // Status may be absent, so null is kept instead of calling ToString on it.
                    string statusString = managementBaseObject.GetPropertyValue("Status") == null ? null : managementBaseObject.GetPropertyValue("Status").ToString();
                    // OK, Degraded and Pred Fail, compared ignoring case, all count as usable.
                    bool isOk = !string.IsNullOrWhiteSpace(statusString) && (statusString.Equals("ok", StringComparison.InvariantCultureIgnoreCase)
                        || statusString.Equals("Degraded", StringComparison.InvariantCultureIgnoreCase) || statusString.Equals("Pred Fail", StringComparison.InvariantCultureIgnoreCase));
                    if (isOk == true)
                    {
                        // Flags are OR-ed into a result that starts as Exceptional; with no
                        // matching devices, or none usable, it stays Exceptional.
                        resultFlag |= CheckingResultStatus.WorkingWell;
                    }
                }
            }
            catch (Exception exception)
            {
                resultFlag = CheckingResultStatus.Exceptional;
            }
            return resultFlag;
        }
    }
}
