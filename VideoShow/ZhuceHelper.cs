/*
 * Builds machine-bound keys and keeps registration state under one subkey of HKEY_CURRENT_USER.
 * Each key is the uppercase MD5 of a MAC address joined with the CPU processor ID, the BIOS serial
 * and the name "VS2". The IDs come from wmic output and the MACs from parsed ipconfig /all output,
 * all captured through hidden cmd.exe processes. Init checks these hashes against all stored
 * values, Zhu writes them as path0, path1 and so on along with counter and date values, and
 * GetKeyvalue and WrR raise each hash through GlobalEvents.Setkeys.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Management;
using VideoShow2.Events;

namespace VideoShow
{
    /// <summary>
    /// 实现注册表的方法
    /// </summary>

    public class ZhuceHelper
    {
        /// <summary>
        /// Filled by GetMacByIpConfig, which appends to this list without clearing it and skips
        /// duplicates, so repeated calls keep earlier entries.
        /// </summary>
        public List<string> macs = new List<string>();
        /// <summary>
        /// These initializers run the wmic commands once for each instance, when the instance is
        /// created.
        /// </summary>
        private string cid = GetCID();
        private string bid = GetBID();
        /// <summary>
        /// A short date in the current culture, so its format follows the regional settings.
        /// </summary>
        private string day = DateTime.Now.ToString("d");
        static string name = "VS2";
        static string lujing1 = "software\\Adobe\\path\\"+name;
        static RegistryKey key=Registry.CurrentUser;
        /// <summary>
        /// The static initializer creates the subkey when the type is first used, so the later
        /// OpenSubKey calls find it.
        /// </summary>
        static RegistryKey software = key.CreateSubKey(lujing1);
      
        /// <summary>
        /// Returns the first marker string as soon as any MAC's hash matches a stored registry
        /// value; otherwise, or on any exception, it returns the second.
        /// </summary>
        public string Init()
        {
            try
            {
                bool s = false;
                List<string> sw = new List<string>();
                {
                    string CID_BID = cid + bid;
                    macs = GetMacByIpConfig();//所有mac
                    string path = GetRegistryValue(lujing1, name);
                    sw = ReadAll();
                    for (int i = 0; i < macs.Count; i++)
                    {
                        // The hash input is the MAC text followed by the CPU ID, the BIOS serial
                        // and "VS2", with no separators.
                        string u = GetMd5(macs[i] + CID_BID + name);
                        s = sw.Contains(u);
                        if (s == true)
                        {
                            return "mgfuck";
                        }
                    }
                    if (s == false)
                    {
                        return "OOXX";
                    }
                }
                return "OOXX";
            }
            catch (Exception)
            {
                return "OOXX";
            }

        }
        /// <summary>
        /// Relies on macs having been filled first by Init or GetKeyvalue; with an empty list, no
        /// path values are written and only ReTime's values are.
        /// </summary>
        public void Zhu()
        {
            string value = cid + bid;
            WrR(macs, value);
            ReTime();
        }
        /// <summary>
        /// The value name comes from the list index, so the MAC at index i is stored as path plus i
        /// and raised as key i; null entries are skipped but keep their index.
        /// </summary>
        public void WrR(List<string> macs, string key)
        {
            string a = "path";
            for (int i = 0; i < macs.Count; i++)
            {
                if (macs[i] != null)
                {
                    string value = GetMd5(macs[i] + key + name);
                    GlobalEvents.RaiseGlobalEvent_Setkeys(this, i, value);
                    CreatRegedit(value, a + i);
                }
            }
        }

        /// <summary>
        /// Refreshes macs and raises each MAC's hash with its index, without writing to the
        /// registry. ReadAll still runs, so a stored day of "10" raises OpenSoft here as well.
        /// </summary>
        public void GetKeyvalue()
        {
            bool s = false;
            List<string> sw = new List<string>();
            {
                string CID_BID = cid + bid;
                macs = GetMacByIpConfig();//所有mac
                string path = GetRegistryValue(lujing1, name);
                sw = ReadAll();
                for (int i = 0; i < macs.Count; i++)
                {
                    if (macs[i] != null)
                    {
                        string u = GetMd5(macs[i] + CID_BID + name);
                        GlobalEvents.RaiseGlobalEvent_Setkeys(this, i, u);
                    }
                }
            }
        }
        private void SetKeys(int n, string mac)
        {
            switch (n)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
            }
        }
        public bool Fileexists()
        {
            string filePath = "C:\\MG\\VideoShow2\\config";
            if (System.IO.File.Exists(filePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Sets num and times to "0", both dates to today and days to "1", and resets codeStr to
        /// nine zeros.
        /// </summary>
        private void ReTime()
        {
            CreatRegedit("0", "num");
            CreatRegedit("0", "times");
            CreatRegedit(day, "day");
            CreatRegedit(day, "time");
            CreatRegedit("1", "days");
            CreatRegedit("000000000", "codeStr");
        }
        /// <summary>
        /// 给注册表项赋值，即“键值对”赋值
        /// </summary>
        /// <param name="input">数据值</param>
        public static void CreatRegedit(string input, string name)
        {
            // Each call opens the subkey, creating it if needed, and sets one string value,
            // replacing any earlier value with that name.
            RegistryKey key = Registry.CurrentUser;//计算机用户 HKEY-CURRENT-USER
            RegistryKey software = key.CreateSubKey(lujing1);//创建项

            software.SetValue(name, input);
        }
        public void CreatRegedit1(string input, string name)
        {
            // The name argument is not used; the value always goes to codeStr.
            CreatRegedit(input, "codeStr");
        }

        /// <summary> 
        /// MD5加密(32位大写) 
        /// </summary> 
        /// <param name="input"></param> 
        /// <returns></returns> 
        public static string GetMd5(string input)
        {
            // Hashes the ASCII bytes of the input, so non-ASCII characters turn into '?' before
            // hashing. Each of the 16 bytes becomes two uppercase hex digits, giving 32
            // characters.
            MD5 md5 = MD5.Create();//实例化一个md5对像
                                   // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
            byte[] data = md5.ComputeHash(Encoding.ASCII.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("X2"));//加密结果"x2"结果为32位,"x3"结果为48位,"x4"结果为64位
            }
            return sb.ToString();
        }
        private static string GetCID()
        {
            // cpu的序列号
            //正常情况下只要处理器没有损坏，是永远不会变化的
            //cpu的序列号可以作为机器的唯一标识
            string command = "wmic cpu get processorid";

            // Keeps the trimmed text after the last "ProcessorId" in the captured output.
            return ExecuteCMD(command, output => GetTextAfterSpecialText(output, "ProcessorId"));
        }
        //用于获取指定注册表下对应的值，具体注册表项路径必须在括号里给出
        private static string GetRegistryValue(string path, string paramName)
        {
            string value = string.Empty;
            RegistryKey key = Registry.CurrentUser;
            RegistryKey software = key.OpenSubKey(path);//具体注册项

            // Gives an empty string when the key is missing and null when the value is missing.
            if (software != null) value = (string)software.GetValue(paramName);

            return value;
        }
        private static string GetBID()
        {
            string command = "wmic bios get serialnumber";
            return ExecuteCMD(command, output => GetTextAfterSpecialText(output, "SerialNumber"));
        }
        /// <summary>
        /// Returns the trimmed text after the last occurrence of specialText. It returns null when
        /// either input is blank, when there is no match, or when the match sits at index 0.
        /// Example: output ending in "SerialNumber\r\nABC123\r\n" gives "ABC123".
        /// </summary>
        private static string GetTextAfterSpecialText(string fullText, string specialText)
        {
            if (string.IsNullOrWhiteSpace(fullText) || string.IsNullOrWhiteSpace(specialText))
            {
                return null;
            }
            string target = null;
            var startIndex = fullText.LastIndexOf(specialText);
            if (startIndex > 0)
            {
                target = fullText.Substring(startIndex + specialText.Length).Trim();
            }
            return target;
        }
        
        private static string ExecuteInCmd(string cmdline)
        {
            // Runs the command in a hidden cmd.exe and returns only standard output. The appended
            // "&exit" ends the shell, which lets ReadToEnd finish.
            using (Process p = new System.Diagnostics.Process())
            {
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;//不使用操作系统外壳程序   
                p.StartInfo.RedirectStandardInput = true;//重定向输入   
                p.StartInfo.RedirectStandardOutput = true;//重定向输出 
                p.StartInfo.RedirectStandardError = true;//重定向错误输出   
                p.StartInfo.CreateNoWindow = true;//不显示窗口 
                p.Start();
                p.StandardInput.AutoFlush = true;
                p.StandardInput.WriteLine(cmdline + "&exit");
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
                return output;
            }
        }
        private static string ExecuteCMD(string cmd, Func<string, string> filterFunc)
        {
            var p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;//不使用操作系统外壳程序   
            p.StartInfo.RedirectStandardInput = true;//重定向输入   
            p.StartInfo.RedirectStandardOutput = true;//重定向输出 
            p.StartInfo.RedirectStandardError = true;//重定向错误输出   
            p.StartInfo.CreateNoWindow = true;//不显示窗口 
            p.Start();
            // The added " &exit" closes the shell so that ReadToEnd and WaitForExit return;
            // filterFunc then turns the raw output into the value.
            p.StandardInput.WriteLine(cmd + " &exit");//输入命令 
            p.StandardInput.AutoFlush = true;
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(); //等待程序执行完退出进程 
            p.Close();
            return filterFunc.Invoke(output);
        }
        private List<string> GetMacByIpConfig()
        {
            int j = 0;
            int n = 0;
            // Switches the console to code page 437 before ipconfig runs; the parsing below
            // matches English labels such as "Description" and "Physical Address".
            var lines = ExecuteInCmd("chcp 437&&ipconfig/all");//ipconfig /all参数 物理地址
            // Splits on both CR and LF and drops empty pieces, so j counts each text line once.
            foreach (var line in from l in lines.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                 let x = l.Trim()
                                 select x)
            {
                j = j + 1;
                if (!string.IsNullOrEmpty(line))
                {
                    // An adapter whose description contains any of these words is skipped, and
                    // because its Description line never updates n, its address line is not taken
                    // either.
                    if (line.StartsWith("Description") && line.Contains("Virtual")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("USB")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("Bluetooth")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("Tunnel")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("VPN")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("VMware")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("Loopback")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("Pseudo")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("isatap")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("蓝牙")) continue;//去除虚拟网卡
                    if (line.StartsWith("Description") && line.Contains("虚拟")) continue;//去除虚拟网卡
                    // n holds the j of the last kept Description line, and an address is taken
                    // only from the line right after it. Example: Description at j=5 and Physical
                    // Address at j=6 is taken; if the address were at j=7, it would not be.
                    if (line.StartsWith("Description"))
                    {
                        n = j;
                    }
                    if (line.StartsWith("Physical Address") && n == j - 1)
                    {
                        // Takes the characters from index 36 onward as the address, relying on
                        // ipconfig's padded label column.
                        if (!macs.Contains(line.Substring(36))) { macs.Add(line.Substring(36)); }
                    }

                }
            }

            return macs;
        }
        /// <summary>
        /// Returns every value under the subkey as a string, in GetValueNames order, and raises
        /// OpenSoft when the day value reads "10".
        /// </summary>
        public List<string> ReadAll()
        {
            List<string> s = new List<string>();
            string[] valueNames;

            //下面两行的作用是读取指定注册表下的所有值，这些值以键值对形式存储，返回值是数组。
            //例如注册表项中有三个名字为a、b、c的键，对应的键值分别为a1、b1、c1
            //则下面两行将依次返回：a、b、c和a1、b1、c1
            RegistryKey key = Registry.CurrentUser;
            // Opens the subkey read-only; the static initializer has already created it.
            RegistryKey software = key.OpenSubKey(lujing1);
            valueNames = software.GetValueNames();
            foreach (string valueName in valueNames)
            {
                if (valueName == "day")
                {
                    if (software.GetValue(valueName).ToString() == "10")
                    {
                        GlobalEvents.RaiseGlobalEvent_OpenSoft(null, "10");
                    }
                }
                if (valueName == "path0")
                {
                }
                if (valueName == "path1")
                {
                }
                if (valueName == "path2")
                {
                }
                s.Add(software.GetValue(valueName).ToString());
            }
            key.Close();
            return s;
        }

    }
}
