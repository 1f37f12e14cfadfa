/*
 * Client side of a local named pipe called pluginPipe, with one static stream shared by all
 * callers. PipeSendDataAsync connects lazily, then waits and reconnects through
 * InitPipeSendDataAsync until the pipe is connected. It frames the data with BuildDataPacket and
 * writes it in 4 KB chunks. Results are reported as strings: a success text, or null when an
 * exception is caught. ReceiveDataLoop reads frames back in a size, opcode, payload layout and
 * logs them.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VideoShow.Server
{
    /// <summary>
    /// 命名管道服务
    /// </summary>
    public class NamedPipeHelpService
    {
        /// <summary>
        /// 管道实例
        /// </summary>
        private static NamedPipeClientStream _pipeStream;
        /// <summary>
        /// 取消监听所需
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// 启动异步线程初始化连接管道
        /// </summary>
        /// <returns></returns>
        public static async Task InitPipeSendDataAsync()
        {
            try
            {
                _pipeStream?.Dispose();//释放上一次的管道
                _pipeStream = new NamedPipeClientStream("localhost", "pluginPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                // ConnectAsync throws TimeoutException after 30 seconds without a server; the
                // catch only logs it, so the returned task completes normally and callers must
                // check IsConnected themselves.
                await _pipeStream.ConnectAsync(30000);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        ///  异步发送数据
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static async Task<string> PipeSendDataAsync(int opcode, byte[] data, int with, int height)
        {
            try
            {
                //管线未连接则阻塞等待成功才执行下一步
                if (_pipeStream == null)
                {
                    // First use creates the client with a shorter 3-second timeout; a timeout
                    // throws into the general handler and returns null, leaving an unconnected
                    // stream that the next call reconnects in the loop below.
                    _pipeStream = new NamedPipeClientStream("localhost", "pluginPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                    //启动异步并等待开始，确保管线客户端是在连接状态下进行，否则閉鎖的线程不允许进行客户操作
                    await _pipeStream.ConnectAsync(3000);
                    Console.WriteLine("管道初始化连接成功");
                }

                // Each retry waits 3 seconds and then allows up to 30 seconds to connect; there is
                // no retry limit, so this task does not finish while no server is listening.
                while (!_pipeStream.IsConnected)
                {
                    //先等待
                    await Task.Delay(3000);
                    //重新连接客户端
                    await InitPipeSendDataAsync();
                    Console.WriteLine("管道重新连接成功");
                }

                if (_pipeStream.IsConnected)
                {
                    // 构建完整的数据包
                    byte[] fullDataPacket = BuildDataPacket(opcode, data, with, height);

                    // 大块数据要分批写入 默认一次写入4096 也就是4kb
                    int bufferSize = 4096;
                    // Example: a 10,000-byte packet gives ceil(10000 / 4096) = 3 writes of 4096,
                    // 4096 and 1808 bytes; a packet is never empty because the header alone is 16
                    // bytes.
                    int writeCount = (int)Math.Ceiling((double)fullDataPacket.Length / bufferSize);

                    for (int i = 0; i < writeCount; i++)
                    {
                        int offset = i * bufferSize;
                        int count = Math.Min(bufferSize, fullDataPacket.Length - offset);

                        await _pipeStream.WriteAsync(fullDataPacket, offset, count);
                        await _pipeStream.FlushAsync();
                    }


                    await Console.Out.WriteLineAsync("发送成功");
                    return "发送成功";
                }
                else
                {
                    return "管道未连接";
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("IOException: " + ex.Message + ", StackTrace: " + ex.StackTrace);
                // Null, not an error text, tells the caller an exception occurred.
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + ", StackTrace: " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 构建发送的数据
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="dataBytes"></param>
        /// <returns></returns>
        public static byte[] BuildDataPacket(int opcode, byte[] dataBytes, int width, int height)
        {
            // 转换操作码为字节数组
            byte[] opcodeBytes = BitConverter.GetBytes(opcode);

            byte[] widthBytes = BitConverter.GetBytes(width);

            byte[] heightBytes = BitConverter.GetBytes(height);

            Console.WriteLine(widthBytes.Length);

            // 计算数据大小（基于 JSON 数据的字节数）
            byte[] dataSizeBytes = BitConverter.GetBytes(dataBytes.Length + widthBytes.Length + heightBytes.Length);

            // 构建完整的数据包
            int totalSize = opcodeBytes.Length + dataSizeBytes.Length + widthBytes.Length + heightBytes.Length + dataBytes.Length;
            // Layout: 4-byte size, 4-byte opcode, 4-byte width, 4-byte height, then the payload,
            // each int in the machine's byte order from BitConverter. The size counts width,
            // height and payload but neither itself nor the opcode; for a 100-byte payload it is
            // 108 and the packet is 116 bytes. A null payload throws at its Length.
            byte[] fullPacket = new byte[totalSize];

            // 数据长度字节
            int offset = 0;
            Array.Copy(dataSizeBytes, 0, fullPacket, offset, dataSizeBytes.Length);
            offset += dataSizeBytes.Length;

            // 操作码字节
            Array.Copy(opcodeBytes, 0, fullPacket, offset, opcodeBytes.Length);
            offset += opcodeBytes.Length;

            // 宽度字节
            Array.Copy(widthBytes, 0, fullPacket, offset, widthBytes.Length);
            offset += widthBytes.Length;

            // 高度字节
            Array.Copy(heightBytes, 0, fullPacket, offset, heightBytes.Length);
            offset += heightBytes.Length;

            // 数据字节
            Array.Copy(dataBytes, 0, fullPacket, offset, dataBytes.Length);
            offset += dataBytes.Length;

            return fullPacket;
        }

        /// <summary>
        /// 异步数据接受数据循环
        /// </summary>
        /// <param name="cancellationToken"></param>
        private static async void ReceiveDataLoop(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // _pipeStream must already be set; the loop stops on cancellation, on a
                    // disconnected pipe, or on a zero-byte read, which means the server closed its
                    // end.
                    if (_pipeStream.IsConnected)
                    {
                        // 读取数据包长度
                        byte[] dataSizeBytes = new byte[4];
                        int bytesRead = await _pipeStream.ReadAsync(dataSizeBytes, 0, 4);
                        if (bytesRead == 0)
                        {
                            Console.WriteLine("管道连接已断开");
                            break;
                        }
                        // The size read here is taken as the length of the payload that follows
                        // the opcode, and that many bytes are decoded as UTF-8 text.
                        int dataSize = BitConverter.ToInt32(dataSizeBytes, 0);

                        // 读取操作码
                        byte[] opcodeBytes = new byte[4];
                        await _pipeStream.ReadAsync(opcodeBytes, 0, 4);
                        int opcode = BitConverter.ToInt32(opcodeBytes, 0);

                        // 读取数据
                        byte[] dataBytes = new byte[dataSize];
                        await _pipeStream.ReadAsync(dataBytes, 0, dataSize);
                        string data = Encoding.UTF8.GetString(dataBytes);

                        Console.WriteLine($"Received data: {data}, Opcode: {opcode}");
                    }
                    else
                    {
                        Console.WriteLine("管道未连接");
                        break;
                    }
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("IOException: " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// 处理数据调用方法
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="data"></param>
        private static void OnPipeDataReceived(int opcode, string data)
        {
        }
    }
}
