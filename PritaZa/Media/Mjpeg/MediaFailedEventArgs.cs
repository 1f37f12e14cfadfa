using System;

namespace PritaZa.Media.Mjpeg
{
	/// <summary>
	/// MJPEG 播放失败
	/// </summary>
	public class MediaFailedEventArgs : EventArgs
	{
		/// <summary>
		/// Keeps both the readable message and the exception that caused the failure.
		/// </summary>
		public MediaFailedEventArgs(string message, Exception exception)
		{
			Message = message;
			Exception = exception;
		}

		public string Message { get; }

		public Exception Exception { get; }
	}
}
