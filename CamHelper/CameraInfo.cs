/*
 * Camera entry that wraps either a DirectShow capture device or a DsDeviceWifi, and takes its name
 * and device path from the DirectShow device when one is set. The parameterless constructor wraps
 * neither, so Name and DevicePath are null.
 */
using System;
using System.ComponentModel;
namespace CamHelper
{
    public class CameraInfo : GeneralCameraInfo
    {
        public DirectShowLib.DsDevice CaptureDevice
        {
            get
            {
                return _dsDevice;
            }
        }
        private readonly DirectShowLib.DsDevice _dsDevice;
        private readonly DsDeviceWifi _dsDeviceWifi;
        public CameraInfo()
        {

        }
        public CameraInfo(DirectShowLib.DsDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException();
            }
            _dsDevice = device;
            // DisplayName starts as the device name but is a separate, settable property that
            // raises change notifications.
            this.DisplayName = _dsDevice.Name;//displaName
        }
        public CameraInfo(DsDeviceWifi device)
        {
            if (device == null)
            {
                throw new ArgumentNullException();
            }
            _dsDeviceWifi = device;
            this.DisplayName = _dsDeviceWifi.Name;//displaName
        }

        public string Name => _dsDevice == null ? _dsDeviceWifi == null ? null : _dsDeviceWifi.Name : _dsDevice.Name;

        public string DevicePath => _dsDevice == null ? _dsDeviceWifi == null ? null : _dsDeviceWifi.DevicePath : _dsDevice.DevicePath;
        public override string ToString()=> Name;

        /// <summary>
        /// Orders by Name, ignoring case and culture; a null other, or one with no name, sorts this
        /// instance first.
        /// </summary>
        public int CompareTo(CameraInfo other)
        {
            if (other == null || other.Name == null)
            {
                return -1;
            }
            return string.Compare(Name, other.Name,StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
