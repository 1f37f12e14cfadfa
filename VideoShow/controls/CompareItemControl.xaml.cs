/*
 * Grid tile that shows one still image on a pen-enabled board, with buttons to go full-screen,
 * close or rotate, and a slot for a dropped SVG badge. Being selected changes the border colour
 * and shows the option buttons.
 */
using SharpVectors.Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoShow.controls
{
    /// <summary>
    /// Interaction logic for CompareItemControl.xaml
    /// </summary>
    public partial class CompareItemControl : UserControl
    {
        public string ID { get; private set; } 

        public CompareItemControl()
        {
            this.InitializeComponent();

            imageView.SetPenMode(CameraUILib.PenMode.PEN);

            MainWindow.AddImageBoareView(imageView);
        }

        public void SetSource(string id,BitmapSource source)
        {
            // ID is the CompareItem GUID; Btn_close_Click passes it to
            // MainWindow.Instance.CloseComparItem.
            ID =id;
            imageView.SetSource(source);
        }

        public void SetSelected(bool b) {
            imageView.IsSelected= b;
            sp_opt.Visibility = b? Visibility.Visible:Visibility.Collapsed;
            bor.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(b ? "#4FB5F5" : "#dddddd"));
        }

        private void Btn_full_Click(object sender, RoutedEventArgs e)
        {
            bor.Child = null;

            // The medal panel is hidden before the board moves into the full-screen overlay, and
            // bor is emptied first so the board has no parent when it is re-hosted.
            CompareWidgetControl.compareWidgetControl.CloseJiang();
            CompareFullControl.CompareFullWidget.SetImageBoardView(imageView, bor);    
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.CloseComparItem(ID);
        }

        public void SetJiang(Uri uri) {
            // Called by CompareWidgetControl when a dragged badge is released over this tile; a
            // later drop replaces the earlier badge.
            svg_jiang.Source= uri;
            svg_jiang.Visibility = Visibility.Visible;
        }
         
        private void Btn_rotate_Click(object sender, RoutedEventArgs e)
        {
            var board = imageView;
            if (board != null) { 
                board.Rotate(90);
            }
        }
    }
}
