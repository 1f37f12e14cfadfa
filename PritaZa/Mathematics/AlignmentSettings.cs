/*
 * Pairs one horizontal and one vertical rectangle alignment in a value type and offers nine
 * ready-made presets, one for each mix of left, center or right with top, center or bottom. The
 * presets are static readonly fields built through the constructor. A preset assigned to a
 * variable is copied, so changing that copy's public fields leaves the shared preset untouched.
 */
namespace PritaZa.Mathematics
{
	/// <summary>
	/// 用以方便确定矩形的对齐布局
	/// </summary>
	public struct AlignmentSettings
	{
		/// <summary>
		/// 设置矩形对齐的位置
		/// </summary>
		public static readonly AlignmentSettings Center = new AlignmentSettings(RectHorizontalAlignment.Center, RectVerticalAlignment.Center);

		/// <summary>
		/// 设置在中心上分布的布局
		/// </summary>
		public static readonly AlignmentSettings TopCenter = new AlignmentSettings(RectHorizontalAlignment.Center, RectVerticalAlignment.Top);

		/// <summary>
		/// 设置在中心下分布的布局
		/// </summary>
		public static readonly AlignmentSettings BottomCenter = new AlignmentSettings(RectHorizontalAlignment.Center, RectVerticalAlignment.Bottom);

		/// <summary>
		/// 设置在中心左分布的布局
		/// </summary>
		public static readonly AlignmentSettings CenterLeft = new AlignmentSettings(RectHorizontalAlignment.Left, RectVerticalAlignment.Center);

		/// <summary>
		/// 设置在中心右分布的布局
		/// </summary>
		public static readonly AlignmentSettings CenterRight = new AlignmentSettings(RectHorizontalAlignment.Right, RectVerticalAlignment.Center);

		/// <summary>
		/// 设置在左上分布的布局
		/// </summary>
		public static readonly AlignmentSettings TopLeft = new AlignmentSettings(RectHorizontalAlignment.Left, RectVerticalAlignment.Top);

		/// <summary>
		/// 设置在右上分布的布局
		/// </summary>
		public static readonly AlignmentSettings TopRight = new AlignmentSettings(RectHorizontalAlignment.Right, RectVerticalAlignment.Top);

		/// <summary>
		/// 设置在左下分布的布局
		/// </summary>
		public static readonly AlignmentSettings BottomLeft = new AlignmentSettings(RectHorizontalAlignment.Left, RectVerticalAlignment.Bottom);

		/// <summary>
		/// 设置在右下分布的布局
		/// </summary>
		public static readonly AlignmentSettings BottomRight = new AlignmentSettings(RectHorizontalAlignment.Right, RectVerticalAlignment.Bottom);

        /// <summary>
        /// 利用水平和垂直对齐方式初始化AlignmentSettings给定水平和垂直对齐的属性
        /// </summary>
        /// <param name="horizontalAlignment">水平对齐方式</param>
        /// <param name="verticalAlignment">垂直对齐方式</param>
        public AlignmentSettings(RectHorizontalAlignment horizontalAlignment, RectVerticalAlignment verticalAlignment)
		{
			// The horizontal value comes first in the parameter list, so presets such as TopLeft
			// pass Left before Top even though their names read vertical-first.
			this.HorizontalAlignment = horizontalAlignment;
			// Values are stored as given with no validation, so any enum value, including an
			// undefined one cast from an integer, is accepted.
			this.VerticalAlignment = verticalAlignment;
		}

        /// <summary>
        /// 设置矩形的横向对齐方式
        /// </summary>
        public RectHorizontalAlignment HorizontalAlignment;

        /// <summary>
        /// 设置矩形的纵向对齐方式
        /// </summary>
		public RectVerticalAlignment VerticalAlignment;
	}
}
