using System;
using System.Windows;

namespace PritaZa.Mathematics
{
	/// <summary>
	/// 提供有限值数学操作的方法
	/// </summary>
	public static class Finite
	{
		/// <summary>
		/// 此值表示指定的 Double 代表非数字 (NaN)、正无穷大或者负无穷大。
		/// </summary>
		/// <returns>
		/// 若此值为 NaN、<see cref="F:System.Double.PositiveInfinity"/> 或 <see cref="F:System.Double.NegativeInfinity"/>，则为 false；否则为 true。
		/// </returns>
		/// <param name="d">双精度浮点数</param>
		/// <filterpriority>1</filterpriority>
		public static bool IsFinite(double d)
		{
			// IsInfinity alone lets NaN through, and NaN fails every comparison, so it needs its
			// own check.
			return !double.IsInfinity(d) && !double.IsNaN(d);
		}
		/// <summary>
		/// 结果取决于是否 IsFinite可以计算该值 x 和 y 值 Point 是非负无穷大或负无穷大 (+Infinity, -Infinity) 和 NaN。
		/// </summary>
		/// <returns>
		/// 如果 true x和 y 值是有限的;否则为 false。
		/// </returns>
		/// <param name="point">坐标</param>
		public static bool IsFinite(Point point)
		{
			return IsFinite(point.X) && IsFinite(point.Y);
		}
		/// <summary>
		/// 结果取决于是否 IsFinite可以计算该值 X Y Width 和 Height 值的 Rect 是非负无穷大或负无穷大 (+Infinity, -Infinity) 和 NaN。
		/// </summary>
		/// <returns>
		/// 如果 true X Y Width和 Height 值的有限的;否则为 false。
		/// </returns>
		/// <param name="rect">矩形</param>
		public static bool IsFinite(Rect rect)
		{
			// The two corners cover X, Y, Width and Height, since the far corner is X + Width, Y +
			// Height. Rect.Empty stores infinities, so it reports false.
			return IsFinite(rect.TopLeft) && IsFinite(rect.BottomRight);
		}
		/// <summary>
		/// 判断 Size 的 Width 和 Height 是否都是有限值
		/// </summary>
		/// <param name="size">尺寸</param>
		/// <returns>如果 Width 和 Height 都是有限的则为 true；否则为 false。</returns>
		public static bool IsFinite(Size size)
		{
			return IsFinite(size.Width) && IsFinite(size.Height);
		}
	}

}
