/*
 * Shows the comparison items, lets the user tick some of them, and then copies, re-encodes, sends
 * or deletes the ticked ones. Every action starts from list filtered by IsSelected, so the ticks
 * in the list box are the shared input. Copying asks for a folder and keeps each file's extension.
 * Re-encoding writes to the path in txt_savePath in the format chosen by the format radio buttons.
 * Sending shrinks each image, turns it into raw 32-bit pixels and passes them through
 * NamedPipeHelpService one at a time. Deleting removes items here and from CompareControl's
 * collection.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoShow.controls;
using VideoShow.Server;

namespace VideoShow
{
    /// <summary>
    /// SavePicDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SavePicDialog : Window
    {
        /// <summary>
        /// SendMessageTobb holds this around the pipe send. With a count of 1 it works as a mutex,
        /// so only one image's pixels go out at a time even if several sends are awaited together.
        /// </summary>
        SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Items shown in listBox, each built from an entry of CompareControl's collection; their
        /// IsSelected flag decides what every button acts on.
        /// </summary>
        public ObservableCollection<CompareItem> list = new ObservableCollection<CompareItem>();

        /// <summary>
        /// Set by QuyuMode_Checked: 0 for the radio button named Yang, 1 for Mai and 2 for any
        /// other. OpenFile_MouseDown only acts on 0.
        /// </summary>
        int selectedRadioButton = 0;
        /// <summary>
        /// GetImageFormat turns this into an ImageFormat when SavePic runs. It starts as .jpg so
        /// saving works before any format is picked.
        /// </summary>
        string picSaveStr = ".jpg";
        public SavePicDialog()
        {
            InitializeComponent();
            // ItemsSource is bound before the list is filled, so the ObservableCollection reports
            // each Add to the list box.
            listBox.ItemsSource = list;

            // Reads CompareControl's static instance, so that instance must exist before this
            // dialog is created.
            foreach (CompareItem item in CompareControl.compareControl.collection)
            {
                list.Add(new CompareItem(item));
            }

            // The user's Pictures folder is the default target for SavePic until
            // changeSavePath_MouseDown replaces it.
            string pic_path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            this.txt_savePath.Text = pic_path;

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from shifting when a touch pan reaches
            // the end of the list box.
            e.Handled = true;
        }

        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {

            // With nothing ticked, only a prompt is shown. The language comes from the app section
            // read by CameraHelper, and any value other than zh gets English.
            List<CompareItem> data = list.Where(p => p.IsSelected).ToList();
            if (data == null || data.Count == 0)
            {
                var language = CamHelper.CameraHelper.GetInIValue("app", "language");
                if (language == "zh")
                {
                    MessageBox.Show("请先选择要保存的项", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Please select the item to save first", "Tips", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                }

            }
            else
            {
                // Opens a folder picker rooted at the Computer known folder. Because
                // IsFolderPicker is set, FileName then holds the chosen folder.
                ShellContainer computerFolder = (ShellContainer)KnownFolders.Computer;
                CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog();
                commonOpenFileDialog.InitialDirectoryShellContainer = computerFolder;
                commonOpenFileDialog.EnsureReadOnly = true; //是否只读
                commonOpenFileDialog.IsFolderPicker = true; //选择文件夹

                if (commonOpenFileDialog.ShowDialog(this) == CommonFileDialogResult.Ok)
                {
                    string folderPath = commonOpenFileDialog.FileName;

                    // Files missing on disk are skipped without a message. A copy is named by the
                    // item's index, so index 3 from a.png becomes 图片_3.png in the chosen folder.
                    // An existing file with that name is overwritten.
                    foreach (CompareItem item in data)
                    {
                        FileInfo sourceFile = new FileInfo(item.path);

                        if (sourceFile.Exists)
                        {
                            string destPath = folderPath + "\\" + "图片_" + item.index + sourceFile.Extension;
                            sourceFile.CopyTo(destPath, true); // 设置为 true 允许覆盖已存在的文件

                        }
                    }
                    var language = CamHelper.CameraHelper.GetInIValue("app", "language");
                    if (language == "zh")
                    {
                        MessageBox.Show("保存成功", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Saved successfully", "Tips", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                    }

                    // The dialog closes only after a folder was chosen; cancelling the picker
                    // leaves it open with no message.
                    this.Close();
                }
            }




        }

        /// <summary>
        /// Shrinks the image to fit 1920×1080 while keeping its aspect ratio, redraws it as 32-bit
        /// ARGB, copies the raw pixel rows into a byte array and sends them through the pipe with
        /// their width and height. Returns the pipe's reply string, or null when the send throws.
        /// </summary>
        private async Task<string> SendMessageTobb(string imagePath)
        {
            // 读取原始文件的尺寸
            using (var originalBitmap = new Bitmap(imagePath))
            {
                // 获取桌面的尺寸
                int desktopWidth = 1920; // 替换为桌面的实际宽度
                int desktopHeight = 1080; // 替换为桌面的实际高度

                // 计算新的尺寸，保持原始尺寸不超过桌面尺寸
                int newWidth = originalBitmap.Width;
                int newHeight = originalBitmap.Height;

                // Only images larger than the box in either dimension shrink. Example: 3840×1600
                // gives ratioX 0.5 and ratioY 0.675. The smaller ratio, 0.5, wins, so the result
                // is 1920×800.
                if (originalBitmap.Width > desktopWidth || originalBitmap.Height > desktopHeight)
                {
                    float ratioX = (float)desktopWidth / originalBitmap.Width;
                    float ratioY = (float)desktopHeight / originalBitmap.Height;
                    float ratio = Math.Min(ratioX, ratioY);

                    newWidth = (int)(originalBitmap.Width * ratio);
                    newHeight = (int)(originalBitmap.Height * ratio);
                }

                // The Bitmap(Image, Size) constructor does the scaling. Drawing into bmp32 then
                // forces the Format32bppArgb layout, so every pixel is four bytes.
                using (var resizedBitmap = new Bitmap(originalBitmap, new System.Drawing.Size(newWidth, newHeight)))
                using (var bmp32 = new Bitmap(resizedBitmap.Width, resizedBitmap.Height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bmp32))
                    {
                        graphics.DrawImage(resizedBitmap, new Rectangle(0, 0, bmp32.Width, bmp32.Height));
                    }

                    BitmapData bmpData = bmp32.LockBits(new Rectangle(0, 0, bmp32.Width, bmp32.Height),
                        ImageLockMode.ReadOnly, bmp32.PixelFormat);

                    // For 32-bit pixels the stride equals width × 4, so a 1920×800 image yields
                    // 7680 × 800 = 6,144,000 bytes.
                    int numBytes = bmpData.Stride * bmpData.Height;
                    byte[] pixelData = new byte[numBytes];

                    Marshal.Copy(bmpData.Scan0, pixelData, 0, numBytes);

                    // The pixels are already in pixelData, so the lock is released before the
                    // send, which can take some time.
                    bmp32.UnlockBits(bmpData);

                    Console.WriteLine($"Decoded image data size: {pixelData.Length} bytes{bmpData.Width}*{bmpData.Height}");

                    Console.WriteLine($"{imagePath}:-Original file byte size: {pixelData.Length} bytes");
                    // Any exception from the wait or the send is written to the console and
                    // becomes a null result. Send_Click treats that as a failure because it is not
                    // the expected reply.
                    try
                    {
                        // 等待独占锁定
                        await semaphoreSlim.WaitAsync();
                        // 发送数据
                        return await NamedPipeHelpService.PipeSendDataAsync(1, pixelData, bmpData.Width, bmpData.Height);

                    }
                    catch (Exception ex)
                    {
                        await Console.Out.WriteLineAsync(ex.Message);
                        return null;
                    }
                    finally
                    {

                        // Released in finally, so a failing send does not leave later sends
                        // waiting forever.
                        semaphoreSlim.Release();
                    }


                }
            }


        }

        /// <summary>
        /// Sends the ticked items in list order and skips missing files. It stops at the first
        /// reply that is not exactly 发送成功, shows a failure message and leaves the dialog open. The
        /// messages for success and failure are in Chinese whatever the language setting.
        /// </summary>
        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            List<CompareItem> data = list.Where(p => p.IsSelected).ToList();
            if (data == null || data.Count == 0)
            {
                bool isZh = CamHelper.CameraHelper.GetInIValue("app", "language") == "zh";
                MessageBox.Show(isZh ? "请先选择要发送的项" : "Please select the item to send first", isZh ? "提示" : "Tips", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

            }
            else
            {

                foreach (CompareItem item in data)
                {
                    FileInfo sourceFile = new FileInfo(item.path);

                    if (sourceFile.Exists)
                    {
                        // Each send is awaited before the next starts, so images reach the pipe in
                        // list order.
                        if (await SendMessageTobb(item.path) != "发送成功")
                        {
                            MessageBox.Show("发送失败", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                            return;
                        }
                        Console.WriteLine("发送图片" + item.path + "成功");
                    }

                }
                MessageBox.Show("发送成功", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                this.Close();
            }
        }

        private void Btn_saveSet_Click(object sender, RoutedEventArgs e)
        {
            // Shows the save-settings panel; CloseButtonPic_Click hides it again.
            borderSavePic.Visibility = Visibility.Visible;
        }

        private void CloseButtonPic_Click(object sender, RoutedEventArgs e)
        {
            borderSavePic.Visibility = Visibility.Collapsed;
        }

        private void QuyuMode_Checked(object sender, RoutedEventArgs e)
        {
            string checkedRadioButtonName = (sender as RadioButton).Name.ToString();
            // The Name of the checked button picks the mode, and the default branch covers every
            // other button that uses this handler.
            switch (checkedRadioButtonName)
            {
                case "Yang":
                    selectedRadioButton = 0;
                    break;
                case "Mai":
                    selectedRadioButton = 1;
                    break;
                default:
                    selectedRadioButton = 2;

                    break;
            }
        }

        private void changeSavePath_MouseDown(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                // Only a confirmed, non-blank selection replaces the path; cancelling keeps the
                // current one.
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    this.txt_savePath.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Writes one appSettings value to the executable's config file and then refreshes the
        /// section, so ConfigurationManager reads the new value at once. The key must already
        /// exist: the indexer returns null for a missing key, and setting Value on that throws.
        /// </summary>
        static void UpdateConfig(string key, string value)
        {
            System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

            configuration.AppSettings.Settings[key].Value = value;
            configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }

        private void OpenFile_MouseDown(object sender, RoutedEventArgs e)
        {
            // Only mode 0 saves; in any other mode the click does nothing.
            switch (selectedRadioButton)
            {
                case 0:
                    SavePic();
                    break;
                default:

                    break;

            }
        }

        /// <summary>
        /// Re-encodes each ticked image that exists into the format from picSaveStr, writes it to
        /// the folder in txt_savePath, then shows a message and closes. It asks for no folder and
        /// does not check the selection, so with nothing ticked it still reports success.
        /// </summary>
        public void SavePic()
        {
            List<CompareItem> data = list.Where(p => p.IsSelected).ToList();

            var path = this.txt_savePath.Text;

            ImageFormat imageFormat = GetImageFormat(picSaveStr);

            foreach (CompareItem item in data)
            {
                FileInfo sourceFile = new FileInfo(item.path);

                if (sourceFile.Exists)
                {
                    using (Bitmap bmp = new Bitmap(item.path))
                    {
                      
                        // The extension comes from ImageFormat.ToString, which gives the format's
                        // name for the standard formats. So index 2 saved as JPEG becomes
                        // 图片_2.Jpeg, not 图片_2.jpg.
                        string newFileName = path + "\\" + "图片_" + item.index + "." + imageFormat;
                        bmp.Save(newFileName, imageFormat);
                    }

                }
            }

            var language = CamHelper.CameraHelper.GetInIValue("app", "language");
            // An empty or missing language setting counts as Chinese here, while the other
            // handlers fall back to English.
            if (string.IsNullOrEmpty(language) || language == "zh")
            {
                MessageBox.Show("保存成功", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

            }
            else
            {
                MessageBox.Show("Saved successfully", "Tips", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

            }
            this.Close();
        }

        private ImageFormat GetImageFormat(string extension)
        {
            // Lower-casing lets .JPG match .jpg. Any unknown extension falls back to JPEG.
            switch (extension.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    return ImageFormat.Jpeg;
                case ".png":
                    return ImageFormat.Png;
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".tif":
                case ".tiff":
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Jpeg;
            }
        }

        /// <summary>
        /// Removes the ticked items from CompareControl, from MainWindow by ID and from this list.
        /// The guard only needs the list to be non-empty; with nothing ticked, removePics gets an
        /// empty list and the loop does nothing.
        /// </summary>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            List<CompareItem> data = list.Where(p => p.IsSelected).ToList();
            if (list.Count > 0)
            {
                CompareControl.compareControl.removePics(data);

                foreach (CompareItem item in data)
                {
                    // An error on one item is swallowed so the rest are still removed. An item
                    // whose MainWindow removal throws stays in this list.
                    try
                    {
                        MainWindow.Instance.RemoveCompareItem(item.ID);
                        list.Remove(item);
                    }
                    catch { }
                }

                // Once the comparison collection is empty, comparison mode ends through
                // exit_Compare.
                if (CompareControl.compareControl.collection.Count == 0)
                {
                    CompareControl.compareControl.exit_Compare();
                }
            }

        }

        private void styleMode_Checked(object sender, RoutedEventArgs e)
        {
            string checkedRadioButtonName = (sender as RadioButton).Name.ToString();
            // Maps the checked format button's Name to the extension SavePic will use; unknown
            // names fall back to .jpg.
            switch (checkedRadioButtonName)
            {
                case "jpg":
                    picSaveStr = ".jpg";
                    break;
                case "bmp":
                    picSaveStr = ".bmp";
                    break;
                case "png":
                    picSaveStr = ".png";
                    break;
                case "gif":
                    picSaveStr = ".gif";
                    break;
                case "tiff":
                    picSaveStr = ".tiff";
                    break;
                default:
                    picSaveStr = ".jpg";
                    break;
            }
        }
    }
}
