using System;

namespace PritaZa.Diagnostics.Annotations
{
	/// <summary>
	/// 标记参数、返回值不能为 null
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class NotNullAttribute : Attribute
	{
	}
}
