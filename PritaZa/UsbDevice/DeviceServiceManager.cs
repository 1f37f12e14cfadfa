using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PritaZa.UsbDevice
{
	/// <summary>
	/// USB 设备更新类型
	/// </summary>
	public enum DeviceUpdatedType
	{
		DeviceInsert,
		DeivceRemove
	}

	/// <summary>
	/// USB 设备更新事件参数
	/// </summary>
	public class DeviceUpdatedEventArgs : EventArgs
	{
		public DeviceUpdatedEventArgs(DeviceUpdatedType type)
		{
			UsbUpdatedType = type;
		}

		public DeviceUpdatedType UsbUpdatedType { get; }
	}

	/// <summary>
	/// 设备服务
	/// </summary>
	public static class DeviceServiceManager
	{
		public static UsbDeviceUpdatedService UsbDeviceUpdated { get; } = new UsbDeviceUpdatedService();
	}

	/// <summary>
	/// 监听窗口的 WM_DEVICECHANGE，报告 USB 设备插入、拔出
	/// </summary>
	public class UsbDeviceUpdatedService
	{
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEARRIVAL = 0x8000;
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
		private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
		private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

		public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;

		[StructLayout(LayoutKind.Sequential)]
		private struct DEV_BROADCAST_DEVICEINTERFACE
		{
			public int dbcc_size;
			public int dbcc_devicetype;
			public int dbcc_reserved;
			public Guid dbcc_classguid;
			/// <summary>
			/// First character of the variable-length name; for the filter it only adds to
			/// dbcc_size.
			/// </summary>
			public short dbcc_name;
		}

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

		/// <summary>
		/// 在窗口上挂接设备变化消息（所有设备接口类）
		/// </summary>
		public void AddDeviceChangedHook(Window window)
		{
			IntPtr hwnd = new WindowInteropHelper(window).Handle;
			// The hook is added before registering so no notification is missed. The window must
			// already have a handle, or FromHwnd finds no source.
			HwndSource.FromHwnd(hwnd).AddHook(WndProc);
			var filter = new DEV_BROADCAST_DEVICEINTERFACE();
			filter.dbcc_size = Marshal.SizeOf(filter);
			filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
			// With all interface classes the class GUID is ignored, so one device can raise
			// several arrival events.
			RegisterDeviceNotification(hwnd, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_DEVICECHANGE)
			{
				int eventType = wParam.ToInt32();
				if (eventType == DBT_DEVICEARRIVAL)
				{
					DeviceUpdated?.Invoke(this, new DeviceUpdatedEventArgs(DeviceUpdatedType.DeviceInsert));
				}
				else if (eventType == DBT_DEVICEREMOVECOMPLETE)
				{
					DeviceUpdated?.Invoke(this, new DeviceUpdatedEventArgs(DeviceUpdatedType.DeivceRemove));
				}
			}
			// handled stays false, so other hooks and the default window procedure still see every
			// message.
			return IntPtr.Zero;
		}
	}
}
