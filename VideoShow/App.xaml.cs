/*
 * Runs the application as a single instance: a second launch brings the running copy to the front
 * and shuts itself down. On exit it kills every process named RecordScreen. Unhandled exceptions
 * from the UI dispatcher, from other threads and from unobserved tasks are appended to a log file,
 * one file per day.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace VideoShow {
    public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Process cur = Process.GetCurrentProcess();
            // Instances are matched by process name only, so a copy running under another
            // executable name is not found.
            Process[] ps = Process.GetProcessesByName(cur.ProcessName);
            if (ps.Length > 1) {
                // The first other process found is brought to the front and this copy shuts down
                // inside the loop, so base.OnStartup never runs for it.
                foreach (Process p in ps) {
                    if (p.Id == cur.Id) continue;
                    SetForegroundWindow(p.MainWindowHandle);
                    App.Current.Shutdown();
                    return;
                }
            }
            base.OnStartup(e);
        }
        protected override void OnExit(ExitEventArgs e) {
            // Kills every process with this name, including ones this instance did not start.
            Process[] ps= Process.GetProcessesByName("RecordScreen");
            foreach (Process p in ps) {
                p.Kill();
            }

            base.OnExit(e);
        }

        //捕获界面内的异常
        private void dumpLog(string err) {
            // Logs go to a dump folder under the application base directory, in a file named by
            // the current date in yyyy-MM-dd form, opened in append mode.
            string path = AppDomain.CurrentDomain.BaseDirectory + "dump/";
            DirectoryInfo dinfo = new DirectoryInfo(path);
            if (!dinfo.Exists) {
                dinfo.Create();
            }
            path += DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            using FileStream fs = new FileStream(path, FileMode.Append);
            using StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(err);
            // These explicit Close calls run before the using declarations dispose the same
            // objects at the end of the method.
            sw.Close();
            fs.Close();
        }
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            // Marking the exception handled keeps the UI running after the message and stack trace
            // are logged.
            e.Handled = true;
            string errMsg = "";
            errMsg += e.Exception.Message + "\n\n";
            errMsg += e.Exception.StackTrace;
            dumpLog(errMsg);
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            StringBuilder sb = new StringBuilder();
            // A terminating exception gets an extra fatal prefix ahead of the shared prefix; only
            // the message is logged here, not the stack trace.
            if (e.IsTerminating) {
                sb.Append("非UI线程发生致命错误");
            }
            sb.Append("非UI线程异常：");
            if (e.ExceptionObject is Exception) {
                sb.Append(((Exception)e.ExceptionObject).Message);
            }
            else {
                sb.Append(e.ExceptionObject);
            }
            dumpLog(sb.ToString());
        }

        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            string errMsg = e.Exception.Message + "\n\n" + e.Exception.StackTrace;
            dumpLog(errMsg);
            // Marks the exception observed so it does not escalate once it has been logged.
            e.SetObserved();
        }

        [DllImport("User32", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowW(string lpClassName, string LPCWSTR);

        [DllImport("User32", CharSet = CharSet.Unicode)]
        private static extern bool SetForegroundWindow(IntPtr hWnd); // 设置此窗体为活动窗体// 激活图标对应的程序
    }
}
