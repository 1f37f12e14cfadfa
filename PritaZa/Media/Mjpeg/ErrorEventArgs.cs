using System;

namespace PritaZa.Media.Mjpeg
{
	/// <summary>
	/// 视频流错误
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Only the message text is kept, not the exception itself.
		/// </summary>
		public ErrorEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}
}
