/*
 * Runs the portal's public account pages: sign-in by password, USB key, WeChat QR scan or QQ
 * OAuth, plus self-registration, password reset by SMS code and application forms. The login
 * actions share one shape: they build a REQLOG record, apply the session picture-code gate when a
 * flag is set, validate through UserLogin and turn each exception type into a user message. They
 * then store the flag back in session and reply as JSONP, as a redirect to an own-host callback,
 * as JSON or as a view. SMS flows depend on call order: GetValidateCode sets the picture code,
 * SendMessage checks it and creates the SMS code, and later actions compare it and expire it after
 * success. IsOwnUrl and IsOwnHost limit where tokens may be sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.Routing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.SessionState;

using CALMENO.Framework;
using CALMENO.Public;
using CALMENO.InnerBLL;
using System.Configuration;
using ThoughtWorks.QRCode.Codec;
using System.Net;
using System.Drawing.Imaging;
using CALMENO.Framework.DAL;
using CALMENO.DataAccess;
using CALMENO.ERP.Portal.Models;
namespace CALMENO.ERP.Portal.Controllers
{
    /// <summary>
    /// HandleError lets MVC render its error view for exceptions that escape an action; most
    /// actions here catch their own exceptions and turn them into a message field instead.
    /// </summary>
    [HandleError]
    public class AccountController : BasePortalController
    {
        /// <summary>
        /// Logger that receives one structured HashObject per login attempt from Auth, UAuth,
        /// ULogin and OpenBind (start and end time, client IP, request id, outcome); SendMessage
        /// also uses it for SMS delivery errors.
        /// </summary>
        log4net.ILog log = log4net.LogManager.GetLogger("REQLOG");
        /// <summary>
        /// Target for visitors who are already signed in when they open LogOn, LogOnFor or
        /// Register, so they skip the form.
        /// </summary>
        private string logined_page = "/info.html";
        /// <summary>
        /// JSONP 回调函数名
        /// </summary>
        private static readonly Regex callbackName = new Regex(@"^[\w$.]+$");


        /// <summary>
        /// Filled once by the static constructor and then shared by every request in the
        /// application domain.
        /// </summary>
        static string defaultregister;
        /// <summary>
        /// Runs once before the class is first used; a missing "defaultregister" app setting falls
        /// back to "register1".
        /// </summary>
        static AccountController()
        {
            if (System.Configuration.ConfigurationManager.AppSettings["defaultregister"] == null)
            {
                defaultregister = "register1";
            }
            else
            {
                defaultregister = System.Configuration.ConfigurationManager.AppSettings["defaultregister"].ToString();
            }
        }
        //
        // GET: /Account/CustomizedApply
        public ActionResult CustomizedApply()
        {
            return View();
        }


        /// <summary>
        /// AJAX pre-check for the application form's phone field: it checks the format first and
        /// only then asks PotentialManager.CheckMobile, whose failure arrives as an exception whose
        /// message is sent back as {message, success:false}.
        /// </summary>
        public ActionResult CustomizedMobileValidate(string mobile)
        {
            string message = "";
            bool success = true;
            // The pattern needs exactly 11 digits: "1", one digit from 3 to 9, then nine more;
            // "13812345678" passes, while "12812345678" fails on its second digit.
            if (string.IsNullOrEmpty(mobile) || !Regex.IsMatch(mobile, @"^1[3-9]{1}\d{9}$"))
            {
                success = false;
                message = "请输入正确的手机号码！";
            }
            else
            {
                try
                {
                    // CheckMobile returns nothing that is read here, so only a thrown exception
                    // marks the number as unusable.
                    InnerBLL.BLL.Customer.PotentialManager.CheckMobile(mobile);
                }
                catch (Exception ex)
                {
                    success = false;
                    message = ex.Message;
                }
            }
            return Json(new { message, success });
        }

        //
        // POST: /Account/CustomizedApply
        [HttpPost]
        public ActionResult CustomizedApply(FormCollection collection)
        {
            // This default message reaches the client only when SaveKaInfo returns false; every
            // other path overwrites msg.
            string msg = "信息提交错误,请联系客服！";
            // Concatenating with "" turns a missing form field into "" instead of null, so the
            // single IsNullOrEmpty test covers both cases.
            string cellphone = ("" + collection["cellphone"]).ToString();
            bool result = false;
            if (string.IsNullOrEmpty(cellphone) || !System.Text.RegularExpressions.Regex.IsMatch(cellphone, @"^1[3-9]{1}\d{9}$"))
            {
                result = false;
                msg = "请输入正确的手机号码！";
            }
            else
            {
                try
                {
                    // Repeats the duplicate check the pre-check action makes; if it throws, the
                    // catch below returns that message and the SMS code is never compared.
                    InnerBLL.BLL.Customer.PotentialManager.CheckMobile(cellphone);
                    // The SMS code compared here was created by SendMessage with type
                    // "customizedapply" under VCodeType.客户申请, keyed by the same phone number.
                    if (string.IsNullOrEmpty(collection["msgCode"].ToString()))
                    {
                        msg = "请输入短信验证码";
                    }
                    else if (GlobalBLL.GetVCode(GlobalBLL.VCodeType.客户申请, collection["cellphone"].ToString()) != collection["msgCode"].ToString())
                    {
                        msg = "短信验证码错误";
                    }
                    else
                    {
                        // The lead record combines the form fields with the client IP and the
                        // visitor attribution cookies added below.
                        HashObject hs = new HashObject()
                                        .With("cellphone", cellphone)
                                        .With("contactor", collection["contactor"])
                                        .With("companyname", collection["companyname"])
                                        .With("requirement", collection["requirement"]);
                        // A non-empty X-Forwarded-For header is preferred over REMOTE_ADDR, and it
                        // is stored exactly as received.
                        string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                        hs.With("clientip", (string.IsNullOrEmpty(ip) ? Request.ServerVariables["REMOTE_ADDR"] : ip));
                        // Each attribution cookie that is missing or empty is stored as "", so the
                        // record always carries these keys.
                        hs.With("fromhost", (string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost")) ? "" : CookieHelper.GetCookieValue("fromhost")));
                        hs.With("fromhostkeywords", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost_keywords")) ? "" : CookieHelper.GetCookieValue("fromhost_keywords"));
                        hs.With("fromhostsearchwords", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost_searchwords")) ? "" : CookieHelper.GetCookieValue("fromhost_searchwords"));
                        hs.With("fromurl", (string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromurl")) ? "" : CookieHelper.GetCookieValue("fromurl")));
                        // int.Parse throws on a non-numeric sourceflag cookie; the catch below
                        // then returns the parse error's message and nothing is saved.
                        hs.With("sourceflag", string.IsNullOrEmpty(CookieHelper.GetCookieValue("sourceflag")) ? 0 : int.Parse(CookieHelper.GetCookieValue("sourceflag")));
                        // The indexer with true overwrites the raw cookie flag with the value
                        // AnalyzeSourceFlag derives from that flag, fromhost and fromurl.
                        hs["sourceflag", true] = InnerBLL.BLL.Customer.CustomerManager.AnalyzeSourceFlag(hs.GetInt("sourceflag", 0), hs.GetString("fromhost", "", 0, 0, "..."), hs.GetString("fromurl", "", 0, 0, "..."), 0);
                        // The SMS code is expired only after a successful save, so after a failed
                        // save the user can resubmit with the same code.
                        result = InnerBLL.BLL.Customer.PotentialManager.SaveKaInfo(hs);
                        if (result)
                        {
                            GlobalBLL.ExpireVCode(GlobalBLL.VCodeType.客户申请, cellphone);
                        }
                    }
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                }

            }

            return Json(new { message = msg, success = result });
        }

        //
        // GET: /Account/AgentApply
        public ActionResult AgentApply()
        {
            return View();
        }

        //
        // GET: /Account/LogOn
        public ActionResult LogOn()
        {
            // A visitor who is already signed in is redirected and never sees the form.
            if (User.Current != null)
            {
                return Redirect(logined_page);
            }

            // When the "defaultlogin" app setting exists and is not exactly "logon", the built-in
            // page is replaced by a redirect to that value; a missing key or "logon" shows this
            // view.
            string defaultlogin = System.Configuration.ConfigurationManager.AppSettings["defaultlogin"];
            if (defaultlogin != null && !defaultlogin.ToString().Equals("logon"))
            {
                return Redirect(defaultlogin);
            }

            // Pre-fills the form from the cookies WriteLogonCookie writes (c_o company, u_n user
            // name, o_p operator name), URL-decoding them because they were stored encoded.
            HashObject model = new HashObject();
            HttpCookie co = Request.Cookies["c_o"];
            HttpCookie op = Request.Cookies["o_p"];
            HttpCookie un = Request.Cookies["u_n"];
            if (co != null)
            {
                model["co", true] = Server.UrlDecode(co.Value);
            }
            if (un != null)
            {
                model["un", true] = Server.UrlDecode(un.Value);
            }
            if (op != null)
            {
                model["op", true] = Server.UrlDecode(op.Value);
            }

            // Current tick count as text, so this value differs on every render of the page.
            model["ukr", true] = DateTime.Now.Ticks.ToString();
            // Absolute address of ULValidateCallBack, built from the https prefix in
            // Global.urlprefix_s.
            model["ulcallbackurl", true] = Global.urlprefix_s + Url.Action("ulvalidatecallback");

            // TryParse leaves 0 for a missing or non-numeric agentid cookie, so the agent domain
            // is only looked up for a positive id.
            long agentid = 0;
            Int64.TryParse(CookieHelper.GetCookieValue("agentid"), out agentid);
            if (agentid > 0)
            {
                model["domain", true] = InnerBLL.BLL.Agent.AgentManager.LoadAgentDomain(agentid);
            }
            return View("logOn", model);
        }

        /// <summary>
        /// Same steps as LogOn but renders the "logOnFor" view and performs no agent domain lookup.
        /// </summary>
        public ActionResult LogOnFor()
        {
            if (User.Current != null)
            {
                return Redirect(logined_page);
            }

            string defaultlogin = System.Configuration.ConfigurationManager.AppSettings["defaultlogin"];
            if (defaultlogin != null && !defaultlogin.ToString().Equals("logon"))
            {
                return Redirect(defaultlogin);
            }



            HashObject model = new HashObject();
            HttpCookie co = Request.Cookies["c_o"];
            HttpCookie op = Request.Cookies["o_p"];
            HttpCookie un = Request.Cookies["u_n"];
            if (co != null)
            {
                model["co", true] = Server.UrlDecode(co.Value);
            }
            if (un != null)
            {
                model["un", true] = Server.UrlDecode(un.Value);
            }
            if (op != null)
            {
                model["op", true] = Server.UrlDecode(op.Value);
            }

            model["ukr", true] = DateTime.Now.Ticks.ToString();
            model["ulcallbackurl", true] = Global.urlprefix_s + Url.Action("ulvalidatecallback");
            return View("logOnFor", model);
        }





        //
        // POST: /Account/LogOn
        public ActionResult Auth(string companyname, string username, string password, string vcode = "", string logintype = "1",
            AccountType type = AccountType.公司名, string handleurl = "", string authtype = "all", string callbackurl = "")
        {
            // Password sign-in. ho_log gathers the REQLOG record and model holds the reply; every
            // path, failures included, runs through the common logging and reply selection at the
            // end of the method.
            HashObject ho_log = new HashObject();
            DateTime t1 = DateTime.Now;
            ho_log["StartTime", true] = t1;


            // logintype "1" validates one account name against an AccountType; any other value
            // validates company name plus operator name. The method label becomes
            // "authnew-username", "authnew-mobile" for every other type (the default 公司名 included)
            // or "auth".
            if (logintype == "1")
            {
                ho_log["method", true] = "authnew";
                if (type == AccountType.用户名)
                {
                    // += on the indexer concatenates onto the stored string, so "authnew" becomes
                    // "authnew-username".
                    ho_log["method", true] += "-username";
                }
                else
                {
                    ho_log["method", true] += "-mobile";
                }
            }
            else
            {
                ho_log["method", true] = "auth";
            }

            string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            ho_log["clientip", true] = (string.IsNullOrEmpty(ip) ? Request.ServerVariables["REMOTE_ADDR"] : ip);
            // The "N" format gives 32 hex digits without hyphens, used to find this attempt's
            // record in the log.
            Guid guid = Guid.NewGuid();
            string gid = guid.ToString("N");
            ho_log["RequestId", true] = gid;
            ho_log["fromsys", true] = 0;
            // Surrounding spaces are removed from both inputs, so " admin " is validated as
            // "admin" and spaces at the ends of a password never reach validation.
            username = username.Trim();
            password = password.Trim();
            // Only these request fields are logged; the password is not among them, so it never
            // reaches REQLOG.
            HashObject ho_postdata = new HashObject();
            ho_postdata["companyname", true] = companyname;
            ho_postdata["username", true] = username;
            ho_postdata["handleurl", true] = handleurl;
            ho_postdata["authtype", true] = authtype;
            ho_postdata["useragent", true] = Request.UserAgent;
            ho_log["postdata", true] = ho_postdata;
            HashObject model = new HashObject();
            // Defaults are failure with the picture code required, so any path that does not reach
            // the success branch leaves the session gate switched on.
            model["success", true] = false;
            model["needvcode", true] = true;
            model["handleurl", true] = handleurl;
            // The gate applies only after an earlier attempt in this session stored needvcode =
            // true. The expected value comes from the VCode action, and the comparison is
            // case-sensitive. An empty vcode gets the "please enter" message and a wrong one gets
            // "code wrong".
            if (Session["needvcode"] != null && (bool)Session["needvcode"] && (string)Session["vcode"] != vcode)
            {
                if (vcode == "")
                {
                    model["msg", true] = "请输入验证码";
                }
                else
                {
                    model["msg", true] = "验证码错误";
                }
                model["success", true] = false;
            }
            else
            {
                try
                {
                    User user = null;
                    if (logintype == "1")
                    {
                        // WriteLogonCookie runs only when ValidateLogin returns without throwing,
                        // so the remembered names are refreshed after validation and not after a
                        // rejected password.
                        user = UserLogin.ValidateLogin(username, password, UserLogin.LoginPlatform.web, type, true);
                        WriteLogonCookie(companyname, username);
                    }
                    else
                    {
                        user = UserLogin.ValidateLogin(username, companyname, password, UserLogin.LoginPlatform.web);
                        // In company-operator mode the typed name is remembered as the operator
                        // name o_p, and u_n is written with no value.
                        WriteLogonCookie(companyname, null, username);
                    }
                    if (user != null)
                    {
                        ho_log["opid", true] = user.OpID;
                        ho_log["profileid", true] = user.CurrentProfileid;
                        // authtype picks the entry point: "erp" turns away ordering accounts
                        // (IsDHOP) and "dh" turns away all others. Those users are logged off at
                        // once and success stays false; the default "all" skips both checks.
                        if (authtype == "erp" && user.IsDHOP)
                        {
                            model["msg", true] = "订货账号请到订货登录入口登录";
                            user.Logoff();
                        }
                        else if (authtype == "dh" && !user.IsDHOP)
                        {
                            model["msg", true] = "内部账号请到ERP登录入口登录";
                            user.Logoff();
                        }
                        else if (user.IfExpire)
                        {
                            model["msg", true] = "您的账户已过期";
                            model["success", true] = false;
                        }
                        else
                        {
                            // The expiry reminder needs a positive "expire_remind_days" setting,
                            // at most that many days left, CustomerLevel equal to 60, and an
                            // administrator. With a setting of 15 and _ExpireDay 10 the reminder
                            // is shown; a non-numeric setting leaves 0 and turns it off.
                            int remind_days = 0;

                            int.TryParse(Tools.LoadInnerCfg("expire_remind_days"), out remind_days);

                            if (remind_days > 0 && user._ExpireDay <= remind_days && user.CustomerLevel == 60 && user.IsAdministrator)
                            {
                                model["remind", true] = true;
                                model["leveldays", true] = user._ExpireDay;
                                model["username", true] = user.UserName;
                                // The contact details of the customer's exclusive service staff
                                // are copied into the reply so the reminder can show whom to call.
                                var rs = InnerBLL.BLL.Customer.CustomerManager.GetCustomerExclusiveService(user.CurrentProfileid);
                                model["cellphone", true] = rs["cellphone", true];
                                model["qq", true] = rs["qq", true];
                                model["servicename", true] = rs["servicename", true];
                            }



                            // Token and sign from GetTokenInfo go back to the client, and
                            // needvcode false switches the session gate off for the next attempt.
                            model["success", true] = true;
                            HashObject tokeninfo = UserLogin.GetTokenInfo(user.CurrentProfileid, user.OpID, UserLogin.LoginPlatform.web);
                            model["token", true] = tokeninfo.GetString("token");
                            model["sign", true] = tokeninfo.GetString("sign");
                            model["needvcode", true] = false;
                        }
                        // The operation log entry and AfterLogin run for every non-null user,
                        // including users turned away by authtype or expiry above.
                        user.OpLog(OpType.OpTypes.登录, "从" + Request.UserHostAddress + "登录");


                        InnerBLL.BLL.Customer.CustomerManager cm = new InnerBLL.BLL.Customer.CustomerManager();
                        cm.AfterLogin(user);





                    }
                    else
                    {
                        // Reached only if validation returns null instead of throwing one of the
                        // exception types below.
                        model["msg", true] = "未知错误";
                    }
                }
                catch (CompanyNotFoundException e)
                {
                    model["msg", true] = "未找到相关用户信息";
                }
                catch (CompanyStoppedException e)
                {
                    model["msg", true] = "系统被停用";
                }
                catch (OperatorDisabledException e)
                {
                    model["msg", true] = "账号被停用";
                }
                catch (OperatorNotFoundException e)
                {
                    // The notice shows 7 minus TryCount: TryCount 2 shows 5. A TryCount of 0 adds
                    // nothing. The wording depends on the login mode.
                    string msg = "";
                    if (e.TryCount > 0)
                    {
                        msg = string.Format(",您还能重试{0}次。", (7 - e.TryCount));
                    }
                    if (logintype == "1")
                    {
                        model["msg", true] = "账号或密码不正确" + msg;
                    }
                    else
                    {
                        model["msg", true] = "操作员或密码不正确" + msg;
                    }
                }
                catch (LimitRetryCountException e)
                {
                    // Raised once the account is locked after repeated failures; the message tells
                    // the user to ask an administrator or recover the password.
                    model["msg", true] = "您的账号已被锁定,请联系您的管理员解除锁定或者找回密码（管理员账号被锁定请联系在线客服）";
                }
                catch (NeedAccountTypeException e)
                {
                    // The name matches more than one account type; needaccounttype tells the
                    // client to let the user choose a type and submit again.
                    model["msg", true] = "账户认证冲突，请选择账户类型！";
                    model["needaccounttype", true] = true;
                }
                catch (MySql.Data.MySqlClient.MySqlException me)
                {
                    // Database exceptions and, below, every other exception pass their own message
                    // straight to the client.
                    model["msg", true] = me.Message;
                }
                catch (Exception e)
                {
                    model["msg", true] = e.Message;
                }
            }
            // Stores the outcome for the next attempt: true after any failure, false after
            // success.
            Session["needvcode"] = model["needvcode", true];

            // The log is finished from the reply: for example a start at 10:00:00.000 and an end
            // at 10:00:00.250 give ElapsedMilliseconds 250.
            ho_log["ErrMessage", true] = model.GetString("msg");
            ho_log["ErrStackTrace", true] = null;
            ho_log["Success", true] = model["success", true];
            DateTime t2 = DateTime.Now;
            ho_log["EndTime", true] = t2;
            ho_log["ElapsedMilliseconds", true] = (t2 - t1).TotalMilliseconds;
            log.Info(ho_log);
            // Reply order: JSONP when the callback query value matches callbackName (word
            // characters, "$" and "." only), then a redirect to callbackurl if IsOwnUrl accepts
            // it, then JSON for AJAX, else the view, or empty content when handleurl is empty.
            string jsoncallback = Request.QueryString["callback"];
            if (!string.IsNullOrEmpty(jsoncallback) && callbackName.IsMatch(jsoncallback))
            {
                // The callback name goes into the format string itself; callbackName allows no
                // braces, so {0} remains the only placeholder.
                return Content(string.Format(jsoncallback + "({0})", model.ToJsonString()));
            }
            else if (!string.IsNullOrEmpty(callbackurl) && IsOwnUrl(callbackurl))
            {
                string callburl = string.Format("{0}{1}d={2}", callbackurl, callbackurl.IndexOf("?") > 0 ? "&" : "?", model.ToJsonString());
                return Redirect(callburl);
            }
            else if (Request.IsAjaxRequest())
            {
                return Json(model);
            }
            else
            {
                if (string.IsNullOrEmpty(handleurl))
                {
                    return Content("");
                }
                return View(model);
            }
        }



        /// <summary>
        /// 检查微信二维码 扫描后是否登录成功
        /// </summary>
        /// <param name="tick"></param>
        /// <returns></returns>
        public ActionResult CheckWxLogin(String tick)
        {
            // Polled by the QR login page. Codes: 1 when the ticket has no cache entry, 0 while no
            // openid has been recorded yet, 2 when expiretime has passed, 3 for any failure with a
            // message; success true only after the session login completes.
            var wxLoginCache = WeixinBLL.GetOpenIdByWxTicket(tick);

            if (wxLoginCache == null)
            {
                return Json(new { success = false, code = 1, msg = "二维码已被扫描登录，请更换二维码" });
            }
            var openId = "";
            if ((openId = wxLoginCache.GetString("openid")) == "")
            {
                return Json(new { success = false, code = 0 });
            }
            // expiretime is compared with DateTime.Now.Ticks, so it must be stored as local-time
            // ticks; equal values already count as expired.
            if (wxLoginCache.GetLong("expiretime") <= DateTime.Now.Ticks)
            {
                return Json(new { success = false, code = 2 });
            }

            try
            {
                var pt = "wxerp";
                // "wxerp" is the platform under which the openid must be bound; a null result
                // means no account is bound to this openid.
                var rs = UserLogin.LoginByOpenid(openId, pt);
                if (rs == null)
                {
                    return Json(new { success = false, code = 3, msg = "未绑定微信账号，请在微信上登录蓝鲸云商系统进行绑定操作！" });
                }
                var user = rs["user", true] as User;
                if (user != null)
                {
                    // The login is written to the operation log before the expiry check, so
                    // expired accounts still leave an entry.
                    user.OpLog(OpType.OpTypes.登录, string.Format("从【微信扫码】登录,IP<{0}>", Request.UserHostAddress));
                    if (user.IfExpire)
                    {
                        return Json(new { success = false, code = 3, msg = "您的账户已过期！" });
                    }
                    InnerBLL.BLL.Customer.CustomerManager cm = new InnerBLL.BLL.Customer.CustomerManager();
                    cm.AfterLogin(user);
                }
                else
                {
                    return Json(new { success = false, code = 3, msg = "找不到用户！" });
                }
            }
            catch (Exception ex)
            {
                return Json(new { success = false, code = 3, msg = ex.Message });
            }

            // The ticket cleanup runs only on the success path; every return above leaves it
            // alone.
            WeixinBLL.CleanWxTickt();

            return Json(new { success = true });
        }



        public ActionResult ULogin(string serialno, string validatecode, string random, int utype = 0)
        {
            // USB key login without a password: the key's challenge response is checked, then the
            // account bound to the key serial is signed in. Success and the catch blocks write
            // REQLOG; the two early returns inside the try do not.
            HashObject ho_log = new HashObject();
            DateTime t1 = DateTime.Now;
            ho_log["StartTime", true] = t1;
            ho_log["method", true] = "usbkeylogin";
            string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            ho_log["clientip", true] = (string.IsNullOrEmpty(ip) ? Request.ServerVariables["REMOTE_ADDR"] : ip);
            Guid guid = Guid.NewGuid();
            string gid = guid.ToString("N");
            ho_log["RequestId", true] = gid;
            ho_log["fromsys", true] = 0;
            HashObject ho_postdata = new HashObject();
            ho_postdata["companyname", true] = "";
            ho_postdata["username", true] = "";
            ho_postdata["handleurl", true] = "";
            ho_postdata["serialno", true] = serialno;
            ho_postdata["authtype", true] = 3;
            ho_postdata["useragent", true] = Request.UserAgent;
            ho_log["postdata", true] = ho_postdata;

            try
            {
                // Its return value is not read, so only an exception from the key check stops the
                // login.
                UsbKeyBLL.ValidateUsbKey(serialno, utype, validatecode, random);
                var rs = UserLogin.LoginByUsbKey(serialno, utype);

                if (rs == null)
                {
                    ho_log["ErrMessage", true] = "U盾登录失败";
                    return Json(new { success = false, code = 3, msg = "U盾登录失败！" });
                }
                // GetValue with a null default means a result without a "user" entry leaves user
                // null before IfExpire is read.
                var user = rs.GetValue<User>("user", null);
                if (user.IfExpire)
                {
                    return Json(new { success = false, code = 3, msg = "您的账户已过期！" });
                }
                InnerBLL.BLL.Customer.CustomerManager cm = new InnerBLL.BLL.Customer.CustomerManager();
                cm.AfterLogin(user);
                user.OpLog(OpType.OpTypes.登录, "从" + Request.UserHostAddress + " 通过U盾登录");

                // The log first records empty company and user names and fills them in from the
                // key's account once that account is known.
                ho_postdata["companyname", true] = user.CompanyName;
                ho_postdata["username", true] = user.CFullName;
                ho_log["ErrStackTrace", true] = null;
                ho_log["Success", true] = true;
                ho_log["opid", true] = user.OpID;
                ho_log["profileid", true] = user.CurrentProfileid;
                DateTime t2 = DateTime.Now;
                ho_log["EndTime", true] = t2;
                ho_log["ElapsedMilliseconds", true] = (t2 - t1).TotalMilliseconds;

                log.Info(ho_log);
            }
            catch (CompanyNotFoundException ex)
            {
                ho_log["ErrStackTrace", true] = ex.StackTrace;
                ho_log["Success", true] = false;
                ho_log["ErrMessage", true] = "绑定的U盾已经失效";
                log.Error(ho_log);
                return Json(new { success = false, code = 3, msg = "绑定的U盾已经失效" });
            }
            catch (OperatorNotFoundException ex)
            {
                ho_log["ErrStackTrace", true] = ex.StackTrace;
                ho_log["Success", true] = false;
                ho_log["ErrMessage", true] = "绑定的U盾已经失效";
                log.Error(ho_log);
                return Json(new { success = false, code = 3, msg = "绑定的U盾已经失效" });
            }
            catch (Exception ex)
            {
                ho_log["ErrStackTrace", true] = ex.StackTrace;
                ho_log["Success", true] = false;
                ho_log["ErrMessage", true] = ex.Message;
                log.Error(ho_log);
                return Json(new { success = false, code = 3, msg = ex.Message });
            }
            return Json(new { success = true });
        }


        /// <summary>
        /// 使用U盾登录
        /// </summary>
        /// <param name="companyname"></param>
        /// <param name="username"></param>
        /// <param name="serialno"></param>
        /// <param name="utype"></param>
        /// <param name="vcode"></param>
        /// <param name="handleurl"></param>
        /// <param name="authtype"></param>
        /// <param name="callbackurl"></param>
        /// <returns></returns>
        public ActionResult UAuth(string companyname, string username, string validatecode, string random,
            string serialno, int utype = 0, string vcode = "",
            string handleurl = "", string authtype = "all", string callbackurl = "")
        {
            // Password-free sign-in with a USB key for a named user. It uses Auth's picture-code
            // gate, session flag, logging and callbackurl redirect, but has no JSONP branch and no
            // authtype or expiry checks; authtype is only logged.
            HashObject ho_log = new HashObject();
            DateTime t1 = DateTime.Now;
            ho_log["StartTime", true] = t1;
            ho_log["method", true] = "usbkeylogin";
            string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            ho_log["clientip", true] = (string.IsNullOrEmpty(ip) ? Request.ServerVariables["REMOTE_ADDR"] : ip);
            Guid guid = Guid.NewGuid();
            string gid = guid.ToString("N");
            ho_log["RequestId", true] = gid;
            ho_log["fromsys", true] = 0;
            HashObject ho_postdata = new HashObject();
            ho_postdata["companyname", true] = companyname;
            ho_postdata["username", true] = username;
            ho_postdata["handleurl", true] = handleurl;
            ho_postdata["authtype", true] = authtype;
            ho_postdata["serialno", true] = serialno;
            ho_postdata["useragent", true] = Request.UserAgent;
            ho_log["postdata", true] = ho_postdata;
            HashObject model = new HashObject();
            model["success", true] = false;
            model["needvcode", true] = true;
            model["handleurl", true] = handleurl;
            if (Session["needvcode"] != null && (bool)Session["needvcode"] && (string)Session["vcode"] != vcode)
            {
                if (vcode == "")
                {
                    model["msg", true] = "请输入验证码";
                }
                else
                {
                    model["msg", true] = "验证码错误";
                }
                model["success", true] = false;
            }
            else
            {
                try
                {
                    // The trailing true is a mode flag of the key check that ULogin does not pass;
                    // as in ULogin, only an exception stops the login.
                    UsbKeyBLL.ValidateUsbKey(serialno, utype, validatecode, random, true);

                    // The doubled assignment stores the same ValidateLogin result in user once.
                    User user = user = UserLogin.ValidateLogin(username, serialno, utype);
                    // Remembers company and user name for the login form and clears the operator
                    // name cookie.
                    WriteLogonCookie(companyname, username);

                    if (user != null)
                    {
                        ho_log["opid", true] = user.OpID;
                        ho_log["profileid", true] = user.CurrentProfileid;
                        model["success", true] = true;
                        HashObject tokeninfo = UserLogin.GetTokenInfo(user.CurrentProfileid, user.OpID, UserLogin.LoginPlatform.web);
                        model["token", true] = tokeninfo.GetString("token");
                        model["sign", true] = tokeninfo.GetString("sign");
                        model["needvcode", true] = false;
                        user.OpLog(OpType.OpTypes.登录, "从" + Request.UserHostAddress + "通过U盾登录");
                    }
                    else
                    {
                        model["msg", true] = "未知错误";
                    }
                }
                catch (CompanyStoppedException e)
                {
                    model["msg", true] = "系统被停用";
                }
                catch (OperatorDisabledException e)
                {
                    model["msg", true] = "账号被停用";
                }
                catch (CompanyNotFoundException ex)
                {
                    model["msg", true] = "绑定的U盾已经失效";
                }
                catch (OperatorNotFoundException ex)
                {
                    model["msg", true] = "绑定的U盾已经失效";
                }
                catch (Exception e)
                {
                    model["msg", true] = e.Message;
                }
            }
            Session["needvcode"] = model["needvcode", true];

            ho_log["ErrMessage", true] = model.GetString("msg");
            ho_log["ErrStackTrace", true] = null;
            ho_log["Success", true] = model["success", true];
            DateTime t2 = DateTime.Now;
            ho_log["EndTime", true] = t2;
            ho_log["ElapsedMilliseconds", true] = (t2 - t1).TotalMilliseconds;
            log.Info(ho_log);

            if (!string.IsNullOrEmpty(callbackurl) && IsOwnUrl(callbackurl))
            {
                string callburl = string.Format("{0}{1}d={2}", callbackurl, callbackurl.IndexOf("?") > 0 ? "&" : "?", model.ToJsonString());
                return Redirect(callburl);
            }
            if (Request.IsAjaxRequest())
            {
                return Json(model);
            }
            else
            {
                return View(model);
            }
        }

        /// <summary>
        /// 创建微信二维码
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateWxQRCode()
        {
            try
            {
                // Forwards the request to the WeChat service at "wx_service_url" plus
                // "/oathen/CreateWxQRCode" and returns its body unchanged as JSON; any failure
                // becomes {success:false, msg}.
                string wxServiceUrl = System.Configuration.ConfigurationManager.AppSettings["wx_service_url"];

                WebClient wc = new WebClient();

                return Content(wc.DownloadString(
                                                   string.Format("{0}/oathen/CreateWxQRCode", wxServiceUrl)),
                                                   "application/json");
            }
            catch (Exception ex)
            {
                return Json(new { success = false, msg = ex.Message });
            }
        }

        /// <summary>
        /// 写登录cookie
        /// </summary>
        /// <param name="companyname"></param>
        /// <param name="username"></param>
        /// <param name="opname"></param>
        private void WriteLogonCookie(string companyname, string username = null, string opname = null)
        {
            // Each cookie is removed from the response before it is added again, so each name
            // appears once; all three expire after seven days. A null argument writes that cookie
            // with no value, so LogOn no longer pre-fills that field.
            Response.Cookies.Remove("c_o");
            HttpCookie cookco = new HttpCookie("c_o", Server.UrlEncode(companyname));
            cookco.Expires = DateTime.Now.AddDays(7);
            Response.Cookies.Add(cookco);
            Response.Cookies.Remove("u_n");
            HttpCookie cookun = new HttpCookie("u_n", Server.UrlEncode(username));
            cookun.Expires = DateTime.Now.AddDays(7);
            Response.Cookies.Add(cookun);

            Response.Cookies.Remove("o_p");
            HttpCookie cookop = new HttpCookie("o_p", Server.UrlEncode(opname));
            cookop.Expires = DateTime.Now.AddDays(7);
            Response.Cookies.Add(cookop);
        }
        /// <summary>
        /// Sends the signed-in user to the product site with a single-sign-on token and sign in the
        /// URL. The default domains come from Global and are replaced first by the user's own
        /// product domains, then by redirectdomain if IsOwnHost accepts it. Users who are not
        /// signed in go back to LogOn.
        /// </summary>
        public ActionResult EnterProduct(string from = "", string redirectdomain = "")
        {
            if (from == "")
            {
                from = "//" + Request.Url.DnsSafeHost;
            }
            User user = User.Current;
            if (user == null)
            {
                return RedirectToAction("Logon", "Account");
            }
            HashObject ho = UserLogin.GetTokenInfo(user.CurrentProfileid, user.OpID, UserLogin.LoginPlatform.web);
            HashObject domain = user.GetProductDomain();
            string erpdomain = Global.ErpDomain;
            string allinonedomain = Global.AllInOneDomain;
            int isnew = user.Company.GetInt("isnewversion", 0);
            if (domain != null)
            {
                if (!string.IsNullOrWhiteSpace(domain.GetString("erpdomain")))
                {
                    erpdomain = domain.GetString("erpdomain");
                }
                if (!string.IsNullOrWhiteSpace(domain.GetString("allinonedomain")))
                {
                    allinonedomain = domain.GetString("allinonedomain");
                }
            }
            if (!string.IsNullOrWhiteSpace(redirectdomain) && IsOwnHost(redirectdomain))
            {
                erpdomain = redirectdomain;
            }
            string token = ho.GetString("token");
            string sign = ho.GetString("sign");
            bool use_ssl = false;
            // A missing or unparsable "erp_use_ssl" setting leaves false; only the new-version
            // redirect below reads it, and the other redirects always use http.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["erp_use_ssl"], out use_ssl);
            // Ordering accounts are checked first and go to the mall site: the company's type-1
            // domain for this profile, or Global.Mall2bDomain when that lookup returns null.
            if (user.IsDHOP)
            {
                return Redirect("http://" + (GlobalBLL.GetCompanyDomainByProfileidAndType(User.Current.CurrentProfileid, 1) ?? Global.Mall2bDomain) + "/sso/login?tok=" + ho.GetString("token")
                    + "&s=" + ho.GetString("sign") + "&r=" + Environment.TickCount + "&profileid=" + user.CurrentProfileid);
            }
            if (isnew == 1)
            {
                // With TickCount 12345, token "t" and sign "s" the fragment becomes
                // "#/sso/login/oa/12345/t+s"; the same tick value also goes into the v query
                // value.
                return Redirect(string.Format(
                    (use_ssl ? "https://" : "http://") + erpdomain + "/desktop.html?v=" + Environment.TickCount + "#/sso/login/oa/{0}/{1}+{2}", Environment.TickCount, token, sign)
                    );
            }
            else if (user.HasCRMOA)
            {
                // EntryMode 1 opens the erp domain with pagetype=b2b, 2 the all-in-one CRM
                // desktop, 3 the all-in-one OA desktop, and any other value the erp domain with
                // pagetype=erp.
                switch (user.EntryMode)
                {
                    case 1:
                        return Redirect("http://" + erpdomain + "/sso/login?pagetype=b2b&tok=" + token + "&s=" + sign + "&r=" + Environment.TickCount);
                    case 2:
                        return Redirect(string.Format("http://" + allinonedomain + "/desktop.html#/sso/login/crm/{0}/{1}+{2}", Environment.TickCount, token, sign));
                    case 3:
                        return Redirect(string.Format("http://" + allinonedomain + "/desktop.html#/sso/login/oa/{0}/{1}+{2}", Environment.TickCount, token, sign));
                    default:
                        return Redirect("http://" + erpdomain + "/sso/login?pagetype=erp&tok=" + token + "&s=" + sign + "&r=" + Environment.TickCount);
                }
            }
            else
            {
                return Redirect("http://" + erpdomain + "/sso/login?tok=" + ho.GetString("token") + "&s=" + ho.GetString("sign") + "&r=" + Environment.TickCount);
            }

        }

        public ActionResult LogOff()
        {
            // Logoff runs only for a signed-in user, but the redirect to the https login page
            // happens in every case.
            if (User.Current != null)
            {
                User.Current.Logoff();
            }
            return Redirect(string.Format("{0}/account/logon", Global.urlprefix_s));
        }

        #region 找回密码
        /// <summary>
        /// 找回密码
        /// </summary>
        /// <returns></returns>
        public ActionResult ResetPwd()
        {
            return View();
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ResetPwd(ResetPWDModel model)
        {

            try
            {
                // Compares with the code SendMessage created for type "resetpwd". A mismatch is
                // thrown and caught below, so every failure returns {msg: text}; an empty msg at
                // the end means the password was changed.
                if (GlobalBLL.GetVCode(GlobalBLL.VCodeType.重设密码, model.cellphone) != model.smscode)
                {
                    throw new Exception("短信验证码错误");
                }
                // The operator to reset is found by mobile number; its opid and profileid select
                // the record ResetOpPWD changes.
                HashObject op = User.GetCompanyOpByMobile(model.cellphone);
                if (op != null)
                {
                    HashObject ho = new HashObject()
                                    .With("password", model.password)
                                    .With("pwd", model.password)
                                    .With("opid", op.GetLong("opid"))
                                    .With("profileid", op.GetLong("profileid"));
                    User.ResetOpPWD(ho);
                    // The SMS code is expired only after the reset, so a failed lookup or reset
                    // leaves it usable.
                    GlobalBLL.ExpireVCode(GlobalBLL.VCodeType.重设密码, model.cellphone);
                }
                else
                {
                    return Json(new { msg = "未找到相关信息" });
                }
            }
            catch (Exception ex)
            {
                return Json(new { msg = ex.Message });
            }

            return Json(new { msg = string.Empty });
        }
        #endregion

        #region 注册



        //
        // GET: /Account/Register
        public ActionResult Register()
        {
            // Signed-in visitors are redirected; otherwise the agent domain is looked up from the
            // agentid cookie as in LogOn, and the visit is written to the registration log.
            if (User.Current != null)
            {
                return Redirect(logined_page);
            }
            HashObject ho = new HashObject();
            Int64 agentid = 0;
            Int64.TryParse(CookieHelper.GetCookieValue("agentid"), out agentid);
            if (agentid > 0)
            {
                ho["domain", true] = InnerBLL.BLL.Agent.AgentManager.LoadAgentDomain(agentid);
            }
            WriteRegLog("进入Register页面", "ENTER_REGISTER", "");
            return View(ho);
        }

        /// <summary>
        /// Pc用户注册
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public ActionResult PcRegister(FormCollection collection)
        {
            // PC registration also returns the token and sign, so the page can go straight to the
            // product; MobileRegister returns only success and message.
            var po = PackageRegisterData(collection);
            return Json(new { success = po["success", true], message = po["message", true], token = po["token", true], sign = po["sign", true] });
        }


        /// <summary>
        /// 手机用户注册
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult MobileRegister(FormCollection collection)
        {
            var po = PackageRegisterData(collection, true);
            return Json(new { success = po["success", true], message = po["message", true] });
        }
        /// <summary>
        /// PC或 手机用户 注册数据预处理
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="fromMobile">是否手机注册入口</param>
        /// <returns></returns>
        private HashObject PackageRegisterData(FormCollection collection, bool fromMobile = false)
        {
            // Shared registration steps: check the SMS code, collect attribution data from cookies
            // and form, call PublicCustomerRegister, then sign the new account in to get a token.
            // All outcomes return as a HashObject with success and message, plus token and sign
            // after success.
            var success = false;
            string message = "";
            HashObject ho = new HashObject();
            try
            {
                if (string.IsNullOrEmpty(collection["msgCode"].ToString()))
                {
                    // CCAlarm marks an expected, user-caused failure; the catch below uses that
                    // type to skip the error email.
                    throw new CCAlarm("请输入短信验证码", null);
                }
                if (GlobalBLL.GetVCode(GlobalBLL.VCodeType.客户注册, collection["cellphone"].ToString()) != collection["msgCode"].ToString())
                {
                    throw new CCAlarm("短信验证码错误", null);
                }

                long agentid = 0;
                long salerId = 0;
                long fromcustomer = 0;
                long parentId = 0;
                int sourceflag = 0;
                // TryParse leaves 0 for any missing or non-numeric cookie; parentid is the one id
                // read from the form instead of a cookie.
                Int64.TryParse(CookieHelper.GetCookieValue("agentid"), out agentid);
                Int64.TryParse(CookieHelper.GetCookieValue("salerid"), out salerId);
                Int64.TryParse(CookieHelper.GetCookieValue("fromcustomer"), out fromcustomer);
                Int64.TryParse(collection["parentid"], out parentId);
                Int32.TryParse(CookieHelper.GetCookieValue("sourceflag"), out sourceflag);


                int industry = 0;
                Int32.TryParse(collection["industry"], out industry);
                string promoteCode = collection["promoteCode"];
                // A promote code in the form wins and is kept in a cookie for two years; with none
                // in the form, an earlier cookie value is used, so a code seen on an earlier visit
                // still counts.
                if (!string.IsNullOrEmpty(promoteCode))
                {
                    CookieHelper.WriteCookie("promoteCode", promoteCode, DateTime.Now.AddYears(2), "");
                }
                else
                {
                    promoteCode = CookieHelper.GetCookieValue("promoteCode");
                }


                HashObject param = new HashObject();
                param.With("agentid", agentid);
                param.With("salerid", salerId);
                param.With("sourceflag", sourceflag);
                param.With("fromcustomer", fromcustomer);
                param.With("promoteCode", promoteCode);
                param.With("parentid", parentId);
                param.With("industry", industry);
                param.With("register_type", fromMobile ? 2 : 1);//1表示ERP PC端注册，2表示手机注册
                param.With("cellphone", collection["cellphone"]);
                param.With("companyrealname", collection["companyname"]);
                param.With("contacts", collection["contactName"]);
                param.With("password", collection["password"]);
                // isexp is read from any request source and defaults to "1" when absent.
                param.With("isexp", Request["isexp"] ?? "1");
                param.With("fromhost", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost")) ? "" : CookieHelper.GetCookieValue("fromhost"));
                param.With("fromhostkeywords", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost_keywords")) ? "" : CookieHelper.GetCookieValue("fromhost_keywords"));
                param.With("fromhostsearchwords", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost_searchwords")) ? "" : CookieHelper.GetCookieValue("fromhost_searchwords"));
                param.With("fromurl", (string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromurl")) ? "" : CookieHelper.GetCookieValue("fromurl")));
                param.With("cookieId", CookieHelper.GetCookieValue("cookieId") ?? "");
                // Any non-empty for_free cookie value counts as 1; absent or empty is 0.
                param.With("is_for_free", string.IsNullOrEmpty(CookieHelper.GetCookieValue("for_free")) ? 0 : 1);
                string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                param.With("clientip", (string.IsNullOrEmpty(ip) ? Request.ServerVariables["REMOTE_ADDR"] : ip));
                param.With("_user_agent", Request.UserAgent);
                param.With("_session_id", Session.SessionID);

                param.With("business", collection["business"]);
                param.With("staff_size", collection["staff_size"]);
                param.With("manage_busniness", collection["manage_busniness"]);

                InnerBLL.BLL.Customer.CustomerManager cm = new InnerBLL.BLL.Customer.CustomerManager();
                HashObject regResult = cm.PublicCustomerRegister(param, true);
                success = true;
                // TryParse sets success to false for a missing or non-boolean value, so the true
                // on the line above does not carry over; "True" gives true.
                Boolean.TryParse(regResult.GetString("success"), out success);
                if (success)
                {
                    // On success, message carries the new company id.
                    message = regResult.GetString("companyid");
                    GlobalBLL.ExpireVCode(GlobalBLL.VCodeType.客户注册, param.GetString("cellphone"));

                    // Signs in with the new cellphone as AccountType.授权手机号 and the submitted
                    // password, only to obtain the token and sign for the reply.
                    User user1 = UserLogin.ValidateLogin(param.GetString("cellphone"), collection["password"].ToString(), UserLogin.LoginPlatform.web, AccountType.授权手机号, false);
                    HashObject tokeninfo = UserLogin.GetTokenInfo(user1.CurrentProfileid, user1.OpID, UserLogin.LoginPlatform.web);
                    ho.With("token", tokeninfo.GetString("token"));
                    ho.With("sign", tokeninfo.GetString("sign"));
                }
                else
                {
                    message = "注册失败！";
                }

            }
            catch (CompanyExistsException noExist)
            {
                // An existing company is logged and answered with a fixed message, and no error
                // email is sent.
                WriteRegLog((fromMobile ? "【Mobile】" : "") + "注册失败，公司账号已经存在" + noExist.Message, "POST_REGISTER_END", "公司账号已经存在");
                message = "公司账号已经存在！";
            }
            catch (Exception ex)
            {
                WriteRegLog((fromMobile ? "【Mobile】" : "") + "注册失败，注册错误", "POST_REGISTER_END", "注册错误" + ex.Message);
                log4net.LogManager.GetLogger("register").Error("注册错误", ex);
                message = ex.Message;
                // Expected failures (CCAlarm and SmsCodeInvalidException) are only logged; every
                // other exception also sends an error email.
                if (!(ex is CCAlarm) && !(ex is SmsCodeInvalidException))//CCAlarm是主动抛出的未能正常注册的信息 不发邮件通知
                {
                    Tools.SendErrorEmail(ex, "官网注册");
                }
            }
            ho.With("success", success);
            ho.With("message", message);
            return ho;
        }


        /// <summary>
        /// 注册成功转向
        /// </summary>
        /// <returns></returns>
        [Authorization]
        public ActionResult RegisterSuc(long companyid = 0)
        {
            return View();
        }

        #region 注册日志

        /// <summary>
        /// 写注册日志
        /// </summary>
        /// <param name="msg"></param>
        private void WriteRegLog(string msg, string action, string actionresult)
        {
            // Inserts one row into log_register using parameters whose names match the HashObject
            // keys. Any failure is only written to the "register" logger, so a logging problem
            // never interrupts the calling action.
            try
            {
                var ip = Request.UserHostAddress;
                var userAgent = Request.UserAgent;
                var sessionId = Session.SessionID;

                HashObject ho = new HashObject();
                ho["ip", true] = ip;
                ho["user_agent", true] = userAgent;
                ho["session_id", true] = sessionId;
                ho["action", true] = action;
                ho["action_result", true] = actionresult;
                ho["msg", true] = msg;
                DbHelper.Create(DBType.MySql, DALConfig.CoreConnString).ExecuteNonQuery(@"INSERT INTO `log_register` (
                                  `ip`, `user_agent`, `session_id`, `action`, `action_result`,`msg`
                                ) 
                                VALUES
                                  (
                                    @ip, @user_agent, @session_id, @action, @action_result,@msg
                                  ) ;
                                ", ho,
                             System.Data.CommandType.Text
                             );
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("register").Error("日志记录错误", ex);
            }
        }

        [HttpGet]
        public ActionResult VCode()
        {
            // The answer shown in the image is kept in Session["vcode"], the value the
            // picture-code gate in Auth, UAuth and OpenBind compares against.
            ValidateCode_Style10 vc = new ValidateCode_Style10();
            string code = "";
            byte[] buffer = vc.CreateImage(out code);
            Session["vcode"] = code;
            return File(buffer, "image/png");
        }

        [HttpGet]
        public ActionResult GetValidateCode(int type = 0)
        {
            // The initial "1234" is replaced by the out parameter. Type 1 stores the answer as
            // "checkcode"; every other type stores it as "piccode", which SendMessage and
            // CheckPicCode read, and writes that answer into the registration log.
            ValidateCode_Style10 v = new ValidateCode_Style10();
            string Code = "1234";
            byte[] data = v.CreateImage(out Code);
            if (type == 1)
            {
                Session["checkcode"] = Code;
            }
            else
            {
                Session["piccode"] = Code;
                WriteRegLog( "获取图片验证码",  "GET_VALIDATE_CODE", Code);
            }
            return File(data, "image/png");
        }

        [HttpPost]
        public ActionResult CheckPicCode(string code)
        {
            var re = false;
            // string.Equals(object) is true only when the session value is a string with the same
            // characters, case included: "aB3d" against "ab3d" fails here although SendMessage
            // would accept it. The code stays in session after the check.
            if (code.Equals(Session["piccode"]))
            {
                re = true;
            }
            return Json(re);
        }

        /// <summary>
        /// success true means the number cannot be used: with no type, CheckMobile throws
        /// MobileExistsException for a registered number, and any other exception also yields true.
        /// For "agentapply" and "promoterapply" success equals isExist, and other type values leave
        /// false with an empty msg.
        /// </summary>
        public ActionResult CheckCellphone(string cellphone, string type = "", string openid = "")
        {
            var success = false;
            var msg = "";

            try
            {
                if (!string.IsNullOrEmpty(type))
                {
                    if (type.Equals("agentapply"))
                    {
                        openid = openid == null ? "" : openid;
                        var ho = InnerBLL.BLL.Agent.AgentManager.ValidateAgentApply(openid, cellphone);
                        // Boolean.Parse throws on a value other than "true" or "false"; the
                        // general catch then reports success true with the parse message.
                        success = Boolean.Parse(ho.GetString("isExist"));
                        msg = ho.GetString("msg");
                    }
                    else if (type.Equals("promoterapply"))
                    {
                        openid = openid == null ? "" : openid;
                        var ho = InnerBLL.BLL.Agent.AgentManager.ValidatePromoterApply(openid, cellphone);
                        success = Boolean.Parse(ho.GetString("isExist"));
                        msg = ho.GetString("msg");
                    }
                }
                else
                {
                    GlobalBLL.CheckMobile(cellphone);
                    success = false;
                }
            }
            catch (MobileExistsException)
            {
                success = true;
                msg = "手机号码已被注册";
            }
            catch (Exception ex)
            {
                success = true;
                msg = ex.Message;
            }
            var result = new
            {
                success = success,
                msg = msg
            };
            WriteRegLog("检查手机号" + cellphone, "CHECK_CELLPHONE", result.ToJsonString());
            return Json(result);
        }

        public ActionResult ValidateMsgCode(string mobile, string code, string type)
        {
            var success = false;
            var msg = "";
            // "agentapply" and "customizedapply" select their own code types; every other value,
            // "promoterapply" and "resetpwd" included, is checked against the registration code.
            GlobalBLL.VCodeType codeType = GlobalBLL.VCodeType.客户注册;
            if (!string.IsNullOrEmpty(type))
            {
                if (type == "agentapply")
                {
                    codeType = GlobalBLL.VCodeType.代理商申请;
                }
                else if (type == "customizedapply")
                {
                    codeType = GlobalBLL.VCodeType.客户申请;
                }
            }

            // Only compares; the code is not expired here, so the final form submit can check the
            // same code again.
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    msg = "请输入短信验证码";
                }
                else if (GlobalBLL.GetVCode(codeType, mobile) != code)
                {
                    msg = "短信验证码错误";
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }

            var result = new
            {
                success = success,
                msg = msg
            };
            return Json(result);
        }

        [HttpPost]
        public ActionResult CheckCompany(string companyname)
        {
            // success mirrors the "success" value of the company lookup and is false when the
            // result has no such key.
            var result = new { success = new InnerBLL.BLL.Customer.CustomerManager().GetCompany(HashObject.CreateWith("companyname", companyname)).GetValue<bool>("success", false) };
            WriteRegLog("检查公司名" + companyname, "CHECK_COMPANY", result.ToJsonString());
            return Json(result);
        }
        [HttpPost]
        public ActionResult CheckAdminName(string adminname)
        {
            // success is true when an operator with this user name (AccountType.用户名) already
            // exists.
            var result = new { success = GlobalBLL.GetCompanyOpByUserNameAndType(adminname, AccountType.用户名) != null };
            WriteRegLog("检查用户名" + adminname, "CHECK_ADMIN_NAME", result.ToJsonString());
            return Json(result);
        }

        [HttpPost]
        public ActionResult SendMessage(string mobile, string type, string piccode = "", string clienttype = "")
        {
            // The picture-code check ignores case and trims piccode: session "Ab12" accepts " ab12
            // ". An empty session code always fails, and "customizedapply" requests skip this
            // check entirely.
            string check = (Session["piccode"] ?? "").ToString();
            if (check == "" || check.ToLower() != piccode.ToLower().Trim())
            {
                if (!type.Equals("customizedapply"))
                {
                    if (type == "register")
                    {
                        WriteRegLog("CELLPHONE:" + mobile + ",PICCODE:" + piccode, "SEND_MESSAGE", "图片验证码错误");
                    }
                    return Json(new { success = false, msg = "图片验证码错误" });
                }
            }
            var msg = "";
            // Same 11-digit mobile pattern as the application form pre-check.
            if (!Regex.IsMatch(mobile, @"^1[3-9]{1}\d{9}$"))
            {
                if (type == "register")
                {
                    WriteRegLog("CELLPHONE:" + mobile + ",PICCODE:" + piccode, "SEND_MESSAGE", "手机号码格式错误");
                }

                return Json(new { success = false, msg = "手机号码格式错误" });
            }

            string v = "";
            // Each known type first checks whether the number may receive a code, then creates the
            // code and fills the type's SMS template from inner config with it in {0}. Any other
            // type value creates no code.
            if (type == "register")
            {
                try
                {
                    GlobalBLL.CheckMobile(mobile);
                }
                catch (Exception ex)
                {
                    WriteRegLog("CELLPHONE:" + mobile + ",PICCODE:" + piccode, "SEND_MESSAGE", ex.Message);
                    return Json(new { success = false, msg = ex.Message });
                }

                v = GlobalBLL.CreateVCode(GlobalBLL.VCodeType.客户注册, mobile);

                msg = string.Format(Tools.LoadInnerCfg("message_for_register"), v);

                WriteRegLog("CELLPHONE:" + mobile + ",PICCODE:" + piccode, "SEND_MESSAGE", msg);

            }
            else if (type == "resetpwd")
            {
                // A non-empty result from CheckOpMobile is the reason the number cannot be used
                // for a reset, returned as the message.
                string mstr = User.CheckOpMobile(mobile);
                if (!string.IsNullOrEmpty(mstr))
                {
                    return Json(new { success = false, msg = mstr });
                }
                v = GlobalBLL.CreateVCode(GlobalBLL.VCodeType.重设密码, mobile);
                msg = string.Format(Tools.LoadInnerCfg("message_for_resetpwd"), v);
            }
            else if (type == "agentapply")
            {
                var ho = InnerBLL.BLL.Agent.AgentManager.ValidateAgentApply("", mobile);
                if (Boolean.Parse(ho.GetString("isExist")))
                {
                    return Json(new
                    {
                        success = false,
                        msg = ho.GetString("msg")
                    });
                }
                v = GlobalBLL.CreateVCode(GlobalBLL.VCodeType.代理商申请, mobile);
                msg = string.Format(Tools.LoadInnerCfg("message_for_register_agent"), v);

            }
            else if (type == "promoterapply")
            {
                var ho = InnerBLL.BLL.Agent.AgentManager.ValidatePromoterApply("", mobile);
                if (Boolean.Parse(ho.GetString("isExist")))
                {
                    return Json(new
                    {
                        success = false,
                        msg = ho.GetString("msg")
                    });
                }
                v = GlobalBLL.CreateVCode(GlobalBLL.VCodeType.推广员申请, mobile);
                msg = string.Format(Tools.LoadInnerCfg("message_for_register_promoter"), v);

            }
            else if (type == "customizedapply")
            {
                try
                {
                    InnerBLL.BLL.Customer.PotentialManager.CheckMobile(mobile);
                }
                catch (Exception ex)
                {
                    return Json(new { success = false, msg = ex.Message });
                }
                v = GlobalBLL.CreateVCode(GlobalBLL.VCodeType.客户申请, mobile);
                msg = string.Format(Tools.LoadInnerCfg("message_for_ka"), v);
            }





            // This SMS logger check runs after CreateVCode has already been called above; when it
            // refuses, its message is returned and no SMS is sent.
            HashObject ho_check = GlobalBLL.DEFAULT_SMSLOGGER.ValidateRegisterCode(mobile, "");
            if (!ho_check.GetValue<bool>("success", false))
            {
                return Json(new { success = false, msg = ho_check.GetString("message") });
            }

            // Messages are sent unless the setting is exactly "false": a missing setting, "true"
            // or even "False" all send.
            string is_send_msg = System.Configuration.ConfigurationManager.AppSettings["is_send_msg"];



            //客户端注册发短信
            if (string.IsNullOrEmpty(is_send_msg) || (!is_send_msg.Equals("false")))
            {
                try
                {

                    // A failed send is only logged and an exception only emailed; in both cases
                    // the client still gets success true.
                    HashObject ho = SmsManager.GetSMSService(null).Send(mobile, msg, 0);
                    if (!ho.GetValue("success", false))
                    {
                        log.Error(string.Format("短信发送错误：手机号{0}。", mobile));
                    }
                }
                catch (Exception ex)
                {
                    Tools.SendErrorEmail(ex, "官网发送短信");
                }
            }
            return Json(new
            {
                success = true,
                msg = "",
                mobile = mobile,
            });
        }

        #endregion

        #endregion

        #region Help

        /// <summary>
        /// 设置行业与版本
        /// </summary>
        private void SetIndustryAndVersions()
        {
            // Fills ViewBag.industry and ViewBag.version for the OpenLogin binding view; each list
            // starts with an empty-value placeholder that is preselected.
            var lst = new List<SelectListItem>();
            lst.Add(new SelectListItem() { Value = "", Selected = true, Text = "所属行业" });
            lst.Add(new SelectListItem() { Value = "1", Selected = false, Text = "通讯 3 C" });
            lst.Add(new SelectListItem() { Value = "2", Selected = false, Text = "服装行业" });
            lst.Add(new SelectListItem() { Value = "3", Selected = false, Text = "食品行业" });
            lst.Add(new SelectListItem() { Value = "4", Selected = false, Text = "通用行业" });
            ViewBag.industry = lst;

            var ls = new List<SelectListItem>();
            ls.Add(new SelectListItem() { Value = "", Selected = true, Text = "选择版本" });
            ls.Add(new SelectListItem() { Value = "3", Selected = false, Text = "免 费 版" });
            ls.Add(new SelectListItem() { Value = "1", Selected = false, Text = "商 业 版" });
            ViewBag.version = ls;
        }

        /// <summary>
        /// 回调地址是本站地址或本系统的域名（登录令牌只交给这些地址）
        /// </summary>
        private bool IsOwnUrl(string url)
        {
            Uri uri;
            if (Url.IsLocalUrl(url))
            {
                return true;
            }
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && IsOwnHost(uri.Host);
        }

        /// <summary>
        /// 本站、产品的默认域名，或分区、公司、代理商登记的域名
        /// </summary>
        private bool IsOwnHost(string host)
        {
            // Matches the current request's host and the three configured product domains without
            // regard to case, then asks GlobalBLL.IsSystemDomain; a value with a port or path does
            // not match the fixed list.
            return new[] { Request.Url.Host, Global.ErpDomain, Global.AllInOneDomain, Global.Mall2bDomain }.Contains(host, StringComparer.OrdinalIgnoreCase)
                || GlobalBLL.IsSystemDomain(host);
        }
        #endregion
        #region 三方授权登录

        /// <summary>
        /// JSONP login for other sites' pages. An invalid callback name gets HTTP 400 before any
        /// credentials are checked, and null is treated as "", which the pattern rejects. There is
        /// no picture-code gate or expiry check here.
        /// </summary>
        public ActionResult AuthJS(string username, string password, string jsoncallback = "jsoncallback", AccountType type = AccountType.公司名)
        {
            if (!callbackName.IsMatch(jsoncallback ?? ""))
            {
                return new HttpStatusCodeResult(400);
            }
            HashObject ho = new HashObject();
            ho["success", true] = false;
            try
            {
                User u = UserLogin.ValidateLogin(username, password, UserLogin.LoginPlatform.web, type, true);
                // Token and sign are read from static UserLogin properties right after
                // ValidateLogin, not from GetTokenInfo as in Auth.
                string token = UserLogin.Token;
                string sign = UserLogin.Sign;
                ho["tok", true] = token;
                ho["s", true] = sign;
                ho["success", true] = true;
                ho["msg", true] = "登录成功";
            }
            catch (CompanyNotFoundException e)
            {
                ho["msg", true] = "公司名不正确";
            }
            catch (CompanyStoppedException e)
            {
                ho["msg", true] = "系统被停用";
            }
            catch (OperatorDisabledException e)
            {
                ho["msg", true] = "账号被停用";
            }
            catch (OperatorNotFoundException e)
            {
                string msg = "";
                if (e.TryCount > 0)
                {
                    // Shows 7 minus TryCount as the attempts left before locking: TryCount 4 shows
                    // 3.
                    msg = string.Format("，重试{0}次仍未成功，账号将锁定。", 7 - e.TryCount);
                }
                ho["msg", true] = "账号或密码不正确" + msg;
            }
            catch (NeedAccountTypeException e)
            {
                ho["msg", true] = "账户认证冲突，请选择账户类型！";
                ho["needaccounttype", true] = true;
            }
            catch (Exception e)
            {
                ho["msg", true] = e.Message;
            }
            return Content("{0}({1})".F(jsoncallback, ho.ToJsonString()), "text/javascript");
        }
        /// <summary>
        /// 登录页面回调
        /// </summary>
        /// <returns></returns>
        public ActionResult ULValidateCallBack()
        {
            // The page whose absolute address LogOn and LogOnFor hand to the view as
            // ulcallbackurl.
            return View();
        }
        #endregion
        #region OPENID登录并获取TOKEN
        /// <summary>
        /// QQ授权登录，获取OPENID后已绑定则直接登录，否则进入绑定页面
        /// </summary>
        /// <param name="code"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ActionResult OpenLogin(String code, String type)
        {
            // QQ OAuth sign-in. The code is exchanged for an access token, whose reply is
            // query-string text; the /me call then returns a callback-wrapped openid, and user
            // info comes as JSON. A bound openid logs in, anyone else gets the binding form. The
            // select lists are filled first because that form may be rendered.
            SetIndustryAndVersions();
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(type))
            {
                return Redirect("/account/logon");
            }
            if (type == "qq")
            {
                string url = string.Format("https://graph.qq.com/oauth2.0/token?grant_type=authorization_code&client_id={0}&client_secret={1}&code={2}&state=qqgetcode&redirect_uri={3}", "YOUR_QQ_CLIENT_ID", "YOUR_QQ_CLIENT_SECRET", code, HttpUtility.UrlEncode("http://" + Request.Url.DnsSafeHost));
                WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;

                // GetHashFromUrl returns success false instead of throwing, so each step checks
                // that flag and redirects to the login page on failure.
                HashObject tokenRes = GetHashFromUrl(wc.DownloadString(url));
                if (!tokenRes.GetValue<bool>("success", false))
                {
                    log4net.LogManager.GetLogger("Open login").Error("QQ 授权登录失败" + tokenRes.GetString("msg") + tokenRes.GetString("src"));
                    return Redirect("/account/logon");
                }
                string meCallBackUrl = string.Format("https://graph.qq.com/oauth2.0/me?access_token={0}", tokenRes.GetString("access_token"));
                HashObject callBackCodeRes = GetCallbackHash(wc.DownloadString(meCallBackUrl));
                if (!callBackCodeRes.GetValue<bool>("success", false))
                {
                    log4net.LogManager.GetLogger("Open login").Error("QQ 授权登录失败" + callBackCodeRes.GetString("msg") + callBackCodeRes.GetString("src"));
                    return Redirect("/account/logon");
                }
                string userinfoUrl = string.Format("https://graph.qq.com/user/get_user_info?access_token={0}&oauth_consumer_key={1}&openid={2}",
                    tokenRes.GetString("access_token"), callBackCodeRes.GetString("client_id"), callBackCodeRes.GetString("openid"));
                HashObject userinfoRes = GetUserInfo(Encoding.UTF8.GetString(wc.DownloadData(userinfoUrl)));
                if (!userinfoRes.GetValue<bool>("success", false))
                {
                    log4net.LogManager.GetLogger("Open login").Error("QQ 授权登录失败" + callBackCodeRes.GetString("msg") + callBackCodeRes.GetString("src"));
                    return Redirect("/account/logon");
                }
                // expire is now plus the expires_in seconds read from the /me result: 3600 gives
                // one hour ahead.
                HashObject param = HashObject.CreateWith("openid", callBackCodeRes.GetString("openid"))
                                             .With("accesstoken", tokenRes.GetString("access_token"))
                                             .With("openname", userinfoRes.GetString("nickname"))
                                             .With("logoimg", userinfoRes.GetString("figureurl_qq_1"))
                                             .With("expire", DateTime.Now.AddSeconds(callBackCodeRes.GetInt("expires_in")))
                                             .With("refreshtoken", tokenRes.GetString("refresh_token"))
                                             .With("platform", "qq")
                                             .With("platformname", "QQ");
                // type is "qq" here, while the WeChat QR flow uses "wxerp"; a bound openid gets
                // its stored tokens refreshed and moves on to EnterProduct.
                var userLogin = UserLogin.LoginByOpenid(callBackCodeRes.GetString("openid"), type);
                if (userLogin == null)
                {
                    return View(param);
                }
                else
                {
                    WeixinBLL.UpdateAcesstoeknByOpenId(param);
                    return Redirect("/account/enterproduct");
                }
            }
            return Redirect("/account/logon");
        }

        [HttpPost]
        public ActionResult OpenLogin(FormCollection form)
        {
            // Re-renders the binding form from the posted fields; the form's "version" is stored
            // as productversion.
            HashObject param = HashObject.CreateWith("openid", form.Get("openid"))
                                             .With("accesstoken", form.Get("accesstoken"))
                                             .With("openname", form.Get("openname"))
                                             .With("logoimg", form.Get("logoimg"))
                                             .With("expire", form.Get("expire"))
                                             .With("refreshtoken", form.Get("refreshtoken"))
                                             .With("platform", form.Get("platform"))
                                             .With("productversion", form.Get("version"))
                                             .With("industry", form.Get("industry"));
            return View(param);
        }


        public ActionResult OpenBind(string username, string password, string openid, string openname, string accesstoken, string expire, string refreshtoken, string logoimg, string platform,
            string imgcode = "",
            string logintype = "1", AccountType type = AccountType.公司名
            , string handleurl = "", string authtype = "all")
        {

            // Signs in with a password and binds the third-party openid to that account in one
            // step, with the same session gate, logging and session flag as Auth; the log's method
            // label ends in "-" plus the platform, e.g. "-qq".
            HashObject ho_log = new HashObject();
            DateTime t1 = DateTime.Now;
            ho_log["StartTime", true] = t1;
            ho_log["method", true] += "-" + platform;
            string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            ho_log["clientip", true] = (string.IsNullOrEmpty(ip) ? Request.ServerVariables["REMOTE_ADDR"] : ip);
            Guid guid = Guid.NewGuid();
            string gid = guid.ToString("N");
            ho_log["RequestId", true] = gid;
            ho_log["fromsys", true] = 0;

            HashObject ho_postdata = new HashObject();
            ho_postdata["username", true] = username;
            ho_postdata["handleurl", true] = handleurl;
            ho_postdata["authtype", true] = authtype;
            ho_postdata["useragent", true] = Request.UserAgent;
            ho_log["postdata", true] = ho_postdata;
            HashObject model = new HashObject();
            model["success", true] = false;
            model["needvcode", true] = true;
            model["handleurl", true] = handleurl;
            if (Session["needvcode"] != null && (bool)Session["needvcode"] && (string)Session["vcode"] != imgcode)
            {
                if (imgcode == "")
                {
                    model["msg", true] = "请输入验证码";
                }
                else
                {
                    model["msg", true] = "验证码错误";
                }
                model["success", true] = false;
            }
            else
            {
                try
                {
                    // BindLogin does the password check and the binding; failures arrive as the
                    // exception types caught below.
                    User user = UserLogin.BindLogin(username, password, openid, platform, UserLogin.LoginPlatform.web, type);

                    if (user != null)
                    {
                        // Cookies use the company name from the account because this form does not
                        // ask for one.
                        WriteLogonCookie(user.CompanyName, username);

                        ho_log["opid", true] = user.OpID;
                        ho_log["profileid", true] = user.CurrentProfileid;

                        if (user.IfExpire)
                        {
                            model["msg", true] = "您的账户已过期";
                            model["success", true] = false;
                        }
                        else
                        {
                            HashObject tokeninfo = UserLogin.GetTokenInfo(user.CurrentProfileid, user.OpID, UserLogin.LoginPlatform.web);
                            model["token", true] = tokeninfo.GetString("token");
                            model["sign", true] = tokeninfo.GetString("sign");
                            model["needvcode", true] = false;



                            //绑定成功，更新微信的TOKEN
                            WeixinBLL.UpdateAcesstoeknByOpenId(HashObject.CreateWith("openid", openid).With("openid", openid).With("openname", openname)
                            .With("accesstoken", accesstoken).With("expire", expire).With("refreshtoken", refreshtoken).With("logoimg", logoimg).With("platform", platform));

                            model["success", true] = true;
                        }
                        user.OpLog(OpType.OpTypes.登录, "从" + Request.UserHostAddress + "登录");
                    }
                    else
                    {
                        model["msg", true] = "未知错误";
                    }
                }
                catch (CompanyNotFoundException e)
                {
                    model["msg", true] = "公司名不正确";
                }
                catch (CompanyStoppedException e)
                {
                    model["msg", true] = "系统被停用";
                }
                catch (OperatorDisabledException e)
                {
                    model["msg", true] = "账号被停用";
                }
                catch (OperatorNotFoundException e)
                {
                    // logintype only changes the wording here; BindLogin always validates with the
                    // given AccountType.
                    if (logintype == "1")
                    {
                        model["msg", true] = "账号或密码不正确";
                    }
                    else
                    {
                        model["msg", true] = "操作员或密码不正确";
                    }
                }
                catch (NeedAccountTypeException e)
                {
                    model["msg", true] = "账户认证冲突，请选择账户类型！";
                    model["needaccounttype", true] = true;
                }
                catch (Exception e)
                {
                    model["msg", true] = e.Message;
                }
            }
            Session["needvcode"] = model["needvcode", true];

            ho_log["ErrMessage", true] = model.GetString("msg");
            ho_log["ErrStackTrace", true] = null;
            ho_log["Success", true] = model["success", true];
            DateTime t2 = DateTime.Now;
            ho_log["EndTime", true] = t2;
            ho_log["ElapsedMilliseconds", true] = (t2 - t1).TotalMilliseconds;
            log.Info(ho_log);

            if (Request.IsAjaxRequest())
            {
                return Json(model);
            }
            else
            {
                if (string.IsNullOrEmpty(handleurl))
                {
                    return Content("");
                }
                return View(model);
            }
        }

        #endregion

        /// <summary>
        /// 将字符串转换成字典
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private HashObject GetHashFromUrl(String url)
        {
            // Parses "key=value&key=value" text: "access_token=A&expires_in=3600" gives
            // access_token "A" and expires_in "3600", plus success true and the raw text as src. A
            // pair without "=" throws on arr[1] and the whole result becomes success false with
            // the message.
            try
            {
                HashObject hs = new HashObject();
                String[] keyValuePair = url.Split('&');
                foreach (String kv in keyValuePair)
                {
                    String[] arr = kv.Split('=');
                    if (arr.Length == 0)
                    {
                        continue;
                    }
                    hs[arr[0], true] = arr[1];
                }
                hs["success", true] = true;
                hs["src", true] = url;
                return hs;
            }
            catch (Exception ex)
            {
                return HashObject.CreateWith("success", false).With("msg", ex.Message).With("src", url);
            }
        }
        /// <summary>
        /// 将qq获取openId的方法返回值转换
        /// </summary>
        /// <param name="callbackJson"></param>
        /// <returns></returns>
        private HashObject GetCallbackHash(String callbackJson)
        {
            try
            {
                // Removes the "callback(" and ");" wrapper: "callback(
                // {\"client_id\":\"1\",\"openid\":\"X\"} );" leaves the JSON object that
                // ToDictionary reads.
                HashObject hs = callbackJson.Replace("callback(", "").Replace(");", "").ToDictionary(false);
                hs["success", true] = true;
                hs["src", true] = callbackJson;
                return hs;
            }
            catch (Exception ex)
            {
                return HashObject.CreateWith("success", false).With("msg", ex.Message).With("src", callbackJson);
            }
        }
        /// <summary>
        /// 将获取用户详情的返回值转换
        /// </summary>
        /// <param name="userString"></param>
        /// <returns></returns>
        private HashObject GetUserInfo(String userString)
        {
            try
            {
                // The success and src keys are added to whatever fields the user-info JSON holds;
                // parse errors give success false with the message and the raw text.
                HashObject hs = userString.ToDictionary(false);
                hs["success", true] = true;
                hs["src", true] = userString;
                return hs;
            }
            catch (Exception ex)
            {
                return HashObject.CreateWith("success", false).With("msg", ex.Message).With("src", userString);
            }
        }

        public ActionResult OpenConnect()
        {
            try
            {
                // All query string values go to AccountManager.OpenConnect; a result type "ok"
                // moves on to EnterProduct, any other result is shown in the view, and exceptions
                // show a view with type "error".
                HashObject ho = Request.QueryString.ToOriginHashObject();
                var rs = new InnerBLL.BLL.WeiXin.AccountManager().OpenConnect(ho);
                if (rs.GetString("type") == "ok")
                {
                    return Redirect("/account/enterproduct");
                }
                else
                {
                    return View(rs);
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("三方注册错误").Error("错误啊", ex);
                return View(HashObject.CreateWith("type", "error").With("msg", ex.Message));
            }
        }

        public ActionResult Upgrade()
        {
            return View();
        }
        private string StrToMD5(string str)
        {
            // Passes the text to Crypt.CreateSign with mode 6, a fixed string and UTF-8, and
            // returns that result unchanged.
            return Crypt.CreateSign(str, 6, "www.vendor.example", "utf-8");
        }
    }
}
