/*
 * Holds shared business checks backed by the core and ERP databases: SMS verification codes,
 * operator lookup by account type, company domains, and uniqueness checks that throw typed
 * exceptions. SmsManager posts a message to the configured gateway and logs each completed attempt
 * in global_sms_log. SmsLogger reads that log to limit how often one mobile number can be sent to.
 * The exception classes at the end carry the error cases raised by login and registration code.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using CALMENO.Public;

namespace CALMENO.Framework
{
    /// <summary>
    /// 全局业务：手机号与账号检查、公司域名
    /// </summary>
    public class GlobalBLL
    {
        #region 短信验证码（ccglobal.global_vcode）
        /// <summary>
        /// 验证码的用途
        /// </summary>
        public enum VCodeType
        {
            客户注册 = 1,
            重设密码 = 2,
            代理商申请 = 3,
            推广员申请 = 4,
            客户申请 = 5,
            /// <summary>
            /// Aliases of 3 and 4, so Agent and 代理商申请 select the same codes.
            /// </summary>
            Agent = 代理商申请,
            Promoter = 推广员申请
        }

        /// <summary>
        /// 验证码有效分钟数
        /// </summary>
        public const int VCodeMinutes = 30;

        /// <summary>
        /// 验证码：该号码该用途还有有效的就给出它（用户已收到的不作废），否则生成新的
        /// </summary>
        public static string CreateVCode(VCodeType type, string mobile)
        {
            string code = GetVCode(type, mobile);
            if (code != null)
            {
                return code;
            }
            // Next's upper bound is exclusive, so codes range from 100000 to 999999.
            code = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 1000000).ToString();
            // Expiry is computed by the database clock, the same clock GetVCode and ExpireVCode
            // compare against.
            User.Core.ExecuteNonQuery(@"INSERT INTO global_vcode (codetype, mobile, code, addtime, expiretime) VALUES (@type, @mobile, @code, NOW(), NOW() + INTERVAL @minutes MINUTE);",
                HashObject.CreateWith("type", type).With("mobile", mobile).With("code", code).With("minutes", VCodeMinutes));
            return code;
        }

        /// <summary>
        /// 有效的验证码，没有时为 null
        /// </summary>
        public static string GetVCode(VCodeType type, string mobile)
        {
            // Several live codes can exist; the newest row by id wins.
            HashObject row = User.Core.GetData("SELECT code FROM global_vcode WHERE codetype = @type AND mobile = @mobile AND expiretime > NOW() ORDER BY id DESC LIMIT 1;",
                HashObject.CreateWith("type", type).With("mobile", mobile));
            return row == null ? null : row.GetString("code");
        }

        public static void ExpireVCode(VCodeType type, string mobile)
        {
            // Setting expiry to now makes the strict expiretime > NOW() tests fail, so every live
            // code of this type and number is dropped at once.
            User.Core.ExecuteNonQuery("UPDATE global_vcode SET expiretime = NOW() WHERE codetype = @type AND mobile = @mobile AND expiretime > NOW();",
                HashObject.CreateWith("type", type).With("mobile", mobile));
        }

        /// <summary>
        /// 短信发送记录与限制
        /// </summary>
        public static readonly SmsLogger DEFAULT_SMSLOGGER = new SmsLogger();
        #endregion

        #region 账号与域名
        /// <summary>
        /// 按账号类型找操作员，没有时为 null
        /// </summary>
        public static HashObject GetCompanyOpByUserNameAndType(string name, AccountType type)
        {
            // Mobile login matches only operators with su = 1; the other account types match
            // username.
            string where = type == AccountType.授权手机号 ? "mobile = @name AND su = 1" : "username = @name";
            return User.Erp.GetData("SELECT * FROM cfg_op WHERE " + where + " LIMIT 1;", HashObject.CreateWith("name", name));
        }

        /// <summary>
        /// 公司某类域名，没有时为 null
        /// </summary>
        public static string GetCompanyDomainByProfileidAndType(long profileid, int type)
        {
            HashObject row = User.Core.GetData("SELECT domain FROM global_company_domain WHERE companyid = @companyid AND domain_type = @type;", HashObject.CreateWith("companyid", profileid).With("type", type));
            return row == null ? null : row.GetString("domain");
        }

        /// <summary>
        /// 域名是否登记在本系统中（分区的产品域名、公司的域名、代理商的域名）
        /// </summary>
        public static bool IsSystemDomain(string domain)
        {
            // One row from any of the three tables is enough; LIMIT 1 applies to the whole UNION.
            return User.Core.GetData(@"SELECT 1 FROM global_shard WHERE appdomain = @domain OR erpdomain = @domain UNION ALL SELECT 1 FROM global_company_domain WHERE domain = @domain
                UNION ALL SELECT 1 FROM global_agent_domain WHERE domain = @domain LIMIT 1;", HashObject.CreateWith("domain", domain)) != null;
        }
        #endregion

        /// <summary>
        /// 手机号已被公司使用时抛出 MobileExistsException
        /// </summary>
        public static void CheckMobile(string mobile)
        {
            // Checks global_company.cellphone only, not operator mobiles.
            if (User.Core.GetData("SELECT companyid FROM global_company WHERE cellphone = @cellphone;", HashObject.CreateWith("cellphone", mobile)) != null)
            {
                throw new MobileExistsException("手机号" + mobile + "已经注册");
            }
        }

        /// <summary>
        /// 登录账号已存在时抛出 CompanyExistsException
        /// </summary>
        public static void CheckOp(string username)
        {
            if (User.Erp.GetData("SELECT opid FROM cfg_op WHERE username = @username;", HashObject.CreateWith("username", username)) != null)
            {
                throw new CompanyExistsException("账号" + username + "已经存在");
            }
        }

        /// <summary>
        /// 保存公司的域名（type：1 商城，2 微商城，4 微商城路径）
        /// </summary>
        public static void SaveDomain(long companyid, string domain, int type)
        {
            // Delete then insert leaves one domain per company and type; both statements run in
            // one command, inside the current TransScope transaction when there is one.
            User.Core.ExecuteNonQuery(@"DELETE FROM global_company_domain WHERE companyid = @companyid AND domain_type = @type;
                INSERT INTO global_company_domain (companyid, domain, domain_type) VALUES (@companyid, @domain, @type);",
                HashObject.CreateWith("companyid", companyid).With("domain", domain).With("type", type));
        }
    }

    #region 短信
    /// <summary>
    /// 短信服务：发往 appSettings 的 sms_service_url（短信网关）
    /// </summary>
    public class SmsManager
    {
        public static SmsManager GetSMSService(string provider = null)
        {
            return new SmsManager();
        }

        /// <summary>
        /// 发送短信：{ success, message }
        /// </summary>
        public HashObject Send(string mobile, string content, int type = 0)
        {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Posts mobile, content and type as form fields; if the upload throws, nothing is
                // logged.
                byte[] res = wc.UploadValues(ConfigurationManager.AppSettings["sms_service_url"], new NameValueCollection { { "mobile", mobile }, { "content", content }, { "type", type.ToString() } });
                string text = Encoding.UTF8.GetString(res);
                // Success is read from the gateway's reply text, with false as the fallback passed
                // to GetValue.
                bool success = text.ToDictionary(false).GetValue("success", false);
                // Failed sends are logged too, so they count toward SmsLogger's daily limit.
                User.Core.ExecuteNonQuery("INSERT INTO global_sms_log (mobile, content, success, addtime) VALUES (@mobile, @content, @success, NOW());",
                    HashObject.CreateWith("mobile", mobile).With("content", content).With("success", success));
                return HashObject.CreateWith("success", success).With("message", text);
            }
        }
    }

    /// <summary>
    /// 短信发送限制：同一手机号每天最多 DayLimit 条，两条之间至少 IntervalSeconds 秒
    /// </summary>
    public class SmsLogger
    {
        public const int DayLimit = 10;

        public const int IntervalSeconds = 60;

        /// <summary>
        /// 还能否给该手机号发验证码：{ success, message }
        /// </summary>
        public HashObject ValidateRegisterCode(string mobile, string ip)
        {
            // Counts rows since midnight by the database clock and takes the latest send time.
            HashObject row = User.Core.GetData("SELECT COUNT(*) AS counts, MAX(addtime) AS lasttime FROM global_sms_log WHERE mobile = @mobile AND addtime >= CURDATE();", HashObject.CreateWith("mobile", mobile));
            // Example: with DayLimit 10, the eleventh request of the day is refused even if
            // earlier sends failed.
            if (row.GetInt("counts") >= DayLimit)
            {
                return HashObject.CreateWith("success", false).With("message", "该手机号今天的短信已达上限");
            }
            // Example: last send at 12:00:30, now 12:01:00; 12:00:30 is after 12:00:00, so the
            // request is refused for another 30 seconds.
            if (row.GetDateTime("lasttime") > DateTime.Now.AddSeconds(-IntervalSeconds))
            {
                return HashObject.CreateWith("success", false).With("message", "短信发送太频繁，请稍后再试");
            }
            return HashObject.CreateWith("success", true).With("message", "");
        }
    }
    #endregion

    #region 异常
    public class CompanyNotFoundException : CCException
    {
        public CompanyNotFoundException(string message) : base(message) { }
    }

    public class CompanyExistsException : CCException
    {
        public CompanyExistsException(string message) : base(message) { }
    }

    public class MobileExistsException : CCException
    {
        public MobileExistsException(string message) : base(message) { }
    }

    /// <summary>
    /// Also raised for a wrong password, with TryCount set by the login code.
    /// </summary>
    public class OperatorNotFoundException : CCException
    {
        public OperatorNotFoundException(string message) : base(message) { }

        /// <summary>
        /// 已连续输错密码的次数
        /// </summary>
        public int TryCount { get; set; }
    }

    public class CompanyStoppedException : CCException
    {
        public CompanyStoppedException(string message) : base(message) { }
    }

    public class OperatorDisabledException : CCException
    {
        public OperatorDisabledException(string message) : base(message) { }
    }

    public class LimitRetryCountException : CCException
    {
        public LimitRetryCountException(string message) : base(message) { }
    }

    public class NeedAccountTypeException : CCException
    {
        public NeedAccountTypeException(string message) : base(message) { }
    }

    public class SmsCodeInvalidException : CCException
    {
        public SmsCodeInvalidException(string message) : base(message) { }
    }
    #endregion
}
