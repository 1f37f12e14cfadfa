using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using PritaZa.Media.Imaging;

namespace PritaZa.Media
{
	/// <summary>
	/// 屏幕截图
	/// </summary>
	public static class Snapshot
	{
		/// <summary>
		/// 截取屏幕区域（物理像素），返回 32 位图像
		/// </summary>
		public static BitmapSource Take(double x, double y, double w, double h)
		{
			// Each value is rounded, so w 99.6 and h 50.4 capture 100 by 50 pixels; a zero size
			// makes Bitmap throw.
			var size = new Size((int)Math.Round(w), (int)Math.Round(h));
			using (var bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				using (var graphics = Graphics.FromImage(bitmap))
				{
					graphics.CopyFromScreen((int)Math.Round(x), (int)Math.Round(y), 0, 0, size);
				}
				return bitmap.ToImageSource();
			}
		}
	}
}
