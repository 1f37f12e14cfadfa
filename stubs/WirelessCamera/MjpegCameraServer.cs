// Stand-in for the wireless camera (无线展台): the Wi-Fi document camera that serves its picture as MJPEG
// over HTTP at http://<camera>:8080/?action=stream (multipart/x-mixed-replace, one JPEG per part).
// This one listens on 127.0.0.1 (port given, or chosen by the system) and serves the JPEG frames it is
// given, or frames it encodes itself with OpenCvSharp, to every client that connects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OpenCvSharp;

namespace Stubs.WirelessCamera
{
    public sealed class MjpegCameraServer : IDisposable
    {
        private const string Boundary = "boundarydonotcross";

        private readonly IList<byte[]> frames;
        private readonly int frameIntervalMs;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile bool running;

        /// <param name="frames">JPEG frames served in order, then again from the first</param>
        /// <param name="port">0: a free port chosen by the system</param>
        public MjpegCameraServer(IList<byte[]> frames, int port = 0, int frameIntervalMs = 40)
        {
            if (frames == null || frames.Count == 0)
            {
                throw new ArgumentException("at least one frame is needed", nameof(frames));
            }
            this.frames = frames;
            this.frameIntervalMs = frameIntervalMs;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// The address the camera's stream has, on this machine
        /// </summary>
        public Uri StreamUri => new Uri("http://127.0.0.1:" + Port + "/?action=stream");

        /// <summary>
        /// Encodes <paramref name="count"/> numbered JPEG frames (noise with the number written on it)
        /// </summary>
        public static List<byte[]> MakeFrames(int count, int width = 640, int height = 480)
        {
            var result = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                using (var mat = new Mat(height, width, MatType.CV_8UC3))
                {
                    Cv2.Randu(mat, Scalar.All(0), Scalar.All(255));
                    Cv2.PutText(mat, "frame " + i, new Point(20, height / 2), HersheyFonts.HersheySimplex, 2, Scalar.White, 3);
                    result.Add(mat.ImEncode(".jpg"));
                }
            }
            return result;
        }

        public void Start()
        {
            listener.Start();
            running = true;
            var thread = new Thread(AcceptLoop) { IsBackground = true, Name = "MjpegCameraServer" };
            thread.Start();
        }

        /// <summary>
        /// The camera goes away: stops listening and drops every connection
        /// </summary>
        public void Stop()
        {
            running = false;
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                {
                    client.Close();
                }
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    // the listener was stopped (ObjectDisposedException is one too)
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                ReadRequestHead(stream);
                Write(stream, "HTTP/1.0 200 OK\r\n" +
                              "Connection: close\r\n" +
                              "Cache-Control: no-cache\r\n" +
                              "Content-Type: multipart/x-mixed-replace;boundary=" + Boundary + "\r\n\r\n");
                for (int i = 0; running; i = (i + 1) % frames.Count)
                {
                    byte[] jpeg = frames[i];
                    Write(stream, "--" + Boundary + "\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                    stream.Write(jpeg, 0, jpeg.Length);
                    Write(stream, "\r\n");
                    Thread.Sleep(frameIntervalMs);
                }
            }
            catch (IOException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                client.Close();
                lock (clients)
                {
                    clients.Remove(client);
                }
            }
        }

        private static void ReadRequestHead(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("request ended before its head");
                }
                head.Add((byte)b);
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
