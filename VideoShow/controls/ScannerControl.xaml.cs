/*
 * Shows a scanning panel and, while it is active, runs a background loop that about once a second
 * takes a camera frame from the main window and tries to decode a barcode from it with ZXing. When
 * a decode succeeds, the loop asks the main window to stop scanning and passes it the decoded
 * text. start and stop switch the bound StartScanner flag, the panel's visibility and the
 * cancellation source together. The control is its own DataContext, so the XAML binds directly to
 * StartScanner.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ZXing;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace VideoShow.controls
{
    /// <summary>
    /// ScannerControl.xaml 的交互逻辑
    /// </summary>
    public partial class ScannerControl : UserControl,INotifyPropertyChanged

    {

        /// <summary>
        /// A new source is created on each start; stop cancels the one from the most recent start.
        /// </summary>
        private CancellationTokenSource cancellation;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Change notification is raised only when the value actually changes.
        /// </summary>
        public bool StartScanner
        {
            get
            {
                return startScanner;
            }
            set
            {
                if (startScanner != value)
                {
                    startScanner = value;
                    OnPropertyChanged("StartScanner");
                }
            }
        }
        private bool startScanner = false;

        public ScannerControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void Btn_out_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).StopScanner();
        }

        public void start() {
            StartScanner = true;
            Visibility = System.Windows.Visibility.Visible;
            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;//每个扫描循环只看自己的令牌
            // Because the token is also passed to Task.Run, the loop never starts if cancellation
            // comes first.
            Task.Run(() => beginScanner(token), token);
        }
        public void stop()
        {
            StartScanner = false;
            // Cancellation is cooperative: the loop notices it at its next check, which can be up
            // to about a second later because of its sleep.
            cancellation.Cancel();
            Visibility = System.Windows.Visibility.Hidden;
        }
        private void beginScanner(CancellationToken token)
        {
                // Any exception ends the loop: cancellation exceptions are shown and rethrown, and
                // all others are shown and swallowed.
                try {
                    var reader = new BarcodeReader();
                    while (!token.IsCancellationRequested)
                    {
                    Bitmap b = null;
                        // The frame is fetched through Dispatcher.Invoke because the main window
                        // belongs to the UI thread; the worker blocks until the fetch returns.
                        Dispatcher.Invoke(() =>{
                        b = ((MainWindow)Application.Current.MainWindow).GetCameraGrap();
                    });


                    // A null frame skips decoding, and the loop waits for the next round.
                    var result = b == null ? null : reader.Decode(b);
                        if (result != null)
                        {
                            // The loop does not break here; it keeps running until its token is
                            // cancelled.
                            Dispatcher.Invoke(() =>
                            {
                                ((MainWindow)Application.Current.MainWindow).StopScanner();
                                ((MainWindow)Application.Current.MainWindow).ScannerResult(result.Text);                           
                            });
                        }
                        // This sleep sets the scan rate to roughly one frame per second.
                        Thread.Sleep(1000);
                    }
                }
                catch(OperationCanceledException e)
                {
                    System.Windows.MessageBox.Show(e.Message);
                    throw;
                }
                catch (Exception e) { System.Windows.MessageBox.Show(e.Message);
                }
        }
    }
}
