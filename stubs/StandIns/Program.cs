// 替身程序（stand-in）：在 127.0.0.1 上代替项目调用的外部服务器，按收到的请求作答。
// /erp：ERP 接口（只服务 ccglobal.global_shard 中的分区；init_profile 在 erp.cfg_op 建立新账套的管理员并返回其 ID；其他方法按提交的内容答成功；应答带回提交的 companyid）
// /sms：短信网关（保存每条短信，GET /sms?mobile= 读回）
// /wx：公司的微信服务（粉丝分组、场景二维码；方法 scan 模拟微信用户扫描登录二维码），/wx/oathen/CreateWxQRCode 生成扫码登录票据
// /wxpay：微信支付下单（答未支付，给出二维码地址）
// /zentao：禅道接口（每个提交的需求得到一个新的禅道编号 Zid）
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using MySql.Data.MySqlClient;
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
        /// <summary>
        /// Sent messages are kept only in this process's memory and are lost on restart; unlike a
        /// real SMS gateway, nothing is ever delivered to a handset.
        /// </summary>
        private static readonly ConcurrentQueue<JObject> smsSent = new ConcurrentQueue<JObject>();
        private static string erpDb;

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "18090";
            erpDb = string.Format("Server=127.0.0.1;Port={0};Database=erp;Uid=root;Pwd=;CharSet=utf8mb4;SslMode=None", args.Length > 1 ? args[1] : "13306");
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
                    case "erp":
                        answer = Erp(JObject.Parse(body), ctx.Request.Headers["lkshardid"]);
                        break;
                    case "sms":
                        answer = Sms(ctx.Request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(body) : ctx.Request.QueryString, ctx.Request.HttpMethod == "POST");
                        break;
                    case "wx/oathen/CreateWxQRCode":
                        answer = CreateWxQRCode();
                        break;
                    case "wx":
                        answer = Weixin(JObject.Parse(body));
                        break;
                    case "wxpay":
                        answer = WxPay(ctx.Request.QueryString);
                        break;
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

        #region ERP 接口
        /// <summary>
        /// ERP 接口：签名为 MD5(method + param + 分区 + 密钥)
        /// </summary>
        private static JObject Erp(JObject request, string shardid)
        {
            string method = (string)request["method"], param = (string)request["param"];
            if (Md5(method + param + shardid + "www.vendor.example") != (string)request["sign"])
            {
                return new JObject { ["success"] = false, ["message"] = "签名错误", ["code"] = "sign" };
            }
            JObject data = JObject.Parse(param);
            long profileid = (long?)data["profileid"] ?? 0;
            if (profileid <= 0)
            {
                return new JObject { ["success"] = false, ["message"] = "缺少账套", ["code"] = "profileid" };
            }
            if (Exec("SELECT COUNT(*) FROM ccglobal.global_shard WHERE shardid = @p;", long.Parse(shardid), null, null, null) == 0)
            {
                return new JObject { ["success"] = false, ["message"] = "分区" + shardid + "不存在", ["code"] = "shard" };
            }
            JObject result = new JObject { ["success"] = true, ["method"] = method, ["profileid"] = profileid };
            if (method == "init_profile")
            {
                result["operatorid"] = Exec(@"INSERT INTO cfg_op (profileid, username, mobile, password, su) VALUES (@p, @u, @m, @w, 1); SELECT LAST_INSERT_ID();",
                    profileid, (string)data["adminname"], (string)data["cellphone"], (string)data["password"]);
            }
            else if (method == "init_profile_revert")
            {
                Exec("DELETE FROM cfg_op WHERE profileid = @p;", profileid, null, null, null);
            }
            return new JObject { ["success"] = true, ["message"] = "", ["companyid"] = data["companyid"], ["data"] = result };
        }

        /// <summary>
        /// 扫码登录的二维码：票据 5 分钟有效，扫描前 openid 为空
        /// </summary>
        private static JObject CreateWxQRCode()
        {
            string ticket = Guid.NewGuid().ToString("N");
            Exec("INSERT INTO ccglobal.global_wx_ticket (ticket, openid, expiretime) VALUES (@m, '', @p);", DateTime.Now.AddMinutes(5).Ticks, null, ticket, null);
            return new JObject { ["success"] = true, ["ticket"] = ticket, ["qrcodeurl"] = "http://127.0.0.1/qr/login/" + ticket };
        }

        private static long Exec(string sql, long profileid, string username, string mobile, string password)
        {
            using (MySqlConnection conn = new MySqlConnection(erpDb))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@p", profileid);
                cmd.Parameters.AddWithValue("@u", username);
                cmd.Parameters.AddWithValue("@m", mobile);
                cmd.Parameters.AddWithValue("@w", password);
                return sql.StartsWith("UPDATE") ? cmd.ExecuteNonQuery() : Convert.ToInt64(cmd.ExecuteScalar() ?? 0L);
            }
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
        #endregion

        /// <summary>
        /// 短信网关：POST 发送（保存），GET 读回发给某手机号的短信
        /// </summary>
        private static JObject Sms(System.Collections.Specialized.NameValueCollection form, bool send)
        {
            if (!send)
            {
                return new JObject { ["success"] = true, ["messages"] = new JArray(smsSent.Where(m => (string)m["mobile"] == form["mobile"])) };
            }
            if (string.IsNullOrEmpty(form["mobile"]) || string.IsNullOrEmpty(form["content"]))
            {
                return new JObject { ["success"] = false, ["message"] = "缺少手机号或内容" };
            }
            smsSent.Enqueue(new JObject { ["mobile"] = form["mobile"], ["content"] = form["content"], ["time"] = DateTime.Now });
            return new JObject { ["success"] = true, ["message"] = "" };
        }

        /// <summary>
        /// 公司的微信服务：按方法作答
        /// </summary>
        private static JObject Weixin(JObject request)
        {
            switch ((string)request["method"])
            {
                case "create_qrcode":
                    return new JObject { ["success"] = true, ["qrcodeurl"] = "http://127.0.0.1/qr/" + request["type"] + "/" + request["sceneid"] };
                case "scan":
                    //模拟微信用户扫描登录二维码
                    bool scanned = Exec("UPDATE ccglobal.global_wx_ticket SET openid = @u WHERE ticket = @m;", 0, (string)request["openid"], (string)request["ticket"], null) > 0;
                    return new JObject { ["success"] = scanned };
                case "change_user_group":
                    return new JObject { ["success"] = !string.IsNullOrEmpty((string)request["openid"]), ["openid"] = request["openid"], ["group"] = request["type"] };
                default:
                    return new JObject { ["success"] = false, ["message"] = "未知方法" };
            }
        }

        /// <summary>
        /// 微信支付下单：只给出付款二维码的地址，订单保持未支付（付款只能由签名正确的通知完成）
        /// </summary>
        private static JObject WxPay(System.Collections.Specialized.NameValueCollection q)
        {
            if (string.IsNullOrEmpty(q["tradeno"]) || string.IsNullOrEmpty(q["sign"]) || string.IsNullOrEmpty(q["notifyurl"]))
            {
                return new JObject { ["return_code"] = "FAIL", ["return_msg"] = "缺少参数" };
            }
            // No payment ever happens here and notifyurl is never called, unlike a real payment
            // service, which posts the result to that URL once the user has paid.
            return new JObject { ["return_code"] = "SUCCESS", ["trade_state"] = "NOTPAY", ["code_url"] = "weixin://wxpay/bizpayurl?pr=" + q["tradeno"] };
        }

        /// <summary>
        /// 禅道：提交了需求（workid 与内容）时成功并给出新的编号
        /// </summary>
        private static JObject ZenTao(JObject work)
        {
            if ((long?)work["workid"] > 0 && !string.IsNullOrEmpty((string)work["Content"]))
            {
                // The requirement itself is not stored, unlike a real issue tracker: the id comes
                // from an in-memory counter, so the first call after start gets 1001 and numbering
                // restarts after each restart.
                return new JObject { ["IsSuccess"] = true, ["Zid"] = Interlocked.Increment(ref zentaoId) };
            }
            return new JObject { ["IsSuccess"] = false, ["Message"] = "缺少需求编号或内容" };
        }
    }
}
