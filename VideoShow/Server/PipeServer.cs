/*
 * Runs a named pipe server called WifiLess on a background thread started by the constructor.
 * Clients are served one at a time: the thread waits for a connection and reads newline-terminated
 * messages until the client closes. Each line is logged and compared exactly against a fixed set
 * of command strings, then the pipe is disposed and a new one opened.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace VideoShow.Server
{
    /// <summary>
    /// 画面引擎与窗口管道服务
    /// </summary>
    public class PipeServer
    {
        public PipeServer()
        {
            try
            {
                Thread t = new Thread(new ParameterizedThreadStart(ServerThread));
                // A background thread does not keep the process alive while it blocks waiting for
                // a client.
                t.IsBackground = true;
                t.Start();
                Console.WriteLine("Server started");
            }
            catch (Exception ex)
            {
                Console.WriteLine("通讯管道初始化错误" + ex.ToString());
            }
        }

        static void ServerThread(object data)
        {
            // One iteration per client session; after 1000 sessions the thread ends.
            for (int i = 0; i < 1000; i++)
            {
                try
                {
                    using (var server = new NamedPipeServerStream("WifiLess"))
                    {
                        server.WaitForConnection();
                        Console.WriteLine("Client connected.");
                        using (var reader = new StreamReader(server))
                        {
                            string messageFromClient;
                            // ReadLine returns null once the client closes its end, ending the
                            // session.
                            while ((messageFromClient = reader.ReadLine()) != null)
                            {
                                Console.WriteLine("Received from client: " + messageFromClient);
                                if (messageFromClient.Equals("RecordMin"))
                                {
                                }
                                else if (messageFromClient.Equals("RecordMax"))
                                {
                                }
                                else if (messageFromClient.Equals("zh"))
                                {
                                }
                                else if (messageFromClient.Equals("en"))
                                {
                                }
                                else if (messageFromClient.Equals("ShowRecord"))
                                {
                                }
                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    // Only IOException, such as a broken pipe, is caught; the loop then opens a
                    // fresh pipe for the next session.
                    Console.WriteLine("ERROR: " + e.Message);
                }
            }
        }
    }
}
