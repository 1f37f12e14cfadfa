/*
 * Video input device description with empty-string defaults, plus a nested width and height pair
 * used for capture format lists.
 */
using System.Runtime.InteropServices.ComTypes;

namespace MediaDevice.Models
{
    
    public class VideoInfo : IDeviceInfo
    {

        public string DeviceName { get; set; }
        public string DevicePath { get; set; }
        public IMoniker Moniker { get; set; }

        
        public VideoInfo()
        {
            DevicePath = string.Empty;
            DeviceName = string.Empty;
        }


        /// <summary>
        /// Value type, so Distinct compares resolutions field by field.
        /// </summary>
        public struct Resolution
        {
            public double Width { get; set; }
            public double Height { get; set; }
        }
    }

    
}
