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
        /// <summary>
        /// 手机号已被公司使用时抛出 MobileExistsException
        /// </summary>
        public static void CheckMobile(string mobile)
        {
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
        public static SmsManager GetSMSService(string provider)
        {
            return new SmsManager();
        }

        /// <summary>
        /// 发送短信：{ success, message }
        /// </summary>
        public HashObject Send(string mobile, string content, int type)
        {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                byte[] res = wc.UploadValues(ConfigurationManager.AppSettings["sms_service_url"], new NameValueCollection { { "mobile", mobile }, { "content", content }, { "type", type.ToString() } });
                string text = Encoding.UTF8.GetString(res);
                return HashObject.CreateWith("success", text.ToDictionary(false).GetValue("success", false)).With("message", text);
            }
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

    public class OperatorNotFoundException : CCException
    {
        public OperatorNotFoundException(string message) : base(message) { }
    }
    #endregion
}
