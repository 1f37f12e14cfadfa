using System.Windows;

namespace PritaZa.Mathematics
{
	/// <summary>
	/// 二维几何计算
	/// </summary>
	public static class Geometry2D
	{
		/// <summary>
		/// 保持长宽比，把矩形的高设为指定值
		/// </summary>
		public static Rect UniformSetHeight(Rect rect, double height)
		{
			// For example, 200×100 set to height 50 becomes 100×50.
			return new Rect(rect.X, rect.Y, rect.Width * height / rect.Height, height);
		}

		/// <summary>
		/// 保持长宽比，把矩形的宽设为指定值
		/// </summary>
		public static Rect UniformSetWidth(Rect rect, double width)
		{
			// For example, 200×100 set to width 100 becomes 100×50.
			return new Rect(rect.X, rect.Y, width, rect.Height * width / rect.Width);
		}
	}
}
