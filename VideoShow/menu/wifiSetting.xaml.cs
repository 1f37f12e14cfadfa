/*
 * Wi-Fi settings window whose buttons run single netsh and arp commands and show the filtered
 * console output in the cmd text box. A WireLessWifi created in the constructor sets up the hosted
 * network and later fills the IP combo box. Choosing an IP builds the stream URL on port 8080 and
 * stores it as videoUrl, and the debug label toggles the setting panel. Closing the window stops
 * the WireLessWifi polling timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management;
using VideoShow.Server;

namespace VideoShow.menu
{
    /// <summary>
    /// wifiSetting.xaml 的交互逻辑
    /// </summary>
    public partial class wifiSetting : Window
    {
        /// <summary>
        /// Static so WireLessWifi can reach this window's combo box and tip label; they point at
        /// the controls of the most recently constructed window.
        /// </summary>
        public static ComboBox comboBox =null;
        public static Label labTipIp = null;
        WireLessWifi wireLessWifi;
       
        public wifiSetting()
        {
            InitializeComponent();
            comboBox = comboWifi;
            labTipIp = labTip;
            // The static fields are assigned first so they are ready when its timer fills the
            // combo box. Its constructor runs its netsh commands synchronously, so this
            // constructor waits for them to finish.
            wireLessWifi = new WireLessWifi();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
          string command= "netsh WLAN set hostednetwork mode=allow ssid=VideoAP-0001 key=YOUR_WIFI_KEY";
            cmdSend(command);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string command = "netsh wlan start hostednetwork";
            cmdSend(command);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            string command = "netsh wlan show hostednetwork";
            cmdSend(command);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            string command = "arp -a";
            cmdSend(command);
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            string command = "netsh wlan stop hostednetwork";
            cmdSend(command);
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            string command = " netsh interface set interface WLAN admin=disable";
            cmdSend(command);
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            string command = " netsh interface set interface WLAN admin=enable";
            cmdSend(command);
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the system open the URL with its default handler; any
                // failure is reported in a message box instead of being thrown further.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url.Text,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open the URL: " + ex.Message);
            }
        }


        /// <summary>
        /// Unlike the cmdSend in WireLessWifi, this returns only the text after the echoed command
        /// line. Appending " &amp; echo." makes that line contain "echo.", and the first line
        /// containing it switches recording on; every later line without "echo." is kept until cmd
        /// exits. The banner and earlier prompts are dropped, and the trimmed result is also shown
        /// in the cmd text box.
        /// </summary>
        string cmdSend(string command)
        {

            // 创建一个新的进程以执行命令
            ProcessStartInfo psi = new ProcessStartInfo("cmd.exe")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas" // 以管理员身份运行
            };
            StringBuilder filteredOutput = new StringBuilder();
            // 执行进程
            using (Process process = Process.Start(psi))
            {
                // 写入命令并退出
                using (StreamWriter streamWriter = process.StandardInput)
                {
                    if (streamWriter.BaseStream.CanWrite)
                    {
                        // 添加 "echo." 作为结束标志
                        streamWriter.WriteLine(command + " & echo.");
                        streamWriter.WriteLine("exit");
                    }
                }

                // 读取输出
                string line;
                bool outputStarted = false; // 用于标记何时开始记录指令输出

                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // 检查输出是否开始
                    if (line.Contains("echo."))
                    {
                        outputStarted = true;
                    }
                    else if (outputStarted)
                    {
                        // 记录指令的输出
                        filteredOutput.AppendLine(line);
                    }
                }
            }

            // 输出结果
            Console.WriteLine("Filtered Output:");
            Console.WriteLine(filteredOutput.ToString().Trim());
            cmd.Text = filteredOutput.ToString().Trim();
            return filteredOutput.ToString().Trim();
        }

        private void comboWifi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboWifi.SelectedItem != null)
            {
                string selectedValue = comboWifi.SelectedItem.ToString(); // 获取当前选中的值
                Application.Current.Dispatcher.Invoke(() =>
                {
                    url.Text= "http://" + selectedValue + ":8080/?action=stream";
                });
                CamHelper.configHelper.UpdateConfig("videoUrl", "http://" + selectedValue + ":8080/?action=stream");


            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer keeps WireLessWifi from polling netsh after this window is gone.
            wireLessWifi.dispatcherTimer.Stop();
             this.Close();
        }

        private void lab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the setting panel between visible and collapsed, and switches the label text
            // to match.
            if(setting.Visibility==Visibility.Visible)
            {
                setting.Visibility = Visibility.Collapsed;
                labMode.Content = "开启调试模式";
            }
            else
            {
                setting.Visibility = Visibility.Visible;
                labMode.Content = "关闭调试模式";
            }
        }
    }
}
