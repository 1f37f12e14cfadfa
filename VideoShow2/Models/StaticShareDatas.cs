using System.Collections.Generic;

namespace VideoShow2.Models
{
    /// <summary>
    /// Process-wide static fields with no locking. cameras and fbllists stay null until assigned,
    /// and the count fields are not tied to the list sizes.
    /// </summary>
    public class StaticShareDatas
    {
        /// <summary>
        /// 颜色
        /// </summary>
        public static int colorindex = 3;
        /// <summary>
        /// 画笔类型
        /// </summary>
        public static int penindex = 1;
        /// <summary>
        /// 画笔粗细
        /// </summary>
        public static int penWith = 1;
        /// <summary>
        /// 视频设备名称
        /// </summary>
        public static string videoname = "";
        /// <summary>
        /// 视频设备分辨率
        /// </summary>
        public static string videoresolution = "";
        /// <summary>
        /// 摄像头列表
        /// </summary>
        public static List<string> cameras;
        /// <summary>
        /// 帧录制列表
        /// </summary>
        public static List<string> fbllists;
        /// <summary>
        /// 摄像头数量
        /// </summary>
        public static int videocounts;
        /// <summary>
        /// 帧录制设备数量
        /// </summary>
        public static int fblcounts;
        /// <summary>
        /// 采集到的摄像头序列号
        /// </summary>
        public static int videonum;
        /// <summary>
        /// 采集到的摄像头序列号
        /// </summary>
        public static int videonum0;



        /// <summary>
        /// This and screenratio stay 0.0 until assigned. Dividing by them before then yields
        /// infinity or NaN, not an exception.
        /// </summary>
        public static double ResolutionRatio;
        /// <summary>
        /// The rotation starts at 90 rather than 0.
        /// </summary>
        public static int videoangle = 90;
        /// <summary>
        /// 视频旋转屏幕比例
        /// </summary>
        public static double screenratio;
        /// <summary>
        /// 当前录像保存路径
        /// </summary>
        public static string CurrenSavePath = string.Empty;
        public static int picSelect = 0;
    }
}
