using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PritaZa.Media.Mjpeg
{
	/// <summary>
	/// 显示 MJPEG 视频流（无线展台）的控件，经 MjpegDecoder 取帧
	/// </summary>
	public class MjpegElement : Decorator
	{
		private readonly MjpegDecoder decoder = new MjpegDecoder();
		/// <summary>
		/// Starts true; LooseConnect clears it so new frames are dropped and the last picture stays
		/// while the stream keeps running.
		/// </summary>
		private volatile bool connected = true;
		private volatile bool playing;
		private volatile BitmapSource currentFrame;
		private DateTime lastFrameTime = DateTime.MinValue;

		public MjpegElement()
		{
			VideoImage = new Image();
			VideoImage.Stretch = Stretch.Uniform;
			Child = VideoImage;
			decoder.FrameReady += Decoder_FrameReady;
			decoder.Error += Decoder_Error;
		}

		/// <summary>
		/// 视频流地址，如 http://127.0.0.1:8080/?action=stream
		/// </summary>
		public Uri Source { get; set; }

		/// <summary>
		/// 显示帧率上限，0 为不限
		/// </summary>
		public int FPS { get; set; }

		/// <summary>
		/// 解码宽度，0 为原始宽度
		/// </summary>
		public int DesiredPixelWidth { get; set; }

		/// <summary>
		/// 解码高度，0 为原始高度
		/// </summary>
		public int DesiredPixelHeight { get; set; }

		/// <summary>
		/// 显示画面的 Image
		/// </summary>
		public Image VideoImage { get; }

		/// <summary>
		/// 接上视频流并恢复画面更新
		/// </summary>
		public void Connect()
		{
			connected = true;
			// The playing flag stops a second Connect from starting another parse; with no Source,
			// Connect only lifts the freeze.
			if (!playing && Source != null)
			{
				playing = true;
				decoder.ParseStream(Source);
			}
		}

		/// <summary>
		/// 画面停在当前帧，视频流保持连接
		/// </summary>
		public void LooseConnect()
		{
			connected = false;
		}

		/// <summary>
		/// 断开视频流并清空画面
		/// </summary>
		public void Stop()
		{
			playing = false;
			decoder.StopStream();
			currentFrame = null;
			VideoImage.Source = null;
		}

		/// <summary>
		/// 当前显示的帧
		/// </summary>
		public BitmapSource GetBitmapSource()
		{
			return currentFrame;
		}

		private void Decoder_FrameReady(object sender, FrameReadyEventArgs e)
		{
			if (!connected)
			{
				return;
			}
			DateTime now = DateTime.UtcNow;
			// With FPS 25, a frame arriving under 40 ms after the last shown one is dropped before
			// it is decoded.
			if (FPS > 0 && (now - lastFrameTime).TotalMilliseconds < 1000.0 / FPS)
			{
				return;
			}
			lastFrameTime = now;
			BitmapImage frame = FrameReadyEventArgs.Decode(e.FrameBuffer, DesiredPixelWidth, DesiredPixelHeight);
			currentFrame = frame;
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Checked again on the UI thread, so a frame queued just before Stop or
				// LooseConnect cannot reappear.
				if (playing && connected)
				{
					VideoImage.Source = frame;
				}
			}));
		}

		private void Decoder_Error(object sender, ErrorEventArgs e)
		{
			// Clearing playing lets a later Connect restart the stream.
			playing = false;
			Console.WriteLine("[Mjpeg] " + e.Message);
		}
	}
}
