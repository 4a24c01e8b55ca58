/*
 * Drives the website's account pages over HTTP and checks both the replies and the rows they leave
 * in the core and ERP databases. Each test instance owns one Site session, and tests open further
 * Site objects when they need a second visitor or a session without earlier state. The private
 * helpers build on each other: PicCode requests a picture code and reads it back from
 * log_register. SendSms backdates the last SMS and posts that picture code, then reads the texted
 * code from global_vcode, and Register uses that code to register. Some tests update seed rows in
 * place (company 6, operator 7, agent user 1).
 */
using System;
using System.Net;
using CALMENO.Public;
using CALMENO.Public.Weixin;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 验证码、短信、注册、各种登录、找回密码、定制、代理商与推广员申请、体验帐套（经 HTTP）
    /// </summary>
    public class AccountWebTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each [Fact] starts with its
        /// own Site; RegisterThenLoggedOn creates further instances to get extra sessions.
        /// </summary>
        private readonly Site site = new Site();

        /// <summary>
        /// 图片验证码：网站把它记在注册日志里（按会话）
        /// </summary>
        private string PicCode()
        {
            // Requesting the image is what issues the code. The query then takes the newest
            // GET_VALIDATE_CODE row for this session's ASP.NET_SessionId cookie, so the caller
            // gets the code this session must enter.
            Assert.Equal("image/png", site.Get("/account/getvalidatecode").Content.Headers.ContentType.MediaType);
            return Db.Core.GetData("SELECT action_result FROM log_register WHERE session_id = @s AND action = 'GET_VALIDATE_CODE' ORDER BY id DESC LIMIT 1",
                HashObject.CreateWith("s", site.Cookie("ASP.NET_SessionId"))).GetString("action_result");
        }

        /// <summary>
        /// Returns the code texted to mobile for the given purpose. The reply must report success
        /// without asking for checkCode, and the code returned is the one stored for the number in
        /// global_vcode.
        /// </summary>
        private string SendSms(string mobile, string type)
        {
            //上一条短信算作两分钟前发出，避开发送间隔
            Db.Core.ExecuteNonQuery("UPDATE global_sms_log SET addtime = addtime - INTERVAL 2 MINUTE WHERE mobile = @m", HashObject.CreateWith("m", mobile));
            // PicCode runs while the request body is built, so the picture code sent belongs to
            // this same session.
            string ret = site.PostText("/account/sendmessage", "mobile=" + mobile + "&type=" + type + "&piccode=" + PicCode());
            Assert.Contains("\"success\":true", ret);
            Assert.DoesNotContain("checkCode", ret);
            // Newest row first, so after several sends to one number the latest code is returned.
            return Db.Core.GetData("SELECT code FROM global_vcode WHERE mobile = @m ORDER BY id DESC LIMIT 1", HashObject.CreateWith("m", mobile)).GetString("code");
        }

        /// <summary>
        /// Returns the raw JSON reply, which callers either check or ignore. The company name is
        /// URL-escaped because it is Chinese. As RegisterThenLoggedOn shows, the session is logged
        /// on afterwards.
        /// </summary>
        private string Register(string mobile, string password = "pw123")
        {
            string code = SendSms(mobile, "register");
            return site.PostText("/account/pcregister", "cellphone=" + mobile + "&msgCode=" + code + "&password=" + password + "&companyname=" + Uri.EscapeDataString("网站客户") + "&contactName=li");
        }

        [Fact]
        public void PictureCodes()
        {
            var vcode = site.Get("/account/vcode");
            Assert.Equal("image/png", vcode.Content.Headers.ContentType.MediaType);
            // More than 100 bytes rules out an empty or near-empty image body.
            Assert.True(vcode.Content.ReadAsByteArrayAsync().Result.Length > 100);
            Assert.Equal("image/png", site.Get("/account/getvalidatecode?type=1").Content.Headers.ContentType.MediaType);
            string code = PicCode();
            // The test expects four characters drawn from 2-9 and A-Z.
            Assert.Matches("^[2-9A-Z]{4}$", code);
            Assert.Equal("true", site.PostText("/account/checkpiccode", "code=" + code));
            // XXXX fits the pattern but is not the issued code. checkpiccode answers with bare
            // true or false text, not JSON.
            Assert.Equal("false", site.PostText("/account/checkpiccode", "code=XXXX"));
        }

        [Fact]
        public void SmsCodesAndChecks()
        {
            string mobile = CustomerJobsTests.NewMobile();
            // The number is valid, so only the picture code is wrong. 0000 cannot match a code
            // made of 2-9 and A-Z.
            Assert.Contains("图片验证码错误", site.PostText("/account/sendmessage", "mobile=" + mobile + "&type=register&piccode=0000"));
            // A correct picture code together with a three-digit number isolates the format check.
            Assert.Contains("手机号码格式错误", site.PostText("/account/sendmessage", "mobile=123&type=register&piccode=" + PicCode()));
            string code = SendSms(mobile, "register");
            // The text that reached the SMS gateway carries the same code that is stored in
            // global_vcode.
            Assert.Contains("您的注册验证码是" + code, CustomerJobsTests.SmsSentTo(mobile));
            //一分钟内再按发送：不发新短信，已收到的验证码仍然有效
            Assert.Contains("短信发送太频繁", site.PostText("/account/sendmessage", "mobile=" + mobile + "&type=register&piccode=" + PicCode()));
            // The exact JSON fragment pins both the failure flag and the message for a wrong
            // six-digit code.
            Assert.Contains("\"success\":false,\"msg\":\"短信验证码错误\"", site.PostText("/account/validatemsgcode", "mobile=" + mobile + "&code=000000&type=register"));
            Assert.Contains("\"success\":true", site.PostText("/account/validatemsgcode", "mobile=" + mobile + "&code=" + code + "&type=register"));
            // resetpwd needs an existing account, and this number so far has only an SMS code.
            Assert.Contains("该手机号未绑定任何账号", site.PostText("/account/sendmessage", "mobile=" + mobile + "&type=resetpwd&piccode=" + PicCode()));
            // Each call backdates the previous SMS first, so agent and promoter codes can go to
            // the same unregistered number straight away.
            SendSms(mobile, "agentapply");
            SendSms(mobile, "promoterapply");
            // checkcellphone answers success:true when the number is already taken (see the next
            // check), so false here means the number is still free.
            Assert.Contains("\"success\":false", site.PostText("/account/checkcellphone", "cellphone=" + mobile));
            string taken = CustomerJobsTests.NewMobile();
            // Inserting the number as both companyname and cellphone is enough for it to count as
            // registered.
            Db.Core.ExecuteNonQuery("INSERT INTO global_company (companyname, cellphone) VALUES (@m, @m)", HashObject.CreateWith("m", taken));
            Assert.Contains("\"success\":true,\"msg\":\"手机号码已被注册\"", site.PostText("/account/checkcellphone", "cellphone=" + taken));
            Assert.Contains("已经注册", site.PostText("/account/sendmessage", "mobile=" + taken + "&type=register&piccode=" + PicCode()));
            // With type=agentapply the check looks at applications, and NewApply leaves one under
            // review for a fresh number.
            Assert.Contains("您的申请信息正在审核中", site.PostText("/account/checkcellphone", "cellphone=" + NewApply() + "&type=agentapply"));
            // checkcompany and checkadminname answer success:true when the name already exists in
            // the seed data and false for an unknown name.
            Assert.Equal("{\"success\":true}", site.PostText("/account/checkcompany", "companyname=" + Uri.EscapeDataString("免费版.通用行业")));
            Assert.Equal("{\"success\":false}", site.PostText("/account/checkcompany", "companyname=nobody"));
            Assert.Equal("{\"success\":true}", site.PostText("/account/checkadminname", "adminname=mfcsty111"));
            Assert.Equal("{\"success\":false}", site.PostText("/account/checkadminname", "adminname=nobody"));
        }

        /// <summary>
        /// Inserts an agent application that holds only a cellphone, which is enough to count as an
        /// application under review.
        /// </summary>
        private static string NewApply()
        {
            string mobile = CustomerJobsTests.NewMobile();
            Db.Core.ExecuteNonQuery("INSERT INTO global_agent_apply (cellphone) VALUES (@m)", HashObject.CreateWith("m", mobile));
            return mobile;
        }

        [Fact]
        public void RegisterThenLoggedOn()
        {
            // Without a registration in this session, the success page redirects to logon.
            Assert.Equal("/account/logon", Site.Location(site.Get("/account/registersuc")));
            string mobile = CustomerJobsTests.NewMobile();
            // A one-digit msgCode fails before any account is created.
            Assert.Contains("短信验证码错误", site.PostText("/account/pcregister", "cellphone=" + mobile + "&msgCode=1&password=p"));
            string ret = Register(mobile);
            Assert.Contains("\"success\":true", ret);
            Assert.Contains("\"token\":\"", ret);
            Assert.Equal(HttpStatusCode.OK, site.Get("/account/registersuc").StatusCode);
            // After registering, the session counts as logged on, so the register page sends it on
            // to the info page.
            Assert.Equal("/info.html", Site.Location(site.Get("/account/register")));
            // The two replies are concatenated, so one Contains passes if either of them reports
            // the number as registered. The bare new Site sends a wrong picture code, so in
            // practice the match comes from RegisterAgain.
            Assert.Contains("手机号" + mobile + "已经注册", new Site().PostText("/account/sendmessage", "mobile=" + mobile + "&type=register&piccode=x") + new AccountWebTests().RegisterAgain(mobile));

            // A second instance gives a separate session, so this mobile registration runs apart
            // from the one checked above.
            AccountWebTests other = new AccountWebTests();
            string m2 = CustomerJobsTests.NewMobile();
            string code = other.SendSms(m2, "register");
            Assert.Contains("\"success\":true", other.site.PostText("/account/mobileregister", "cellphone=" + m2 + "&msgCode=" + code + "&password=pw&companyname=m"));
            // The mobile path records register_type 2.
            Assert.Equal(2, Db.Core.GetData("SELECT register_type FROM global_company WHERE cellphone = @m", HashObject.CreateWith("m", m2)).GetInt("register_type"));
        }

        private string RegisterAgain(string mobile) => site.PostText("/account/sendmessage", "mobile=" + mobile + "&type=register&piccode=" + PicCode());

        [Fact]
        public void LogOnWaysRetriesAndEnterProduct()
        {
            string mobile = CustomerJobsTests.NewMobile();
            Register(mobile);
            // Logging off makes the success page redirect to logon again.
            site.Get("/account/logoff");
            Assert.Equal("/account/logon", Site.Location(site.Get("/account/registersuc")));
            Assert.Contains("<form method=\"post\" action=\"/account/auth\">", site.Text("/account/logon"));

            // One wrong password leaves 6 retries, so the seventh wrong password in a row locks
            // the account, which the loop below checks.
            Assert.Contains("账号或密码不正确,您还能重试6次。", site.PostText("/account/auth", "username=" + mobile + "&password=bad&type=授权手机号", true));
            // After a failure, this session must also send a picture code, even with the right
            // password.
            Assert.Contains("请输入验证码", site.PostText("/account/auth", "username=" + mobile + "&password=pw123&type=授权手机号", true));
            Assert.Contains("验证码错误", site.PostText("/account/auth", "username=" + mobile + "&password=pw123&type=授权手机号&vcode=XXXX", true));
            Site fresh = new Site();
            // The test expects a fresh session, without that earlier failure, to log on with the
            // right password and no picture code. ok keeps this reply because its token and sign
            // are used for single sign-on below.
            string ok = fresh.PostText("/account/auth", "username=" + mobile + "&password=pw123&type=授权手机号", true);
            Assert.Contains("\"success\":true", ok);
            // Copying the fresh session's cookies for the site root makes site logged on as well.
            site.Cookies.Add(fresh.Cookies.GetCookies(new Uri(Site.Root)));
            Assert.Equal("/info.html", Site.Location(site.Get("/account/logon")));
            Assert.StartsWith("http://erp.localhost/desktop.html", Site.Location(site.Get("/account/enterproduct")));

            Site jsonp = new Site();
            // With callback=cb the JSON reply comes back wrapped as a call to cb.
            Assert.StartsWith("cb({\"success\":true", jsonp.PostText("/account/auth?callback=cb", "username=mfcsty111&password=123456&type=用户名"));
            // A callback name containing a hyphen is not used as the wrapper.
            Assert.DoesNotContain("my-cb(", jsonp.PostText("/account/auth?callback=my-cb", "username=mfcsty111&password=123456&type=用户名"));
            // A callbackurl on the ERP host gets a redirect that carries the login data in d.
            Assert.StartsWith("http://erp.localhost/back?d=", Site.Location(jsonp.Post("/account/auth", "username=mfcsty111&password=123456&type=用户名&callbackurl=http://erp.localhost/back")));
            // A callbackurl on any other host gets no redirect at all.
            Assert.Null(Site.Location(jsonp.Post("/account/auth", "username=mfcsty111&password=123456&type=用户名&callbackurl=http://outside.example/back")));
            // logintype=2 logs on with a company name plus a user name; an unknown company is
            // refused on the next line.
            Assert.Contains("登录成功", new Site().PostText("/account/auth", "companyname=" + Uri.EscapeDataString("商业版.通用行业") + "&username=sycsty111&password=123456&logintype=2&handleurl=/x"));
            Assert.Contains("未找到相关用户信息", new Site().PostText("/account/auth", "companyname=none&username=sycsty111&password=123456&logintype=2", true));
            Assert.Contains("\"msg\":\"登录成功\"", new Site().Text("/account/authjs?username=mfcsty111&password=123456&type=用户名"));
            // Same rule for the GET variant: a hyphenated jsoncallback is not echoed.
            Assert.DoesNotContain("my-cb(", new Site().Text("/account/authjs?username=mfcsty111&password=123456&type=用户名&jsoncallback=my-cb"));

            //连续输错 7 次锁定
            Site locked = new Site();
            string msg = "";
            // Each attempt uses a new Site, so a per-session picture-code demand never blocks the
            // loop. The lock belongs to the account, which is why the untouched locked session is
            // refused even with the right password.
            for (int i = 0; i < 7; i++)
            {
                msg = new Site().PostText("/account/auth", "username=" + mobile + "&password=bad&type=授权手机号", true);
            }
            Assert.Contains("您的账号已被锁定", msg);
            Assert.Contains("您的账号已被锁定", locked.PostText("/account/auth", "username=" + mobile + "&password=pw123&type=授权手机号", true));

            //过期与订货账号
            Db.Core.ExecuteNonQuery("UPDATE global_company SET expiredate = NOW() - INTERVAL 1 DAY WHERE companyid = 6", null);
            // With company 6's expiry set to yesterday, its user gets the expired message. The
            // next line moves the expiry far ahead again.
            Assert.Contains("您的账户已过期", new Site().PostText("/account/auth", "username=sycsfz111&password=123456&type=用户名", true));
            Db.Core.ExecuteNonQuery("UPDATE global_company SET expiredate = '2099-12-31' WHERE companyid = 6", null);
            // is_dhop = 1 on opid 7 makes enterproduct send this user to the mall's SSO login
            // instead of the ERP; the flag is cleared again right after the check.
            Db.Erp.ExecuteNonQuery("UPDATE cfg_op SET is_dhop = 1 WHERE opid = 7", null);
            Site dh = new Site();
            Assert.Contains("\"success\":true", dh.PostText("/account/auth", "username=sycssp111&password=123456&type=用户名", true));
            Assert.StartsWith("http://mall.localhost/sso/login?tok=", Site.Location(dh.Get("/account/enterproduct")));
            Db.Erp.ExecuteNonQuery("UPDATE cfg_op SET is_dhop = 0 WHERE opid = 7", null);

            //单点登录：令牌写入 Cookie 后由 SSO/Login 登录
            HashObject token = ok.ToDictionary();
            Site sso = new Site();
            sso.Get("/service/writelogininfoto?tok=" + token.GetString("token") + "&s=" + token.GetString("sign"));
            // With success=true, sso/login answers through authCallback and logs this session on.
            Assert.Contains("authCallback({\"success\":true", sso.PostText("/sso/login", "success=true&msg=&needvcode=false&needaccounttype=false"));
            Assert.Equal("/info.html", Site.Location(sso.Get("/account/logon")));
            // The message is sent as a%3C3, that is a<3, and must not come back as raw text.
            Assert.DoesNotContain("a<3", sso.PostText("/sso/login", "success=false&msg=a%3C3&needvcode=false&needaccounttype=false"));
            //令牌只能用一次，过期的令牌无效
            string old = Db.Unique("tok");
            // The token is two days old, and its sign is built from the token plus profileid 1 and
            // opid 1, matching the inserted row. So only its age can make it fail.
            Db.Core.ExecuteNonQuery("INSERT INTO global_login_token (token, profileid, opid, addtime) VALUES (@t, 1, 1, NOW() - INTERVAL 2 DAY)", HashObject.CreateWith("t", old));
            // The first link reuses the token the sso session has already spent. Both links must
            // leave the new session not logged on.
            foreach (string link in new[] { "tok=" + token.GetString("token") + "&s=" + token.GetString("sign"), "tok=" + old + "&s=" + Crypt.CreateSign(old + "11", 0, "www.vendor.example") })
            {
                Site again = new Site();
                again.Get("/service/writelogininfoto?" + link);
                again.PostText("/sso/login", "success=true&msg=&needvcode=false&needaccounttype=false");
                Assert.Null(Site.Location(again.Get("/account/logon")));
            }
            Assert.Equal("/account/logon", Site.Location(sso.Get("/account/logoff")));
            // After logoff, enterproduct also sends the session to logon; the Location is compared
            // after ToLower.
            Assert.Equal("/account/logon", Site.Location(sso.Get("/account/enterproduct")).ToLower());
        }

        [Fact]
        public void WeixinQrLogon()
        {
            // An unknown ticket answers code 1, and a new, unscanned ticket answers code 0.
            Assert.Contains("\"code\":1", site.PostText("/account/checkwxlogin", "tick=unknown"));
            HashObject qr = site.Text("/account/createwxqrcode").ToDictionary();
            string tick = qr.GetString("ticket");
            Assert.Contains("\"code\":0", site.PostText("/account/checkwxlogin", "tick=" + tick));
            string openid = Db.Unique("wx");
            // The scan call fills the ticket's openid, so the next check sees an openid that is
            // not bound to any account.
            WxUtil.CallService(HashObject.CreateWith("method", "scan").With("ticket", tick).With("openid", openid));
            Assert.Contains("未绑定微信账号", site.PostText("/account/checkwxlogin", "tick=" + tick));
            // After this binding, both scanned tickets can log on.
            CALMENO.Framework.UserLogin.BindUser(openid, 1, 1, "wxerp", "", 0, 0, 0);
            //两人同时扫码：一人登录后，另一人的票据仍在，也能登录
            Site second = new Site();
            string tick2 = second.Text("/account/createwxqrcode").ToDictionary().GetString("ticket");
            WxUtil.CallService(HashObject.CreateWith("method", "scan").With("ticket", tick2).With("openid", openid));
            Assert.Contains("\"success\":true", site.PostText("/account/checkwxlogin", "tick=" + tick));
            Assert.Contains("\"success\":true", second.PostText("/account/checkwxlogin", "tick=" + tick2));
            Assert.Equal("/info.html", Site.Location(site.Get("/account/logon")));

            string expired = site.Text("/account/createwxqrcode").ToDictionary().GetString("ticket");
            // expiretime 1 lies far in the past in DateTime ticks, since a new ticket gets now
            // plus five minutes in ticks. With an openid already set, the check therefore answers
            // code 2.
            Db.Core.ExecuteNonQuery("UPDATE global_wx_ticket SET openid = 'x', expiretime = 1 WHERE ticket = @t", HashObject.CreateWith("t", expired));
            Assert.Contains("\"code\":2", new Site().PostText("/account/checkwxlogin", "tick=" + expired));
        }

        [Fact]
        public void UsbKeyLogOn()
        {
            string serial = Db.Unique("key");
            Db.Core.ExecuteNonQuery("INSERT INTO global_usbkey (serialno, utype, secret, profileid, opid) VALUES (@s, 1, 'keysecret', 2, 2)", HashObject.CreateWith("s", serial));
            // The expected answer is the MD5 hex of the serial, the random value and the key's
            // secret, joined in that order.
            string answer = CALMENO.Public.Crypt.MD5Hex(serial + "r1" + "keysecret", System.Text.Encoding.UTF8);
            Assert.Contains("U盾校验失败", site.PostText("/account/ulogin", "serialno=" + serial + "&utype=1&random=r1&validatecode=bad"));
            Assert.Contains("\"success\":true", site.PostText("/account/ulogin", "serialno=" + serial + "&utype=1&random=r1&validatecode=" + answer));
            Assert.Equal("/info.html", Site.Location(site.Get("/account/logon")));
            // An unregistered serial is reported as such even with an answer that matches the test
            // key.
            Assert.Contains("U盾未登记", new Site().PostText("/account/ulogin", "serialno=nokey&utype=1&random=r1&validatecode=" + answer));
            // The key row names profileid 2 and opid 2. The test expects mfcsfz111 to pass with it
            // and mfcsty111 to be told that the bound key is no longer valid.
            Assert.Contains("\"success\":true", new Site().PostText("/account/uauth", "username=mfcsfz111&serialno=" + serial + "&utype=1&random=r1&validatecode=" + answer, true));
            Assert.Contains("绑定的U盾已经失效", new Site().PostText("/account/uauth", "username=mfcsty111&serialno=" + serial + "&utype=1&random=r1&validatecode=" + answer, true));
            // An outside callbackurl gives no redirect.
            Assert.Null(Site.Location(new Site().Post("/account/uauth", "username=mfcsfz111&serialno=" + serial + "&utype=1&random=r1&validatecode=" + answer + "&callbackurl=http://outside.example/back")));
        }

        [Fact]
        public void ThirdPartyLogOn()
        {
            // A GET without open-platform data redirects to logon.
            Assert.Equal("/account/logon", Site.Location(site.Get("/account/openlogin")));
            string openid = Db.Unique("qq");
            // The returned bind form carries the openid in an input value.
            string form = site.PostText("/account/openlogin", "openid=" + openid + "&openname=nick&platform=qq&accesstoken=t1");
            Assert.Contains("value=\"" + openid + "\"", form);
            Assert.Contains("账号或密码不正确", site.PostText("/account/openbind", "username=mfcstx111&password=bad&openid=" + openid + "&platform=qq&type=用户名", true));
            // The right password binds the openid and stores the newer access token, t2 rather
            // than t1.
            Assert.Contains("\"success\":true", new Site().PostText("/account/openbind", "username=mfcstx111&password=123456&openid=" + openid + "&platform=qq&openname=nick&accesstoken=t2&type=用户名", true));
            Assert.Equal("t2", Db.Core.GetData("SELECT accesstoken FROM global_weixin_link WHERE openid = @o", HashObject.CreateWith("o", openid)).GetString("accesstoken"));
            Assert.NotNull(CALMENO.Framework.UserLogin.LoginByOpenid(openid, "qq"));

            string appid = Db.Unique("app"), uid = Db.Unique("u"), mobile = CustomerJobsTests.NewMobile();
            Db.Core.ExecuteNonQuery("INSERT INTO global_open_app (appid, appsecret, appname, platformname, agentid) VALUES (@a, 'sec', '网站应用', 'webapp', 1)", HashObject.CreateWith("a", appid));
            // timespan is whole seconds since 1970 in UTC. All fields are signed with the app's
            // secret.
            HashObject q = HashObject.CreateWith("appid", appid).With("nonstr", "n").With("uid", uid).With("cellphone", mobile).With("companyname", "c")
                .With("timespan", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            // sign is added after it is computed, so it is sent in the query but does not cover
            // itself.
            q["sign"] = WxUtil.CreateWxSign(q, "sec");
            string query = string.Join("&", System.Linq.Enumerable.Select(q, p => p.Key + "=" + Uri.EscapeDataString(p.Value.ToString())));
            Assert.Contains("确认接入", site.Text("/account/openconnect?" + query));
            Assert.Equal("/account/enterproduct", Site.Location(site.Get("/account/openconnect?" + query + "&confirm=1")));
            // Changing nonstr after signing makes the page report an invalid sign.
            Assert.Contains("签名无效", site.Text("/account/openconnect?" + query.Replace("nonstr=n", "nonstr=m")));
        }

        [Fact]
        public void ResetPassword()
        {
            string mobile = CustomerJobsTests.NewMobile();
            Register(mobile, "old123");
            // A resetpwd SMS is accepted once the number has an account.
            string code = SendSms(mobile, "resetpwd");
            Assert.Contains("短信验证码错误", site.PostText("/account/resetpwd", "cellphone=" + mobile + "&smscode=1&password=new123"));
            // Success answers with an empty msg.
            Assert.Equal("{\"msg\":\"\"}", site.PostText("/account/resetpwd", "cellphone=" + mobile + "&smscode=" + code + "&password=new123"));
            Assert.Contains("\"success\":true", new Site().PostText("/account/auth", "username=" + mobile + "&password=new123&type=授权手机号", true));
            // The code was spent by the successful reset, so using it again fails.
            Assert.Contains("短信验证码错误", site.PostText("/account/resetpwd", "cellphone=" + mobile + "&smscode=" + code + "&password=x"));
        }

        [Fact]
        public void CustomizationApply()
        {
            string mobile = CustomerJobsTests.NewMobile();
            // The check answers success for a number that has not applied yet; after the
            // application it reports the earlier one.
            Assert.Contains("\"success\":true", site.PostText("/account/customizedmobilevalidate", "mobile=" + mobile));
            Assert.Contains("请输入正确的手机号码", site.PostText("/account/customizedmobilevalidate", "mobile=12"));
            string code = SendSms(mobile, "customizedapply");
            Assert.Contains("短信验证码错误", site.PostText("/account/customizedapply", "cellphone=" + mobile + "&msgCode=1"));
            Assert.Contains("\"success\":true", site.PostText("/account/customizedapply", "cellphone=" + mobile + "&msgCode=" + code + "&contactor=zhao&companyname=ka&requirement=r"));
            Assert.Contains("您已经申请过方案定制", site.PostText("/account/customizedmobilevalidate", "mobile=" + mobile));
        }

        [Fact]
        public void AgentAndPromoterApplications()
        {
            string mobile = CustomerJobsTests.NewMobile(), openid = Db.Unique("wx");
            string code = SendSms(mobile, "agentapply");
            Assert.Contains("短信验证码错误", site.PostText("/mobile/agentapply", "cellphone=" + mobile + "&msgCode=1"));
            // A missing msgCode has its own message.
            Assert.Contains("请输入短信验证码", site.PostText("/mobile/agentapply", "cellphone=" + CustomerJobsTests.NewMobile() + "&company=co"));
            HashObject apply = site.PostText("/mobile/agentapply", "cellphone=" + mobile + "&msgCode=" + code + "&openid=" + openid + "&company=co&contactor=ct&qq=1").ToDictionary();
            Assert.True(apply.GetValue("success", false));
            Assert.Contains("\"success\":true", site.PostText("/mobile/agentextendsave", "applyid=" + apply.GetLong("applyid") + "&company=co2&contactor=ct2&qq=2"));
            // A new Site without the applying session cannot save extended data for that applyid.
            Assert.Contains("参数传递错误", new Site().PostText("/mobile/agentextendsave", "applyid=" + apply.GetLong("applyid") + "&company=co3"));
            // Once this openid has an application, the apply page redirects to an info message.
            Assert.StartsWith("/mobile/info?message=", Site.Location(site.Get("/mobile/agentapply?openid=" + openid)));

            string pic = PicCode();
            Assert.Contains("\"success\":false", site.PostText("/mobile/agentvalidate", "agent=default&username=agent_admin&agentpwd=x&imgCode=" + pic + "&openid=" + openid));
            // The same picture code, already used in the failed attempt above, is now rejected as
            // a picture-code error.
            Assert.Contains("图片验证码错误", site.PostText("/mobile/agentvalidate", "agent=default&username=agent_admin&agentpwd=y&imgCode=" + pic + "&openid=" + openid));
            // Setting a known MD5 password for agent user 1 lets the next validation pass with a
            // fresh picture code.
            Db.Core.ExecuteNonQuery("UPDATE global_agent_op SET password = MD5('agentpw') WHERE userid = 1", null);
            Assert.Contains("\"success\":true", site.PostText("/mobile/agentvalidate", "agent=default&username=agent_admin&agentpwd=agentpw&imgCode=" + PicCode() + "&openid=" + openid));

            Assert.Contains("请输入短信验证码", site.PostText("/mobile/promoterapply", "cellphone=" + CustomerJobsTests.NewMobile() + "&userrealname=tui"));
            string pm = CustomerJobsTests.NewMobile();
            string pcode = SendSms(pm, "promoterapply");
            Assert.Contains("\"success\":true", site.PostText("/mobile/promoterapply", "cellphone=" + pm + "&msgCode=" + pcode + "&userrealname=tui&userid=2"));
            // The stored promoter password must differ from the MD5 password of the mobile itself.
            Assert.NotEqual(Crypt.CreateMD5Password(pm), Db.Core.GetData("SELECT password FROM global_agent_op WHERE username = @m", HashObject.CreateWith("m", pm)).GetString("password"));
            Assert.Contains("您已经拥有推广员账户", site.PostText("/account/sendmessage", "mobile=" + pm + "&type=promoterapply&piccode=" + PicCode()));
        }

        [Fact]
        public void TrialAccounts()
        {
            // totry with version 3 and type 1 logs this session onto a trial account.
            Assert.Equal("{\"success\":true}", site.PostText("/product/totry", "version=3&type=1"));
            Assert.Equal("/info.html", Site.Location(site.Get("/account/logon")));
            Site trial = new Site();
            // The trial link for 6 logs a new session on and redirects to enterproduct, which then
            // leads into the ERP.
            Assert.Equal("/account/enterproduct", Site.Location(trial.Get("/product/trial/6")));
            Assert.StartsWith("http://erp.localhost/", Site.Location(trial.Get("/account/enterproduct")));
        }
    }
}
