// 替身：VideoShow 的激活（授权）服务器（App.config 的 activationServer）。回环 HTTP 服务器，
// 读完 PosttoServer 提交的 JSON，对每个请求都答拒绝 {"code":"403","message":...}，无论收到什么都不给通过。
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class ActivationServerStub : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; private set; }

        public ActivationServerStub(int port = 8099)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    reader.ReadToEnd();
                }
                byte[] answer = Encoding.UTF8.GetBytes("{\"code\":\"403\",\"message\":\"激活被拒绝\"}");
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
