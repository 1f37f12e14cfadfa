using System;
using System.Runtime.InteropServices;

namespace PritaZa.Native.Win32
{
	/// <summary>
	/// gdi32.dll 的平台调用
	/// </summary>
	public static class Gdi32
	{
		/// <summary>
		/// 删除 GDI 对象（如 HBITMAP），释放其系统资源
		/// </summary>
		[DllImport("gdi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DeleteObject(IntPtr hObject);
	}
}
