/*
 * Sends HTTP requests with HttpWebRequest in two ways. HttpRequest blocks and returns the response
 * body. HttpRequestSync starts the request and delivers the body later through
 * HttpResponseResultEvent. Both paths report failure as an empty string instead of throwing. On
 * every call, both write process-wide ServicePointManager settings (certificate callback, TLS 1.2,
 * Expect100Continue off), which therefore also apply to other requests in the process. Requests
 * use the default Windows credentials, no keep-alive and no redirects, and only PUT and POST send
 * a UTF-8 JSON body. The class also reads and writes keys in the app section of app.ini next to
 * the executable through the Win32 profile-string functions.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace VideoShow
{
    public class HttpHelper
    {
        /// <summary>
        /// Win32 INI accessors used by SetInIValue and GetIniValue.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        /// <summary> 
        /// 验证证书 
        /// </summary> 
        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            // 仅信任无错误的证书
            return error == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary> 
        /// 发送请求 
        /// </summary> 
        /// <param name="GetOrPost">GET或者POST</param> 
        /// <param name="Url">请求地址，如果提交的参数是GET方式，也带在地址后面</param> 
        /// <param name="body">提交的json数据</param>   
        /// <param name="TimeOutMs">超时时间，单位 毫秒</param> 
        /// <param name="token">是否需要加入token到header</param> 
        /// <returns></returns> 
        public static string HttpRequest(string GetOrPost, string Url, string body, int TimeOutMs, string token)
        {
            // Everything is inside this try, including WebException for error status codes and
            // timeouts, so callers cannot tell a failure from an empty response body.
            try
            {
                // 如果使用 GET 访问，可以加上自己的参数 例如：Url = Url + $"?id={id}";
                //UTF-8参数编码
                //若采用GET请求方式，请将提交参数写在Url中 
                //若采用POST请求发送方式，请确保提交的参数采用UTF-8编码 
                System.Net.HttpWebRequest request;
                // 验证证书  
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidate;
                // This is a static setting, so every later connection made through
                // ServicePointManager in the process is limited to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // With 100-continue off, PUT and POST bodies are sent immediately instead of
                // waiting for the server's interim reply.
                ServicePointManager.Expect100Continue = false;
                // 设置参数，并进行验证 
                request = (HttpWebRequest)WebRequest.Create(Url);
                // Sends the current Windows user's credentials, and PreAuthenticate lets later
                // requests to the same URI include them without waiting for a challenge.
                request.UseDefaultCredentials = true;
                request.PreAuthenticate = true;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = GetOrPost;  
                // With keep-alive off, the connection is closed after each response instead of
                // being pooled.
                request.KeepAlive = false;  
                // The header is added only for a non-empty token, so null and "" both send no
                // token header.
                if (!String.IsNullOrEmpty(token))
                {
                    request.Headers.Add("token", token);
                }

                request.ProtocolVersion = System.Net.HttpVersion.Version11;
                // With auto-redirect off, a 3xx reply comes back as the response itself instead of
                // being followed.
                request.AllowAutoRedirect = false; // 禁止重定向
                // Milliseconds; this limit covers the synchronous GetRequestStream and GetResponse
                // calls.
                request.Timeout = TimeOutMs;
                // 重新验证 
                ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidate);
                //如果是发送HTTP PUT请求  
                if (GetOrPost == "PUT")
                {

                    request.ContentType = "application/json";
                    //创建请求流 
                    int length = Encoding.UTF8.GetByteCount(body);
                    Stream reqStream = request.GetRequestStream();
                    reqStream.Write(Encoding.UTF8.GetBytes(body), 0, length);
                    reqStream.Close();
                }
                //如果是发送HTTP POST请求  
                else if (GetOrPost == "POST")
                {

                    // Same body handling as PUT; any other method, such as GET or DELETE, sends no
                    // body.
                    request.ContentType = "application/json";
                    //创建请求流 
                    int length = Encoding.UTF8.GetByteCount(body);
                    Stream reqStream = request.GetRequestStream();
                    reqStream.Write(Encoding.UTF8.GetBytes(body), 0, length);
                    reqStream.Close();
                }

                // 获取响应 

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                Stream responseStream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(responseStream, System.Text.Encoding.UTF8);
                string responseText = responseReader.ReadToEnd();
                // Closing the reader and the response releases the connection before the text is
                // returned.
                responseReader.Close();
                response.Close();
                return responseText;

            }
            catch (Exception ex)
            {
                string err = "HTTPS Error Message ：" + ex.Message;
                Console.WriteLine(err);
                return "";
            }
        }
        /// <summary>
        /// Signature of HttpResponseResultEvent handlers; they receive the response body, or an
        /// empty string on failure.
        /// </summary>
        public delegate void HttpResponseResultHandler(string res);
        // 这是一个事件，其它类都可以通过它访问HTTP返回的结果
        public event HttpResponseResultHandler HttpResponseResultEvent = null;
        /// <summary>
        /// Returns before the response arrives. Any body is written synchronously, BeginGetResponse
        /// is started with ResponseCompleate as the callback and the request as its state, and the
        /// body later reaches HttpResponseResultEvent subscribers.
        /// </summary>
        public void HttpRequestSync(string GetOrPost, string Url, string body, int TimeOutMs, string token)
        {
            // 如果使用 GET 访问，可以加上自己的参数 例如：Url = Url + $"?id={id}";
            //UTF-8参数编码
            //若采用GET请求方式，请将提交参数写在Url中 
            //若采用POST请求发送方式，请确保提交的参数采用UTF-8编码 
            System.Net.HttpWebRequest request;
            // 验证证书  
            try
            {
                // The same process-wide settings as in HttpRequest are written again here.
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidate;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.Expect100Continue = false;
                // 设置参数，并进行验证 
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.UseDefaultCredentials = true;
                request.PreAuthenticate = true;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = GetOrPost;  
                request.KeepAlive = false;  
                if (!String.IsNullOrEmpty(token))
                {
                    request.Headers.Add("token", token);
                }

                request.ProtocolVersion = System.Net.HttpVersion.Version11;
                request.AllowAutoRedirect = false; // 禁止重定向
                request.Timeout = TimeOutMs;
                // 重新验证 
                ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidate);
                //如果是发送HTTP PUT请求  
                if (GetOrPost == "PUT")
                {

                    request.ContentType = "application/json";
                    //创建请求流 
                    int length = Encoding.UTF8.GetByteCount(body);
                    using Stream reqStream = request.GetRequestStream();
                    reqStream.Write(Encoding.UTF8.GetBytes(body), 0, length);
                    reqStream.Close();
                }
                //如果是发送HTTP POST请求  
                else if (GetOrPost == "POST")
                {

                    request.ContentType = "application/json";
                    //创建请求流 
                    int length = Encoding.UTF8.GetByteCount(body);
                    using Stream reqStream = request.GetRequestStream();
                    reqStream.Write(Encoding.UTF8.GetBytes(body), 0, length);
                    reqStream.Close();
                }

                // The request itself travels as the async state so ResponseCompleate can call
                // EndGetResponse on it.
                IAsyncResult asyncResult = request.BeginGetResponse(ResponseCompleate, request);
                // Timeout 只管同步请求，异步请求到时不答则中止
                System.Threading.ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, (state, timedOut) => { if (timedOut) request.Abort(); }, null, TimeOutMs, true);
            }
            catch (Exception ex)
            {
                // Reached for failures before the response phase, such as a bad URL or a failed
                // body write; listeners are then called on the calling thread.
                string err = "HTTPS Error Message ：" + ex.Message;
                Console.WriteLine(err);
                // 与 HttpRequest 一样，失败时以空串告知监听者
                HttpResponseResultEvent?.Invoke("");
            }
        }
        /// <summary>
        /// Runs as the BeginGetResponse callback, generally on a thread-pool thread, so listeners
        /// must marshal to the UI thread themselves. EndGetResponse throws for error status codes
        /// and for requests aborted by the timeout wait, and those cases reach listeners as an
        /// empty string.
        /// </summary>
        public void ResponseCompleate(IAsyncResult asyncResult)
        {
            try
            {
                // The state is the request passed to BeginGetResponse in HttpRequestSync.
                System.Net.HttpWebRequest request = asyncResult.AsyncState as System.Net.HttpWebRequest;
                using System.Net.HttpWebResponse response = request.EndGetResponse(asyncResult) as System.Net.HttpWebResponse;
                Stream responseStream = response.GetResponseStream();
                using StreamReader responseReader = new StreamReader(responseStream, System.Text.Encoding.UTF8);
                string responseText = responseReader.ReadToEnd();
                responseReader.Close();
                response.Close();
                // With no subscribers the body is read and then discarded.
                if (HttpResponseResultEvent != null) // 如果有事件监听者
                {
                    HttpResponseResultEvent(responseText);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                HttpResponseResultEvent?.Invoke("");
            }

        }
        /// <summary>
        /// Writes key=value under the app section of app.ini in the base directory; the Win32 call
        /// creates the file or section if it is missing.
        /// </summary>
        public static void SetInIValue(string key, string value) // 设置配置文件中的值
        {
            string iniFile = AppDomain.CurrentDomain.BaseDirectory + "app.ini";
            WritePrivateProfileString("app", key, value, iniFile);
        }
        public static string GetIniValue(string key) // 获取配置文件中的值
        {
            string iniFile = AppDomain.CurrentDomain.BaseDirectory + "app.ini"; ;
            // The buffer holds 1024 characters, so values longer than 1023 are cut off. A missing
            // key or file gives the "" default passed in.
            var temp = new StringBuilder(1024);
            GetPrivateProfileString("app", key, "", temp, 1024, iniFile);
            return temp.ToString();

        }
    }
}
