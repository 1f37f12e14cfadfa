/*
 * Grid tile that shows one camera's live feed, identified by camera name. SetSource stores the
 * name and builds a CamGridItem bound to the camera of that name from the main window's list, then
 * hands it to the imageView board. The full-screen, close and rotate buttons behave like those of
 * the picture tile.
 */
using CamHelper;
using CameraUILib;
using SharpVectors.Converters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoShow.controls
{
    /// <summary>
    /// Interaction logic for CompareItemCamControl.xaml
    /// </summary>
    public partial class CompareItemCamControl : UserControl
    {
        private CamGridItem viewChild;
        public string ID { get; private set; }

        public CompareItemCamControl()
        {
            this.InitializeComponent();

            imageView.SetPenMode(CameraUILib.PenMode.PEN);

            // The board is put in pen mode and registered with the main window;
            // CompareWidgetControl unregisters it through RemoveImageBoareView when the tile is
            // removed.
            MainWindow.AddImageBoareView(imageView);
        }

        /// <summary>
        /// 显示名为 id 的摄像头的实时画面
        /// </summary>
        /// <param name="id"></param>
        public void SetSource(string id)
        {
            ID = id;
            regView();
        }

        private void regView()
        {
            viewChild = new CamGridItem();
            // An empty ID only triggers a message box; the camera lookup below still runs.
            if (string.IsNullOrEmpty(ID))
            {
                MessageBox.Show($"Cam id为空");
            }

            { 
                List<CamHelper.CameraInfo> cameras = ((VideoShow.MainWindow)System.Windows.Application.Current.MainWindow).GetCameras();
                // Find returns null when no camera has this name, and that null is what the
                // CamGridItem receives.
                CameraInfo mCamData = cameras.Find(p => p.Name == ID); 
                viewChild.byCamera = mCamData;
                viewChild.DataContext = mCamData;
                viewChild.reg();
            }
            imageView.SetSource(viewChild);
        }

        public void SetSelected(bool b)
        {
            imageView.IsSelected = b;
            sp_opt.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
            bor.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(b ? "#4FB5F5" : "#dddddd"));
        }

        private void Btn_full_Click(object sender, RoutedEventArgs e)
        {
            // bor gives up the board first because an element can have only one parent;
            // CompareFullControl puts it back into bor on close.
            bor.Child = null;

            CompareFullControl.CompareFullWidget.SetImageBoardView(imageView, bor);
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.CloseComparItem(ID);
        }

        public void SetJiang(Uri uri)
        {
        }

        private void Btn_rotate_Click(object sender, RoutedEventArgs e)
        {
            var board = imageView;
            if (board != null)
            {
                // Each click rotates the board a further 90 degrees.
                board.Rotate(90);
            }
        }
    }
}
