using System;
using System.Drawing;

namespace PritaZa.Windows
{
	/// <summary>
	/// 屏幕 DPI 值
	/// </summary>
	public struct Dpi
	{
		/// <summary>
		/// 标准屏幕 DPI（96）
		/// </summary>
		public static readonly Dpi ScreenStandard = new Dpi(96, 96);

		/// <summary>
		/// 当前系统的 DPI
		/// </summary>
		public static Dpi System
		{
			get
			{
				// A zero handle gives the screen DC, so this is the system DPI, not per monitor;
				// at 150% scaling it reads 144 and FactorX is 1.5.
				using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					return new Dpi(graphics.DpiX, graphics.DpiY);
				}
			}
		}

		public Dpi(double x, double y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// 横向 DPI
		/// </summary>
		public double X { get; }

		/// <summary>
		/// 纵向 DPI
		/// </summary>
		public double Y { get; }

		/// <summary>
		/// 横向缩放比例（相对 96 DPI）
		/// </summary>
		public double FactorX => X / ScreenStandard.X;
	}
}
