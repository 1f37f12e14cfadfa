using System;
using log4net;

namespace VideoShow2.Services.Logger
{
    /// <summary>
    /// 日志帮助类，配置来自 App.config 的 log4net 节（记录器 logerror）
    /// </summary>
    public class LogHelper
    {
        public static readonly ILog logError;

        /// <summary>
        /// Configure reads the log4net section from the application config once, before logError is
        /// first used.
        /// </summary>
        static LogHelper()
        {
            log4net.Config.XmlConfigurator.Configure();
            logError = LogManager.GetLogger("logerror");
        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        public static void Error(string info, Exception ex)
        {
            // Skips the call when the logerror logger's level excludes Error.
            if (logError.IsErrorEnabled)
            {
                logError.Error(info, ex);
            }
        }
    }
}
