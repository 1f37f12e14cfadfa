/*
 * Reads and writes appSettings entries in the application's configuration file.
 */
using System.Configuration;

namespace CamHelper
{
    public class configHelper
    {
        #region 获取配置文件信息
        /// <summary>
        /// 获取配置文件的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string SelectConfig(string key)
        {
            // A null key is looked up as the empty string, and a key that is not present returns
            // null.
            return ConfigurationManager.AppSettings[key ?? ""];
        }
        #endregion

        /// <summary>
        /// 修改AppSettings中配置的key对应的value值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void UpdateConfig(string key, string value)
        {
            // Adds the key when absent or overwrites it, saves only the changed settings to the
            // executable's config file, then refreshes the cached appSettings section so
            // SelectConfig sees the new value at once.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
