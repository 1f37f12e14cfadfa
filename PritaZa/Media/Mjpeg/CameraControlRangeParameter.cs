namespace PritaZa.Media.Mjpeg
{
	/// <summary>
	/// 无线展台的云台（pan/tilt）范围，MJPEG 流不提供，保持空值
	/// </summary>
	public class CameraControlRangeParameter
	{
	}
}
