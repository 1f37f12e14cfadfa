using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace PritaZa.Media.Mjpeg
{
	/// <summary>
	/// 一帧 JPEG；BitmapImage 在首次读取时解码并冻结，可在 UI 线程使用
	/// </summary>
	public class FrameReadyEventArgs : EventArgs
	{
		private readonly object syncRoot = new object();
		private BitmapImage bitmapImage;

		public FrameReadyEventArgs(byte[] frameBuffer)
		{
			FrameBuffer = frameBuffer;
		}

		/// <summary>
		/// JPEG 原始数据
		/// </summary>
		public byte[] FrameBuffer { get; }

		public BitmapImage BitmapImage
		{
			get
			{
				// The lock makes concurrent readers share a single decode.
				lock (syncRoot)
				{
					if (bitmapImage == null)
					{
						bitmapImage = Decode(FrameBuffer, 0, 0);
					}
					return bitmapImage;
				}
			}
		}

		internal static BitmapImage Decode(byte[] jpeg, int decodeWidth, int decodeHeight)
		{
			BitmapImage image = new BitmapImage();
			image.BeginInit();
			// OnLoad reads all the bytes during EndInit, and Freeze then lets other threads use
			// the image.
			image.CacheOption = BitmapCacheOption.OnLoad;
			// Zero width and height keep the JPEG's own pixel size.
			image.DecodePixelWidth = decodeWidth;
			image.DecodePixelHeight = decodeHeight;
			image.StreamSource = new MemoryStream(jpeg);
			image.EndInit();
			image.Freeze();
			return image;
		}
	}
}
