/*
 * Looks up localized text in the first merged application dictionary whose source path contains
 * lan; a missing key, or no such dictionary, returns a fixed fallback string.
 */
using System.Windows;
using System.Windows.Threading;

namespace VideoShow.lang
{
    /// <summary>
    ///  国际化语言
    /// </summary>
    public class LanguageCommon
    {
        /// <summary>
        /// 获取语言内容
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string getLanguage(string key)
        {
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                // Only the first matching dictionary is searched, so any later one is never
                // consulted.
                if (dictionary.Source != null && dictionary.Source.OriginalString.Contains("lan") == true)
                {
                    if (dictionary[key] == null)
                    {
                        return "语音异常";
                    }
                    return dictionary[key].ToString();
                }
            }
            return "语音异常";
        }
    }
}
