/*
 * Finds the capture sizes a camera offers, picks a starting size, and reads and writes app.ini
 * settings. GetSpecifiedResolutions asks the device through GetCameraResolutions and keeps the
 * sizes that exactly match reserved presets. It stores the results on the CameraInfo's
 * AllResolutions and Resolutions, which GetCurrentInitResolution and TryGetFitestResolution read
 * before asking the device again. The showHighResolution key decides whether sizes 5000 or more
 * pixels wide are offered; the other settings live as strings in the app section.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using PritaZa;
using System.Text;
using MediaDevice.Services;
using MediaDevice.Services.Videos;
using static MediaDevice.Models.VideoInfo;
using System.Runtime.InteropServices;

using DirectShowLib;

namespace CamHelper
{
    public static class CameraHelper
    {
        public static CameraControl.CameraElement cameraElement { get; set; }

        #region 操作INI格式文件
        //声明读写INI文件的API函数 
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string node, string key, string value, string filepath);
        //声明读写INI文件的API函数 
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string node, string key, string value, StringBuilder result, int size, string filePath);
        //读ini文件 
        public static string GetInIValue(string node, string key)
        {
            // Reads app.ini beside the executable; a missing file or key yields the empty default,
            // and longer values are cut to fit the 1024-character buffer.
            string path = AppDomain.CurrentDomain.BaseDirectory + "app.ini";
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(node, key, "", temp, 1024, path);
            return temp.ToString();
        }
        //写ini文件 
        public static void SetInIValue(string node, string key, string value)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "app.ini";
            //node：[]，key：=，value：备注 
            WritePrivateProfileString(node, key, value, path);
        }
        #endregion

        #region 获取图像大小
        /// <summary>
        /// Exact-match lookup: on a match, targetResolution itself is returned, and true only if
        /// both its sides are non-zero; otherwise resolution stays 0x0. A null res throws inside
        /// the try and also gives false.
        /// </summary>
        public static bool TryGetFitestResolutionWithList(CameraInfo info, CamResolution targetResolution, List<CamResolution> res, out CamResolution resolution)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            resolution = new CamResolution();
            try
            {
                // Each difference is taken in uint and widened to long, so any mismatch wraps to a
                // positive value and the sum is zero only when width and height both match.
                if (res.Any(r => Math.Abs(r.Width - targetResolution.Width) + Math.Abs(r.Height - targetResolution.Height) == 0))
                {
                    resolution = targetResolution;
                    if (resolution.IsValidResolution())
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Collects every size the video input service reports, on a highest-priority background
        /// thread so a hung driver call can be abandoned after one second.
        /// </summary>
        public static IList<CamResolution> GetCameraResolutions(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                throw new ArgumentNullException("devicePath");
            }

            List<CamResolution> res = new List<CamResolution>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // A null service gives null here and an empty result; any exception is
                    // swallowed.
                    IList<Resolution> resolutions = DeviceServiceManager.VideoInputService?.GetAllAvailableResolution(devicePath);
                    sw.Stop();
                    if (resolutions != null && resolutions.Any())
                    {
                        resolutions.ToList().ForEach(d =>
                        {
                            res.Add(new CamResolution
                            {
                                Width = (uint)d.Width,
                                Height = (uint)d.Height
                            });
                        });
                    }
                }
                catch (Exception)
                {

                }

            })
            {
                Priority = ThreadPriority.Highest,
                IsBackground = true,
            };
            thread.Start();
            // On timeout the thread is aborted and the caller gets only the entries added before
            // that point, possibly none.
            if (!thread.Join(1000))
            {
                thread.Abort();
            }

            return res;
        }

        /// <summary>
        /// 检查摄像头分辨率是否高清配置
        /// </summary>
        public static bool checkSettingResoution()
        {

            // Only the exact text 1 enables high resolutions; a missing key reads as empty and
            // gives false.
            string showHighResolution = CameraHelper.GetInIValue("app", "showHighResolution");
            if (showHighResolution != "1")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns CurrentResolution when its Width is non-zero. Otherwise it returns the first
        /// candidate size, or, with high resolution off, the first one under 5000 pixels wide.
        /// </summary>
        public static CamResolution GetCurrentInitResolution(CameraInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Uses the cached Resolutions when filled; otherwise GetSpecifiedResolutions builds
            // them, which may query the device.
            List<CamResolution> resolutions = info.Resolutions.Any() ? info.Resolutions.ToList() : GetSpecifiedResolutions(info);

            CamResolution defaultRe = new CamResolution();
            if (resolutions.Count == 0)
            {
                // Guarantees at least one candidate by falling back to
                // ReservedValues.InitResolution.
                resolutions.Add(ReservedValues.InitResolution);
            }
            if (info.CurrentResolution.Width == 0)
            {
                if (checkSettingResoution() == true)
                {
                    defaultRe = resolutions[0];
                }
                else
                {
                    for (int i = 0; i < resolutions.Count; i++)
                    {
                        // Sizes 5000 or more wide are skipped; if every candidate is that wide the
                        // loop ends and a 0x0 resolution is returned.
                        if (resolutions[i].Width >= 5000) { }
                        else { defaultRe = resolutions[i]; return defaultRe; }
                    }
                }
            }
            else
            {
                defaultRe = info.CurrentResolution;
            }
            return defaultRe;
        }

        public static List<CamResolution> GetSpecifiedResolutions(CameraInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // The wireless device's fixed name locks it to one 3264x2448 size without querying
            // hardware; this list is returned even with high resolution off, and info.Resolutions
            // is not filled here.
            if (info.Name == "无线展台")
            {
                //无线展台强制锁定分辨率
                List<CamResolution> res = new List<CamResolution>();
                res.Add(new CamResolution { Width = 3264, Height = 2448 });

                info.AllResolutions.Clear();
                info.AllResolutions.AddRange(res);
                return res;
            }

            List<CamResolution> camera_final = new List<CamResolution>();
            // Sorted ascending by width plus height, so the last entry is the largest size.
            List<CamResolution> allResolutions = GetCameraResolutions(info.DevicePath).OrderBy(r => r.DimensionSum()).ToList();
            info.AllResolutions.Clear();
            info.AllResolutions.AddRange(allResolutions);
            if (allResolutions != null && allResolutions.Any())
            {
                CamResolution max = allResolutions.LastOrDefault();
                List<CamResolution> reservedRee = new List<CamResolution> { max };
                // If the largest size is itself a preset, the candidates become all presets.
                if (ReservedValues.Resolutions.Any(d => d.Width == max.Width && d.Height == max.Height))
                {
                    reservedRee = ReservedValues.Resolutions.ToList();
                }
                else if (!ReservedValues.Resolutions.All(d => d.DimensionSum() > max.DimensionSum()))
                {
                    // Otherwise presets join the maximum when at least one is not larger than it
                    // by width plus height; if all are larger, only the maximum stays. Example: a
                    // maximum of 2592x1944 (sum 4536) with a preset 1920x1080 (sum 3000) adds the
                    // presets.
                    reservedRee.AddRange(ReservedValues.Resolutions);
                }
                if (reservedRee.Any())
                {
                    List<CamResolution> final = new List<CamResolution>();
                    // Keeps only candidates the device reported exactly, so presets it lacks drop
                    // out.
                    reservedRee.ForEach(d =>
                    {
                        if (TryGetFitestResolutionWithList(info, d, allResolutions, out CamResolution r))
                        {
                            final.Add(r);
                        }
                    });
                    // Removes duplicates by width and height and orders the list largest first.
                    camera_final = final.Distinct().Where(d => d.IsValidResolution()).OrderByDescending(d => d.DimensionSum()).ToList();
                }
            }
            // Fills the observable list only while it is empty. It gets sizes of any width, even
            // when the list returned below drops the wide ones.
            if (!info.Resolutions.Any())
            {
                camera_final.ForEach(info.Resolutions.Add);
            }
            if (CameraHelper.checkSettingResoution() == true)
            {
                return camera_final;
            }
            else
            {
                // With high resolution off, sizes 5000 or more pixels wide are left out of the
                // returned list.
                List<CamResolution> camera_SD = new List<CamResolution>();
                foreach (CamResolution i in camera_final)
                {
                    if (i.Width < 5000)
                    {
                        camera_SD.Add(i);
                    }
                }
                return camera_SD;
            }
        }
        #endregion
        #region 获取视频属性

        /// <summary>
        /// Uses cached AllResolutions or, when empty, a fresh device query that is not stored back;
        /// errors are logged and give false.
        /// </summary>
        public static bool TryGetFitestResolution(CameraInfo info, CamResolution targetResolution, out CamResolution resolution)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            resolution = new CamResolution();
            bool result = false;
            try
            {
                IEnumerable<CamResolution> res = info.AllResolutions.Any() ? info.AllResolutions : GetCameraResolutions(info.DevicePath);
                result = TryGetFitestResolutionWithList(info, targetResolution, res.ToList(), out resolution);
            }
            catch (Exception e)
            {
                Console.WriteLine("[TryGetFitestResolution]Calculate error {0}", e);
                result = false;
            }

            return result;
        }

        #endregion
        #region 录播配置文件
        #region 录播配置文件
        /// <summary>
        /// 获取录像文件保存地址
        /// </summary>
        /// <returns></returns>
        public static string GetVideoSavePath()
        {
            // Falls back to a VideoShow folder under the user's Videos folder when the stored path
            // is empty or gone, creating it and saving it so later calls reuse it.
            string path = CameraHelper.GetInIValue("app", "RecordPath");
            if (!Directory.Exists(path))
            {
                path = "";
            }
            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\VideoShow";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                CameraHelper.SetInIValue("app", "RecordPath", path);
                return path;
            }
            return path;

        }

        /// <summary>
        /// 设置录像文件保存地址
        /// </summary>
        /// <returns></returns>
        public static void SetVideoSavePath(string path)
        {
            CameraHelper.SetInIValue("app", "RecordPath", path);
        }

        /// <summary>
        /// 获取是否使能喇叭
        /// </summary>
        /// <returns></returns>
        public static bool GetUseLaba()
        {
            string value = CameraHelper.GetInIValue("app", "laba");
            // An absent key means enabled; otherwise the text must parse as True or False, which
            // SetUseLaba writes, or bool.Parse throws.
            return String.IsNullOrEmpty(value) || bool.Parse(value);
        }

        /// <summary>
        /// 设置是否使能喇叭
        /// </summary>
        /// <returns></returns>
        public static void SetUseLaba(bool use)
        {
            CameraHelper.SetInIValue("app", "laba", use.ToString());
        }

        /// <summary>
        /// 获取是否使能麦克风
        /// </summary>
        /// <returns></returns>
        public static bool GetUseMic()
        {
            string value = CameraHelper.GetInIValue("app", "mic");
            // Same rule as GetUseLaba, for the mic key.
            return String.IsNullOrEmpty(value) || bool.Parse(value);
        }

        /// <summary>
        /// 设置是否使能麦克风
        /// </summary>
        /// <returns></returns>
        public static void SetUseMic(bool use)
        {
            CameraHelper.SetInIValue("app", "mic", use.ToString());
        }

        /// <summary>
        /// 获取上次使用的摄像头
        /// </summary>
        /// <returns></returns>
        public static int GetLastCameraIndex()
        {
            string index = CameraHelper.GetInIValue("app", "cameraIndex");
            if (String.IsNullOrEmpty(index))
            {
                return 0;
            }
            // A missing key gives index 0; non-numeric text makes int.Parse throw.
            return int.Parse(index);
        }

        /// <summary>
        /// 设置上次使用的摄像头
        /// </summary>
        /// <returns></returns>
        public static void SetLastCameraIndex(int index)
        {
            CameraHelper.SetInIValue("app", "cameraIndex", index.ToString());
        }

        #endregion

        #endregion

    }
}
