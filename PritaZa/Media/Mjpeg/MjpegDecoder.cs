using System;
using System.IO;
using System.Net;
using System.Threading;

namespace PritaZa.Media.Mjpeg
{
	/// <summary>
	/// 解析 multipart/x-mixed-replace 的 MJPEG 视频流（无线展台 ?action=stream），逐帧取出 JPEG
	/// </summary>
	public class MjpegDecoder
	{
		private const int ChunkSize = 64 * 1024;
		private const int TimeoutMilliseconds = 10000;

		private readonly object syncRoot = new object();
		private Session session;

		/// <summary>
		/// 一帧 JPEG 解出后触发（后台线程）
		/// </summary>
		public event EventHandler<FrameReadyEventArgs> FrameReady;

		/// <summary>
		/// 视频流读取失败或断开时触发（后台线程）
		/// </summary>
		public event EventHandler<ErrorEventArgs> Error;

		public MjpegDecoder()
		{
		}

		/// <summary>
		/// 在后台线程读取视频流
		/// </summary>
		public void ParseStream(Uri uri)
		{
			if (uri == null)
			{
				throw new ArgumentNullException(nameof(uri));
			}
			// The old session is closed first, so its worker stops raising events before the new
			// one starts.
			StopStream();
			Session current = new Session();
			lock (syncRoot)
			{
				session = current;
			}
			// The worker holds its own Session, not the field, so it keeps checking that session
			// even after a newer one replaces it.
			Thread thread = new Thread(() => Worker(current, uri));
			thread.IsBackground = true;
			thread.Name = "MjpegDecoder";
			thread.Start();
		}

		/// <summary>
		/// 结束视频流，之后不再触发事件
		/// </summary>
		public void StopStream()
		{
			Session current;
			lock (syncRoot)
			{
				current = session;
				session = null;
			}
			current?.Close();
		}

		private void Worker(Session current, Uri uri)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.Timeout = TimeoutMilliseconds;
				request.ReadWriteTimeout = TimeoutMilliseconds;
				// Registering the request lets Close abort a blocking GetResponse. A false result
				// means StopStream already ran.
				if (!current.Attach(request))
				{
					return;
				}
				using (WebResponse response = request.GetResponse())
				using (Stream stream = response.GetResponseStream())
				{
					if (current.Attach(stream))
					{
						ReadFrames(current, stream);
					}
				}
			}
			catch (Exception ex)
			{
				// Only the first Close returns true. Exceptions caused by StopStream's own abort
				// therefore raise no Error.
				if (current.Close())
				{
					Error?.Invoke(this, new ErrorEventArgs(ex.Message));
				}
			}
		}

		/// <summary>
		/// 在字节流中找 SOI (FF D8) 到 EOI (FF D9)，中间即一帧 JPEG
		/// </summary>
		private void ReadFrames(Session current, Stream stream)
		{
			byte[] chunk = new byte[ChunkSize];
			MemoryStream frame = null;
			// previous carries the last byte across reads, so a marker split between two chunks is
			// still found.
			int previous = -1;
			while (current.Active)
			{
				// Zero bytes means the server closed the stream, which is reported through Error.
				int read = stream.Read(chunk, 0, chunk.Length);
				if (read <= 0)
				{
					throw new IOException("视频流已断开");
				}
				int start = 0;
				for (int i = 0; i < read; i++)
				{
					byte b = chunk[i];
					// The FF may have arrived in the previous chunk, so it is written explicitly
					// and copying starts at D8.
					if (previous == 0xFF && frame == null && b == 0xD8)
					{
						frame = new MemoryStream();
						frame.WriteByte(0xFF);
						start = i;
					}
					else if (previous == 0xFF && frame != null && b == 0xD9)
					{
						// The copy runs up to and including the D9.
						frame.Write(chunk, start, i + 1 - start);
						byte[] data = frame.ToArray();
						frame = null;
						previous = -1;
						if (!current.Active)
						{
							return;
						}
						FrameReady?.Invoke(this, new FrameReadyEventArgs(data));
						// continue skips storing D9 as previous, leaving it at -1.
						continue;
					}
					previous = b;
				}
				if (frame != null)
				{
					// The rest of the chunk is appended to an unfinished frame. start is 0 when
					// the frame began in an earlier chunk.
					frame.Write(chunk, start, read - start);
				}
			}
		}

		/// <summary>
		/// 一次 ParseStream 的连接，StopStream 时关闭
		/// </summary>
		private sealed class Session
		{
			private readonly object syncRoot = new object();
			private HttpWebRequest request;
			private Stream stream;

			/// <summary>
			/// volatile lets the reader loop see Close from another thread without taking the lock.
			/// </summary>
			private volatile bool active = true;

			public bool Active => active;

			public bool Attach(HttpWebRequest webRequest)
			{
				lock (syncRoot)
				{
					request = webRequest;
					return Active;
				}
			}

			public bool Attach(Stream responseStream)
			{
				lock (syncRoot)
				{
					stream = responseStream;
					return Active;
				}
			}

			/// <summary>
			/// 关闭连接；已关闭过则返回 false
			/// </summary>
			public bool Close()
			{
				lock (syncRoot)
				{
					if (!active)
					{
						return false;
					}
					active = false;
					// Abort unblocks a pending GetResponse, and disposing the stream makes a
					// blocked Read throw in the worker.
					request?.Abort();
					stream?.Dispose();
					return true;
				}
			}
		}
	}
}
