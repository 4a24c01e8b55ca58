using System;
using System.Linq;
using System.Net;
using CALMENO.Framework;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.WeiXin;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using CALMENO.Public.Weixin;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 客户注册（PC、手机、开放平台）、登录后的规则、跟进任务
    /// </summary>
    public class CustomerJobsTests
    {
        /// <summary>
        /// One shared instance, because Random objects created within the same tick on .NET
        /// Framework share a seed and repeat numbers.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Next's upper bound is exclusive, so the suffix always has 8 digits and the mobile 11.
        /// Collisions are possible but rare.
        /// </summary>
        internal static string NewMobile() => "139" + random.Next(10000000, 99999999);

        /// <summary>
        /// These values drive later assertions. The Baidu host and URL give sourceflag 10, and the
        /// manage_busniness list sets the extend flags.
        /// </summary>
        private static HashObject RegisterData(string mobile) => new HashObject
        {
            { "cellphone", mobile }, { "password", "pw123456" }, { "companyrealname", "测试商贸" }, { "contacts", "王五" },
            { "industry", "40" }, { "business", "2" }, { "staff_size", "3" }, { "manage_busniness", "库存,多门店、多仓库、异地多点协同管理" },
            { "register_type", (int)RegisterType.WebPc }, { "fromhost", "www.baidu.com" }, { "fromurl", "http://www.baidu.com/baidu.php?x=1" }
        };

        [Fact]
        public void PublicCustomerRegister_CreatesCompanyOperatorAndSendsSms()
        {
            string mobile = NewMobile();
            HashObject ret = new CustomerManager().PublicCustomerRegister(RegisterData(mobile));
            Assert.True(ret.GetValue("success", false));
            long cid = ret.GetLong("companyid");

            HashObject company = new CustomerManager().GetAllInfo(cid);
            Assert.Equal(mobile, company.GetString("cellphone"));
            Assert.Equal(10, company.GetInt("sourceflag"));
            Assert.Equal(1, company.GetLong("agentid"));
            // 2 and 3 are the seeded salers of agent 1.
            Assert.Contains(company.GetLong("salerid"), new long[] { 2, 3 });
            Assert.Equal((int)LkVersion.Standard, company.GetInt("lk_version"));
            Assert.Equal((int)ProductVersionType.Ultimate, company.GetInt("productversion"));
            Assert.Equal("进销存标准版", company.GetString("productversionname"));
            // The trial period must run more than 14 days from now.
            Assert.True(company.GetDateTime("expiredate") > DateTime.Now.AddDays(14));

            HashObject op = Db.Erp.GetData("SELECT * FROM cfg_op WHERE profileid = @id", HashObject.CreateWith("id", cid));
            Assert.Equal(mobile, op.GetString("username"));
            Assert.Equal(Crypt.CreateMD5Password("pw123456"), op.GetString("password"));
            Assert.Equal("王五", Db.Core.GetData("SELECT contacter FROM global_company_contact WHERE companyid = @id", HashObject.CreateWith("id", cid)).GetString("contacter"));
            HashObject extend = Db.Core.GetData("SELECT * FROM global_company_extend WHERE companyid = @id", HashObject.CreateWith("id", cid));
            // The two businesses listed in manage_busniness give 2, and the one not listed gives
            // 1.
            Assert.Equal(new[] { 2, 2, 1 }, new[] { extend.GetInt("is_manage_kc"), extend.GetInt("is_manage_dmd"), extend.GetInt("is_manage_cw") });
            Assert.Equal("注册分配", Db.Core.GetData("SELECT des FROM global_company_distribute_log WHERE companyid = @id", HashObject.CreateWith("id", cid)).GetString("des"));
            Assert.Equal(3, Db.Core.GetData("SELECT COUNT(*) AS n FROM global_company_domain WHERE companyid = @id", HashObject.CreateWith("id", cid)).GetInt("n"));
            // The local SMS service records every message sent to a mobile, so the welcome text
            // can be checked.
            Assert.Contains("您已成功注册，登录账号为" + mobile, SmsSentTo(mobile));
        }

        /// <summary>
        /// Reads the messages recorded for a mobile from the local SMS service on port 18090. That
        /// service must be running.
        /// </summary>
        internal static string SmsSentTo(string mobile)
        {
            using (WebClient wc = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                return wc.DownloadString("http://127.0.0.1:18090/sms?mobile=" + mobile);
            }
        }

        [Fact]
        public void PublicCustomerRegister_RefusesBadOrTakenMobile_AndUndoesFailedErpInit()
        {
            CustomerManager cm = new CustomerManager();
            // A malformed mobile raises CCAlarm rather than a failed result.
            Assert.Throws<CCAlarm>(() => cm.PublicCustomerRegister(RegisterData("12345")));
            string mobile = NewMobile();
            Assert.True(cm.PublicCustomerRegister(RegisterData(mobile)).GetValue("success", false));
            Assert.Throws<MobileExistsException>(() => cm.PublicCustomerRegister(RegisterData(mobile)));
            // Using an existing mobile as adminname counts as an existing company, even with a new
            // cellphone.
            Assert.Throws<CompanyExistsException>(() => cm.PublicCustomerRegister(RegisterData(NewMobile()).With("adminname", mobile)));

            //体验分区 999 不在 ERP 服务的分区中：账套初始化失败，公司被删除
            string other = NewMobile();
            HashObject failed = cm.PublicCustomerRegister(RegisterData(other).With("isexp", 999));
            Assert.False(failed.GetValue("success", true));
            Assert.Null(cm.GetAllInfo(failed.GetLong("companyid")));
            // No welcome SMS may go out for the registration that was undone.
            Assert.DoesNotContain(other, SmsSentTo(other));
            Assert.Null(Db.Core.GetData("SELECT companyid FROM global_company WHERE cellphone = @m", HashObject.CreateWith("m", other)));
        }

        [Fact]
        public void AnalyzeSourceFlag()
        {
            // The passed flag 99999 is replaced by host analysis, but 60 below is kept over a
            // Baidu host.
            Assert.Equal(10, CustomerManager.AnalyzeSourceFlag(99999, "www.baidu.com", "http://www.baidu.com/baidu.php", 1));
            Assert.Equal(11, CustomerManager.AnalyzeSourceFlag(0, "cpro.baidu.com", "", 1));
            Assert.Equal(20, CustomerManager.AnalyzeSourceFlag(0, "www.so.com", "https://www.so.com/s?q=erp", 1));
            Assert.Equal(50, CustomerManager.AnalyzeSourceFlag(0, "www.sogou.com", "http://www.sogou.com/bill_cpc?x", 1));
            // With no host, an Android registration type alone decides the flag.
            Assert.Equal(32, CustomerManager.AnalyzeSourceFlag(0, "", "", (int)RegisterType.Android));
            Assert.Equal(0, CustomerManager.AnalyzeSourceFlag(0, "", "", 1));
            Assert.Equal(60, CustomerManager.AnalyzeSourceFlag(60, "www.baidu.com", "", 1));
        }

        [Fact]
        public void MRegister_ChecksSmsSignAndBindsOpenid()
        {
            string mobile = NewMobile(), openid = Db.Unique("wx");
            HashObject data = HashObject.CreateWith("cellphone", mobile).With("password", "pw").With("smscode", "123456").With("smscode_s", "bad")
                .With("openid", openid).With("platform", "wxerp").With("fromhost", "weixin");
            Assert.Equal("短信验证码错误", new AccountManager().MRegister(data).GetString("msg"));

            // A valid sign covers the code followed by the mobile, with the inner sms_sign_key.
            data["smscode_s"] = Crypt.CreateSign("123456" + mobile, 0, CALMENO.InnerBLL.Tools.LoadInnerCfg("sms_sign_key"));
            HashObject ret = new AccountManager().MRegister(data);
            Assert.True(ret.GetValue("success", false));
            Assert.Equal((int)RegisterType.Weixin, new CustomerManager().GetAllInfo(ret.GetLong("companyid")).GetInt("register_type"));
            User user = UserLogin.LoginByOpenid(openid, "wxerp").GetValue<User>("user", null);
            Assert.Equal(ret.GetLong("companyid"), user.CurrentProfileid);
            // The openid is bound only for the platform it was registered on.
            Assert.Null(UserLogin.LoginByOpenid(openid, "qq"));
            //请求中没有操作员时用注册结果中的操作员绑定
            string other = Db.Unique("wx");
            new AccountManager().BindOpenId(HashObject.CreateWith("openid", other).With("platform", "wxerp"), HashObject.CreateWith("companyid", 1).With("operatorid", 1), true);
            Assert.NotNull(UserLogin.LoginByOpenid(other, "wxerp"));
        }

        private static HashObject SignedOpenData(string appid, string secret, string uid, string mobile)
        {
            // timespan is in Unix seconds (UTC). The sign is added after signing, so it is not
            // part of its own input.
            HashObject data = HashObject.CreateWith("appid", appid).With("nonstr", "abc").With("uid", uid).With("cellphone", mobile)
                .With("companyname", "开放平台客户").With("timespan", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            return data.With("sign", WxUtil.CreateWxSign(data, secret));
        }

        [Fact]
        public void OpenConnect_ChecksSignConfirmsRegistersThenLogsIn()
        {
            string appid = Db.Unique("app"), uid = Db.Unique("u"), mobile = NewMobile();
            Db.Core.ExecuteNonQuery("INSERT INTO global_open_app (appid, appsecret, appname, platformname, agentid) VALUES (@a, 'sec', '测试应用', 'testapp', 1)", HashObject.CreateWith("a", appid));
            AccountManager am = new AccountManager();

            Assert.Equal("签名无效", am.OpenConnect(SignedOpenData(appid, "wrong", uid, mobile)).GetString("msg"));
            Assert.Equal("APPID无效", am.OpenConnect(SignedOpenData("nope", "sec", uid, mobile)).GetString("msg"));
            // Without confirm=1 nothing is registered. The caller is asked to confirm first.
            Assert.Equal("needconfirm", am.OpenConnect(SignedOpenData(appid, "sec", uid, mobile)).GetString("type"));

            HashObject reg = am.OpenConnect(SignedOpenData(appid, "sec", uid, mobile).With("confirm", "1"));
            Assert.True(reg.GetValue("isreg", false));
            Assert.Equal("ok", reg.GetString("type"));
            Assert.False(string.IsNullOrEmpty(reg.GetString("tok")));
            Assert.Equal("erp.localhost", reg.GetString("erpurl"));
            // An account made through the open platform is not reachable by mobile login with this
            // password.
            Assert.Throws<OperatorNotFoundException>(() => UserLogin.ValidateLogin(mobile, "888888", UserLogin.LoginPlatform.web, AccountType.授权手机号, false));

            HashObject login = am.OpenConnect(SignedOpenData(appid, "sec", uid, mobile));
            Assert.Equal("ok", login.GetString("type"));
            Assert.False(login.GetValue("isreg", true));
            Assert.Equal(reg.GetLong("companyid"), login.GetLong("profileid"));
            // A new uid with a mobile already registered gets "exists", not a second company.
            Assert.Equal("exists", am.OpenConnect(SignedOpenData(appid, "sec", Db.Unique("u"), mobile)).GetString("type"));
        }

        [Fact]
        public void AfterLogin_CLevelGetsSalerAndZLevelGetsFollowTask()
        {
            string openid = Db.Unique("wx"), mobile = NewMobile();
            HashObject data = HashObject.CreateWith("cellphone", mobile).With("password", "pw").With("smscode", "1").With("openid", openid).With("platform", "wxerp")
                .With("smscode_s", Crypt.CreateSign("1" + mobile, 0, CALMENO.InnerBLL.Tools.LoadInnerCfg("sms_sign_key")));
            long cid = new AccountManager().MRegister(data).GetLong("companyid");
            CustomerManager cm = new CustomerManager();

            // A C2 company with no saler is expected to become N1 after login. It gets a role-2
            // saler of agent 1, and the old level is logged.
            cm.ChangeCompanyLevel(HashObject.CreateWith("customerlevel", CustomerLevel.C2).With("is_filiale", 1).With("salerid", 0).With("agentid", 1), HashObject.CreateWith("companyid", cid));
            cm.AfterLogin(UserLogin.LoginByOpenid(openid, "wxerp").GetValue<User>("user", null));
            HashObject company = cm.GetAllInfo(cid);
            Assert.Equal((int)CustomerLevel.N1, company.GetInt("customerlevel"));
            Assert.Equal(1, Db.Core.GetData("SELECT agentid FROM global_agent_op WHERE userid = @id AND roleid = 2", HashObject.CreateWith("id", company.GetLong("salerid"))).GetLong("agentid"));
            Assert.Equal((int)CustomerLevel.C2, Db.Core.GetData("SELECT old_level FROM global_company_level_modify WHERE companyid = @id", HashObject.CreateWith("id", cid)).GetInt("old_level"));

            Assert.False(cm.HaveUndealTask(cid));
            // A Z-level company that has expired and was last followed three days ago gets a
            // follow task on login.
            cm.ChangeCompanyLevel(HashObject.CreateWith("customerlevel", CustomerLevel.Z).With("serviceid", 3).With("expiredate", DateTime.Now.AddDays(-1))
                .With("lastfollowtime", DateTime.Now.AddDays(-3)), HashObject.CreateWith("companyid", cid));
            cm.AfterLogin(UserLogin.LoginByOpenid(openid, "wxerp").GetValue<User>("user", null));
            Assert.True(cm.HaveUndealTask(cid));
            Assert.Equal((int)FollowType.SH_Pay_Login_Expire, Db.Core.GetData("SELECT follow_reason FROM global_company_follow_task WHERE companyid = @id", HashObject.CreateWith("id", cid)).GetInt("follow_reason"));
            // Pushing target_time nine days back makes the task old enough for CloseTimeoutTask to
            // close it.
            Db.Core.ExecuteNonQuery("UPDATE global_company_follow_task SET target_time = NOW() - INTERVAL 9 DAY WHERE companyid = @id", HashObject.CreateWith("id", cid));
            cm.CloseTimeoutTask();
            Assert.False(cm.HaveUndealTask(cid));
        }

        [Fact]
        public void ExclusiveServiceAndCompanyLookups()
        {
            string mobile = NewMobile();
            long cid = new CustomerManager().PublicCustomerRegister(RegisterData(mobile)).GetLong("companyid");
            HashObject service = CustomerManager.GetCustomerExclusiveService(cid);
            Assert.StartsWith("销售", service.GetString("servicename"));
            Assert.StartsWith("1370000000", service.GetString("cellphone"));
            // Without a company, the default service name and hotline are returned.
            HashObject nobody = CustomerManager.GetCustomerExclusiveService(0);
            Assert.Equal("专属客服", nobody.GetString("servicename"));
            Assert.Equal("400-000-0000", nobody.GetString("cellphone"));

            Assert.Equal(cid, new CustomerManager().GetCompany(HashObject.CreateWith("companyname", mobile)).GetValue<HashObject>("data", null).GetLong("companyid"));
            Assert.Equal("company not found", new CustomerManager().GetCompany(HashObject.CreateWith("companyname", "nobody")).GetString("errcode"));
            Assert.Equal("invalid parameter", new CustomerManager().GetCompany(new HashObject()).GetString("errcode"));
            Assert.Equal("客户信息未找到", CustomerManager.GetProductVersionName(-1));

            Db.Core.ExecuteNonQuery("INSERT INTO global_appdownlog (ipaddress, userid) VALUES ('10.9.8.7', 3)", null);
            Assert.Equal(3, CustomerManager.GetAppDownloadPromoterByIp("10.9.8.7"));
            Assert.Equal(0, CustomerManager.GetAppDownloadPromoterByIp("10.9.8.6"));
        }
    }
}
