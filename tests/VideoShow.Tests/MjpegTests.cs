/*
 * Runs MjpegDecoder against a local MjpegCameraServer that loops three generated frames. It checks
 * that frames arrive whole and in order, that losing the camera or never reaching it raises Error,
 * and that StopStream ends frames without raising Error. Decoder events arrive off the test
 * thread, so results go through a concurrent queue, an interlocked counter, or fields that WaitFor
 * polls for at most ten seconds.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using PritaZa.Media.Mjpeg;
using Stubs.WirelessCamera;
using Xunit;

namespace VideoShow.Tests
{
    public class MjpegTests
    {
        // Frames of ~100 KB each, so every JPEG spans several reads of the decoder.
        private static readonly System.Collections.Generic.List<byte[]> Frames = MjpegCameraServer.MakeFrames(3);

        private static bool WaitFor(System.Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 10000);
        }

        [Fact]
        public void Decoder_YieldsServedFramesInOrder_ThenErrorWhenCameraGoesAway()
        {
            var server = new MjpegCameraServer(Frames);
            server.Start();
            var received = new ConcurrentQueue<byte[]>();
            string error = null;
            var decoder = new MjpegDecoder();
            decoder.FrameReady += (s, e) => received.Enqueue(e.FrameBuffer);
            decoder.Error += (s, e) => error = e.Message;

            decoder.ParseStream(server.StreamUri);
            Assert.True(WaitFor(() => received.Count >= 4));
            var firstFour = received.Take(4).ToList();
            for (int i = 0; i < 4; i++)
            {
                // The server serves frames 0, 1, 2, 0 and so on, so the fourth frame received must
                // equal Frames[0] byte for byte.
                Assert.Equal(Frames[i % 3], firstFour[i]);
            }
            Assert.Null(error);

            // Stop closes every client connection, and the decoder must report that broken stream
            // through Error.
            server.Stop();
            Assert.True(WaitFor(() => error != null));
            decoder.StopStream();
        }

        [Fact]
        public void Decoder_RaisesError_WhenNoCameraListens()
        {
            var server = new MjpegCameraServer(Frames);
            server.Start();
            // The URI is read while the listener is still bound, so after Stop nothing listens on
            // that port.
            var uri = server.StreamUri;
            server.Stop();
            string error = null;
            var decoder = new MjpegDecoder();
            decoder.Error += (s, e) => error = e.Message;

            decoder.ParseStream(uri);
            Assert.True(WaitFor(() => error != null));
        }

        [Fact]
        public void StopStream_StopsFrames_WithoutError()
        {
            using (var server = new MjpegCameraServer(Frames))
            {
                server.Start();
                int count = 0;
                bool failed = false;
                var decoder = new MjpegDecoder();
                decoder.FrameReady += (s, e) => Interlocked.Increment(ref count);
                decoder.Error += (s, e) => failed = true;

                decoder.ParseStream(server.StreamUri);
                Assert.True(WaitFor(() => count >= 1));
                decoder.StopStream();
                int stopped = Volatile.Read(ref count);
                // The 300 ms pause catches any frame still in flight after StopStream. The count
                // must not move during it.
                Thread.Sleep(300);
                Assert.Equal(stopped, Volatile.Read(ref count));
                Assert.False(failed);
            }
        }
    }
}
