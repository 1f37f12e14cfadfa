/*
 * Wireless device descriptor whose Name, cached after the first read, and DevicePath both return
 * the same fixed string; CameraHelper.GetSpecifiedResolutions matches that name to lock the size
 * to 3264x2448.
 */
using System.Windows;

namespace CamHelper
{
   public class DsDeviceWifi
    {
        private string m_Name;
        public string Name
        {
            get
            {
                if (m_Name == null)
                {
                    m_Name = GetFriendlyName();
                }

                return m_Name;
            }
        }

        public string DevicePath
        {
            get
            {
                string value = null;
                try
                {
                    value = "无线展台";
                }
                catch { }


                return value;

            }
        }

        private string GetFriendlyName()
        {
            return "无线展台";
        }
    }
}
