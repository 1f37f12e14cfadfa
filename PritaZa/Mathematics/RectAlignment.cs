namespace PritaZa.Mathematics
{
	/// <summary>
	/// 矩形的横向对齐方式
	/// </summary>
	public enum RectHorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	/// <summary>
	/// 矩形的纵向对齐方式
	/// </summary>
	public enum RectVerticalAlignment
	{
		Top,
		Center,
		Bottom
	}
}
