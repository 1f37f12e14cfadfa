/*
 * Creates and shows the main window at startup, passing it the first command-line argument, or an
 * empty string when the program starts without arguments.
 */
using System.Windows;

namespace VideoShow2
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length != 0)
            {
                string parameter = e.Args[0];
                Views.MainWindow mainWindow = new Views.MainWindow(parameter);
                mainWindow.Show();
            }
            else
            {
                Views.MainWindow mainWindow = new Views.MainWindow("");
                mainWindow.Show();
            }
        }
    }
}
