/*
 * Posts activation requests to a local HTTP listener on a free port, and to a port nobody listens
 * on, then checks which code comes back through the global events. Post subscribes its handler
 * only around the single post, so the code it returns is whatever the event carried, or null if no
 * event fired before the post returned. The handler's thread check requires the event to be raised
 * on the posting thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Stubs;
using VideoShow;
using VideoShow.GetPost;
using VideoShow2.Events;
using Xunit;

namespace VideoShow.Tests
{
    // 激活：PosttoServer 按 ActiveDialog.Btn_save_Click 的调用方式提交，应答经 GlobalEvents 同步回到调用线程
    public class ActivationTests
    {
        private static int FreePort()
        {
            // Port 0 makes the system pick a free port. The probe is stopped at once, so the port
            // can either be handed to a server or left closed so that connecting to it fails.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // 首次安装（first）引发 JihuoServer，重新安装引发 ReJihuoServer；返回事件带回的 code
        private static string Post(string server, bool first)
        {
            string code = null;
            int thread = Environment.CurrentManagedThreadId;
            EventHandler<CustomEventArgs<string>> handler = (s, e) =>
            {
                Assert.Equal(thread, Environment.CurrentManagedThreadId);
                code = e.Message;
            };
            // The server address and the three key parts are set before either post, so each call
            // overwrites what an earlier call left.
            PosttoServer.ServerUrl = server;
            activationModel.key0 = "A1B2";
            activationModel.key1 = "C3D4";
            activationModel.key2 = "E5F6";
            if (first)
            {
                activationModel.jihuocode = "123456789";
                GlobalEvents.GlobalEvent_JihuoServer += handler;
                PosttoServer.PostJihuoma();
                GlobalEvents.GlobalEvent_JihuoServer -= handler;
            }
            else
            {
                GlobalEvents.GlobalEvent_ReJihuoServer += handler;
                PosttoServer.PostReJihuoma();
                GlobalEvents.GlobalEvent_ReJihuoServer -= handler;
            }
            return code;
        }

        [Fact]
        public void LicenceServer_refuses_first_install_and_reinstall()
        {
            using (var server = new ActivationServerStub(FreePort()))
            {
                // 服务器的拒绝应答被读出（不是网络失败的 "-1"）
                Assert.Equal("403", Post(server.Url, true));
                Assert.Equal("403", Post(server.Url, false));
            }
        }

        [Fact]
        public void Unreachable_server_is_a_refusal()
        {
            // Nothing listens on a port just released by FreePort, so both posts expect "-1"
            // rather than a code read from a server reply.
            string server = "http://127.0.0.1:" + FreePort() + "/";
            Assert.Equal("-1", Post(server, true));
            Assert.Equal("-1", Post(server, false));
        }
    }
}
