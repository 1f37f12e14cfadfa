/*
 * A panel of medal images: clicking one places that medal's SVG on the linked compare widget, and
 * the close button only hides the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VideoShow.controls
{
    /// <summary>
    /// MedalControl.xaml 的交互逻辑
    /// </summary>
    public partial class MedalControl : UserControl

    {
        public MedalControl()
        {
            InitializeComponent();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// This must be set before any image is clicked, because the click handler calls into it.
        /// </summary>
        public CompareWidgetControl CompareWidget = null;

        private void Txt_res_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void SvgViewbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var svgbox = sender as SharpVectors.Converters.SvgViewbox;

            // Each image's Tag names an SVG in the images/compare resources; a Tag of abc resolves
            // to images/compare/abc.svg.
            string uriString = $"pack://application:,,,/VideoShow;component/images/compare/{svgbox.Tag.ToString()}.svg";
            var svgpath = new System.Uri(uriString, UriKind.Absolute);
            // The click point is measured relative to the compare widget, not to this panel.
            CompareWidget.SetJiangImage(e.GetPosition(CompareWidget), svgpath);
        }
    }
}
