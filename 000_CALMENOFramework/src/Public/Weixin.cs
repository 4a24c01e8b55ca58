/*
 * Signs and verifies parameter sets in the WeChat style, and forwards QR-code and fan-group
 * requests to an external WeChat service whose URL comes from appSettings. CreateWxEverQRCode and
 * ChangeUserGroup build a HashObject holding a method name and arguments and pass it to
 * CallService. CallService posts that object as JSON and parses the reply. SetCompanyUserGroup
 * reads bound openids from the ccglobal MySQL database and calls ChangeUserGroup for each one.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using CALMENO.DataAccess;

namespace CALMENO.Public.Weixin
{
    /// <summary>
    /// 微信工具：签名校验、粉丝分组（经公司的微信服务 wx_service_url）
    /// </summary>
    public class WxUtil
    {
        /// <summary>
        /// 公众号类型（粉丝分组）
        /// </summary>
        public enum WeixinMpType
        {
            /// <summary>
            /// Callers send enum members by name through ToString(), so renaming a member changes
            /// what the service receives.
            /// </summary>
            客户 = 0,
            代理商 = 1,
            ApplyAgent = 2,
            LKAGENT = 3
        }

        /// <summary>
        /// 二维码类型
        /// </summary>
        public enum QrType
        {
            TEMPORARY,
            PERMANENT
        }

        /// <summary>
        /// 二维码场景
        /// </summary>
        public enum Stype
        {
            HOMEPAGE
        }

        /// <summary>
        /// 永久场景二维码：返回微信服务的 JSON（含 qrcodeurl）
        /// </summary>
        public static string CreateWxEverQRCode(int id, QrType qrType, Stype stype, WeixinMpType mpType)
        {
            return CallService(HashObject.CreateWith("method", "create_qrcode").With("sceneid", id).With("qrtype", qrType.ToString())
                .With("stype", stype.ToString()).With("type", mpType.ToString())).ToJsonString();
        }

        #region 签名
        /// <summary>
        /// 微信方式的签名：非空参数按键名排序拼成 k=v&amp;...&amp;key=secret，MD5 大写
        /// </summary>
        public static string CreateWxSign(HashObject data, string secret)
        {
            // Drops the sign key and any null or empty values, then sorts the keys ordinally. For
            // example, {b=2, a=1, c="", sign=X} with secret s gives "a=1&b=2&key=s" before
            // hashing.
            string text = string.Join("&", data.Where(p => !p.Key.Equals("sign", StringComparison.OrdinalIgnoreCase) && p.Value != null && p.Value.ToString() != "")
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&key=" + secret;
            return Crypt.MD5Hex(text, Encoding.UTF8).ToUpperInvariant();
        }

        public static bool CheckWxResponseSign(HashObject data, string secret)
        {
            // The sign entry is left out of the hash, so the data can carry its own signature. The
            // comparison ignores case.
            return CreateWxSign(data, secret).Equals(data.GetString("sign"), StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region 粉丝分组
        public static HashObject ChangeUserGroup(string openid, string key, WeixinMpType type = WeixinMpType.客户)
        {
            return CallService(HashObject.CreateWith("method", "change_user_group").With("openid", openid).With("key", key).With("type", type.ToString()));
        }

        /// <summary>
        /// 公司绑定的微信用户都改为客户分组
        /// </summary>
        public static void SetCompanyUserGroup(string companyid, string key)
        {
            DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["ccglobal"].ConnectionString);
            // Makes one service call per distinct openid, each with the default 客户 group. A query
            // with no rows makes no calls.
            foreach (HashObject link in db.GetDataList("SELECT DISTINCT openid FROM global_weixin_link WHERE profileid = @profileid;", HashObject.CreateWith("profileid", companyid)))
            {
                ChangeUserGroup(link.GetString("openid"), key);
            }
        }

        /// <summary>
        /// 调用公司的微信服务，返回其 JSON 结果
        /// </summary>
        public static HashObject CallService(HashObject data)
        {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString throws WebException when the HTTP request fails, and it propagates
                // to the caller.
                return wc.UploadString(ConfigurationManager.AppSettings["wx_service_url"], "POST", data.ToJsonString()).ToDictionary(false);
            }
        }
        #endregion
    }
}
