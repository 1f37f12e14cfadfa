/*
 * Window with no logic beyond loading its XAML and closing when its close button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace VideoShow.feedback
{
    public partial class FeedBackDialog : Window
    {
        public FeedBackDialog()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
