/*
 * Sets up a Wi-Fi hotspot with netsh and finds the IP of a connected device so the wifi settings
 * window can list it. The constructor configures and starts the hosted network, then starts a
 * three-second DispatcherTimer. Each tick reads the hosted-network status. Once it reports one to
 * three clients, the tick scans arp output for addresses on the hosted subnet, fills the window's
 * static combo box, rewrites the stored videoUrl and stops the timer. Every shell command goes
 * through cmdSend, which returns the raw console text that callers search with Contains.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using VideoShow;
using System.Net.Sockets;
namespace VideoShow.Server
{
    public class WireLessWifi
    {
        /// <summary>
        /// Started by the constructor and stopped either by a tick that found an IP or by the
        /// settings window when it closes; being a DispatcherTimer, its ticks run on the thread
        /// that created this object.
        /// </summary>
        public DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Holds the latest client IPs from cmdGetIp; each successful tick replaces the list rather
        /// than adding to it.
        /// </summary>
        public List<string> wifiList = new List<string>();
        public WireLessWifi()
        {
            // When at least two distinct wireless card names are present, the interface named WLAN
            // is disabled before the hosted network is configured.
            if (IsUseWifiCard5G())
            {
                string netshDiable = " netsh interface set interface WLAN admin=disable";

                cmdSend(netshDiable);
            }
            string netshSetHostNet= "netsh WLAN set hostednetwork mode=allow ssid=VideoAP-0001 key=YOUR_WIFI_KEY";
            cmdSend(netshSetHostNet);
            string netshStartHost = "netsh wlan start hostednetwork";
            // Failure is detected only by the localized netsh message in the output. On failure
            // the WLAN interface is enabled and then disabled, and polling starts just as on
            // success.
            if (cmdSend(netshStartHost).Contains("无法启动承载网络"))
            {
                Console.WriteLine("无法启动承载网络，正在禁用wlan");
                string netshEnable = " netsh interface set interface WLAN admin=enable";

                cmdSend(netshEnable);
                Console.WriteLine("无法启动承载网络，正在禁用wlan");
                string netshDiable = " netsh interface set interface WLAN admin=disable";

                cmdSend(netshDiable);
                dispatcherTimer.Interval = TimeSpan.FromSeconds(3);
                dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
                dispatcherTimer.Start();
            }
            else
            {
                dispatcherTimer.Interval = TimeSpan.FromSeconds(3);
                dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
                dispatcherTimer.Start();
            }
        }
        List<string> getWifiIpList()
        {
            return null;
        }
        /// <summary>
        /// Polls the hosted-network status every three seconds. It stops only after at least one
        /// client IP has been found and shown; otherwise the next tick tries again.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("我在循环打印");
            string netshCheckHost = "netsh wlan show hostednetwork";
            // The client count is matched as text, including its exact spacing, and each Contains
            // test runs netsh again, so one tick can start up to three processes.
            if (cmdSend(netshCheckHost).Contains("客户端数      : 1") || cmdSend(netshCheckHost).Contains("客户端数      : 2")|| cmdSend(netshCheckHost).Contains("客户端数      : 3"))
            {
                wifiList = cmdGetIp();
                if (wifiList.Count == 0) return;//地址表里还没有客户端的IP，下次再查
                UpdateComboBox(wifiList);
                // Once stopped, later client changes are not picked up unless a new WireLessWifi
                // is created.
                dispatcherTimer.Stop();
            }
           
        }
        public void UpdateComboBox(List<string> items)
        {
            string url= CamHelper.configHelper.SelectConfig("videoUrl");
            int index = FindMatchingIpIndex(items, url);
            // Setting SelectedIndex on the wifiSetting combo box raises that window's
            // SelectionChanged handler, which also updates its URL text box and writes videoUrl.
            Application.Current.Dispatcher.Invoke(() =>
            {
                VideoShow.menu.wifiSetting.comboBox.ItemsSource = items;//添加到下拉列表中
                VideoShow.menu.wifiSetting.comboBox.SelectedIndex = index;//设置下拉列表选中项

                VideoShow.menu.wifiSetting.labTipIp.Content = "切换ip解析数据源";

            });
            CamHelper.configHelper.UpdateConfig("videoUrl", "http://"+items[index] + ":8080/?action=stream");
        }
        /// <summary>
        /// Compares each entry with the URL's host by exact string equality, so a hostname or a
        /// differently written address never matches. A stored value that Uri cannot parse as an
        /// absolute URL throws here. Returning 0 for no match makes "not found" look the same as
        /// "first entry matched".
        /// </summary>
        static int FindMatchingIpIndex(List<string> ipList, string urlString)
        {
            // 解析 URL
            var uri = new Uri(urlString);
            string hostName = uri.Host; // 获取 URL 中的主机名部分

            // 遍历 IP 列表
            for (int i = 0; i < ipList.Count; i++)
            {
                // 比较 IP 列表中的 IP 地址与 URL 中的主机名
                if (ipList[i] == hostName)
                {
                    return i; // 返回匹配的索引
                }
            }

            // 如果没有找到匹配的 IP，返回 0
            return 0;
        }


        /// <summary>
        /// Runs one command in a hidden cmd.exe by typing it on standard input followed by exit.
        /// The returned text is therefore the whole console transcript, with the banner, prompts
        /// and echoed command included, which is why callers only search it with Contains.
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
            // 执行进程
            using (Process process = Process.Start(psi))
            {
                // 写入命令并退出
                using (StreamWriter streamWriter = process.StandardInput)
                {
                    if (streamWriter.BaseStream.CanWrite)
                    {
                        
                        streamWriter.WriteLine(command);
                        streamWriter.WriteLine("exit");
                    }
                }
                // 读取输出
                string output = process.StandardOutput.ReadToEnd();
                // Output is read to the end before waiting, because waiting first could block if
                // the process fills the output pipe.
                process.WaitForExit();  // 等待进程完成
                Console.WriteLine(output);
                return output;
            }
        }

        List<string> cmdGetIp()
        {
            string vmSubnet = "192.168.137.1";
            string deviceSubnet = "192.168.137.";

            // True while the current line lies inside the matching interface block; only header
            // lines containing 接口 change it.
            bool isVmInterfaceBlock = false;
            using var process = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/c arp -a",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            process.StartInfo = startInfo;
            process.Start();

            string line;
            List<string> ipList=new List<string>();
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                line = line.Trim();

                // 判断是否进入和退出接口块
                if (line.Contains("接口") && line.Contains(vmSubnet))
                {
                    isVmInterfaceBlock = true;
                }
                else if (line.Contains("接口") && !line.Contains(vmSubnet))
                {
                    isVmInterfaceBlock = false;
                }

                // 在虚拟机接口块中获取设备IP列表
                if (isVmInterfaceBlock && !string.IsNullOrWhiteSpace(line))
                {
                    // The header line itself starts with 接口, so only entry lines whose first
                    // column is on the subnet get through.
                    if (line.StartsWith(deviceSubnet))
                    {
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length > 0)
                        {
                            
                            if(parts[0]!="192.168.137.255")ipList.Add(parts[0]);
                            Console.WriteLine(parts[0]);
                        }
                    }
                }
            }

            process.WaitForExit();
return ipList;
        }
        /// <summary>
        /// Counts distinct adapter names from the WMI Win32_NetworkAdapter query that contain
        /// "Wireless LAN Card" and returns true for two or more. Duplicate names count once, so two
        /// adapters with identical names give a count of 1.
        /// </summary>
        bool IsUseWifiCard5G()
        {
            //先查看是否有wifi网卡
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter");

            Console.WriteLine("网络适配器列表：");
            int WifiCardCount = 0;
            // 使用 HashSet 来存储唯一的网络适配器名称
            HashSet<string> uniqueAdapters = new HashSet<string>();

            // 获取所有网络适配器名称并添加到 HashSet 中以消除重复
            Console.WriteLine("网络适配器列表：");
            using ManagementObjectCollection adapters = searcher.Get();
            foreach (ManagementObject adapter in adapters)
            {
                string name = adapter["Name"].ToString();
                adapter.Dispose();
                if (!uniqueAdapters.Contains(name))
                {
                    uniqueAdapters.Add(name);
                    Console.WriteLine($"名称: {name}");
                }
            }

            foreach (var item in uniqueAdapters)
            {
                if(item.Contains("Wireless LAN Card"))
                {
                    WifiCardCount++;
                }
            }
            if (WifiCardCount >= 2)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Maps a numeric code to one netsh or arp command and returns its raw console transcript:
        /// 0 configures the hosted network, 1 starts it, 2 stops it, 3 shows its status, 4 lists
        /// arp entries, 5 and 6 disable and enable the WLAN interface, and 7 lists interfaces. Any
        /// other code runs nothing and returns null.
        /// </summary>
        public string receiveCommand(int msg)
        {
            if (msg == 0)
            {
                //开启Ap
                string cmdSetHost = "netsh WLAN set hostednetwork mode=allow ssid=VideoAP-0001 key=YOUR_WIFI_KEY";
                return cmdSend(cmdSetHost);
            }
            else if (msg == 1)
            {
                //开启Ap
                string cmdStartHost = "netsh wlan start hostednetwork";
                return cmdSend(cmdStartHost);
            }
            else if (msg == 2)
            {
                string cmdStopHost = "netsh wlan stop hostednetwork";
                return cmdSend(cmdStopHost);
            }
            else if (msg == 3)
            {
                string cmdHostState = "netsh wlan show hostednetwork";
                return cmdSend(cmdHostState);
            }
            else if (msg == 4)
            {
                string netShgetDevice = "arp -a";
                return cmdSend(netShgetDevice);
            }
            else if (msg == 5)
            {
                string cmdDisableWlan = "netsh interface set interface \"WLAN\" admin=disable";
                return cmdSend(cmdDisableWlan);
            }
            else if (msg == 6)
            {
                string cmdEnableWlan = "netsh interface set interface \"WLAN\" admin=enable";
                return cmdSend(cmdEnableWlan);
            }
            else if (msg == 7)
            {
                string cmdShowInterface = "netsh interface show interface";
                return cmdSend(cmdShowInterface);
            }
            return null;


        }
    }
}
