/*
 * Runs the activation dialog. Digits typed into the text boxes in panel sp are joined into a code,
 * which is posted either as a first activation or as a reactivation, depending on the radio
 * choice. Replies arrive through GlobalEvents handlers subscribed in the constructor. A "200"
 * message from either server event leads to Openexe, which writes hashed machine keys and the code
 * to the registry through ZhuceHelper, unsubscribes all four handlers and closes with DialogResult
 * true. Other replies only show a tip in the chosen language, and keys raised through Setkeys are
 * kept in activationModel fields key0 to key2.
 */
using CamHelper;
using Newtonsoft.Json.Linq;
using System;
using System.Media;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VideoShow2.Events;

namespace VideoShow
{
    /// <summary>
    /// ActiveDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ActiveDialog : Window
    {
      
        private ZhuceHelper zhuceHelper;
        /// <summary>
        /// Set only by ExtractIds; these three are static, so every dialog instance shares them.
        /// </summary>
        private static string serialNumber;
        private static string vendorId;
        private static string productId;
        /// <summary>
        /// Set to "9" by GlobalEvent_OpenSoft when a "10" message arrives; in that state the
        /// constructor activates at once without waiting for input.
        /// </summary>
        private string ready = "3";
        private string codeStr = "";
        /// <summary>
        /// True selects first activation and false selects reactivation; Lang_Checked changes it
        /// from the radio button Tag.
        /// </summary>
        bool IsFirst = true;

        public ActiveDialog()
        {
            InitializeComponent();
            this.Loaded += ActiveDialog_Loaded;
            // The helper must exist before any handler subscribed below can reach Openexe, which
            // calls into it.
            CheckZhuce();
            GlobalEvents.GlobalEvent_Setkeys += GlobalEvent_Setkeys;
            GlobalEvents.GlobalEvent_ReJihuoServer+= GlobalEvent_ReJihuoServer;
            GlobalEvents.GlobalEvent_JihuoServer+= GlobalEvent_JihuoServer;
            GlobalEvents.GlobalEvent_OpenSoft += this.GlobalEvent_OpenSoft;
            if (ready == "9")
            {
                Openexe();
            }
        }
        /// <summary>
        /// Only indices 0 to 2 are stored; ZhuceHelper raises one event per MAC address, so a
        /// fourth or later address is dropped here.
        /// </summary>
        private void GlobalEvent_Setkeys(object sender, CustomEventArgs<int, string> e)
        {
            switch (e.Message)
            {
                case 0:
                    activationModel.key0 = e.AdditionalData;
                    break;
                case 1:
                    activationModel.key1 = e.AdditionalData;
                    break;
                case 2:
                    activationModel.key2 = e.AdditionalData;
                    break;
            }
        }

        //获取语言
        private bool IsChinese()
        {
            // Reads the language from the app section of the INI settings; any value other than
            // "zh", including a missing one, gives English text.
            string language = CameraHelper.GetInIValue("app", "language");
            if (language == "zh") return true; else return false;
        }
        /// <summary>
        /// Handles the reply to the first-activation post; anything but "200" leaves the dialog
        /// open with an error tip.
        /// </summary>
        private void GlobalEvent_JihuoServer(object sender, CustomEventArgs<string> e)
        {
           if(e.Message=="200")
            {
                Openexe();
            }
            else
            {
                if (IsChinese())
                {
                    txt_tip.Text = "激活码错误，请重新输入";
                }
                else
                {
                    txt_tip.Text = "Activation code error, please re-enter";
                }
            }
        }

        /// <summary>
        /// Handles the reply to the reactivation post; a failure is shown as no earlier install
        /// record for this machine.
        /// </summary>
        private void GlobalEvent_ReJihuoServer(object sender, CustomEventArgs<string> e)
        {
            if (e.Message == "200")
            {
                Openexe();
            }
            else
            {
                if (IsChinese())
                {
                    txt_tip.Text = "本机未有安装记录，请选择首次安装";
                }
                else
                {
                    txt_tip.Text = "This machine has no installation record, please select the first installation";
                }
            }
        }

        /// <summary>
        /// ZhuceHelper.ReadAll raises this with "10" when the stored day value reads "10".
        /// </summary>
        private void GlobalEvent_OpenSoft(object sender, CustomEventArgs<string> e)
        {
            if (e.Message == "10")
            {
                ready = "9";
            }
        }

        /// <summary>
        /// The order matters: Zhu writes the path keys and resets the counters, which sets codeStr
        /// to nine zeros, and CreatRegedit1 then overwrites codeStr with the entered code. The
        /// handlers are removed before closing so the static GlobalEvents stop referring to this
        /// window. Any exception is swallowed and the dialog stays open.
        /// </summary>
        private void Openexe()
        {
            try
            {
                zhuceHelper.Zhu();
                zhuceHelper.CreatRegedit1(activationModel.jihuocode, "codeStr");
                GlobalEvents.GlobalEvent_Setkeys -= GlobalEvent_Setkeys;
                GlobalEvents.GlobalEvent_ReJihuoServer -= GlobalEvent_ReJihuoServer;
                GlobalEvents.GlobalEvent_JihuoServer -= GlobalEvent_JihuoServer;
                GlobalEvents.GlobalEvent_OpenSoft -= this.GlobalEvent_OpenSoft;
                DeleteFile();
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Deletes the config file at this fixed path if it exists; ZhuceHelper.Fileexists checks
        /// the same path, and delete errors are ignored.
        /// </summary>
        private static void DeleteFile()
        {
            string filePath = "C:\\MG\\VideoShow2\\config";
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    //文件存在则删除
                    System.IO.File.Delete(filePath);
                }
                else
                {
                }
            }
            catch (Exception)
            { }
        }

        private void CheckZhuce()
        {
            zhuceHelper = new ZhuceHelper();
        }

        /// <summary>
        /// Takes the last four characters as the serial and the four characters after "VID_" and
        /// after "PID_". Example: "USB\VID_1A2B&amp;PID_3C4D\5&amp;ABCD" gives vendor 1A2B, product
        /// 3C4D and serial ABCD. If a marker is absent, IndexOf returns -1, so reading starts at
        /// index 3. Any exception leaves all three fields unchanged.
        /// </summary>
        private static void ExtractIds(string deviceId)
        {
            try
            {
                var sn = deviceId.Substring(deviceId.Length - 4);

                int idxS = deviceId.IndexOf("VID_") + 4;
                var vId = deviceId.Substring(idxS, 4);

                int idxP = deviceId.IndexOf("PID_") + 4;
                var pId = deviceId.Substring(idxP, 4);

                serialNumber = sn;
                vendorId = vId;
                productId = pId;
            }
            catch (Exception)
            { }

        }

        private void ActiveDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the first digit box focus so BtnNum_Click has a box to fill.
            txt_1.Focus();
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled only while this handler runs and is enabled again at its
            // end.
            btn_save.IsEnabled = false;
            codeStr = "";
            // Joins the trimmed text of every TextBox in sp in child order, so nine one-digit
            // boxes give a nine-character code.
            foreach (var item in sp.Children)
            {
                TextBox t = item as TextBox;
                if (t != null)
                {
                    codeStr += t.Text.Trim();
                }
            }
            // Raises the current machine keys through Setkeys, so activationModel holds fresh keys
            // before either post.
            zhuceHelper.GetKeyvalue();
            if (IsFirst)
            {
                // Only a code of exactly nine characters is posted in first-activation mode;
                // reactivation posts without checking the code.
                if (codeStr.Length == 9)
                {
                    activationModel.jihuocode = codeStr;
                    VideoShow.GetPost.PosttoServer.PostJihuoma();
                }
                else
                {
                    if (IsChinese())
                    {
                        this.txt_tip.Text = "请输入9位激活码！";
                    }
                    else
                    {
                        txt_tip.Text = "Please enter 9-digit activation code!";
                    }
                }
            }
            else
            {
                VideoShow.GetPost.PosttoServer.PostReJihuoma();
            }
            btn_save.IsEnabled = true;
        }

        /// <summary>
        /// Expects JSON with an integer "code" and a "message". Code 1 stores codeStr under
        /// HKCU\SOFTWARE\VideoShow and closes with DialogResult true, and any other code shows the
        /// message in red. A parse error or a missing field falls into the catch and shows a
        /// network error.
        /// </summary>
        private void Auth_HttpResponseResultEvent(string res)
        {
            try
            {
                JObject jObject = JObject.Parse(res);
                int code = (int)jObject["code"];
                string message = jObject["message"].ToString();
                if (code != 1)
                {
                    this.txt_tip.Text = message;
                    this.txt_tip.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E02020"));
                    this.txt_1.Focus();
                    return;
                }
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
                //软件代理商码
                Microsoft.Win32.RegistryKey software1 = key.CreateSubKey("SOFTWARE\\VideoShow", true);
                software1.SetValue("codeStr", this.codeStr, Microsoft.Win32.RegistryValueKind.String);

                this.DialogResult = true;
                this.Close();
                
            }
            catch (Exception)
            {
                if (IsChinese())
                {
                    txt_tip.Text = "网络异常";
                }
                else
                {
                    txt_tip.Text = "Network exception";
                }
                this.txt_tip.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E02020"));
                this.txt_1.Focus();
            }
        }

        /// <summary>
        /// Btn数字事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNum_Click(object sender, RoutedEventArgs e)
        {
            // Writes the button caption into the focused digit box and moves focus to the next
            // child of sp, so digits fill the boxes from left to right. On the last box, focus
            // stays where it is. The click does nothing unless a box inside sp has focus.
            Button b = sender as Button;
            TextBox t = FocusManager.GetFocusedElement(this) as TextBox;
            if (t != null && sp.Children.Contains(t))
            {
                t.Text = b.Content.ToString();
                int index = sp.Children.IndexOf(t);
                if (index < sp.Children.Count - 1)
                {
                    index++;
                    (sp.Children[index]).Focus();
                }
            }
        }

        private void Lang_Checked(object sender, RoutedEventArgs e)
        {
            // A Tag of "First" selects first activation; any other Tag selects reactivation.
            if ((sender as RadioButton).Tag.ToString() == "First")
            {
                IsFirst = true;
            }
            else
            {
                IsFirst = false;
            }
        }
    }
}
