using System;
using System.Collections;
using System.Web;
using CALMENO.Public;

namespace CALMENO.Framework
{
    /// <summary>
    /// 登录：公司与操作员的读取、第三方账号绑定、登录令牌
    /// </summary>
    public class UserLogin
    {
        public enum LoginPlatform
        {
            web = 0,
            PC = 1,
            Mobile = 2
        }

        #region 公司
        /// <summary>
        /// 按公司 ID 读取，不存在时为 null
        /// </summary>
        public static HashObject GetCompany(int companyid)
        {
            return User.Core.GetData("SELECT * FROM global_company WHERE companyid = @companyid;", HashObject.CreateWith("companyid", companyid));
        }

        /// <summary>
        /// 按公司名读取，不存在时抛出 CompanyNotFoundException
        /// </summary>
        public static HashObject GetCompany(string companyname)
        {
            HashObject company = User.Core.GetData("SELECT * FROM global_company WHERE companyname = @companyname;", HashObject.CreateWith("companyname", companyname));
            if (company == null)
            {
                throw new CompanyNotFoundException("公司不存在");
            }
            return company;
        }
        #endregion

        #region 第三方账号
        /// <summary>
        /// 绑定第三方账号（openid）到操作员
        /// </summary>
        public static void BindUser(string openid, long companyid, long opid, string platform, string accesstoken, long qagentid, long qsalerid, int sourceflag)
        {
            User.Core.ExecuteNonQuery(@"DELETE FROM global_weixin_link WHERE openid = @openid AND platform = @platform;
                INSERT INTO global_weixin_link (openid, platform, profileid, opid, accesstoken, qagentid, qsalerid, sourceflag, addtime)
                VALUES (@openid, @platform, @profileid, @opid, @accesstoken, @qagentid, @qsalerid, @sourceflag, NOW());",
                HashObject.CreateWith("openid", openid).With("platform", platform).With("profileid", companyid).With("opid", opid)
                .With("accesstoken", accesstoken).With("qagentid", qagentid).With("qsalerid", qsalerid).With("sourceflag", sourceflag));
        }

        /// <summary>
        /// 以绑定的第三方账号登录：{ user }，没有绑定时为 null
        /// </summary>
        public static HashObject LoginByOpenid(string openid, string platform, LoginPlatform loginPlatform = LoginPlatform.web)
        {
            HashObject link = WeixinBLL.GetLoginInfoByOpenid(openid, platform);
            User user = link == null ? null : User.Load(link.GetLong("profileid"), link.GetLong("opid"));
            if (user == null)
            {
                return null;
            }
            GetTokenInfo(user.CurrentProfileid, user.OpID, loginPlatform);
            return HashObject.CreateWith("user", user);
        }
        #endregion

        #region 令牌
        private static IDictionary Items
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Items : (threadItems ?? (threadItems = new Hashtable())); }
        }

        [ThreadStatic]
        private static Hashtable threadItems;

        /// <summary>
        /// 本次登录的令牌
        /// </summary>
        public static string Token
        {
            get { return Items["login_token"] as string; }
        }

        /// <summary>
        /// 本次登录令牌的签名
        /// </summary>
        public static string Sign
        {
            get { return Items["login_sign"] as string; }
        }

        /// <summary>
        /// 为操作员生成登录令牌并保存：{ token, sign }
        /// </summary>
        public static HashObject GetTokenInfo(long profileid, long opid, LoginPlatform platform)
        {
            string token = Guid.NewGuid().ToString("N");
            string sign = Crypt.CreateSign(token + profileid + opid, 0, "www.vendor.example");
            User.Core.ExecuteNonQuery("INSERT INTO global_login_token (token, profileid, opid, platform, addtime) VALUES (@token, @profileid, @opid, @platform, NOW());",
                HashObject.CreateWith("token", token).With("profileid", profileid).With("opid", opid).With("platform", platform));
            Items["login_token"] = token;
            Items["login_sign"] = sign;
            return HashObject.CreateWith("token", token).With("sign", sign);
        }
        #endregion
    }

    /// <summary>
    /// 微信（及其他第三方平台）账号关联
    /// </summary>
    public class WeixinBLL
    {
        /// <summary>
        /// openid 在该平台的关联信息（绑定的账户、扫码来源），没有时为 null
        /// </summary>
        public static HashObject GetLoginInfoByOpenid(string openid, string platform)
        {
            return User.Core.GetData("SELECT * FROM global_weixin_link WHERE openid = @openid AND platform = @platform ORDER BY id DESC;",
                HashObject.CreateWith("openid", openid).With("platform", platform));
        }
    }

    /// <summary>
    /// 开放平台的应用
    /// </summary>
    public class OpenAppBLL
    {
        public HashObject GetAppInfo(string appid)
        {
            return User.Core.GetData("SELECT * FROM global_open_app WHERE appid = @appid;", HashObject.CreateWith("appid", appid));
        }
    }
}
