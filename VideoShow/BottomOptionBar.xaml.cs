/*
 * Code-behind for the bottom toolbar. Most buttons close any open popup and then pass the action
 * to the main window, reached either by casting Application.Current.MainWindow or through the
 * MainWindow.Instance static. The pen and eraser buttons keep a 0/1 flag in their Tag. A click
 * while the flag is null or 0 only sets it, and later clicks toggle that tool's settings popup;
 * the Unchecked handlers set it back to 0. The screen-cut button starts ScreenCapture and
 * subscribes to a ClipboardMonitor. That handler waits, takes an image from the clipboard, hands
 * it to the main window and then unsubscribes. PenModeEnabled raises PropertyChanged so XAML
 * bindings against this control's own DataContext refresh.
 */
using CamHelper;
using CameraUILib;
using VideoShow.game;
using VideoShow.menu;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ZXing;
using System.ComponentModel;
using VideoShow.Server;

namespace VideoShow
{
    /// <summary>
    /// BottomOptionBar.xaml 的交互逻辑
    /// </summary>
    public partial class BottomOptionBar : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Public handles to two named XAML borders, assigned in the Loaded handler; other code
        /// reading them before the control has loaded gets null.
        /// </summary>
        public Border borderMenu;
        public Border borderCompare;
        /// <summary>
        /// Created once in the constructor; its ClipboardChanged event is subscribed only between a
        /// screen-cut click and the first clipboard image or error that follows.
        /// </summary>
        private ClipboardMonitor _clipboardMonitor;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Copying the event to a local before the null check means a handler removed between
            // the check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Set through SetnControlEnabled; the setter raises PropertyChanged only when the value
        /// differs, so setting the same value twice triggers no binding refresh.
        /// </summary>
        public bool PenModeEnabled
        {
            get
            {
                return penModeEnabled;
            }
            set
            {
                if (penModeEnabled != value)
                {
                    penModeEnabled = value;
                    OnPropertyChanged("PenModeEnabled");
                }
            }
        }

        bool penModeEnabled = false;

        bool iSstrong = false;

        /// <summary>
        /// Set while ClipboardMonitor_ClipboardChanged is delaying or processing, so further
        /// clipboard changes during that window are dropped instead of handled twice.
        /// </summary>
        private bool _isProcessing = false;
        public BottomOptionBar()
        {
            InitializeComponent();
            // Using the control itself as DataContext lets the XAML bind straight to
            // PenModeEnabled.
            DataContext = this;
            // Any press on the main grid closes the current popup. The Preview handlers tunnel, so
            // they fire even when a child control handles the press. If the main window is not a
            // MainWindow at construction time, no handlers are attached.
            if (Application.Current.MainWindow is MainWindow mainwin)
            {
                mainwin.MainGrid.MouseDown += (sender, e) =>
                {
                    PopupHelper.CloseCurrentPopup();
                };
                mainwin.MainGrid.PreviewTouchDown += (sender, e) =>
                {
                    PopupHelper.CloseCurrentPopup();
                };
                mainwin.MainGrid.PreviewMouseDown += (sender, e) =>
                {
                    PopupHelper.CloseCurrentPopup();
                };
            }
            Loaded += BottomOptionBar_Loaded;
            _clipboardMonitor = new ClipboardMonitor();
        }

        private void BottomOptionBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The public fields stay null until this handler runs.
            borderMenu = menuBorder;
            borderCompare = CompareBorder;
        }

        private void Btn_min_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            SystemCommands.MinimizeWindow(Application.Current.MainWindow);
            // The window is already minimized at this point; any exception from the pipe message
            // is swallowed so the click handler never throws.
            try
            {
                MainWindow.Instance.pipieSend("RecordMin");
            }
            catch (Exception)
            {
            }
           
        }

        private void Btn_menu_Click(object sender, RoutedEventArgs e)
        {
            // Passes 0 as the offset, where the other popup buttons pass a centring value derived
            // from widths.
            PopupHelper.ShowOrHideContentPopup(menu_home, 0);
        }

        public  void SetnControlEnabled(bool enable)
        {
            PenModeEnabled = enable;
        }

        public void SetPointerSelect()
        {
            btn_pointer.IsChecked = true;
        }

        private void Btn_pointer_Checked(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            ((MainWindow)Application.Current.MainWindow).SetPenMode(PenMode.POINTER);
        }

        private void Btn_pen_Click(object sender, RoutedEventArgs e)
        {
            // The Checked handler runs before Click when the click checks the button, so the flag
            // is 0 or null on that click and the click only sets it to 1. A click while the button
            // is already selected then sees 1 and toggles the pen popup.
            if (btn_pen.Tag == null || (int)btn_pen.Tag == 0)
            {
                PopupHelper.CloseCurrentPopup();
                btn_pen.Tag = 1;
            }
            else
            {
                // The offset is half the width difference; a 200-wide menu over a 40-wide button
                // gives (200 - 40) / 2 = 80.
                PopupHelper.ShowOrHideContentPopup(menu_pen, (menu_pen.Width - btn_pen.ActualWidth) / 2);
            }
        }

        private void Btn_pen_Checked(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).SetPenMode(PenMode.PEN);
        }

        private void Btn_pen_Unchecked(object sender, RoutedEventArgs e)
        {
            // Resetting the flag makes the next click that selects the pen again only select it,
            // without opening the popup.
            btn_pen.Tag = 0;
        }

        private void Btn_scanner_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).StartScanner();
        }

        private void Btn_eraser_Click(object sender, RoutedEventArgs e)
        {
            // Same flag scheme as the pen button: the first click after selection only sets Tag to
            // 1, and later clicks toggle the eraser popup.
            if (btn_eraser.Tag == null || (int)btn_eraser.Tag == 0)
            {
                PopupHelper.CloseCurrentPopup();
                btn_eraser.Tag = 1;
            }
            else
            {
                PopupHelper.ShowOrHideContentPopup(menu_eraser, (menu_eraser.Width - btn_eraser.ActualWidth) / 2);
            }
        }

        private void Btn_eraser_Checked(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            ((MainWindow)Application.Current.MainWindow).SetPenMode(PenMode.ERASER);
        }

        private void Btn_eraser_Unchecked(object sender, RoutedEventArgs e)
        {
            // Returns the eraser flag to 0 so reselecting the eraser does not open its popup
            // straight away.
            btn_eraser.Tag = 0;
        }

        private void Btn_undo_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            ((MainWindow)Application.Current.MainWindow).UnDo();
        }

        private void Btn_grap_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            ((MainWindow)Application.Current.MainWindow).TackPicture();
        }

        private void Btn_yanci_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            YanChiDialog yanChiDialog = new YanChiDialog();
            yanChiDialog.Owner = Application.Current.MainWindow;
            // The picture is taken only when the dialog returns true, with its Second value passed
            // on; cancelling does nothing.
            if (yanChiDialog.ShowDialog() == true)
            {
                ((MainWindow)Application.Current.MainWindow).TackPicture(yanChiDialog.Second);
            }
        }

        private void Btn_record_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            // If no process named VideoShow2 is running, VideoShow2.exe is started from the
            // application folder with the ini language value as its argument. Otherwise the
            // running instance is sent ShowRecord through the main window's pipe.
            if (Process.GetProcessesByName("VideoShow2").Length == 0)
            {
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + "VideoShow2.exe", CameraHelper.GetInIValue("app", "language"));
            }
            else
            {
                MainWindow.Instance.pipieSend("ShowRecord");
            }
        }
        /// <summary>
        /// Starts ocr\ocrBUTTON.exe under the application base directory; if the file does not
        /// exist, nothing happens and no message is shown.
        /// </summary>
        public void LaunchExe()
        {
            string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // 构造目标exe文件的绝对路径
            string relativeExePath = @"ocr\ocrBUTTON.exe";
            string exePath = System.IO.Path.Combine(currentDirectory, relativeExePath);
            // 确保目标exe文件存在
            if (File.Exists(exePath))
            {
                // 启动目标exe文件
                Process.Start(exePath);
            }
        }

        private void Btn_language_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            new LanguageDialog() { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        private void Btn_wifi_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            new wifiSetting() { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        private void Btn_feedback_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            new VideoShow.feedback.FeedBackDialog() { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        private void Btn_ocr_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.CloseCurrentPopup();
            LaunchExe();
        }

        private void PenWidth_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag carries the width as text; a Tag that is not an integer makes
            // int.Parse throw inside this handler.
            MainWindow.Instance.SetPenWidth(int.Parse(((RadioButton)sender).Tag.ToString()));
        }

        private void PenColor_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag holds a colour string in any form WPF's ColorConverter accepts, such as a
            // named colour or #RRGGBB.
            MainWindow.Instance.SetPenColor((Color)ColorConverter.ConvertFromString(((RadioButton)sender).Tag.ToString()));
        }

        private void Btn_clear_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ClearBoardData();
        }

        private void Btn_picture_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.ShowOrHideContentPopup(menu_picture, (menu_picture.Width - btn_picture.ActualWidth) / 2);
        }

        private void Btn_camera_Click(object sender, RoutedEventArgs e)
        {
            PopupHelper.ShowOrHideContentPopup(menu_camera, (menu_camera.Width - btn_camera.ActualWidth) / 2);
        }
        
        private void Btn_compate_Click(object sender, RoutedEventArgs e)
        {
            // Tag is used as a string flag: "0" shows the compare widget and stores "1", anything
            // else hides it and stores "0". A null Tag would throw, so XAML must give it an
            // initial value.
            if (btn_compate.Tag.ToString() == "0")
            {
                btn_compate.Tag = "1";
                ((MainWindow)Application.Current.MainWindow).ShowCompareWidget(Visibility.Visible);
            }
            else
            {
                btn_compate.Tag = "0";
                ((MainWindow)Application.Current.MainWindow).ShowCompareWidget(Visibility.Collapsed);
            }
        }

        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {
            new SavePicDialog() { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        public void UpdateBottomOpt(bool showJiang)
        {
            // Exactly one of the two groups is visible: true shows bor_jiang and hides bor_camera,
            // false does the reverse.
            bor_camera.Visibility = showJiang ? Visibility.Collapsed : Visibility.Visible;
            bor_jiang.Visibility = showJiang ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Btn_jiang_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowJiang();
        }

        private void Btn_rotate_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Rotate(90);
        }

        private void Btn_strong_Click(object sender, RoutedEventArgs e)
        {
            CamAdjustment camAdjustment = new CamAdjustment() { Owner = Application.Current.MainWindow };
            camAdjustment.ShowDialog();
        }

        public void CanBottomHit(bool canHit)
        {
            // Turning hit testing off makes the whole bar ignore mouse and touch input until it is
            // turned back on.
            bottombar.IsHitTestVisible = canHit;
        }

        private void btn_PicCut_Click(object sender, RoutedEventArgs e)
        {
            ScreenCapture.CaptureScreen();
            // Removing before adding keeps at most one subscription, so repeated clicks do not
            // make one clipboard change get processed several times.
            _clipboardMonitor.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;
            _clipboardMonitor.ClipboardChanged += ClipboardMonitor_ClipboardChanged;
        }

        /// <summary>
        /// async void because it is an event handler. It waits 500 ms and then does its work on the
        /// dispatcher. The _isProcessing flag covers both the wait and the processing, and the
        /// finally block clears it.
        /// </summary>
        private async void ClipboardMonitor_ClipboardChanged(object sender, EventArgs e)
        {
            // 如果已经在处理中，直接返回
            if (_isProcessing) return;

            _isProcessing = true;
            await Task.Delay(500);
            // Invoke runs the clipboard read and the hand-off to the main window on the dispatcher
            // thread, whichever thread the method resumed on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    try
                    {
                        if (Clipboard.ContainsImage())
                        {
                            BitmapSource image = Clipboard.GetImage();
                            MainWindow.Instance.TackPictureCut(image);
                            // Unsubscribing only after an image has been handed over means a
                            // change with no image keeps the subscription waiting for the next
                            // change.
                            _clipboardMonitor.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: " + ex.Message);
                        // After an error the subscription is dropped too, so the user has to start
                        // a new cut.
                        _clipboardMonitor.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;
                    }
                }
                finally
                {
                    // 处理完成，重置标志
                    _isProcessing = false;
                }
            });
        }
        /// <summary>
        /// Encodes to PNG in memory, loads that stream into a GDI+ bitmap and writes it as JPEG
        /// under a fixed relative name, resolved against the process's current directory.
        /// </summary>
        private void SaveImage(BitmapSource bitmapSource)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

            using (MemoryStream outStream = new MemoryStream())
            {
                encoder.Save(outStream);
                System.Drawing.Bitmap bit = new System.Drawing.Bitmap(outStream);

                bit.Save("screenshot0708.Jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }
    }
}
