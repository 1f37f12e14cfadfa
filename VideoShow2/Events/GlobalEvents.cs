/*
 * Defines EventArgs carriers for one or two payload values and a static hub of application-wide
 * events, each paired with a Raise method that wraps the payload and invokes subscribers
 * synchronously on the caller's thread. Raising an event with no subscribers does nothing because
 * of the null-conditional invoke. Because the events are static, a subscriber stays referenced
 * until it unsubscribes; the recorder's Load and Close add and remove its handlers for the Record
 * and UpdateRecord events.
 */
using System;

namespace VideoShow2.Events
{  /// <summary>
   /// 创建一個自定義的事件參數類，以便在事件中傳遞訊息
   /// </summary>
    public class CustomEventArgs<T> : EventArgs
    {
        public T Message { get; set; }

        public CustomEventArgs(T message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Two-value variant used by the Setkeys event, where Message holds the numeric code and
    /// AdditionalData the accompanying text.
    /// </summary>
    public class CustomEventArgs<T, U> : EventArgs
    {
        public T Message { get; set; }
        public U AdditionalData { get; set; }

        public CustomEventArgs(T message, U additionalData)
        {
            Message = message;
            AdditionalData = additionalData;
        }
    }
    public class GlobalEvents
    {
        // 声明事件
        public static event EventHandler<CustomEventArgs<string>> GlobalEvent_Tuichu;

        // 触发事件的方法
        public static void RaiseGlobalEvent_Tuichu(object sender, string message)
        {
            // A handler that throws stops the remaining handlers, and the exception propagates out
            // to the caller of the Raise method.
            GlobalEvent_Tuichu?.Invoke(sender, new CustomEventArgs<string>(message));
        }

        // 声明事件
        public static event EventHandler<CustomEventArgs<bool>> GlobalEvent_DisShobtns;

        // 触发事件的方法
        public static void RaiseGlobalEvent_DisShobtns(object sender, bool message)
        {
            GlobalEvent_DisShobtns?.Invoke(sender, new CustomEventArgs<bool>(message));
        }


        // 声明事件
        public static event EventHandler<CustomEventArgs<string>> GlobalEvent_Fankui;

        // 触发事件的方法
        public static void RaiseGlobalEvent_Fankui(object sender, string message)
        {
            GlobalEvent_Fankui?.Invoke(sender, new CustomEventArgs<string>(message));
        }


        /// <summary>
        /// 录像 0开始录像 1暂停 2继续 3停止
        /// </summary>
        public static event EventHandler<CustomEventArgs<int>> GlobalEvent_Record;


        public static void RaiseGlobalEvent_Record(object sender, int message)
        {
            // The recorder maps codes 1, 2 and 3 to its internal commands 2, 3 and 4, and code 0
            // starts recording only if setup succeeds; other values are ignored.
            GlobalEvent_Record?.Invoke(sender, new CustomEventArgs<int>(message));
        }

        /// <summary>
        /// 录音设置 0仅系统声音 1仅麦克风 2系统声音和麦克风
        /// </summary>
        public static event EventHandler<CustomEventArgs<int>> GlobalEvent_UpdateRecord;


        public static void RaiseGlobalEvent_UpdateRecord(object sender, int message)
        {
            // The recorder only updates its audio flags here; they take effect the next time
            // recording starts.
            GlobalEvent_UpdateRecord?.Invoke(sender, new CustomEventArgs<int>(message));
        }

        /// <summary>
        /// 激活回调 0跳转到激活界面 1ati验证不通过时为0，通过为1 2显示hardkeycode
        /// </summary>
        public static event EventHandler<CustomEventArgs<int, string>> GlobalEvent_Setkeys;


        public static void RaiseGlobalEvent_Setkeys(object sender, int num, string message)
        {
            // num becomes Message and message becomes AdditionalData.
            GlobalEvent_Setkeys?.Invoke(sender, new CustomEventArgs<int, string>(num, message));
        }


        /// <summary>
        /// 激活服务器通知事件
        /// </summary>
        public static event EventHandler<CustomEventArgs<string>> GlobalEvent_JihuoServer;


        public static void RaiseGlobalEvent_JihuoServer(object sender, string message)
        {
            GlobalEvent_JihuoServer?.Invoke(sender, new CustomEventArgs<string>(message));
        }


        /// <summary>
        /// 再次激活服务器通知事件
        /// </summary>
        public static event EventHandler<CustomEventArgs<string>> GlobalEvent_ReJihuoServer;


        public static void RaiseGlobalEvent_ReJihuoServer(object sender, string message)
        {
            GlobalEvent_ReJihuoServer?.Invoke(sender, new CustomEventArgs<string>(message));
        }

        /// <summary>
        /// 其他软件授权
        /// </summary>
        public static event EventHandler<CustomEventArgs<string>> GlobalEvent_OpenSoft;


        public static void RaiseGlobalEvent_OpenSoft(object sender, string message)
        {
            GlobalEvent_OpenSoft?.Invoke(sender, new CustomEventArgs<string>(message));
        }



    }
}
