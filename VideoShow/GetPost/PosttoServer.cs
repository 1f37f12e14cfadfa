using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using VideoShow2.Events;

namespace VideoShow.GetPost
{
    /// <summary>
    /// 向激活服务器提交激活码和本机 keys，应答中的 code 经 GlobalEvents 通知（"200" 为通过）
    /// </summary>
    public class PosttoServer
    {
        // 激活服务器地址，取自 App.config 的 appSettings "activationServer"
        public static string ServerUrl = ConfigurationManager.AppSettings["activationServer"];

        // 首次安装：激活码和 keys
        public static void PostJihuoma()
        {
            // This body carries the activation code and all three keys; the reinstall body below
            // carries only the keys.
            string body = JsonConvert.SerializeObject(new
            {
                jihuocode = activationModel.jihuocode,
                key0 = activationModel.key0,
                key1 = activationModel.key1,
                key2 = activationModel.key2
            });
            // The event is raised only after the request returns or hits its 10000 ms timeout, so
            // the caller waits that long.
            GlobalEvents.RaiseGlobalEvent_JihuoServer(null, Post(body));
        }

        // 重新安装：只提交 keys
        public static void PostReJihuoma()
        {
            string body = JsonConvert.SerializeObject(new
            {
                key0 = activationModel.key0,
                key1 = activationModel.key1,
                key2 = activationModel.key2
            });
            GlobalEvents.RaiseGlobalEvent_ReJihuoServer(null, Post(body));
        }

        // 返回应答 {"code":...} 中的 code；应答为空或读不出时返回 "-1"（拒绝）
        private static string Post(string body)
        {
            // HttpRequest returns "" on any failure, and JObject.Parse then throws, so every
            // transport error also ends up as "-1".
            string res = HttpHelper.HttpRequest("POST", ServerUrl, body, 10000, null);
            try
            {
                // A missing "code" property yields null, which the next line maps to "-1" like an
                // unreadable reply.
                string code = (string)JObject.Parse(res)["code"];
                return string.IsNullOrEmpty(code) ? "-1" : code;
            }
            catch (Exception)
            {
                return "-1";
            }
        }
    }
}
