/*
 * Language picker dialog. On load it checks the radio button that matches the stored language
 * setting, and each checked radio button with a Tag passes that Tag to
 * MainWindow.Instance.setLanguage.
 */
using CamHelper;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VideoShow
{
    /// <summary>
    /// LanguageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LanguageDialog : Window
    {
        public LanguageDialog()
        {
            InitializeComponent();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // Buttons without a Tag are ignored. Checking a button in Window_Loaded also raises
            // Checked, so opening the dialog applies the stored language again.
            if(radioButton.Tag != null)
            {
                MainWindow.Instance.setLanguage(radioButton.Tag.ToString());
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            string lan = CameraHelper.GetInIValue("app", "language");
            // A missing or empty setting counts as zh, and any value other than zh selects the
            // English button.
            if(string.IsNullOrEmpty(lan))
            {
                lan = "zh";
            }
            if(lan == "zh")
            {
                rad_zh.IsChecked = true;
            }
            else
            {
                rad_en.IsChecked = true;
            }
        }
    }
}
