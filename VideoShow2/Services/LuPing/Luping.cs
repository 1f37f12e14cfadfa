/*
 * Drives the native AudioVideoProc and Log libraries to record the primary screen, with system
 * sound and microphone, into a timestamped mp4 under the configured save folder. Inits registers
 * the log callback, creates native module 0 and starts Dowork, an endless background loop that
 * polls the shared command code taskrecordnum every 40 ms. Load subscribes to the global Record
 * and UpdateRecord events; their handlers either run SetRecord and post the start command or post
 * pause, continue and finish commands, which the loop executes on module 0 before resetting the
 * code to idle. Close releases capture, deletes the module and unsubscribes.
 */
using log4net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using VideoShow2.Services.Logger;
using VideoShow2.Views;
using Application = System.Windows.Application;

namespace VideoShow2.Services.LuPing
{
    public class Luping
    {
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetMindCapAttrWarn")]
        private static extern void SetMindCapAttrWarn(bool IsMind);
        public delegate void CallbackDebug(string Message);
        /// <summary>
        /// 设置回调函数
        /// </summary>
        /// <param name="DebugLogFun"></param>
        [DllImport("Log.dll", EntryPoint = "SetCallBack")]
        private static extern void SetCallBack(CallbackDebug DebugLogFun);
        /// <summary>
        /// Kept in a static field so the delegate marshalled to Log.dll is not garbage-collected
        /// while native code still holds its function pointer; Inits assigns it before passing it
        /// to SetCallBack.
        /// </summary>
        public static CallbackDebug callback;

        /// <summary>
        /// 数据回调函数
        /// </summary>
        public delegate void CapDataFuntion(int CapNum, int CapW, int CapH, IntPtr Data, int length);
        public static CapDataFuntion callbackdata;

        private static int sum;
        private static string filePath;
        private static bool ones;
        private bool huaguo;
        private static bool isTickdo;
        private bool isChouren;
        private bool btntj;
        static string[] videolists;
        static string[] videofbllists;
        public static int CapH = 720;
        public static int CapW = 1280;
        static bool show = true;
        /// <summary>
        /// Static initialisers run in declaration order, so these use CapW and CapH as already set:
        /// 1280f / 1280 gives 1. They are computed once and do not follow later changes to CapW or
        /// CapH.
        /// </summary>
        static float offsetx = 1280f / CapW;
        static float offsety = 720f / CapH;
        static int counts = 900000;
        static string[] strings = { "1" };
        /// <summary>
        /// Camera number released by Close; nothing in this class changes it from 0.
        /// </summary>
        static int videonum = 0;
        static string jiangema;
        static int videocounts;
        static int videofblcounts;
        /// <summary>
        /// Command code shared between the event handlers and the Dowork loop: 0 initial, 1 start,
        /// 2 pause, 3 continue, 4 finish, 5 idle. Writers store a code directly; the loop resets it
        /// to 5 only after acting on it.
        /// </summary>
        public static int taskrecordnum;
        static Task taskrecord;
        static int SceneMode = 0;
        static BitmapSource bitmap;
        static byte[] imageData;
        static int Num = 0;
        static double desaturationFactor = 0.5;
        static double darknessFactor = 1;

        static double transform = 0;
        static int zhenLvSet = 25;
        static Stopwatch sw = new Stopwatch();
        static  int lengthCurrent;

        /// <summary>
        /// Must run before recording: the log callback is registered first, module 0 is created
        /// before anything else uses it, and Dowork is started last. Dowork never returns, so each
        /// call leaves one more loop running.
        /// </summary>
        public void Inits()
        {
            callback = CallBackFunction;
            SetCallBack(callback);
            Module_New(0);
            SetMindCapAttrWarn(false);
            IntPtr strSplit = GetSplitStr();
            // Copies the native ANSI string into a managed string; the pointer itself is not freed
            // here.
            jiangema = Marshal.PtrToStringAnsi(strSplit);
            taskrecordnum = 0;
            taskrecord = Task.Run(Dowork);
        }
        [DllImport("Log.dll", EntryPoint = "SetAttr")]
        private static extern void SetAttr(bool writeMegDisk);
        [DllImport("AudioVideoProc.dll", EntryPoint = "EnabelDebug")]
        private static extern void EnabelDebug();


        [DllImport("AudioVideoProc.dll", EntryPoint = "SnapShootWH")]
        static extern IntPtr SnapShootWH(int CapNum, int Capidth, int CapHeight, IntPtr ImgPath, bool f1, bool f2);
        [DllImport("AudioVideoProc.dll", EntryPoint = "SnapShoot")]
        static extern IntPtr SnapShoot(int CapNum, IntPtr filepath);
        [DllImport("AudioVideoProc.dll", EntryPoint = "SnapShootData")]
        static extern IntPtr SnapShootData(int CapNum, int Capidth, int CapHeight, bool IsCutBlackEdge);

        /// <summary>
        /// 用于更改向视频中添加的字符串分割符
        /// </summary>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetSplitStr")]
        static extern IntPtr GetSplitStr();
        /// <summary>
        /// 初始化模块管理
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "Module_New")]
        static extern bool Module_New(int ModuleNum);
        /// <summary>
        /// 获取相机列表
        /// </summary>
        /// <param name="CameraNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetCameraWHList")]
        static extern IntPtr GetCameraWHList(int CameraNum);
        /// <summary>
        /// 卸载模块
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "Module_Delete")]
        static extern bool Module_Delete(int ModuleNum);
        /// <summary>
        /// 获取此模块使用的相机列表
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetCameraList")]
        static extern IntPtr GetCameraList(int ModuleNum);
        /// <summary>
        /// 停止录像
        /// </summary>
        [DllImport("AudioVideoProc.dll", EntryPoint = "StopCapForCallBack")]
        static extern void StopCapForCallBack();
        /// <summary>
        /// 释放相机
        /// </summary>
        /// <param name="CapNum"></param>
        [DllImport("AudioVideoProc.dll", EntryPoint = "FinishCapForCallBack")]
        static extern void FinishCapForCallBack(int CapNum);
        /// <summary>
        /// 开启数据回调函数
        /// </summary>
        /// <param name="CapNum"></param>
        /// <param name="CapW"></param>
        /// <param name="CapH"></param>
        /// <param name="CapTime"></param>
        /// <param name="CallBackFun"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "StartCapForCallBack")]
        static extern bool StartCapForCallBack(int CapNum, int CapW, int CapH, int CapTime, CapDataFuntion CallBackFun);
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "Init")]
        static extern bool Init(int ModuleNum);
        /// <summary>
        /// 设置混音规则
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <param name="MixFilterString"></param>
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetMixFilter")]
        static extern void SetMixFilter(int ModuleNum, IntPtr MixFilterString);
        /// <summary>
        /// FFmpeg是否已经启动 
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetIsInit")]
        static extern bool GetIsInit(int ModuleNum);
        /// <summary>
        /// 开始录屏
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "StartRecord")]
        static extern bool StartRecord(int ModuleNum);
        /// <summary>
        /// 继续录屏
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "ContinueRecord")]
        static extern bool ContinueRecord(int ModuleNum);
        /// <summary>
        /// 暂停录屏
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "PauseRecord")]
        static extern bool PauseRecord(int ModuleNum);
        /// <summary>
        /// 结束录屏
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "StopRecord")]
        static extern bool StopRecord(int ModuleNum);
        /// <summary>
        /// 完成录屏
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "FinishRecord")]
        static extern bool FinishRecord(int ModuleNum);
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetRecordFixSize")]
        static extern bool SetRecordFixSize(int ModuleNum, int Width, int Height);
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetRtmpUrl")]
        static extern void SetRtmpUrl(int ModuleNum, IntPtr RtmpUrl);
        /// <summary>
        /// 设置录屏保存地址
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <param name="FilePath"></param>
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetRecordFileName")]
        static extern void SetRecordFileName(int ModuleNum, IntPtr FilePath);
        /// <summary>
        /// 设置摄像头
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetCamera")]
        static extern bool SetCamera(int ModuleNum, int num);
        /// <summary>
        /// 获取主屏幕信息
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetScreenInfo")]
        static extern IntPtr GetScreenInfo(int ModuleNum);
        /// <summary>
        /// 设置录屏属性
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <param name="IsRtmp"></param>
        /// <param name="FrameRate"></param>
        /// <param name="IsRecordVideo"></param>
        /// <param name="IsRecordSound"></param>
        /// <param name="IsRecordMicro"></param>
        /// <param name="SecondaryScreenLocation"></param>
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetRecordAttr")]
        static extern void SetRecordAttr(int ModuleNum, bool IsRtmp, int FrameRate, bool IsRecordVideo, bool IsRecordSound, bool IsRecordMicro, int SecondaryScreenLocation);
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetBitRate")]
        static extern void SetBitRate(int ModuleNum, int BitRate);
        /// <summary>
        /// 获取麦克风信息
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetMicList")]
        static extern IntPtr GetMicList(int ModuleNum);
        /// <summary>
        /// 设置麦克风
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <param name="MicPattern"></param>
        /// <param name="MicNum"></param>
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetMicPattern")]
        static extern void SetMicPattern(int ModuleNum, int MicPattern, int MicNum);

        [DllImport("AudioVideoProc.dll", EntryPoint = "Module_Size")]
        static extern int Module_Size();
        /// <summary>
        /// 设置录屏画幅大小
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        [DllImport("AudioVideoProc.dll", EntryPoint = "SetRecordXYWH")]
        static extern void SetRecordXYWH(int ModuleNum, int X, int Y, int Width, int Height);
        /// <summary>
        /// 获取录屏画幅大小
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetRecordXYWH")]
        static extern IntPtr GetRecordXYWH(int ModuleNum);

        [DllImport("AudioVideoProc.dll", EntryPoint = "SetSecondaryCamera")]
        static extern void SetSecondaryCamera(int ModuleNum, int CameraNum, int W, int H, int WPercent, int HPercent);


        [DllImport("AudioVideoProc.dll", EntryPoint = "ShowMat")]
        static extern void ShowMat(IntPtr Data, int Width, int Height, int Channels);

        /// <summary>
        /// 获取当前帧添加文字数量
        /// </summary>
        /// <param name="ModuleNum"></param>
        /// <returns></returns>
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetFrameAppendNum")]
        static extern int GetFrameAppendNum(int ModuleNum);



        #region 回调函数

        /// <summary>
        /// Target of the Log.dll callback; each native log message is written to the console.
        /// </summary>
        static void CallBackFunction(string Message)
        {
            Console.WriteLine(Message);
        }

        #endregion
        /// <summary>
        /// Default save folder; SetRecord replaces it with the SavePath app setting before building
        /// the file path.
        /// </summary>
        private string SaveFold = "C:\\MG\\VideoShow2\\record\\Videos";
        int microphone = 0;
        int RecordWidth = 3840;
        int RecordHeight = 2160;
        /// <summary>
        /// Frame rate passed to SetRecordAttr; SetRecord lowers or raises it by screen width, and
        /// otherwise it keeps its last value, initially 25.
        /// </summary>
        int ZhenLv = 25;
        /// <summary>
        /// isVoice enables system sound and isMai the microphone; both start true and are changed
        /// by the UpdateRecord handler.
        /// </summary>
        private bool isVoice = true;
        private bool isMai = true;
        private string SavePathName;
        private string SavePath;

        /// <summary>
        /// Resolved once when the instance is created, so Application.Current must already exist;
        /// the field is null if the main window is not a MainWindow.
        /// </summary>
        MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Each call adds the handlers again, so calling it twice makes every Record event act
        /// twice; the static events keep this instance alive until Close removes them.
        /// </summary>
        public void Load()
        {
            VideoShow2.Events.GlobalEvents.GlobalEvent_Record += GlobalEvents_GlobalEvent_Record;
            VideoShow2.Events.GlobalEvents.GlobalEvent_UpdateRecord += GlobalEvents_GlobalEvent_UpdateRecord;


        }

        public void Close()
        {
            // Releases capture for camera videonum, waits 50 ms, then deletes module 0; the
            // handlers are removed last, so a Record event arriving during this still reaches this
            // instance.
            FinishCapForCallBack(videonum);
            Thread.Sleep(50);
            Module_Delete(0);

            VideoShow2.Events.GlobalEvents.GlobalEvent_Record -= GlobalEvents_GlobalEvent_Record;
            VideoShow2.Events.GlobalEvents.GlobalEvent_UpdateRecord -= GlobalEvents_GlobalEvent_UpdateRecord;

        }


        /// <summary>
        /// Only posts the start command when SetRecord succeeds; the native StartRecord call
        /// happens later on the Dowork loop, together with the current frame rate and audio flags.
        /// </summary>
        public void StartRecord()
        {
            if (SetRecord())
            {
                taskrecordnum = 1;
            }
        }


        /// <summary>
        /// Configures module 0 for the next recording and returns false on any managed exception,
        /// such as a missing native entry point, or a missing SavePath setting, which makes
        /// Path.Combine throw.
        /// </summary>
        public bool SetRecord()
        {
            try
            {
                Init(0);

                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.PrimaryScreen;
                int width = screen.Bounds.Width;
                int height = screen.Bounds.Height;
                // 1048576 equals 1024 times 1024.
                SetBitRate(0, 1048576);
                // A width of at least 3840 gives ZhenLv 10 and at most 1280 gives 30; a 1920-wide
                // screen leaves ZhenLv unchanged, 25 on a fresh instance or whatever an earlier
                // call set.
                if (width >= 3840)
                {
                    ZhenLv = 10;
                }
                else if (width <= 1280)
                {
                    ZhenLv = 30;
                }

                SetCamera(0, -1);
                SaveFold = System.Configuration.ConfigurationManager.AppSettings["SavePath"];
                // Builds the output path from the folder just read and publishes it in
                // StaticShareDatas.CurrenSavePath for other code.
                SavePath = MakeFilePath("mp4");
                Models.StaticShareDatas.CurrenSavePath = SavePath;
                // The unmanaged ANSI copy exists only for the duration of the call and is freed
                // straight after it.
                IntPtr VideoPath = Marshal.StringToHGlobalAnsi(SavePath);
                SetRecordFileName(0, VideoPath);
                Marshal.FreeHGlobal(VideoPath);

                // FFmpeg amix filter: mixes inputs in0 and in1 with equal weights, ends with the
                // first input and fades a dropped input over 2 seconds.
                string Mix = "[in0][in1]amix = inputs = 2:duration = first:dropout_transition = 2:weights=\"1 1\"[out]";
                IntPtr MixS = Marshal.StringToHGlobalAnsi(Mix);
                SetMixFilter(0, MixS);
                Marshal.FreeHGlobal(MixS);

                SetMicPattern(0, 0, 0);

                // Captures the whole primary screen from its top-left corner and fixes the output
                // size to the same width and height.
                SetRecordXYWH(0, 0, 0, width, height);
                SetRecordFixSize(0, width, height);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.logError.Error("设置录屏参数", ex);
                Console.WriteLine("设置录屏参数" + ex);
                return false;
            }


        }

        /// <summary>
        /// Runs forever on the task started by Inits. Each command case performs one native call on
        /// module 0, then uses CompareExchange to set 5 only if the code is still the one it
        /// handled, so a command posted during the native call is kept and handled on the next
        /// pass.
        /// </summary>
        void Dowork()
        {
            var worktime = 40;
            while (true)
            {
                switch (taskrecordnum)
                {

                    // After the first 40 ms the initial code 0 turns into idle 5, unless a command
                    // was posted in the meantime.
                    case 0:
                        Task.Delay(worktime).Wait();
                        Interlocked.CompareExchange(ref taskrecordnum, 5, 0);
                        break;
                    case 1:
                        // Frame rate and audio flags are read here, at start time; changing them
                        // while recording affects only the next start.
                        SetRecordAttr(0, false, ZhenLv, true, isVoice, isMai, 0);
                        StartRecord(0);
                        // Example: if a pause (2) is posted while StartRecord runs, the exchange
                        // finds 2, not 1, leaves it in place, and the next pass calls PauseRecord.
                        Interlocked.CompareExchange(ref taskrecordnum, 5, 1);
                        Task.Delay(worktime).Wait();
                        break;
                    case 2:
                        PauseRecord(0);
                        Interlocked.CompareExchange(ref taskrecordnum, 5, 2);
                        Task.Delay(worktime).Wait();
                        break;
                    case 3:
                        ContinueRecord(0);
                        Interlocked.CompareExchange(ref taskrecordnum, 5, 3);
                        Task.Delay(worktime).Wait();
                        break;
                    case 4:
                        FinishRecord(0);
                        Interlocked.CompareExchange(ref taskrecordnum, 5, 4);
                        Task.Delay(worktime).Wait();
                        break;
                    case 5:
                        Task.Delay(worktime).Wait();
                        break;
                }

            }
        }


        /// <summary>
        /// Appends a yyMMdd_HHmmss timestamp to the optional prefix and adds the extension with a
        /// leading dot, e.g. "mp4" becomes ".mp4", and stores the name without extension in
        /// SavePathName. Two calls within the same second give the same path.
        /// </summary>
        string MakeFilePath(string Type, string Begin = "")
        {
            if (!Type.StartsWith("."))
            {
                Type = "." + Type;
            }
            string Time = DateTime.Now.ToString("yyMMdd_HHmmss");

            SavePathName = Begin + Time;
            string Path = System.IO.Path.Combine(SaveFold, Begin + Time + Type);
            // The file path is normally not an existing directory, so this usually runs; creating
            // the parent folder succeeds even when it already exists.
            if (!System.IO.Directory.Exists(Path))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            return Path;
        }


        /// <summary>
        /// Runs on whichever thread raised the event. Code 0 runs SetRecord at once on that thread;
        /// codes 1, 2 and 3 only post pause (2), continue (3) and finish (4) for the loop; other
        /// codes are ignored.
        /// </summary>
        private void GlobalEvents_GlobalEvent_Record(object sender, Events.CustomEventArgs<int> e)
        {


            if (e.Message == 0)
            {
                //程序开启时开始录屏
                this.StartRecord();
            }
            else if (e.Message == 1)
            {
                taskrecordnum = 2;
            }
            else if (e.Message == 2)
            {
                taskrecordnum = 3;
            }
            else if (e.Message == 3)
            {
                taskrecordnum = 4;
            }
        }

        /// <summary>
        /// Maps codes onto isVoice and isMai: 0 gives true and false, 1 gives false and true, 2
        /// gives true and true; other values leave both unchanged, and any change applies at the
        /// next start.
        /// </summary>
        private void GlobalEvents_GlobalEvent_UpdateRecord(object sender, Events.CustomEventArgs<int> e)
        {
            if (e.Message == 0)
            {
                 isVoice = true;
                 isMai = false;
            }
            else if (e.Message == 1)
            {
                isVoice = false;
                isMai = true;
            }
            else if (e.Message == 2)
            {
                 isVoice = true;
                 isMai = true;
            }
        }
    }
}
