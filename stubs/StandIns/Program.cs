// 替身程序（stand-in）：在 127.0.0.1 上代替项目调用的外部服务器，按收到的请求作答。
// 现有：/zentao 禅道接口（每个提交的需求得到一个新的禅道编号 Zid）。
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public static class Program
    {
        private static int zentaoId = 1000;

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "18090";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("stand-ins on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private static void Handle(HttpListenerContext ctx)
        {
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject answer;
            try
            {
                switch (ctx.Request.Url.AbsolutePath.Trim('/'))
                {
                    case "zentao":
                        answer = ZenTao(JObject.Parse(body));
                        break;
                    case "":
                        answer = new JObject { ["ok"] = true };
                        break;
                    default:
                        ctx.Response.StatusCode = 404;
                        answer = new JObject { ["error"] = "not found" };
                        break;
                }
            }
            catch (Exception e)
            {
                ctx.Response.StatusCode = 400;
                answer = new JObject { ["error"] = e.Message };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// 禅道：提交了需求（workid 与内容）时成功并给出新的编号
        /// </summary>
        private static JObject ZenTao(JObject work)
        {
            if ((long?)work["workid"] > 0 && !string.IsNullOrEmpty((string)work["Content"]))
            {
                return new JObject { ["IsSuccess"] = true, ["Zid"] = Interlocked.Increment(ref zentaoId) };
            }
            return new JObject { ["IsSuccess"] = false, ["Message"] = "缺少需求编号或内容" };
        }
    }
}
