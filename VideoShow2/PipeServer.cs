/*
 * Listens on a named pipe for one-line text commands and turns them into window-state and language
 * changes. The constructor starts a background thread running ServerThread, which loops forever.
 * Each pass creates a pipe server, blocks until one client connects, reads lines until that client
 * closes, then disposes the pipe and opens a new one. Window commands go through
 * MainWindow.Instance, which MainWindow assigns before it constructs this server.
 */
using System;
using log4net.Repository.Hierarchy;
using System.IO;
using System.IO.Pipes;
using VideoShow2.Lang;
using VideoShow2.Services.Logger;

namespace VideoShow2
{
    public class PipeServer
    {
        public  PipeServer()
        {
            try
            {
                // Khởi tạo thread
                System.Threading.Thread readThread = new System.Threading.Thread(ServerThread);
                // A background thread, so the endless read loop does not keep the process alive
                // once the window has closed.
                readThread.IsBackground = true;

                // Bắt đầu thread
                readThread.Start();
                Console.WriteLine("Server started");

            }
            catch (Exception ex)
            {
                LogHelper.Error("通讯管道初始化错误"+ex,null);

            }
        }

        private static void ServerThread(object data)
        {

            while (true) {
                try
                {
                    // A new server per client: disposing it after each connection frees the pipe
                    // name for the next loop pass.
                    using (var pipeServer = new NamedPipeServerStream("MyPipe"))
                    {
                        pipeServer.WaitForConnection();


                        Console.WriteLine("Client connected.");

                        // Đọc dữ liệu từ client
                        using (StreamReader reader = new StreamReader(pipeServer))
                        {
                            string line;
                            // ReadLine returns null when the client closes its end, which ends
                            // this connection and returns to waiting for another.
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Matching is exact and case-sensitive, and lines that match no
                                // command are ignored.
                                Console.WriteLine("Received from client: " + line);


                                //收到客户端的信号进行窗口最小化
                                if (line.Equals("RecordMin"))
                                {
                                    // windowStateChange queues its work on the UI dispatcher, so
                                    // it can be called from this pipe thread.
                                    Views.MainWindow.Instance.windowStateChange("min");
                                }
                                else if (line.Equals("RecordMax"))
                                {
                                    Views.MainWindow.Instance.windowStateChange("max");
                                }
                                else if (line.Equals("zh"))
                                {
                                    LangProvider.SetLang("zh-CN");

                                }
                                else if (line.Equals("en"))
                                {
                                    LangProvider.SetLang("en");
                                }
                                else if (line.Equals("ShowRecord"))
                                {
                                    Views.MainWindow.Instance.windowStateChange("ShowRecord");
                                }


                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    // After an IOException is printed, the outer loop goes round again and opens a
                    // fresh pipe.
                    Console.WriteLine("ERROR: " + e.Message);
                }
            }
           

        }

    }
}
