/*
 * Signs users in by password, USB key, bound third-party account or a one-time URL token, and
 * issues login tokens. Password logins look up cfg_op rows in the ERP database and enforce retry
 * counting and locking in CheckPassword. They then pass through SignIn, which checks company and
 * operator status before building a User, calling SignIn on it and storing a token. Tokens are
 * written to global_login_token and kept for the current request or thread so Token and Sign can
 * read them; WriteCookieFromUrl consumes such a token once. WeixinBLL and OpenAppBLL read and
 * update third-party account links, QR login tickets and open-platform apps.
 */
using System;
using System.Collections;
using System.Web;
using CALMENO.Public;

namespace CALMENO.Framework
{
    /// <summary>
    /// 登录账号的类型
    /// </summary>
    public enum AccountType
    {
        公司名 = 0,
        用户名 = 1,
        授权手机号 = 2
    }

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
            // Unlike the id overload, a missing name throws rather than returning null.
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
            // Deleting first leaves a single link per openid and platform, so rebinding moves the
            // openid to the new operator.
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
            // A link whose user cannot be loaded is treated the same as no link.
            User user = link == null ? null : User.Load(link.GetLong("profileid"), link.GetLong("opid"));
            if (user == null)
            {
                return null;
            }
            // A fresh token is stored before the session starts, so Token and Sign are set once
            // this returns.
            GetTokenInfo(user.CurrentProfileid, user.OpID, loginPlatform);
            user.SignIn();
            return HashObject.CreateWith("user", user);
        }

        /// <summary>
        /// 验证账号密码后绑定第三方账号并登录
        /// </summary>
        public static User BindLogin(string username, string password, string openid, string platform, LoginPlatform loginPlatform, AccountType type)
        {
            // Password check with retry counting; any login exception propagates and nothing is
            // bound.
            User user = ValidateLogin(username, password, loginPlatform, type, true);
            // Binds with an empty access token and zero agent, saler and source values.
            BindUser(openid, user.CurrentProfileid, user.OpID, platform, "", 0, 0, 0);
            return user;
        }

        /// <summary>
        /// 以登记的 U 盾登录：{ user }，U 盾未登记时为 null
        /// </summary>
        public static HashObject LoginByUsbKey(string serialno, int utype)
        {
            HashObject key = UsbKeyBLL.GetUsbKey(serialno, utype);
            User user = key == null ? null : User.Load(key.GetLong("profileid"), key.GetLong("opid"));
            // A registered key whose user no longer loads is an error, while an unregistered key
            // just returns null.
            if (key != null && user == null)
            {
                throw new CompanyNotFoundException("绑定的U盾已经失效");
            }
            if (user == null)
            {
                return null;
            }
            user.SignIn();
            return HashObject.CreateWith("user", user);
        }
        #endregion

        #region 账号密码登录
        /// <summary>
        /// 允许连续输错密码的次数
        /// </summary>
        public const int MaxTryCount = 7;

        /// <summary>
        /// 登录令牌的有效时间（分钟）
        /// </summary>
        public const int TokenMinutes = 30;

        public static User ValidateLogin(string username, string password, LoginPlatform platform)
        {
            // Defaults to the 公司名 account type, which matches either the username or the
            // authorized mobile.
            return ValidateLogin(username, password, platform, AccountType.公司名, true);
        }

        /// <summary>
        /// 按账号类型（用户名、授权手机号；公司名类型两者都找）登录
        /// </summary>
        public static User ValidateLogin(string username, string password, LoginPlatform platform, AccountType type, bool countRetry)
        {
            // With type 公司名, one value can match one operator's username and another's authorized
            // mobile; two or more rows raise NeedAccountTypeException instead of picking one.
            string where = type == AccountType.用户名 ? "username = @name" : (type == AccountType.授权手机号 ? "mobile = @name AND su = 1" : "(username = @name OR (mobile = @name AND su = 1))");
            HashObjectList ops = User.Erp.GetDataList("SELECT * FROM cfg_op WHERE " + where + ";", HashObject.CreateWith("name", username));
            if (ops.Count > 1)
            {
                throw new NeedAccountTypeException("账户认证冲突");
            }
            if (ops.Count == 0)
            {
                throw new OperatorNotFoundException("操作员不存在");
            }
            return CheckPassword(ops[0], password, countRetry, platform);
        }

        /// <summary>
        /// 按公司名与操作员登录
        /// </summary>
        public static User ValidateLogin(string username, string companyname, string password, LoginPlatform platform)
        {
            HashObject company = GetCompany(companyname);
            // The operator must belong to the named company; the same username in other companies
            // is not considered.
            HashObject op = User.Erp.GetData("SELECT * FROM cfg_op WHERE profileid = @profileid AND username = @name;", HashObject.CreateWith("profileid", company.GetLong("companyid")).With("name", username));
            if (op == null)
            {
                throw new OperatorNotFoundException("操作员不存在");
            }
            return CheckPassword(op, password, true, platform);
        }

        /// <summary>
        /// 操作员以绑定在自己名下的 U 盾登录
        /// </summary>
        public static User ValidateLogin(string username, string serialno, int utype)
        {
            HashObject key = UsbKeyBLL.GetUsbKey(serialno, utype);
            // The key grants login only to the operator it is registered for, and only if the
            // username matches; no password or retry count is checked.
            HashObject op = key == null ? null : User.Erp.GetData("SELECT * FROM cfg_op WHERE opid = @opid AND username = @name;", HashObject.CreateWith("opid", key.GetLong("opid")).With("name", username));
            if (op == null)
            {
                throw new OperatorNotFoundException("U盾未绑定该操作员");
            }
            return SignIn(op, LoginPlatform.web);
        }

        private static User CheckPassword(HashObject op, string password, bool countRetry, LoginPlatform platform)
        {
            // A locked account is refused before the password is compared, even if the password is
            // right.
            if (op.GetInt("is_locked") == 1)
            {
                throw new LimitRetryCountException("账号已被锁定");
            }
            HashObject key = HashObject.CreateWith("opid", op.GetLong("opid"));
            // Compares the stored value with Crypt.CreateMD5Password of the given password.
            if (op.GetString("password") != Crypt.CreateMD5Password(password))
            {
                // Example: try_count 6 and a wrong password gives 7, which stores is_locked 1 and
                // throws LimitRetryCountException; without countRetry, tryCount is 0 and nothing
                // is written.
                int tryCount = countRetry ? op.GetInt("try_count") + 1 : 0;
                if (countRetry)
                {
                    User.Erp.ExecuteNonQuery("UPDATE cfg_op SET try_count = @try_count, is_locked = @locked WHERE opid = @opid;",
                        key.With("try_count", tryCount).With("locked", tryCount >= MaxTryCount ? 1 : 0));
                }
                if (tryCount >= MaxTryCount)
                {
                    throw new LimitRetryCountException("账号已被锁定");
                }
                throw new OperatorNotFoundException("密码不正确") { TryCount = tryCount };
            }
            // Resets the counter as soon as the password matches, before SignIn checks company and
            // operator status.
            User.Erp.ExecuteNonQuery("UPDATE cfg_op SET try_count = 0 WHERE opid = @opid;", key);
            return SignIn(op, platform);
        }

        private static User SignIn(HashObject op, LoginPlatform platform)
        {
            // profileid is narrowed to int to use the id overload of GetCompany.
            HashObject company = GetCompany((int)op.GetLong("profileid"));
            if (company == null)
            {
                throw new CompanyNotFoundException("公司不存在");
            }
            // The company's stop flag is checked before the operator's own forbidden flag, so a
            // stopped company reports that first.
            if (company.GetInt("is_stop") == 1)
            {
                throw new CompanyStoppedException("系统被停用");
            }
            if (op.GetInt("is_forbidden") == 1)
            {
                throw new OperatorDisabledException("账号被停用");
            }
            User user = new User(op, company);
            user.SignIn();
            GetTokenInfo(user.CurrentProfileid, user.OpID, platform);
            return user;
        }

        /// <summary>
        /// 单点登录：以地址中的令牌（tok/token 与 s/sign）登录；令牌在有效时间内只能用一次
        /// </summary>
        public static User WriteCookieFromUrl()
        {
            HttpRequest request = HttpContext.Current.Request;
            // The HttpRequest indexer searches query string, form, cookies and server variables,
            // so either the short or the long name works from any of them.
            string token = request["tok"] ?? request["token"];
            string sign = request["s"] ?? request["sign"];
            HashObject row = string.IsNullOrEmpty(token) ? null : User.Core.GetData("SELECT * FROM global_login_token WHERE token = @token AND addtime > NOW() - INTERVAL @minutes MINUTE;",
                HashObject.CreateWith("token", token).With("minutes", TokenMinutes));
            // The sign is recomputed the same way GetTokenInfo built it, so a token is accepted
            // only with its own signature and only within TokenMinutes of creation.
            if (row == null || Crypt.CreateSign(token + row.GetLong("profileid") + row.GetLong("opid"), 0, "www.vendor.example") != sign)
            {
                return null;
            }
            // Deleting before loading the user makes the token single use, even when the user then
            // fails to load.
            User.Core.ExecuteNonQuery("DELETE FROM global_login_token WHERE token = @token;", HashObject.CreateWith("token", token));
            User user = User.Load(row.GetLong("profileid"), row.GetLong("opid"));
            if (user != null)
            {
                user.SignIn();
            }
            return user;
        }
        #endregion

        #region 令牌
        private static IDictionary Items
        {
            // Separate from CacheManager's request storage but built the same way: the request's
            // Items, otherwise a per-thread table.
            get { return HttpContext.Current != null ? HttpContext.Current.Items : (threadItems ?? (threadItems = new Hashtable())); }
        }

        [ThreadStatic]
        private static Hashtable threadItems;

        /// <summary>
        /// 本次登录的令牌
        /// </summary>
        public static string Token
        {
            // Null until GetTokenInfo runs in this request or thread.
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
            // The N format gives 32 hex digits without dashes.
            string token = Guid.NewGuid().ToString("N");
            string sign = Crypt.CreateSign(token + profileid + opid, 0, "www.vendor.example");
            // The platform enum is stored as its number, e.g. Mobile as 2.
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
            // Only the newest link by id is returned.
            return User.Core.GetData("SELECT * FROM global_weixin_link WHERE openid = @openid AND platform = @platform ORDER BY id DESC;",
                HashObject.CreateWith("openid", openid).With("platform", platform));
        }

        /// <summary>
        /// 扫码登录的二维码票据：{ openid（未扫描为空）, expiretime（Ticks） }，不存在时为 null
        /// </summary>
        public static HashObject GetOpenIdByWxTicket(string ticket)
        {
            // A null ticket is searched as the empty string.
            return User.Core.GetData("SELECT ticket, openid, expiretime FROM global_wx_ticket WHERE ticket = @ticket;", HashObject.CreateWith("ticket", ticket ?? ""));
        }

        /// <summary>
        /// 清除已过期的票据（同时扫码的其他用户的票据保留）
        /// </summary>
        public static void CleanWxTickt()
        {
            // expiretime holds DateTime ticks, so it is compared with the current local time in
            // ticks.
            User.Core.ExecuteNonQuery("DELETE FROM global_wx_ticket WHERE expiretime <= @now;", HashObject.CreateWith("now", DateTime.Now.Ticks));
        }

        /// <summary>
        /// 更新第三方账号的令牌与资料（openid、platform、openname、accesstoken、expire、refreshtoken、logoimg）
        /// </summary>
        public static int UpdateAcesstoeknByOpenId(HashObject data)
        {
            // A null access token is stored as the empty string, while a null in any other field
            // keeps the stored value.
            return User.Core.ExecuteNonQuery(@"UPDATE global_weixin_link SET accesstoken = IFNULL(@accesstoken, ''), openname = IFNULL(@openname, openname), refreshtoken = IFNULL(@refreshtoken, refreshtoken),
                expire = IFNULL(@expire, expire), logoimg = IFNULL(@logoimg, logoimg) WHERE openid = @openid AND platform = @platform;", data);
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
