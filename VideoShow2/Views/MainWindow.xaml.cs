/*
 * Hosts the program's main window, which sizes itself to the primary screen's pixel bounds, sets
 * the language, starts the luping service and the pipe server, and places the VedioRecord panel on
 * canvas1. It publishes itself through the static Instance so the pipe thread can reach it. It
 * reacts to two global events: GlobalEvent_Tuichu closes luping and the window, and
 * GlobalEvent_Fankui shows or hides the recording panels by message string. Screen-ratio values
 * computed here are copied into StaticShareDatas. Static helpers delete folders, shortcuts and jpg
 * files, and kill processes by name.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using VideoShow2.Events;
using VideoShow2.Lang;
using VideoShow2.Models;
using VideoShow2.Views.Userconctrl;
using System.Diagnostics;
using System.Configuration;
using VideoShow2.Services.LuPing;

namespace VideoShow2.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private ShareDatas shareDatas = null;

        /// <summary>
        /// Created and given Inits in the constructor, loaded in mainWin_loaded, and closed both by
        /// GlobalEvent_Tuichu and by OnClosing.
        /// </summary>
        private Services.LuPing.Luping luping = null;
        private String langTypeNormal = "zh";
        private SolidColorBrush grayBrush = new SolidColorBrush(Color.FromRgb(170, 170, 170));

        /// <summary>
        /// Created lazily. The constructor, windowStateChange and GlobalEvent_Fankui each check it
        /// for null first, so only one instance is added to canvas1.
        /// </summary>
        private VedioRecord vedioRecord;
        private SetRecordContorl setRecordContorl;
        private SaveRecord saveRecord;



        /// <summary>
        /// Set in the constructor; PipeServer reads it from its own thread.
        /// </summary>
        public static MainWindow Instance { get; private set; }


        /// <summary>
        /// Pixel width over device-independent width, rounded to the nearest 0.25; see ScreenRatio.
        /// </summary>
        double screenratio;

        int screenwidth;
        int screenheiget;
        double screenradiowidth;
        double screenradioheight;
        private int yanshipaizhaotimes = 5;

        double ResolutionRatio;


        public MainWindow(string parameter = "" )
        {
           
            try
            {
                // Runs before InitializeComponent, so a second copy of the program exits before it
                // builds any UI.
                checkIsOnline();

                InitializeComponent();
                // Makes relative file paths resolve against the executable's folder instead of the
                // folder it was launched from.
                SetBaseDirectory();


                // Only "en" selects English; any other value, including the empty string passed by
                // App, falls back to zh-CN.
                if (parameter.Equals("en"))
                {
                    LangProvider.SetLang("en"); 
                }else
                LangProvider.SetLang("zh-CN");   
                           
                

                // ScreenRatio also sets the window size, and calling it after InitializeComponent
                // means its values replace any size set in the markup.
                screenratio = ScreenRatio();
                StaticShareDatas.screenratio = screenratio;

                shareDatas = new ShareDatas();

                luping = new Services.LuPing.Luping();
                luping.Inits();
                GlobalEvents.GlobalEvent_Tuichu += GlobalEvent_Tuichu;
                GlobalEvents.GlobalEvent_Fankui += GlobalEvent_Fankui;

                // Assigned before PipeServer is created, so commands arriving on the pipe have a
                // window to act on.
                Instance = this;

                //调用界面
                if (vedioRecord == null)
                {
                    vedioRecord = new VedioRecord();

                    // Anchored 40 units from the right and 200 from the bottom of canvas1.
                    // GlobalEvent_Fankui uses 10 and 180 when it creates the panel itself.
                    Canvas.SetRight(this.vedioRecord, 40);
                    Canvas.SetBottom(this.vedioRecord, 200);

                    this.canvas1.Children.Add(this.vedioRecord);
                    vedioRecord.Visibility = Visibility.Visible;

                }

                //启动服务端
                PipeServer myPipe = new PipeServer();


            }
            catch (Exception error)
            {
                Services.Logger.LogHelper.Error("启动出错了" + error, null);
                // Rethrows after logging, so the failure still reaches the code in App that is
                // building the window.
                throw;
            }
        }
        /// <summary>
        /// 窗口缩放显示与最小化
        /// </summary>
        public void windowStateChange(String state)
    {
            // BeginInvoke queues the change on the UI thread and returns at once, which lets the
            // pipe thread call this method.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                     
            // "min" minimizes and "max" restores to Normal rather than Maximized. Any other
            // string, such as "ShowRecord", shows the VedioRecord panel and creates it first if
            // needed.
            if (state.Equals("min"))
            {
                   
                    WindowState = WindowState.Minimized;
            }
                else if (state.Equals("max"))
                {

                    WindowState = WindowState.Normal;
                }else
            {
                //调用界面
                if (vedioRecord == null)
                {
                    vedioRecord = new VedioRecord();

                              Canvas.SetRight(this.vedioRecord, 40);
                    Canvas.SetBottom(this.vedioRecord, 200);

                    this.canvas1.Children.Add(this.vedioRecord);
                    vedioRecord.Visibility = Visibility.Visible;

                }
                else
                {

                    vedioRecord.Visibility = Visibility.Visible;
                               
                }
            }

            }));
            
    }
        //删除指定文件夹和将文件夹的只读属性给取消掉
        private static void RemoveReadOnlyAttribute(string path)
        {
            // Clears the read-only flag on the folder itself and on every file in it or its
            // subfolders, so the recursive Directory.Delete that follows can remove them. Any
            // error is swallowed here.
            try
            {
                // 创建DirectoryInfo对象
                DirectoryInfo di = new DirectoryInfo(path);

                // 检查文件夹是否是只读
                if ((di.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // 去除只读属性
                    di.Attributes &= ~FileAttributes.ReadOnly;
                }

                // 递归处理文件夹中的所有文件
                foreach (FileInfo fi in di.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    // 检查文件是否是只读
                    if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        // 去除只读属性
                        fi.Attributes &= ~FileAttributes.ReadOnly;
                    }
                }
            }
            catch
            {
               
            }

           
        }
        /// <summary>
        /// A missing path only prints a message. Exceptions from Directory.Delete are not caught
        /// here and reach the caller.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                // 首先去掉文件夹的只读属性以及文件夹里面所有文件的只读属性
                RemoveReadOnlyAttribute(path);               
                // 删除文件夹内所有文件及子文件夹
                Directory.Delete(path, true);
               
            }
            else
            {
                Console.WriteLine("Directory does not exist: " + path);
            }
        }

        /// <summary>
        /// Joins shortcutName onto the current user's Start menu Programs folder.
        /// </summary>
        private static void DeleteStartupShortcut(string shortcutName)
        {
            // 获取启动文件夹的路径
            string programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);

            // 构造快捷方式的完整路径
            string shortcutPath = Path.Combine(programsPath, shortcutName);

            // 删除快捷方式
            DeleteShortcutIfExists(shortcutPath);
        }

        /// <summary>
        /// The given path is treated as a folder and removed with DeleteDirectory, and failures are
        /// only printed. Separately, a fixed .lnk file on the current user's desktop is deleted if
        /// it exists, whether or not the first path existed.
        /// </summary>
        public static void DeleteShortcutIfExists(string shortcutPath)
        {
            // 检查快捷方式是否存在
            if (Directory.Exists(shortcutPath))
            {
                try
                {
                    // 删除快捷方式
                    DeleteDirectory(shortcutPath);
                    Console.WriteLine("Deleted shortcut: " + shortcutPath);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error deleting shortcut: " + e.Message);
                }
            }
            else
            {
                Console.WriteLine("Shortcut not found: " + shortcutPath);
            }

            // 构造桌面快捷方式的路径
            string shortcutPathDk = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\视频展台.lnk";
            // 检查快捷方式是否存在
            if (System.IO.File.Exists(shortcutPathDk))
            {
                // 删除快捷方式
                System.IO.File.Delete(shortcutPathDk);

                Console.WriteLine("已成功删除桌面上的快捷方式！");
            }
            else
            {
                Console.WriteLine("未找到指定的快捷方式！");
            }
        }

        /// <summary>
        /// Deletes only the *.jpg files directly inside the folder, not those in subfolders. A
        /// missing folder is thrown and caught just below, so it is only logged. The first delete
        /// that fails stops the remaining deletes and is also only logged.
        /// </summary>
        private static void DeleteJpgFiles(string directoryPath)
        {
            try
            {
                // 检查指定路径是否存在
                if (Directory.Exists(directoryPath))
                {
                    // 获取指定路径下的所有jpg文件
                    string[] jpgFiles = Directory.GetFiles(directoryPath, "*.jpg");

                    // 遍历所有jpg文件，并删除它们
                    foreach (string file in jpgFiles)
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    throw new DirectoryNotFoundException("Directory not found: " + directoryPath);
                }
            }
            catch (Exception ex)
            {
                Services.Logger.LogHelper.Error("删除jpg错误"+ex, null);
            }
            
        }
        /// <summary>
        /// Kills every running process named VideoShow or HotKeyApp and returns true. Any exception
        /// stops the remaining kills and returns false.
        /// </summary>
        public static bool killProcess()
        {
            try
            {
                try
                {
                    System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("VideoShow");
                    System.Diagnostics.Process[] processeshotkey = System.Diagnostics.Process.GetProcessesByName("HotKeyApp");


                    // 如果找到了相同名称的进程
                    if (processes.Length > 0)
                    {
                        foreach (System.Diagnostics.Process p in processes)
                        {
                            p.Kill(); // 结束进程
                        }

                    }
                    if(processeshotkey.Length > 0)
                    {
                        foreach (System.Diagnostics.Process p in processeshotkey)
                        {
                            p.Kill(); // 结束进程
                        }

                    }

                    return true;


                }
                catch (Exception)
                {
                    return false;

                }
                
            }
            catch (Exception)
            {

                return false;
            }
            

           


        }
        /// <summary>
        /// 退出程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GlobalEvent_Tuichu(object sender, CustomEventArgs<string> e)
        {
            // Closing the window then runs OnClosing, which calls luping.Close again.
            luping.Close();
            this.Close();

        }


        /// <summary>
        /// 显示或隐藏录屏相关界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GlobalEvent_Fankui(object sender, CustomEventArgs<string> e)
        {
            // Each recognised message shows one panel, creating it on first use, and "RecordExit"
            // hides all three. Messages are compared exactly, and unknown ones do nothing.
            if (e.Message == "luxiang")
            {
                //调用界面
                if (vedioRecord == null)
                {
                    vedioRecord = new VedioRecord();

                    Canvas.SetRight(this.vedioRecord, 10);
                    Canvas.SetBottom(this.vedioRecord, 180);

                    this.canvas1.Children.Add(this.vedioRecord);
                    vedioRecord.Visibility = Visibility.Visible;

                }

                Disshowboard(this.vedioRecord);
            }

            if (e.Message == "setRecordContorl")
            {
                //调用界面
                if (setRecordContorl == null)
                {
                    setRecordContorl = new SetRecordContorl();

                    // setRecordContorl and saveRecord use the same fixed canvas position, 1240
                    // from the left and 580 from the top.
                    Canvas.SetLeft(this.setRecordContorl, 1240);
                    Canvas.SetTop(this.setRecordContorl, 580);

                    this.canvas1.Children.Add(this.setRecordContorl);
                    setRecordContorl.Visibility = Visibility.Visible;

                }

                Disshowboard(this.setRecordContorl);
            }

            if (e.Message == "saveRecord")
            {
                //调用界面
                if (saveRecord == null)
                {
                    saveRecord = new SaveRecord();

                    Canvas.SetLeft(this.saveRecord, 1240);
                    Canvas.SetTop(this.saveRecord, 580);

                    this.canvas1.Children.Add(this.saveRecord);
                    saveRecord.Visibility = Visibility.Visible;

                }

                Disshowboard(this.saveRecord);
            }

            if (e.Message == "RecordExit")
            {
                if (saveRecord != null)
                {
                    this.saveRecord.Visibility = Visibility.Hidden;
                }
                if (setRecordContorl != null)
                {
                    this.setRecordContorl.Visibility = Visibility.Hidden;
                }
          

                this.vedioRecord.Visibility = Visibility.Hidden;
            }


        }

        /// <summary>
        /// Generic only in its signature: t is cast with "as" to UserControl, made visible, and
        /// given keyboard focus.
        /// </summary>
        private void Disshowboard<T>(T t)
        {
            UserControl userControl = t as UserControl;
            userControl.Visibility = Visibility.Visible;
            userControl.Focus();
        }

        void mainWin_loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the Inits call in the constructor, once the window has loaded.
            luping.Load();
        }



         /// <summary>
         /// Divides the Screen.Bounds width by the SystemParameters width. For example, 3840 pixels
         /// over 2560 units gives 1.5, and 1920 over 1536 gives 1.25. It also updates the screen
         /// fields, which disTimer_Tick compares against.
         /// </summary>
         double ScreenRatio()
        {

                screenwidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                screenheiget = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

                // 3840 divided by the pixel width gives 1.0 on a screen 3840 pixels wide and 2.0
                // on one 1920 pixels wide.
                ResolutionRatio = 3840.0 / screenwidth;
                StaticShareDatas.ResolutionRatio = ResolutionRatio;

                // The window takes the pixel counts as its size.
                this.Height = screenheiget;
                this.Width = screenwidth;



                screenradiowidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                screenradioheight = System.Windows.SystemParameters.PrimaryScreenHeight;

                double screenXratio = screenwidth / screenradiowidth;
                // Rounds to the nearest quarter. For example, 1.3 becomes 5.2, then 5, then 1.25.
                screenXratio = Math.Round(screenXratio * 4) / 4;
                return screenXratio;
           

            
        }

        /// <summary>
        /// Recomputes the ratio when the current device-independent width differs from the one
        /// stored by the last ScreenRatio call. That call stores the new width, so each change is
        /// handled once.
        /// </summary>
        public void disTimer_Tick(object sender, EventArgs e)
        {

            if (this.screenradiowidth != System.Windows.SystemParameters.PrimaryScreenWidth)
            {
                Console.WriteLine("屏幕缩放比变化");
                this.screenratio = ScreenRatio();
            }

        }

        private DispatcherTimer disTimer;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread once a second, so disTimer_Tick can set window
        /// properties directly.
        /// </summary>
        private void CountUpInit()
        {

            disTimer = new DispatcherTimer();
            disTimer.Tick += new EventHandler(disTimer_Tick);
            disTimer.Interval = TimeSpan.FromSeconds(1);
            disTimer.Start();
        }

        /// <summary>
        /// The count includes the current process, so more than one process named VideoShow2 means
        /// another copy is running, and this one exits with code 0.
        /// </summary>
        private static void checkIsOnline()
        {
            Process[] processes = System.Diagnostics.Process.GetProcessesByName("VideoShow2");


            // 如果找到了相同名称的进程
            if (processes.Length > 1)
            {

                Environment.Exit(0);
            }
        }
        /// <summary>
        /// 设置base路径根目录
        /// </summary>
        private void SetBaseDirectory()
        {
            string baseDir = System.AppDomain.CurrentDomain.BaseDirectory;
            Directory.SetCurrentDirectory(baseDir);
        }

        /// <summary>
        /// Reads the "Lang" key from appSettings and applies it. AppSettingsReader.GetValue throws
        /// if the key is absent.
        /// </summary>
        private void  Getreader()
        {
            AppSettingsReader reader = new AppSettingsReader();
            var str = (string)reader.GetValue("Lang", typeof(string));
            LangProvider.SetLang(str);
        }

        /// <summary>
        /// Closes luping before the base handler runs. Every way of closing the window, including
        /// GlobalEvent_Tuichu, passes through here.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            //释放资源
            luping.Close();
            base.OnClosing(e);
        }
    }
}
