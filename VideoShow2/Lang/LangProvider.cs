using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace VideoShow2.Lang
{
    /// <summary>
    /// Localized UI strings read from one shared resource dictionary; XAML binds to these static
    /// properties and is refreshed through StaticPropertyChanged.
    /// </summary>
    public class LangProvider
    {
        /// <summary>
        /// Starts on zh-CN, so every string comes from that file until SetLang is called.
        /// </summary>
        private static ResourceDictionary langRes = new ResourceDictionary()
        {
            Source = new Uri("Lang/Langxaml/zh-CN.xaml", UriKind.RelativeOrAbsolute)
        };

        /// <summary>
        /// WPF looks up a static event with exactly this name to refresh bindings on static
        /// properties; renaming it silently stops every refresh.
        /// </summary>
        public static event PropertyChangedEventHandler StaticPropertyChanged;

        /// <summary>
        /// 获取当前系统语言
        /// </summary>
        public static string CultureLanguage()
        {
            // Returns culture name and display name joined by '#', e.g. "en-US#English (United
            // States)" on an English system.
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            string name = currentCulture.Name;
            string displayName = currentCulture.DisplayName;
            Console.WriteLine("当前语言名称：" + name);
            Console.WriteLine("当前语言本地化名称：" + displayName);
            return name + "#" + displayName;
        }

        /// <summary>
        /// Each getter reads the dictionary on every call, so values follow the file loaded last.
        /// The key must match the XAML key exactly, case included; a missing key yields null and
        /// ToString throws.
        /// </summary>
        [Notify] public static string Caidan => langRes["caidan"].ToString();
        [Notify] public static string Reset => langRes["reset"].ToString();
        [Notify] public static string Minimize => langRes["minimize"].ToString();
        [Notify] public static string Scan => langRes["scan"].ToString();
        [Notify] public static string Select => langRes["select"].ToString();
        [Notify] public static string Annotations => langRes["annotations"].ToString();
        [Notify] public static string Rubber => langRes["rubber"].ToString();
        [Notify] public static string Revoke => langRes["revoke"].ToString();
        [Notify] public static string Recovery => langRes["recovery"].ToString();
        [Notify] public static string Photograph => langRes["photograph"].ToString();
        [Notify] public static string Delayedphoto => langRes["delayedphoto"].ToString();
        [Notify] public static string Screenrecord => langRes["screenrecord"].ToString();
        [Notify] public static string Screenadjustment => langRes["screenadjustment"].ToString();
        [Notify] public static string Setup => langRes["setup"].ToString();
        [Notify] public static string Launch => langRes["launch"].ToString();
        [Notify] public static string Putitaway => langRes["putitaway"].ToString();
        [Notify] public static string Teachingcomparison => langRes["teachingcomparison"].ToString();
        [Notify] public static string Preserve => langRes["preserve"].ToString();
        [Notify] public static string Rotate => langRes["Rotate"].ToString();
        [Notify] public static string Medal => langRes["medal"].ToString();
        [Notify] public static string FaultDetection => langRes["Fault Detection"].ToString();
        [Notify] public static string ComprehensiveDetectionOfSoftwareUsabilityIssues => langRes["Comprehensive detection of software usability issues"].ToString();
        [Notify] public static string ImmediateDetection => langRes["Immediate Detection"].ToString();
        [Notify] public static string HardwareDetection => langRes["Hardware Detection"].ToString();
        [Notify] public static string GraphicsDriver => langRes["Graphics Driver"].ToString();
        [Notify] public static string CameraOccupied => langRes["Camera Occupied"].ToString();
        [Notify] public static string SoftwareVersion => langRes["Software Version"].ToString();
        [Notify] public static string CheckingHardwareConnection => langRes["Checking Hardware Connection"].ToString();
        [Notify] public static string NotConnectedToBooth => langRes["Not Connected to Stage"].ToString();
        [Notify] public static string GraphicsDriverNotInstalledProperly => langRes["Graphics Driver Not Installed Properly"].ToString();
        /// <summary>
        /// Shares the "Camera Occupied" key with CameraOccupied, so both always show the same text.
        /// </summary>
        [Notify] public static string CameraOccupiedDuringCheck => langRes["Camera Occupied"].ToString();
        [Notify] public static string VersionNotUpdated => langRes["Version Not Updated"].ToString();
        [Notify] public static string CheckCompletedSoftwareNormal => langRes["Detection Completed, Software All Normal"].ToString();
        [Notify] public static string FeedbackSuggestions => langRes["Feedback Suggestions"].ToString();
        [Notify] public static string ScanQRCodeFeedbackSuggestions => langRes["Scan QR Code with WeChat to Provide Feedback"].ToString();
        [Notify] public static string LanguageSelection => langRes["Language Selection"].ToString();
        [Notify] public static string ScreenRecording => langRes["Screen Recording"].ToString();
        [Notify] public static string StartRecording => langRes["Start Recording"].ToString();
        [Notify] public static string RecordingInProgress => langRes["Recording in Progress"].ToString();
        [Notify] public static string ContinueRecording => langRes["Continue Recording"].ToString();
        [Notify] public static string RecordingSettings => langRes["Recording Settings"].ToString();
        [Notify] public static string AudioSettings => langRes["Audio Settings"].ToString();
        [Notify] public static string Speaker => langRes["Speaker"].ToString();
        [Notify] public static string Microphone => langRes["Microphone"].ToString();
        [Notify] public static string SpeakerAndMicrophone => langRes["Speaker + Microphone"].ToString();
        [Notify] public static string StorageDirectory => langRes["Storage Directory"].ToString();
        [Notify] public static string ChangeDirectory => langRes["Change Directory"].ToString();
        [Notify] public static string OpenFolder => langRes["Open Folder"].ToString();
        [Notify] public static string Delete => langRes["Delete"].ToString();
        [Notify] public static string Save => langRes["Save"].ToString();
        [Notify] public static string Exit => langRes["Exit"].ToString();
        [Notify] public static string Zoom => langRes["Zoom"].ToString();
        [Notify] public static string Auto => langRes["Auto"].ToString();
        [Notify] public static string Brightness => langRes["Brightness"].ToString();
        [Notify] public static string SceneMode => langRes["Scene Mode"].ToString();
        [Notify] public static string ScreenLock => langRes["Screen Lock"].ToString();
        [Notify] public static string ScreenMirroring => langRes["Screen Mirroring"].ToString();
        [Notify] public static string WirelessBooth => langRes["Wireless Booth"].ToString();
        [Notify] public static string SignalSource => langRes["Signal Source"].ToString();
        [Notify] public static string Focus => langRes["Focus"].ToString();
        [Notify] public static string Lock => langRes["Lock"].ToString();
        [Notify] public static string ImageQuality => langRes["Image Quality"].ToString();
        [Notify] public static string Resolution => langRes["Resolution"].ToString();
        [Notify] public static string Album => langRes["Album"].ToString();
        [Notify] public static string Booth => langRes["Booth"].ToString();
        [Notify] public static string SaveImage => langRes["Save Image"].ToString();
        [Notify] public static string Cancel => langRes["Cancel"].ToString();
        [Notify] public static string SelectTimeInterval => langRes["SelectTimeInterval"].ToString();
        [Notify] public static string Seconds5 => langRes["Seconds5"].ToString();
        [Notify] public static string Seconds10 => langRes["Seconds10"].ToString();
        [Notify] public static string On => langRes["On"].ToString();
        [Notify] public static string Off => langRes["Off"].ToString();
        [Notify] public static string Clear => langRes["Clear"].ToString();
        [Notify] public static string UltraClear => langRes["UltraClear"].ToString();
        [Notify] public static string Countdowntotakingphotos => langRes["Countdown to taking photos"].ToString();
        [Notify] public static string Identifynonconnected => langRes["Identify non connected"].ToString();
        [Notify] public static string Copy => langRes["Copy"].ToString();
        [Notify] public static string Search => langRes["Search"].ToString();

        /// <summary>
        /// Has no [Notify], so SetLang raises no change for it and bound targets keep the previous
        /// language's text.
        /// </summary>
        public static string RefreshMessage => langRes["refreshMessage"].ToString();

        /// <summary>
        /// 切换语言并通知所有标记的属性刷新
        /// </summary>
        public static void SetLang(string lang)
        {
            // lang is a file name stem, e.g. "en-US" becomes "Lang/Langxaml/en-US.xaml". Setting
            // Source loads the file at once, so the events below make bindings re-read the new
            // strings; an unknown name fails here before any event is raised.
            langRes.Source = new Uri("Lang/Langxaml/" + lang + ".xaml", UriKind.RelativeOrAbsolute);

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Looked up by its full name as a string: renaming the class or namespace makes this
            // null and the next line throws.
            Type providerType = assembly.GetType("VideoShow2.Lang.LangProvider");
            PropertyInfo[] properties = providerType.GetProperties(BindingFlags.Static | BindingFlags.Public);
            foreach (PropertyInfo property in properties)
            {
                // Only [Notify] properties get an event; each is raised separately with a null
                // sender, as static property change events expect.
                if (property.IsDefined(typeof(NotifyAttribute), true))
                {
                    StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(property.Name));
                }
            }
        }
    }

    /// <summary>
    /// Marker only; its one effect is to select which properties SetLang announces.
    /// </summary>
    public class NotifyAttribute : Attribute
    {
    }
}
