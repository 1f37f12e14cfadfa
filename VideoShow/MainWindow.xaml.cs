/*
 * Runs the main window of a camera viewer: it starts a USB camera or a wireless feed on the board
 * control, shows a zoom mini-map, and saves captured frames as temporary JPEGs into the compare
 * panel. Startup first passes a USB-hub or registration check in GetUSBDevices, then loads cameras
 * in reloadCameras. USB insert and remove events are deferred one second by timers before the
 * camera list is rebuilt. Pen, zoom, rotate, undo and enhance commands go to whichever board
 * getCuurentBoard picks, and pen settings are also kept in static fields so boards added later
 * match. Language changes and window maximise are sent as single lines over a local named pipe,
 * and settings persist through ini helpers and the registry.
 */
using CamHelper;
using CameraControl;
using CameraUILib;
using PritaZa.UsbDevice;
using ZalmeVo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VideoShow.controls;
using VideoShow.menu;
using WPFMediaKit.DirectShow.Controls;

namespace VideoShow
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Pointer position inside image1 at press time, stored relative to the rectangle's current
        /// offset; set only in ManRect_MouseDown.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Set by the ManRect mouse and touch down handlers and cleared by the up handlers; the
        /// move handlers pan only while it is true.
        /// </summary>
        private bool _isDragging;

        #region catch midnum

        /// <summary>
        /// Replaced with a new instance on every CheckZhuce call.
        /// </summary>
        private ZhuceHelper zhuceHelper;

        #endregion
        /// <summary>
        /// Assigned in the constructor so static members such as RemoveImageBoareView can reach the
        /// live window; null before that point.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Cached copy of boardView.ContentScale. The click, touch and move handlers refresh it,
        /// while the ManRect down handlers read the cached value, so dragging starts only after a
        /// zoom above 1 has been recorded.
        /// </summary>
        double size = 1.0;

        /// <summary>
        /// Ticks once per second while a delayed capture counts down; see YanchiTimer_Tick.
        /// </summary>
        DispatcherTimer yanchiTimer = new DispatcherTimer();
        /// <summary>
        /// Defers the camera reload by one second after a USB insert event.
        /// </summary>
        DispatcherTimer DeviceInsertTimer = new DispatcherTimer();
        /// <summary>
        /// Defers the check for a removed camera by one second after a USB remove event.
        /// </summary>
        DispatcherTimer DeviceRemoveTimer = new DispatcherTimer();
        /// <summary>
        /// Ten-minute timer whose tick shows a message and closes the window.
        /// </summary>
        DispatcherTimer testTimer = new DispatcherTimer();
        /// <summary>
        /// Seconds left in the capture countdown; at zero or below the picture is taken.
        /// </summary>
        private int CountDownNum = 0;
        /// <summary>
        /// Starts from CameraHelper.GetLastCameraIndex and is clamped to the last list entry in
        /// reloadCameras.
        /// </summary>
        private int cameraIndex = 0;
        /// <summary>
        /// Static list shared by every window instance; it holds the main board first, then
        /// comparison boards added through AddImageBoareView, and every pen setter walks it.
        /// </summary>
        public static List<BaseBoard> BaseBoards = new List<BaseBoard>();
        /// <summary>
        /// The current pen settings are kept statically so AddImageBoareView can give new boards
        /// the same pen as the existing ones.
        /// </summary>
        private static PenMode currentPenMode = PenMode.POINTER;
        private static int currentPenWidth = 5;
        private static Color currentPenColor = (Color)ColorConverter.ConvertFromString("#E02020");

        /// <summary>
        /// Latest frame fetched by the preview timer for the zoom mini-map.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource originalBitmapSource;
        /// <summary>
        /// Created once by reloadCameras when the first camera starts; it stays null until then,
        /// which is why SmallMode uses ?. on it.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// One entry per video input device, plus a trailing wireless entry when the device check
        /// passes; rebuilt by reloadCameras.
        /// </summary>
        private List<CameraInfo> cameraInfos = new List<CameraInfo>();
        /// <summary>
        /// Null until reloadCameras or ChangeCamera picks a camera, and reset to null when that
        /// camera is unplugged.
        /// </summary>
        public CameraInfo currentCameraInfo = null;
        /// <summary>
        /// 0 saves the whole frame, 1 saves one corrected image, 2 saves every image returned by
        /// ImageCorrection.Job; set by SetCutMode.
        /// </summary>
        public int cutMode = 0;
        /// <summary>
        /// When 1, TackPicture runs each saved image through the contrast and saturation
        /// adjustment; set by SetAIEqualizeHist.
        /// </summary>
        public int equalizeHistMode = 0;

        public MainWindow()
        {
            // The whole set-up runs inside one try; any exception leaves the window partly
            // initialised and nothing is reported.
            try
            {
                InitializeComponent();
                // Instance is published only after InitializeComponent, so static callers see a
                // window whose named controls exist.
                Instance = this;
                yanchiTimer.Interval = new TimeSpan(0, 0, 1);
                yanchiTimer.Tick += YanchiTimer_Tick;

                DeviceInsertTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                DeviceInsertTimer.Tick += DeviceInsertTimer_Tick;

                DeviceRemoveTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                DeviceRemoveTimer.Tick += DeviceRemoveTimer_Tick;
                // The first decoded frame hides the "no camera" overlay and enables the bottom
                // toolbar; see Camera_FirstVideoFrameCame.
                CameraHelper.cameraElement.Camera.FirstVideoFrameCame += Camera_FirstVideoFrameCame;

                // The main board goes into the shared list first so pen settings and compare-mode
                // selection include it.
                BaseBoards.Add(boardView);
                // Both wheel zoom and touch manipulation re-evaluate the mini-map; the true
                // argument of AddHandler makes the handler run even after the board has marked the
                // event handled.
                boardView.PreviewMouseWheel += (s, e) => SmallMode(boardView.ContentScale > 1);
                boardView.AddHandler(UIElement.ManipulationDeltaEvent, new EventHandler<ManipulationDeltaEventArgs>((s, e) => SmallMode(boardView.ContentScale > 1)), true);
                testTimer.Interval = new TimeSpan(0, 10, 0);
                testTimer.Tick += TestTimer_Tick;

                // Primary screen size in device-independent units, later adjusted by the DPI
                // factor below.
                double scW = SystemParameters.PrimaryScreenWidth;
                double scH = SystemParameters.PrimaryScreenHeight;

                // Reads SystemParameters' non-public static DpiX and Dpi properties by reflection;
                // if either is absent, the cast or call throws and the constructor's catch ends
                // set-up.
                PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                int dpiX = (int)dpiXProperty.GetValue(null, null);
                int dpiY = (int)dpiYProperty.GetValue(null, null);


                // Scale is DPI over 96. At 192 DPI, scale 2 gives 2*w/2, so the size is unchanged;
                // at 288 DPI, scale 3 multiplies width and height by 1.5.
                double scale = (double)dpiX / 96;
                if (scale >= 2)
                {
                    scW = scale * scW / 2.0;
                    scH = scale * scH / 2.0;

                }
                // At 100 % scaling a screen narrower than 1280 is widened to 1280 keeping its
                // aspect ratio, e.g. 1024x768 has ratio 1.333 and becomes 1280x960.
                if (scale == 1.0)
                {
                    if (scW < 1280)
                    {
                        var db = scW / scH;
                        scW = 1280;
                        scH = scW / db;

                    }
                }

                gd_app.Width = scW;
                gd_app.Height = scH;

                // An empty or missing ini value falls back to Chinese.
                var language = CameraHelper.GetInIValue("app", "language");
                if (string.IsNullOrEmpty(language))
                {
                    language = "zh";

                }

                setLanguage(language);
                this.Closing += MainWindow_Closing;
                // Records the executable's location in the registry through WriteStatus.
                string currentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                WriteStatus("currentPath", currentPath);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Clicking the mini-map pans the zoomed board so the clicked spot lands at its centre.
        /// Example: board 1000 wide, image1 125 wide, zoom 2: rateX = 8*2 = 16; a click at x=25
        /// gives real_x 400 and gd_x = 1000 - 400 = 600, while a click at the middle (62.5) gives
        /// 1000 - 1000 = 0, no shift.
        /// </summary>
        private void image1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            size = boardView.ContentScale;

            // At zoom 1 or below the whole image is visible, so there is nothing to pan.
            if (size <= 1) return;

            Point mousePositionInImage1 = e.GetPosition(image1);
            Console.WriteLine(string.Format("鼠标在image1中的坐标{0}*{1}", mousePositionInImage1.X, mousePositionInImage1.Y));
            Console.WriteLine(string.Format("图片真实{0}*{1}", image1.ActualWidth, image1.ActualHeight));
            Console.WriteLine(string.Format("真实{0}*{1}", boardView.ActualWidth, boardView.ActualHeight));
            Console.WriteLine(string.Format("逻辑宽高{0}*{1}", boardView.Width, boardView.Height));


            // rate maps an image1 coordinate to board pixels, and multiplying by the zoom gives
            // the position on the scaled content.
            double rateX, rateY;
            double rate_x = boardView.ActualWidth / image1.ActualWidth;
            double rate_y = boardView.ActualHeight / image1.ActualHeight;

            rateX = rate_x * size;
            rateY = rate_y * size;


            double real_x = (mousePositionInImage1.X * rateX);
            double real_y = (mousePositionInImage1.Y * rateY);

            // Half the scaled content size minus the target position is the translation that puts
            // the target at the board's centre.
            double gd_x = (boardView.ActualWidth * size) / 2 - real_x;
            double gd_y = (boardView.ActualHeight * size) / 2 - real_y;
            boardView.gd_transform.X = gd_x;
            boardView.gd_transform.Y = gd_y;
            //动态调整矩形框大小

            manRect.Width = image1.ActualWidth / size;
            // The viewport rectangle's size is image1's size divided by the zoom, e.g. zoom 2 on a
            // 125-wide thumbnail gives a 62.5-wide box for the visible half.
            manRect.Height = image1.ActualHeight / size;

            // Places the rectangle from the click point minus half of its last laid-out size times
            // the zoom.
            this.RectangleTransform.X = (mousePositionInImage1.X - (manRect.ActualWidth * size) / 2);
            this.RectangleTransform.Y = (mousePositionInImage1.Y - (manRect.ActualHeight * size) / 2);

        }

        /// <summary>
        /// Starts a drag of the mini-map rectangle; does nothing unless the cached zoom is above 1.
        /// </summary>
        private void ManRect_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (size <= 1) return;
            // 开始拖动逻辑
            // 在这里开始记录起始点或设置拖动状态
            if (sender is Border rectangle)
            {
                _isDragging = true;
                // The press point is stored relative to the rectangle's current offset.
                _dragStartPoint = e.GetPosition(image1);
                _dragStartPoint.X = _dragStartPoint.X - RectangleTransform.X;
                _dragStartPoint.Y = _dragStartPoint.Y - RectangleTransform.Y;

                // Capturing the mouse keeps move and up events coming to the rectangle even when
                // the pointer leaves it.
                rectangle.CaptureMouse();

            }


        }

        /// <summary>
        /// While dragging, repeats the click-to-pan calculation from image1_MouseDown on every
        /// move, so the board and the rectangle both follow the pointer.
        /// </summary>
        private void ManRect_MouseMove(object sender, MouseEventArgs e)
        {
            if (size <= 1) return;
            if (_isDragging)
            {
                double rateX, rateY;

                // The zoom is re-read here because it may have changed since the drag began.
                size = boardView.ContentScale;
                Point mousePositionInImage1 = e.GetPosition(image1);

                Point mousePositionInImageView1 = e.GetPosition(image1);
                double rate_x = boardView.ActualWidth / image1.ActualWidth;
                double rate_y = boardView.ActualHeight / image1.ActualHeight;

                rateX = rate_x * size;
                rateY = rate_y * size;


                double real_x = (mousePositionInImage1.X * rateX);
                double real_y = (mousePositionInImage1.Y * rateY);
                double gd_x = ((boardView.ActualWidth * size) / 2) - real_x;
                double gd_y = (boardView.ActualHeight * size) / 2 - real_y;
                boardView.gd_transform.X = gd_x;
                boardView.gd_transform.Y = gd_y;

                //动态调整矩形框大小

                manRect.Width = image1.ActualWidth / size;
                manRect.Height = image1.ActualHeight / size;

                //展台移动
                RectangleTransform.X = (mousePositionInImage1.X - (manRect.ActualWidth * size) / 2);
                RectangleTransform.Y = (mousePositionInImage1.Y - (manRect.ActualHeight * size) / 2);

                Console.WriteLine(" 透明框" + RectangleTransform.X + "---" + RectangleTransform.Y);
            }



        }

        private void ManRect_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag and releases the capture taken on mouse down.
            _isDragging = false;

            if (sender is Border rectangle)
            {
                rectangle.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Touch version of image1_MouseDown; Bounds.X and Bounds.Y are the top-left of the touch
        /// contact rectangle inside image1 and take the place of the mouse point.
        /// </summary>
        private void border_TouchDown(object sender, TouchEventArgs e)
        {
            size = boardView.ContentScale;

            if (size <= 1) return;

            TouchPoint mousePositionInImage1 = e.GetTouchPoint(image1);
            Console.WriteLine(string.Format("鼠标在image1中的坐标{0}*{1}", mousePositionInImage1.Bounds.X, mousePositionInImage1.Bounds.Y));
            Console.WriteLine(string.Format("图片真实{0}*{1}", image1.ActualWidth, image1.ActualHeight));
            Console.WriteLine(string.Format("真实{0}*{1}", boardView.ActualWidth, boardView.ActualHeight));
            Console.WriteLine(string.Format("逻辑宽高{0}*{1}", boardView.Width, boardView.Height));


            double rateX, rateY;
            double rate_x = boardView.ActualWidth / image1.ActualWidth;
            double rate_y = boardView.ActualHeight / image1.ActualHeight;

            rateX = rate_x * size;
            rateY = rate_y * size;


            double real_x = (mousePositionInImage1.Bounds.X * rateX);
            double real_y = (mousePositionInImage1.Bounds.Y * rateY);

            double gd_x = (boardView.ActualWidth * size) / 2 - real_x;
            double gd_y = (boardView.ActualHeight * size) / 2 - real_y;
            boardView.gd_transform.X = gd_x;
            boardView.gd_transform.Y = gd_y;
            //动态调整矩形框大小

            manRect.Width = image1.ActualWidth / size;
            manRect.Height = image1.ActualHeight / size;

            this.RectangleTransform.X = (mousePositionInImage1.Bounds.X - (manRect.ActualWidth * size) / 2);
            this.RectangleTransform.Y = (mousePositionInImage1.Bounds.Y - (manRect.ActualHeight * size) / 2);

            Console.WriteLine(" 透明框" + RectangleTransform.X + "---" + RectangleTransform.Y);
        }

        /// <summary>
        /// Touch version of ManRect_MouseDown; it sets the drag flag without recording a start
        /// point.
        /// </summary>
        private void ManRect_TouchDown(object sender, TouchEventArgs e)
        {

            if (size <= 1) return;
            // 开始拖动逻辑
            if (sender is Border rectangle)
            {
                _isDragging = true;

                rectangle.CaptureMouse();

            }


        }

        /// <summary>
        /// Touch version of ManRect_MouseMove with the same pan arithmetic using the contact
        /// bounds.
        /// </summary>
        private void ManRect_TouchMove(object sender, TouchEventArgs e)
        {
            if (size <= 1) return;
            if (_isDragging)
            {
                double rateX, rateY;

                size = boardView.ContentScale;
                TouchPoint mousePositionInImage1 = e.GetTouchPoint(image1);

                TouchPoint mousePositionInImageView1 = e.GetTouchPoint(image1);
                double rate_x = boardView.ActualWidth / image1.ActualWidth;
                double rate_y = boardView.ActualHeight / image1.ActualHeight;

                rateX = rate_x * size;
                rateY = rate_y * size;


                double real_x = (mousePositionInImage1.Bounds.X * rateX);
                double real_y = (mousePositionInImage1.Bounds.Y * rateY);
                double gd_x = ((boardView.ActualWidth * size) / 2) - real_x;
                double gd_y = (boardView.ActualHeight * size) / 2 - real_y;
                boardView.gd_transform.X = gd_x;
                boardView.gd_transform.Y = gd_y;

                //动态调整矩形框大小

                manRect.Width = image1.ActualWidth / size;
                manRect.Height = image1.ActualHeight / size;

                //展台移动
                RectangleTransform.X = (mousePositionInImage1.Bounds.X - (manRect.ActualWidth * size) / 2);
                RectangleTransform.Y = (mousePositionInImage1.Bounds.Y - (manRect.ActualHeight * size) / 2);

                Console.WriteLine(" 透明框" + RectangleTransform.X + "---" + RectangleTransform.Y);
            }
        }

        private void ManRect_TouchUp(object sender, TouchEventArgs e)
        {
            // Ends a touch drag the same way as ManRect_MouseUp.
            _isDragging = false;

            if (sender is Border rectangle)
            {
                rectangle.ReleaseMouseCapture();
            }

        }
        /// <summary>
        /// 放大缩小控件
        /// </summary>
        /// <param name="isOpen"></param>

        public void SmallMode(bool isOpen)
        {
            // Zoom above 1 shows the mini-map and starts the 500 ms preview refresh; otherwise it
            // hides the mini-map and stops the refresh.
            if (isOpen == true)
            {
                gridimage1.Visibility = Visibility.Visible;
                dispatcherTimer?.Start();
            }
            else
            {
                gridimage1.Visibility = Visibility.Collapsed;
                dispatcherTimer?.Stop();
            }
        }



        #region catch midnum

        public void WriteStatus(string name, string value)
        {
            // Creates or opens HKCU\Software\HotKeyViewShow and stores the value as a string; any
            // registry failure is swallowed.
            try
            {
                Microsoft.Win32.RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey runKey = currentUser.CreateSubKey(@"Software\HotKeyViewShow");
                runKey.SetValue(name, value, Microsoft.Win32.RegistryValueKind.String);
                runKey.Close();
            }
            catch (Exception)
            {
            }
        }

        private static void RemoveReadOnlyAttribute(string path)
        {
            try
            {
                var dir = new System.IO.DirectoryInfo(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the folder and everything under it; a missing folder only logs, and other
        /// exceptions reach the caller.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (System.IO.Directory.Exists(path))
            {
                System.IO.Directory.Delete(path, true);
            }
            else
            {
                Console.WriteLine("Directory does not exist: " + path);
            }
        }

        /// <summary>
        /// Resolves the name against the Start Menu Programs folder, not the Startup folder.
        /// </summary>
        private static void DeleteStartupShortcut(string shortcutName)
        {
            // 获取快捷方式的完整路径
            string startupFolder = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.Programs);
            string shortcutPath = System.IO.Path.Combine(startupFolder, shortcutName);
            DeleteShortcutIfExists(shortcutPath);
        }
        /// <summary>
        /// 当存在快捷方式时 删除
        /// </summary>
        /// <param name="shortcutPath"></param>
        public static void DeleteShortcutIfExists(string shortcutPath)
        {


            // The path is tested as a folder and deleted recursively; afterwards the fixed desktop
            // shortcut name is checked and deleted as a file, whatever the first step found.
            if (System.IO.Directory.Exists(shortcutPath))
            {
                try
                {

                    DeleteDirectory(shortcutPath);
                    Console.WriteLine("Deleted shortcut: " + shortcutPath);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("Error deleting shortcut: " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("Shortcut not found: " + shortcutPath);

            }
            // 构建快捷方式的完整路径
            string shortcutPath2 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\视频展台.lnk";

            // 检查文件是否存在
            if (System.IO.File.Exists(shortcutPath2))
            {
                // 删除文件
                System.IO.File.Delete(shortcutPath2);
                Console.WriteLine("已成功删除桌面上的快捷方式！");
            }
            else
            {
                Console.WriteLine("未找到指定的快捷方式！");
            }
        }

        /// <summary>
        /// Deletes only *.jpg files directly inside the folder; a missing folder raises an
        /// exception that the catch below turns into a console message.
        /// </summary>
        private static void DeleteJpgFiles(string directoryPath)
        {

            try
            {
                if (System.IO.Directory.Exists(directoryPath))
                {
                    string[] jpgFiles = System.IO.Directory.GetFiles(directoryPath, "*.jpg");
                    foreach (string file in jpgFiles)
                    {
                        System.IO.File.Delete(file);
                    }
                }
                else
                {
                    throw new System.IO.DirectoryNotFoundException("Directory not found: " + directoryPath);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("删除jpg错误" + e);
            }
        }
        /// <summary>
        /// Kills every process named VideoShow2. Returns true when none exist or all kills succeed;
        /// the first failing Kill returns false and leaves the rest running.
        /// </summary>
        public bool killProcess()
        {
            try
            {

                System.Diagnostics.Process[] recorders = System.Diagnostics.Process.GetProcessesByName("VideoShow2");
                if (recorders.Length > 0)
                {
                    foreach (var recorder in recorders)
                    {
                        recorder.Kill();
                    }
                }

                return true;

            }
            catch (Exception)
            {
                return false;

            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Companion processes are ended as the window closes.
            killProcess();

        }


        /// <summary>
        /// Sends one line to the local named pipe "MyPipe" on a thread-pool task and returns at
        /// once; the outer catch only covers starting the task, and connection or write errors are
        /// logged inside it.
        /// </summary>
        public void pipieSend(string typeStr)
        {
            try
            {
                Task.Run(() =>
                {
                    using (var client = new NamedPipeClientStream("MyPipe"))
                    {
                        try
                        {
                            // Waits at most 500 ms for a pipe server; with no listener the message
                            // is dropped after the timeout log.
                            client.Connect(500);
                            Console.WriteLine("Connected to server. " + typeStr);

                            using (var writer = new StreamWriter(client))
                            {
                                // AutoFlush pushes the line through before the writer and pipe are
                                // disposed.
                                writer.AutoFlush = true;
                                writer.WriteLine(typeStr);
                            }
                        }
                        catch (TimeoutException)
                        {
                            Console.WriteLine("Connection attempt timed out.");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("An error occurred: " + ex.Message);
                        }
                    }
                });
            }
            catch
            {
            }

        }

        #region 语言切换按钮组件更新切换
        public void setLanguage(string lang)
        {
            // Any value other than "zh" selects English.
            bool isZh = lang == "zh";
            string packUrl;
            if (isZh)
            {
                packUrl = "/lang/lanChina.xaml";
                // The chosen language is also sent over the pipe, so the other end can follow the
                // switch.
                pipieSend("zh");
            }
            else
            {
                packUrl = "/lang/lanEnglish.xaml";
                pipieSend("en");
            }
            // Persisting the choice lets the constructor restore it on the next start.
            CameraHelper.SetInIValue("app", "language", lang);
            foreach (var path in Application.Current.Resources.MergedDictionaries)
            {
                // Only the first merged dictionary whose Source contains "lan" is swapped.
                if (path.Source != null && path.Source.OriginalString.Contains("lan"))
                {
                    {
                        // Removing and re-adding moves the dictionary to the end of the list,
                        // where its keys win over earlier dictionaries; the break is needed
                        // because changing the collection would break the ongoing foreach.
                        Application.Current.Resources.MergedDictionaries.Remove(path);

                        path.Source = new Uri(packUrl, UriKind.RelativeOrAbsolute);
                        Application.Current.Resources.MergedDictionaries.Add(path);
                        break;
                    }
                }

            }
        }

        #endregion

        #endregion








        private void TestTimer_Tick(object sender, EventArgs e)
        {

            // Stopping first keeps the timer from ticking again while the message box is open;
            // either button closes the window.
            testTimer.Stop();
            System.Windows.MessageBox.Show("试用结束", "提示", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk);

            this.Close();
        }

        void DeviceRemoveTimer_Tick(object sender, EventArgs e)
        {

            // Runs one second after a remove event; if an insert is also pending, that insert's
            // reload rebuilds the list and this pass is skipped.
            DeviceRemoveTimer.Stop();
            if (!DeviceInsertTimer.IsEnabled)
            {
                // The list holds one entry beyond the USB devices when the wireless entry is
                // present, so any other count means a device changed.
                if (this.cameraInfos.Count != MultimediaUtil.VideoInputDevices.Length + 1)
                {
                    var ls = MultimediaUtil.VideoInputDevices.Select(p => p.DevicePath).ToList();
                    var removeDev = "";
                    // Finds the first listed camera whose device path is no longer enumerated; the
                    // break is needed because the list is modified inside the loop, so only one
                    // removal is handled per tick.
                    foreach (CameraInfo cameraInfo in this.cameraInfos)
                    {
                        if (!ls.Contains(cameraInfo.DevicePath))
                        {
                            removeDev = cameraInfo.DevicePath;
                            cameraInfos.Remove(cameraInfo);
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(removeDev))
                    {
                        //设备断开
                        if (this.currentCameraInfo != null && removeDev == currentCameraInfo.DevicePath)
                        {
                            // Only loss of the active camera stops the board and reloads, which
                            // picks a new camera because the current one is now null.
                            currentCameraInfo = null;
                            this.boardView.StopCamera();
                            this.reloadCameras();
                        }
                    }
                }

            }

        }

        void DeviceInsertTimer_Tick(object sender, EventArgs e)
        {
            // One second after an insert the whole camera list is rebuilt.
            DeviceInsertTimer.Stop();
            this.reloadCameras();

        }

        public List<CameraInfo> GetCameras()
        {
            // Returns the live list, which reloadCameras clears and refills.
            return this.cameraInfos;
        }

        void YanchiTimer_Tick(object sender, EventArgs e)
        {
            // Counts down once per second: starting at 3, the ticks show 2, 1, 0, and the capture
            // happens on the third tick.
            this.CountDownNum--;
            this.countDown.UpdateTextNum(CountDownNum);
            if (this.CountDownNum <= 0)
            {
                this.StopCountdown();
                this.TackPicture();
            }

        }




        private void Camera_FirstVideoFrameCame(object sender, EventArgs e)
        {
            try
            {
                // The camera callback can arrive off the UI thread, so the UI update is posted to
                // the dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.gd_camera_none.Visibility = Visibility.Collapsed;
                    this.opt_bottom.SetnControlEnabled(true);
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Camera_FirstVideoFrameCame:" + ex.Message);
            }
        }

        private int CheckZhuce()
        {
            // Returns 0 only when the helper's Init returns the expected string, otherwise -1.
            zhuceHelper = new ZhuceHelper();
            if (zhuceHelper.Init() == "mgfuck")
            {
                return 0;
            }
            else
                return -1;
        }
        void Window_Loaded(object sender, RoutedEventArgs e)
        {


            try
            {
                // A non-zero result shows the activation dialog; only an explicit false result
                // shuts the application down, and any exception during the check shuts it down
                // too.
                var pwduse = GetUSBDevices();
                if (pwduse != 0)
                {
                    var activeDialog = new ActiveDialog();
                    activeDialog.Owner = this;
                    var res = activeDialog.ShowDialog();

                    if (res == false)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Window_Loaded:" + ex.Message);
                Application.Current.Shutdown();
                return;
            }
            // Device hooks and camera loading start only after the check above has passed.
            DeviceServiceManager.UsbDeviceUpdated.AddDeviceChangedHook(this);
            DeviceServiceManager.UsbDeviceUpdated.DeviceUpdated += UsbDeviceUpdated_DeviceUpdated;

            this.reloadCameras();
            // A saved rotation angle from an earlier run is reapplied when it parses as a number.
            var rotateString = HttpHelper.GetIniValue("rotate");
            double ros = 0.0;
            if (double.TryParse(rotateString, out ros))
            {
                Rotate(ros);
            }
            this.opt_bottom.SetPointerSelect();


        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                Hotkey.Regist(this, HotkeyModifiers.MOD_ALT | HotkeyModifiers.MOD_CONTROL | HotkeyModifiers.MOD_SHIFT, Key.M, () =>
                {
                    this.TackPicture();
                });
            }
            catch
            {
            }
            try
            {
                Hotkey.Regist(this, HotkeyModifiers.MOD_ALT | HotkeyModifiers.MOD_CONTROL | HotkeyModifiers.MOD_SHIFT, Key.O, () =>
                {
                    this.ZoomIn();
                });
            }
            catch
            {
            }

            try
            {
                Hotkey.Regist(this, HotkeyModifiers.MOD_ALT | HotkeyModifiers.MOD_CONTROL | HotkeyModifiers.MOD_SHIFT, Key.I, () =>
                {
                    this.ZoomOut();
                });
            }
            catch
            {
            }
            try
            {
                Hotkey.Regist(this, HotkeyModifiers.MOD_ALT | HotkeyModifiers.MOD_CONTROL | HotkeyModifiers.MOD_SHIFT, Key.U, () =>
                {
                    this.Rotate(90);
                });
            }
            catch
            {
            }
            try
            {
                Hotkey.Regist(this, HotkeyModifiers.MOD_ALT | HotkeyModifiers.MOD_CONTROL | HotkeyModifiers.MOD_SHIFT, Key.P, () =>
                {
                    this.Close();
                });

            }

            catch
            {
            }
        }

        /// <summary>
        /// Any USB change closes an open popup and arms the matching one-second timer, then calls
        /// MultimediaUtil.Clear.
        /// </summary>
        void UsbDeviceUpdated_DeviceUpdated(object sender, DeviceUpdatedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            if (e.UsbUpdatedType == DeviceUpdatedType.DeviceInsert)
            {
                DeviceInsertTimer.Start();
                MultimediaUtil.Clear();
            }
            if (e.UsbUpdatedType == DeviceUpdatedType.DeivceRemove)
            {

                DeviceRemoveTimer.Start();
                MultimediaUtil.Clear();

            }
        }


        /// <summary>
        /// Looks through WMI Win32_USBHub for the first DeviceID starting with the fixed prefix and
        /// compares the last four characters of the rest with a fixed value: match gives 0,
        /// mismatch -2, and no device or a remainder of four characters or fewer gives -1. Any
        /// non-zero result is replaced by CheckZhuce, so the method returns only 0 or -1.
        /// </summary>
        public int GetUSBDevices()
        {
            int res = -1;
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();
            foreach (var device in collection)
            {
                var devId = (string)device.GetPropertyValue("DeviceID");
                if (devId.StartsWith(@"USB\VID_C086&PID_3053\"))
                {
                    var sn = devId.Replace(@"USB\VID_C086&PID_3053\", "");
                    // A remainder of four characters or fewer leaves res at -1.
                    if (sn.Length > 4)
                    {
                        sn = sn.Substring(sn.Length - 4, 4);
                        if (sn == "3653")
                        {
                            res = 0;
                        }
                        else
                        {
                            res = -2;
                        }
                        Console.WriteLine("SN:" + sn);

                    }
                    // Only the first hub with the prefix is examined.
                    break;
                }
            }
            collection.Dispose();

            if (res != 0)
            {
                res = this.CheckZhuce();
            }
            return res;
        }

        //加载相机
        private void reloadCameras()
        {

            // Shows the "no camera" overlay, which the first-frame callback hides again, then
            // rebuilds the list from the current video inputs.
            this.gd_camera_none.Visibility = Visibility.Visible;
            this.cameraInfos.Clear();
            this.cameraIndex = CameraHelper.GetLastCameraIndex();
            foreach (var device in MultimediaUtil.VideoInputDevices)
            {
                this.cameraInfos.Add(new CameraInfo(device));
            }
            // A failed check empties the list, so no camera starts and no wireless entry is added.
            var pwduse = this.GetUSBDevices();
            if (pwduse != 0)
            {
                this.cameraInfos.Clear();
            }
            if (this.cameraInfos.Count > 0)
            {
                this.boardView.Visibility = Visibility.Visible;
                // A camera that is still active keeps running; a new one is chosen only when none
                // is current.
                if (this.currentCameraInfo == null)
                {
                    // The saved index is clamped, e.g. saved 3 with two cameras gives 1.
                    if (this.cameraIndex >= this.cameraInfos.Count)
                    {
                        this.cameraIndex = this.cameraInfos.Count - 1;
                    }
                    this.currentCameraInfo = this.cameraInfos[this.cameraIndex];
                    //加载相机分辨率
                    var resolutions = CameraHelper.GetSpecifiedResolutions(this.currentCameraInfo);

                    this.boardView.StartCamera(this.currentCameraInfo);
                    if (dispatcherTimer == null)//缩放预览计时器只建一个，重插相机时沿用
                    {
                        dispatcherTimer = new DispatcherTimer();


                        dispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);

                        dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                    }
                }
            }
            if (pwduse == 0)
            {
                this.cameraInfos.Add(new CameraInfo(new DsDeviceWifi()));//无线展台，列在USB摄像头之后
            }
        }

        /// <summary>
        /// Every 500 ms while zoomed, fetches the camera's current frame on the UI thread at
        /// Background priority and shows it in the mini-map.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // 从 CameraElement 获取当前帧
            try
            {
                Application.Current.Dispatcher.InvokeAsync(
           () =>
           {
               originalBitmapSource = CameraHelper.cameraElement.CurrentSnap;
               System.Windows.Media.Imaging.TransformedBitmap transformedBmp = new System.Windows.Media.Imaging.TransformedBitmap();
               transformedBmp.BeginInit();

               // Without a frame yet the update is skipped and the mini-map keeps its previous
               // image.
               if (originalBitmapSource == null)
               {
                   return;
               }

               transformedBmp.Source = originalBitmapSource;

               // Separate X and Y factors target a 128x128 result, e.g. a 1920x1080 frame gives
               // about 0.067 and 0.119.
               double scale = 128.0 / originalBitmapSource.PixelWidth;
               double scale2 = 128.0 / originalBitmapSource.PixelHeight;
               transformedBmp.Transform = new System.Windows.Media.ScaleTransform(scale, scale2);
               transformedBmp.EndInit();
               image1.Source = originalBitmapSource;
           },


              System.Windows.Threading.DispatcherPriority.Background);

            }
            catch
            {
                Console.WriteLine("获取每一帧错误");
            }



        }




        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            // Escape runs two netsh commands, one stopping the hosted wireless network and one
            // enabling the WLAN interface, then closes the window.
            if (e.Key == Key.Escape)
            {
                string command = "netsh wlan stop hostednetwork";

                cmdSend(command);

                string command2 = " netsh interface set interface WLAN admin=enable";
                cmdSend(command2);

                this.Close();
            }

        }

        /// <summary>
        /// Starts a hidden cmd.exe with redirected streams, writes the command and then "exit" to
        /// its input, and returns without waiting for the shell to finish.
        /// </summary>
        private void cmdSend(string command)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas"
            };
            using (Process process = Process.Start(startInfo))
            {
                using (StreamWriter writer = process.StandardInput)
                {
                    if (writer.BaseStream.CanWrite)
                    {
                        // Appending "& echo." makes cmd print a blank line once the command
                        // completes.
                        writer.WriteLine(command + " & echo.");
                        writer.WriteLine("exit");
                    }
                }
            }
        }

        public void SetPenMode(PenMode penMode)
        {
            // The static copy is updated before the boards so boards added later start with the
            // same mode.
            currentPenMode = penMode;
            BaseBoards.ForEach(p =>
            {
                p.SetPenMode(penMode);
            });
        }


        public void SetPenWidth(int width)
        {
            currentPenWidth = width;
            BaseBoards.ForEach(p =>
            {
                p.SetPenWidth(width);
            });
        }

        public void SetPenColor(System.Windows.Media.Color color)
        {
            currentPenColor = color;
            BaseBoards.ForEach(p =>
            {
                p.SetPenColor(color);
            });
        }

        public System.Drawing.Bitmap GetCameraGrap()
        {
            // Grabs one frame from the main board only, whatever board is selected.
            return this.boardView.GetGrapOne();
        }

        public void StartScanner()
        {
            // Scanning forces pointer mode and hides the toolbar and pen layer until StopScanner
            // restores them.
            this.opt_bottom.btn_pointer.IsChecked = true;
            this.opt_bottom.Visibility = Visibility.Hidden;
            this.boardView.SetPenShow(false);
            this.scanner.start();
        }

        public void StopScanner()
        {
            this.scanner.stop();
            this.boardView.SetPenShow(true);
            this.opt_bottom.Visibility = Visibility.Visible;
        }

        public void ScannerResult(string res)
        {
            // Only an absolute http or https URI is opened with the shell's default handler; a
            // string such as "httpfoo" passes StartsWith but fails the parse or scheme test and is
            // shown in the dialog instead.
            if (res.StartsWith("http") && Uri.TryCreate(res, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
            else
            {
                var dialog = new ScannerResultDialog(res);
                dialog.Owner = this;
                dialog.Show();
            }
        }

        private BaseBoard getCuurentBoard()
        {
            // In compare mode the first selected board in BaseBoards order is used, and null comes
            // back when none is selected; otherwise the main board is used.
            if (this.compareFullWidget.Visibility == Visibility.Visible || this.compareWidget.Visibility == Visibility.Visible)
            {
                foreach (BaseBoard board in BaseBoards)
                {
                    if (board.IsSelected)
                    {
                        return board;
                    }
                }
            }
            else
            {
                return this.boardView;
            }
            return null;
        }

        public void ClearBoardData()
        {
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.ClearBoardData();
            }
        }

        public void UnDo()
        {
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.Undo();
            }
        }

        /// <summary>
        /// Static and never reset, so every call in the process gets a larger suffix.
        /// </summary>
        private static int timeStampCount = 0;
        public string GetTimeStamp()
        {
            // 秒数后加序号：同一秒内的多张图片（及一次拍照的中间图）不会同名互相覆盖
            return Convert.ToInt64((System.DateTime.Now - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString() + "_" + (++timeStampCount);
        }

        public async void TackPictureCut(System.Windows.Media.Imaging.BitmapSource currentSnap)
        {
            // Saves the given frame to a temporary JPEG and shows it in the compare panel; a null
            // frame does nothing.
            if (currentSnap != null)
            {
                GC.Collect();
                var tempPath = System.IO.Path.GetTempPath() + "vs_" + GetTimeStamp() + ".jpg";
                ImageHelper.SaveBitmapSourceAsJpg(currentSnap, System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.compare.Visibility = Visibility.Visible;
                    this.opt_bottom.btn_compate.Tag = "1";
                    this.compare.AddImageSource(tempPath);
                }));
            }
        }
        public async void TackPicture()
        {
            BitmapSource currentSnap;
            // The wireless entry is identified by its display name, and its frame comes from the
            // board's bitmap instead of the camera element.
            if (this.currentCameraInfo?.Name == "无线展台")
            {
                currentSnap = boardView.bitmapImage;

            }
            else
            {
                currentSnap = CameraHelper.cameraElement.CurrentSnap;
            }
            if (currentSnap != null)
            {
                GC.Collect();


                // Mode 0 saves the whole frame, with the optional adjustment, as a single image.
                if (cutMode == 0)
                {
                    var tempPath = System.IO.Path.GetTempPath() + "vs_" + GetTimeStamp() + ".jpg";
                    // The adjustment uses contrast 1.4, saturation 0.6, no brightness change and
                    // no sharpening.
                    if (equalizeHistMode == 1)
                    {
                        // 设置参数
                        double contrast = 1.4;        // 对比度增加 40%
                        double saturation = 0.6;      // 饱和度降低 40%
                        double brightness = 0;
                        bool sharpen = false;


                        System.Console.WriteLine($"Before: Width={currentSnap.PixelWidth}, Height={currentSnap.PixelHeight}, Format={currentSnap.Format}");
                        // 调用 AdjustAndSharpenImageRGB32 方法
                        BitmapSource bitsource = AdjustAndSharpenImageRGB32(currentSnap, contrast, saturation, brightness, sharpen);

                        ImageHelper.SaveBitmapSourceAsJpg(bitsource, System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);
                    }
                    else
                    {
                        ImageHelper.SaveBitmapSourceAsJpg(currentSnap, System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);
                    }
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.compare.Visibility = Visibility.Visible;
                        this.opt_bottom.btn_compate.Tag = "1";
                        this.compare.AddImageSource(tempPath);
                    }));
                }



                if (cutMode == 1)
                {
                    // A quarter-size copy is written first and its path is passed to
                    // ImageCorrection.Job with the full frame.
                    var tempPathinit = System.IO.Path.GetTempPath() + "vs_" + GetTimeStamp() + ".jpg";
                    SaveScaledBitmapSource(currentSnap, tempPathinit);

                    ImageCorrection imageCorrection = new ImageCorrection();

                    var dic = imageCorrection.Job(currentSnap, cutMode, tempPathinit);
                    // When correction yields nothing, the whole frame converted to Bgr24 becomes
                    // image 0, so the 24-bit adjuster below gets three bytes per pixel.
                    if (dic == null || dic.Count < 1)
                    {
                        dic = new Dictionary<int, BitmapSource>();
                        dic.Add(0, new FormatConvertedBitmap(currentSnap, PixelFormats.Bgr24, null, 0));
                    }


                    var tempPath = System.IO.Path.GetTempPath() + "vs_" + GetTimeStamp() + ".jpg";
                    if (equalizeHistMode == 1)
                    {
                        // 设置参数
                        if (dic.Count < 1)
                        {
                            return;
                        }
                        double contrast = 1.4;        // 对比度增加 40%
                        double saturation = 0.6;      // 饱和度降低 40%
                        double brightness = 0;
                        bool sharpen = false;


                        System.Console.WriteLine($"After: Width={dic[0].PixelWidth}, Height={dic[0].PixelHeight}, Format={dic[0].Format}");
                        // 调用 AdjustAndSharpenImageRGB24 方法
                        BitmapSource bitsource = AdjustAndSharpenImageRGB24(dic[0], contrast, saturation, brightness, sharpen);

                        ImageHelper.SaveBitmapSourceAsJpg(bitsource, System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);
                    }
                    else
                    {
                        if (dic.Count < 1)
                        {
                            return;
                        }
                        ImageHelper.SaveBitmapSourceAsJpg(dic[0], System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);
                    }
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.compare.Visibility = Visibility.Visible;
                        this.opt_bottom.btn_compate.Tag = "1";
                        this.compare.AddImageSource(tempPath);
                    }));
                }

                if (cutMode == 2)
                {


                    var tempPathinit = System.IO.Path.GetTempPath() + "vs_" + GetTimeStamp() + ".jpg";
                    SaveScaledBitmapSource(currentSnap, tempPathinit);

                    ImageCorrection imageCorrection = new ImageCorrection();

                    // Each returned image is saved under its own timestamp name and added to the
                    // compare panel.
                    var mulisPicture = imageCorrection.Job(currentSnap, cutMode, tempPathinit);
                    foreach (var picture in mulisPicture)
                    {

                        var tempPath = System.IO.Path.GetTempPath() + "vs_" + GetTimeStamp() + ".jpg";
                        if (equalizeHistMode == 1)
                        {
                            // 设置参数
                            double contrast = 1.4;        // 对比度增加 40%
                            double saturation = 0.6;      // 饱和度降低 40%
                            double brightness = 0;
                            bool sharpen = false;

                            // 调用 AdjustAndSharpenImageRGB24 方法
                            BitmapSource bitsource = AdjustAndSharpenImageRGB24(mulisPicture[picture.Key], contrast, saturation, brightness, sharpen);

                            ImageHelper.SaveBitmapSourceAsJpg(bitsource, System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);
                        }
                        else
                        {
                            ImageHelper.SaveBitmapSourceAsJpg(picture.Value, System.Drawing.RotateFlipType.RotateNoneFlipNone, tempPath);
                        }

                        // tempPath is declared inside the loop, so each posted action adds its own
                        // file.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.compare.Visibility = Visibility.Visible;
                            this.opt_bottom.btn_compate.Tag = "1";
                            this.compare.AddImageSource(tempPath);
                        }));
                        // The one-second await spaces the images out and hands the UI thread back
                        // between them.
                        await Task.Delay(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a quarter-size JPEG copy, e.g. 1920x1080 becomes 480x270.
        /// </summary>
        public static void SaveScaledBitmapSource(BitmapSource originalBitmap, string outputPath)
        {
            int originalWidth = originalBitmap.PixelWidth;
            int originalHeight = originalBitmap.PixelHeight;

            int newWidth = originalWidth / 4;
            int newHeight = originalHeight / 4;

            ScaleTransform scaleTransform = new ScaleTransform
            {
                ScaleX = 0.25,
                ScaleY = 0.25
            };

            TransformedBitmap scaledBitmap = new TransformedBitmap(originalBitmap, scaleTransform);

            SaveBitmapSourceToFile(scaledBitmap, outputPath);
        }

        public static void SaveBitmapSourceToFile(BitmapSource bitmapSource, string filePath)
        {
            // FileMode.Create overwrites a file already at that path.
            BitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        }




        /// <summary>
        /// Adjust contrast, saturation, brightness, and optionally sharpen for RGB32 format images.
        /// </summary>
        /// <param name="original">Original image</param>
        /// <param name="contrastFactor">Contrast multiplier</param>
        /// <param name="saturationFactor">Saturation multiplier</param>
        /// <param name="brightnessFactor">Brightness adjustment</param>
        /// <param name="applySharpen">True to apply sharpening</param>
        /// <returns>Processed image as BitmapSource</returns>
        public static BitmapSource AdjustAndSharpenImageRGB32(
            BitmapSource original,
            double contrastFactor,
            double saturationFactor,
            double brightnessFactor,
            bool applySharpen)
        {
            // Applies optional sharpening, then saturation, contrast and brightness to a
            // 4-byte-per-pixel image, reading from a copy so the source bitmap is untouched.
            int width = original.PixelWidth;
            int height = original.PixelHeight;
            // Row size is width times whole bytes per pixel with no padding, e.g. 1920 pixels at
            // 32 bpp gives 7680 bytes.
            int stride = width * ((original.Format.BitsPerPixel + 7) / 8);  // Calculate stride for RGB32 format

            byte[] pixels = new byte[height * stride];
            byte[] adjustedPixels = new byte[height * stride];
            original.CopyPixels(pixels, stride, 0);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = (y * stride) + (x * 4);  // 4 bytes per pixel for RGB32

                    // Apply sharpening using a basic Laplacian kernel (edge pixels have no neighbours to sharpen with)
                    if (applySharpen && y > 0 && y < height - 1 && x > 0 && x < width - 1)
                    {
                        // The kernel weights sum to 1, so flat areas keep their value; it reads
                        // the original pixels, so neighbours already sharpened do not feed into
                        // later ones. Border pixels have no full neighbourhood and are copied as
                        // they are.
                        for (int i = 0; i < 3; i++)  // Apply sharpening to R, G, B channels
                        {
                            double sharpValue = -pixels[index - stride + i] - pixels[index - 4 + i] + 5 * pixels[index + i] - pixels[index + 4 + i] - pixels[index + stride + i];
                            sharpValue = Math.Max(0, Math.Min(255, sharpValue));
                            adjustedPixels[index + i] = (byte)sharpValue;
                        }
                    }
                    else
                    {
                        adjustedPixels[index] = pixels[index];
                        adjustedPixels[index + 1] = pixels[index + 1];
                        adjustedPixels[index + 2] = pixels[index + 2];
                    }
                    // The fourth byte is copied unchanged.
                    adjustedPixels[index + 3] = pixels[index + 3];  // keep alpha

                    // Saturation, Contrast, and Brightness adjustments for each channel (R, G, B)
                    double r = adjustedPixels[index];
                    double g = adjustedPixels[index + 1];
                    double b = adjustedPixels[index + 2];

                    // Compute gray value for saturation adjustment
                    double gray = (r + g + b) / 3.0;
                    // Pulls each channel toward the average of the three. Example 200,100,60: gray
                    // 120, factor 0.6 gives 168,108,84.
                    r = gray + (r - gray) * saturationFactor;
                    g = gray + (g - gray) * saturationFactor;
                    b = gray + (b - gray) * saturationFactor;

                    // Apply contrast and brightness
                    r = (r - 128) * contrastFactor + 128 + brightnessFactor * 255;
                    // Stretches around mid-grey 128 and adds brightness times 255. The example
                    // becomes 184, 100 and 66.4 with factor 1.4; brightness 0.1 would add 25.5.
                    g = (g - 128) * contrastFactor + 128 + brightnessFactor * 255;
                    b = (b - 128) * contrastFactor + 128 + brightnessFactor * 255;

                    // Clamp values between 0 and 255
                    adjustedPixels[index] = (byte)Math.Max(0, Math.Min(255, r));
                    // Clamped to 0..255 and truncated by the byte cast, so 66.4 is stored as 66.
                    adjustedPixels[index + 1] = (byte)Math.Max(0, Math.Min(255, g));
                    adjustedPixels[index + 2] = (byte)Math.Max(0, Math.Min(255, b));
                }
            }

            // The result keeps the source's size, DPI and pixel format.
            WriteableBitmap newBitmap = new WriteableBitmap(width, height, original.DpiX, original.DpiY, original.Format, null);
            newBitmap.WritePixels(new Int32Rect(0, 0, width, height), adjustedPixels, stride, 0);
            return newBitmap;
        }

        /// <summary>
        /// Adjust contrast, saturation, brightness, and optionally sharpen for RGB24 format images.
        /// </summary>
        /// <param name="original">Original image</param>
        /// <param name="contrastFactor">Contrast multiplier</param>
        /// <param name="saturationFactor">Saturation multiplier</param>
        /// <param name="brightnessFactor">Brightness adjustment</param>
        /// <param name="applySharpen">True to apply sharpening</param>
        /// <returns>Processed image as BitmapSource</returns>
        public static BitmapSource AdjustAndSharpenImageRGB24(
            BitmapSource original,
            double contrastFactor,
            double saturationFactor,
            double brightnessFactor,
            bool applySharpen)
        {
            // Same saturation, contrast and brightness steps for 3-byte pixels; there is no
            // sharpening here, so the applySharpen argument has no effect.
            int width = original.PixelWidth;
            int height = original.PixelHeight;
            Console.WriteLine(original.Format);
            int stride = width * ((original.Format.BitsPerPixel + 7) / 8);  // 计算每行的字节数

            byte[] pixels = new byte[height * stride];
            byte[] adjustedPixels = new byte[height * stride];
            original.CopyPixels(pixels, stride, 0);

            // 直接处理每个像素
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * stride + (x * 3);  // RGB24格式每个像素占3字节
                    // Skips any pixel whose three bytes would run past the buffer.
                    if (index + 2 >= adjustedPixels.Length) continue;  // 边界检查

                    // Saturation, Contrast, and Brightness adjustments for each channel (R, G, B)

                    double r = pixels[index];
                    double g = pixels[index + 1];
                    double b = pixels[index + 2];

                    // Compute gray value for saturation adjustment
                    double gray = (r + g + b) / 3.0;
                    // Every step treats the three channels alike, so the result is the same
                    // whether the bytes are stored as RGB or BGR.
                    r = gray + (r - gray) * saturationFactor;
                    g = gray + (g - gray) * saturationFactor;
                    b = gray + (b - gray) * saturationFactor;

                    // Apply contrast and brightness
                    r = (r - 128) * contrastFactor + 128 + brightnessFactor * 255;
                    g = (g - 128) * contrastFactor + 128 + brightnessFactor * 255;
                    b = (b - 128) * contrastFactor + 128 + brightnessFactor * 255;

                    // Clamp values between 0 and 255
                    adjustedPixels[index] = (byte)Math.Max(0, Math.Min(255, r));
                    adjustedPixels[index + 1] = (byte)Math.Max(0, Math.Min(255, g));
                    adjustedPixels[index + 2] = (byte)Math.Max(0, Math.Min(255, b));

                }
            }

            WriteableBitmap newBitmap = new WriteableBitmap(width, height, original.DpiX, original.DpiY, original.Format, null);
            newBitmap.WritePixels(new Int32Rect(0, 0, width, height), adjustedPixels, stride, 0);
            return newBitmap;
        }


        public void TackPicture(int second)
        {
            // Hides the toolbar, shows the countdown and starts the one-second timer;
            // YanchiTimer_Tick captures when it reaches zero.
            this.CountDownNum = second;
            this.opt_bottom.Visibility = Visibility.Hidden;
            this.countDown.Visibility = Visibility.Visible;
            this.countDown.UpdateTextNum(second);
            this.yanchiTimer.Start();
        }
        public void StopCountdown()
        {
            // Resets the countdown view and toolbar and stops the timer; it also runs after every
            // automatic capture.
            this.countDown.Clear();
            this.countDown.Visibility = Visibility.Collapsed;
            this.opt_bottom.Visibility = Visibility.Visible;
            this.yanchiTimer.Stop();
        }

        public void Rotate(double angle)
        {
            var board = this.getCuurentBoard();
            // With no board, or a null result from Rotate, nothing is saved; otherwise the result
            // is stored and Window_Loaded reapplies it on the next start.
            var res = board?.Rotate(angle);
            if (res != null)
            {
                HttpHelper.SetInIValue("rotate", res.ToString());
            }
        }

        public void ImageEnhance()
        {

            // 创建一个Stopwatch对象
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            // 开始计时
            stopwatch.Start();

            // Times the selected board's enhancement and logs the elapsed milliseconds, then
            // resyncs the mini-map and re-enables the bottom controls.
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.ImageEnhance();
                SmallMode(boardView.ContentScale > 1);
                this.opt_bottom.CanBottomHit(true);
            }
            // 停止计时
            stopwatch.Stop();

            // 计算并输出耗时
            Console.WriteLine($"Method took {stopwatch.ElapsedMilliseconds} ms to run.");
        }

        public void ImagenoEnhance()
        {
            // Reverts enhancement on the selected board and resyncs the mini-map.
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.ImagenoEnhance();
                SmallMode(boardView.ContentScale > 1);
            }
        }

        public void ZoomAuto()
        {
            // After any zoom change, SmallMode is called with the main board's scale so the
            // mini-map shows only when zoomed in.
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.ZoomAuto();
                SmallMode(boardView.ContentScale > 1);
            }
        }
        public void ZoomIn()
        {
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.ZoomIn();
                SmallMode(boardView.ContentScale > 1);
            }
        }
        public void ZoomOut()
        {
            BaseBoard board = this.getCuurentBoard();
            if (board != null)
            {
                board.ZoomOut();
                SmallMode(boardView.ContentScale > 1);
            }
        }
        /// <summary>
        /// 原有相机被A成其他应用,重新启动相机
        /// </summary>
        public void RestartCamera()
        {
            // Requires a current camera; resets it to a fresh CamResolution and starts it again on
            // the main board.
            this.currentCameraInfo.CurrentResolution = new CamResolution();
            this.boardView.StartCamera(this.currentCameraInfo);
        }

        public void ChangeCamera(CameraInfo camera)
        {
            this.currentCameraInfo = camera;
            // Switching to a USB camera stops the wireless decoder and view, starts the camera and
            // sets pen width 3; the wireless entry stops the USB camera instead and enables the
            // toolbar at once, because no first-frame event will come for it.
            if (camera.Name != "无线展台")
            {
                this.boardView.stopMjpegDecoder();
                this.boardView.CamWifishow(false);
                this.boardView.StartCamera(this.currentCameraInfo);
                boardView.SetPenWidth(3);
            }
            else
            {
                this.boardView.StopCamera();
                this.boardView.CamWifishow(true);
                this.boardView.startCamWifi();

                this.opt_bottom.SetnControlEnabled(true);
            }


        }

        public void ChangeCamreaResolution(CamResolution resolution)
        {
            // Ignored when no camera is current.
            if (this.currentCameraInfo != null)
            {
                this.boardView.ChangeCameraResolution(this.currentCameraInfo, resolution);
            }
        }

        private void Btn_guzhang_Click(object sender, RoutedEventArgs e)
        {
            // Closes any popup before opening the modal environment check dialog.
            PopupHelper.CloseCurrentPopup();
            var dialog = new VideoShow.check.EnvironmentCheckDialog();
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        public void OpenRecordResult(string name, string path)
        {

        }

        public void ShowCompareWidget(Visibility visibility)
        {
            this.compare.Visibility = visibility;
        }

        public void SetComparePosition(int vaule)
        {
            // 0 docks the compare panel to the left; any other value docks it to the right.
            if (vaule == 0)
            {
                this.compare.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
            else
            {
                this.compare.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
        }

        public void AddCompareItem(string id, System.Windows.Media.Imaging.BitmapSource source)
        {
            this.compareWidget.AddCompareItem(id, source);
        }

        public void AddCompareItem(string id)
        {
            this.compareWidget.AddCompareItem(id);
        }

        public void RemoveCompareItem(string id)
        {
            this.compareWidget.RemoveCompareItem(id);
        }

        public static void AddImageBoareView(BaseBoard baseBoard)
        {
            // New boards get the current pen mode, width and colour before joining the shared
            // list.
            baseBoard.SetPenMode(currentPenMode);
            baseBoard.SetPenWidth(currentPenWidth);
            baseBoard.SetPenColor(currentPenColor);
            BaseBoards.Add(baseBoard);
        }

        public static void RemoveImageBoareView(BaseBoard baseBoard)
        {
            // Uses Instance, so the main window must exist; the board leaves the full compare view
            // and the shared list.
            Instance.compareFullWidget.RemoveBoard(baseBoard);
            BaseBoards.Remove(baseBoard);
        }

        public void CloseComparItem(string id)
        {
            this.compare.CloseComparItem(id);
        }


        public void UpdateBottomOpt(bool showJiang)
        {
            this.opt_bottom.UpdateBottomOpt(showJiang);
        }

        public void ShowJiang()
        {
            this.compareWidget.ShowJiang();
        }

        public void SetCutMode(int cutMode)
        {
            this.cutMode = cutMode;
        }

        public void SetAIEqualizeHist(int mode)
        {
            this.equalizeHistMode = mode;
        }

        private void windowChange(object sender, EventArgs e)
        {
            // When the window becomes maximised, "RecordMax" is sent over the pipe; other state
            // changes send nothing.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                Console.WriteLine("窗口已最大化");
                try
                {
                    Instance.pipieSend("RecordMax");
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
