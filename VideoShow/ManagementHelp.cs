/*
 * Finds camera devices through WMI and looks up each one's parent device ID with the setupapi
 * configuration manager calls. findFatherRes queries Win32_PnPEntity by caption, passes each
 * PNPDeviceID to TryGetDriverIdParent, and collects the parent IDs that succeed.
 * TryGetDriverIdParent chains locate, get parent, get ID size and get ID, and returns false at the
 * first result that is not success.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace VideoShow
{
    public class ManagementHelp
    {

        /// <summary>
        /// Replaced by a new list on every findFatherRes call and returned as is; duplicates stay
        /// when several cameras share a parent.
        /// </summary>
        private List<string> partentList = new List<string>();
        /// <summary>
        /// CM_Locate_DevNodeA 根据设备ID获取设备节点句柄
        /// </summary>
        /// <param name="pdnDevInst"></param>
        /// <param name="pDeviceID"></param>
        /// <param name="ulFlags"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int CM_Locate_DevNodeA(ref Int32 pdnDevInst, string pDeviceID, int ulFlags);

        /// <summary>
        /// CM_Get_Parent其实可以直接获取父类的句柄
        /// </summary>
        /// <param name="pdnDevInst"></param>
        /// <param name="dnDevInst"></param>
        /// <param name="ulFlags"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll")]
        public static extern int CM_Get_Parent(out UInt32 pdnDevInst, UInt32 dnDevInst, int ulFlags);

        /// <summary>
        /// 获取指定句柄的ID大小
        /// </summary>
        /// <param name="pulLen"></param>
        /// <param name="dnDevInst">句柄</param>
        /// <param name="flags"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int CM_Get_Device_ID_Size(out int pulLen,  UInt32 dnDevInst, int flags = 0);

        /// <summary>
        /// 根据句柄ID填充数组一个ID数字段代表一个字符，最后转换为字符串
        /// </summary>
        /// <param name="dnDevInst"></param>
        /// <param name="buffer">填充数据的指定数组</param>
        /// <param name="bufferLen">ID长度</param>
        /// <param name="flags"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode)]
        public static extern int CM_Get_Device_ID(UInt32 dnDevInst, char[] buffer, int bufferLen, int flags);


        /// <summary>
        /// 获取指定设备的父设备
        /// </summary>
        /// <param name="deviceId">设备的ID</param>
        /// <param name="parentDeviceId"></param>
        /// <returns></returns>
        public static bool TryGetDriverIdParent(string deviceId, out string parentDeviceId)
        {
            // Assigned before the try so that every false return leaves an empty string in the out
            // parameter.
            parentDeviceId = "";
            try
            {
                // Zero serves as both the success code and the normal locate flag; the flag is
                // also passed as ulFlags to the later calls.
                var CR_SUCCESS = 0x00000000;
                var CM_LOCATE_DEVNODE_NORMAL = 0x00000000;

                Int32 devInst = 0;
                UInt32 pareDevInst = 0;
                int size = 0;
                if (CM_Locate_DevNodeA(ref devInst, deviceId, CM_LOCATE_DEVNODE_NORMAL) != CR_SUCCESS)
                    return false;
                if (CM_Get_Parent(out pareDevInst, (uint)devInst, CM_LOCATE_DEVNODE_NORMAL) != CR_SUCCESS)
                    return false;
                if (CM_Get_Device_ID_Size(out size, pareDevInst, CM_LOCATE_DEVNODE_NORMAL) != CR_SUCCESS)
                    return false;
                // The reported size leaves out the terminating null, so one extra char is
                // allocated and passed as the buffer length, and the string is then cut back to
                // size chars. Example: a 20-character ID gives a 21-char buffer and a 20-char
                // string.
                var deviceIdSP = new char[size + 1];//ID长度不含结尾的空字符
                if (CM_Get_Device_ID(pareDevInst, deviceIdSP, size + 1, 0) != CR_SUCCESS)
                    return false;
                parentDeviceId = new string(deviceIdSP, 0, size);
                System.Console.WriteLine("父类：" + parentDeviceId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 根据摄像头设备ID查找父设备并统计每个父类对应的子类
        /// </summary>
        /// <returns></returns>
        public List<string> findFatherRes()
        {
            // Devices are picked only by caption text containing Camera or Webcam.
            SelectQuery query = new SelectQuery("SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%Camera%' OR Caption LIKE '%Webcam%'");//Web camera
            partentList = new List<string>();//每次查找重新统计
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject camera in searcher.Get())
                {
                    var device = (string)camera["PNPDeviceID"];
                    System.Console.WriteLine("Parent Device ID: " + device);
                    string parentDeviceId;
                    // Devices whose parent cannot be resolved are skipped without a message.
                    if (TryGetDriverIdParent(device, out parentDeviceId))
                    {
                            partentList.Add(parentDeviceId);
                    }
                }
                return partentList;
            }

        }
    }

}
