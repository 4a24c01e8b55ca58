/*
 * Renders the mobile pages and handles the JSON form posts for agent applications, agent login
 * validation and promoter applications. The apply handlers compare the SMS code stored for the
 * submitted cell phone and expire it after a successful apply. AgentApply keeps the new apply id
 * in Session, so AgentExtendSave accepts extra details only for that application, and
 * AgentValidate consumes the picture code held in Session["piccode"]. Results from the business
 * layer are read as strings and parsed with bool.Parse.
 */
using CALMENO.Framework;
using CALMENO.InnerBLL;
using CALMENO.Public;
using log4net;
using System;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace CALMENO.ERP.Portal.Controllers
{
    public class MobileController : BasePortalController
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult New()
        {
            return View();
        }

        public ActionResult DH()
        {
            return View();
        }

        public ActionResult Linkage()
        {
            return View();
        }

        public ActionResult JoinUs()
        {
            return View();
        }

        public ActionResult About()
        {
            return View();
        }

        public ActionResult ActivePage()
        {
            return View();
        }

        public ActionResult OnlineTry()
        {
            return View();
        }

        public ActionResult Customized()
        {
            return View();
        }

        public ActionResult CustomizedApply()
        {
            return View();
        }

        public ActionResult LandingPage()
        {
            return View();
        }

        public ActionResult LandingPageForKa()
        {
            return View();
        }

        public ActionResult LandingPageForJoinus()
        {
            return View();
        }

        /// <summary>
        /// 落地页
        /// </summary>
        public ActionResult LandingPageForYS()
        {
            return View();
        }

        public ActionResult Register()
        {
            return View();
        }

        public ActionResult Success()
        {
            return View();
        }

        public ActionResult AgentApply()
        {
            // When an openid is given, an applicant already known to ValidateAgentApply is
            // redirected to the info page with its msg. The 'isExist' value must be "true" or
            // "false", because the empty default makes bool.Parse throw.
            string openid = Request.QueryString["openid"];
            if (!string.IsNullOrEmpty(openid))
            {
                HashObject vResult = InnerBLL.BLL.Agent.AgentManager.ValidateAgentApply(openid, "");
                if (bool.Parse(vResult.GetString("isExist", "")))
                {
                    return Redirect("/mobile/info?message=" + vResult.GetString("msg", ""));
                }
            }
            return View();
        }

        [HttpPost]
        public ActionResult AgentApply(FormCollection collection)
        {
            bool success = false;
            string msg = "";

            // Array positions used below: 0 openid, 1 weixin, 3 SMS code, 4 company, 5 contactor,
            // 6 qq, 7 cellphone. A missing or unparsable userid stays 0.
            string[] args = new string[] {
                    collection["openid"],
                    collection["weixin"],
                    collection["imgCode"],
                    collection["msgCode"],
                    collection["company"],
                    collection["contactor"],
                    collection["qq"],
                    collection["cellphone"]
                };
            long userid = 0;
            long applyid = 0;
            long.TryParse(collection["userid"], out userid);

            // The SMS code must be present and must equal the Agent code stored for the cellphone
            // in args[7]. Exceptions from this check or from AgentApply are not caught in this
            // method.
            if (string.IsNullOrEmpty(args[3]))
            {
                msg = "请输入短信验证码！";
            }
            else if (GlobalBLL.GetVCode(GlobalBLL.VCodeType.Agent, args[7]) != args[3])
            {
                msg = "短信验证码错误！";
            }
            else
            {
                // The client address comes from X-Forwarded-For, with REMOTE_ADDR as the fallback.
                string visitIp = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                HashObject applyInfo = new InnerBLL.BLL.Agent.AgentManager().AgentApply(args[0], args[1], args[4], args[5], args[6], args[7],
                    string.IsNullOrEmpty(visitIp) ? Request.ServerVariables["REMOTE_ADDR"] : visitIp, userid);
                success = bool.Parse(applyInfo.GetString("success", ""));
                // Only a successful apply expires the code, so a failed attempt can be retried
                // with the same code. The success path also stores applyid in Session for
                // AgentExtendSave.
                if (success)
                {
                    GlobalBLL.ExpireVCode(GlobalBLL.VCodeType.Agent, args[7]);
                    applyid = applyInfo.GetLong("applyid", 0);
                    Session["agentapplyid"] = applyid;
                }
                msg = applyInfo.GetString("msg", "");
            }

            return Json(new { success = success, msg = msg, applyid = applyid });
        }

        public ActionResult AgentExtendSave(FormCollection collection)
        {
            bool success = false;
            string msg = "";

            string company = collection["company"];
            string contactor = collection["contactor"];
            string qq = collection["qq"];
            long applyid = 0;
            // A missing or unparsable applyid stays 0 and is rejected. The session value is a
            // boxed long, so object.Equals matches only the same number saved by AgentApply in
            // this session, and a session without it yields null and a rejection.
            long.TryParse(collection["applyid"], out applyid);

            //只能补充本人（本次会话）刚提交的申请
            if (applyid <= 0 || !object.Equals(Session["agentapplyid"], applyid))
            {
                msg = "参数传递错误！";
            }
            else
            {
                HashObject extendInfo = new InnerBLL.BLL.Agent.AgentManager().AgentApplyExtendSave(applyid, company, contactor, qq);
                success = bool.Parse(extendInfo.GetString("success", ""));
                msg = extendInfo.GetString("msg", "");
            }

            return Json(new { success = success, msg = msg });
        }

        public ActionResult AgentValidate()
        {
            return View();
        }

        [HttpPost]
        public ActionResult AgentValidate(FormCollection collection)
        {
            bool success = false;
            string msg = "";

            string agent = collection["agent"];
            string username = collection["username"];
            string agentpwd = collection["agentpwd"];
            string imgCode = collection["imgCode"];
            string openid = collection["openid"];
            string weixin = collection["weixin"];

            // The checks run in this order and msg holds only the first failure: agent, username,
            // password, picture code presence, picture code match, then openid.
            if (string.IsNullOrEmpty(agent))
            {
                msg = "代理商登录名不能为空！";
            }
            else if (string.IsNullOrEmpty(username))
            {
                msg = "用户名不能为空！";
            }
            else if (string.IsNullOrEmpty(agentpwd))
            {
                msg = "登录密码不能为空！";
            }
            else if (string.IsNullOrEmpty(collection["imgCode"]))
            {
                msg = "图片验证码不能为空！";
            }
            else if (!object.Equals(Session["piccode"], collection["imgCode"]))
                msg = "图片验证码错误！";
            else if (string.IsNullOrEmpty(openid))
            {
                msg = "非法请求！";
            }
            else
            {
                //图片验证码只能用一次
                Session.Remove("piccode");
                // Because the picture code was removed just above, it is spent whether or not the
                // credentials pass.
                HashObject appInfo = null;
                // Any exception's message becomes msg. If ChangeUserGroup throws after success was
                // set, success stays true and msg holds that message instead of a redirect URL.
                try
                {
                    appInfo = new InnerBLL.BLL.Agent.AgentManager().AgentValidate(agent, username, agentpwd, openid, weixin);
                    success = bool.Parse(appInfo.GetString("success", ""));
                    msg = appInfo.GetString("msg", "");
                    LogManager.GetLogger("【登录验证日志】：").Info(string.Format("执行结果{0},返回消息{1},【openid：{2}】", success, msg, collection["openid"]));

                    if (success)
                    {
                        if (!string.IsNullOrEmpty(openid))
                        {
                            LogManager.GetLogger("【登录验证日志】：").Info(string.Format("开始调用分组"));
                            CALMENO.Public.Weixin.WxUtil.ChangeUserGroup(openid, InnerBLL.Tools.LoadInnerCfg("weixin_key"), CALMENO.Public.Weixin.WxUtil.WeixinMpType.ApplyAgent);
                            LogManager.GetLogger("【登录验证日志】：").Info(string.Format("调用分组结束"));
                        }

                        // On success, msg is replaced by the agent_redirect_url setting with
                        // openid, code, weixin and usertype appended. usertype is "agent" when the
                        // result's su is 1 and empty otherwise, so su 1 ends the URL with
                        // "&usertype=agent".
                        msg = string.Format("{0}?openid={1}&code={2}&weixin={3}&usertype={4}",
                        ConfigurationManager.AppSettings["agent_redirect_url"],
                        openid, appInfo.GetString("code", ""), weixin,
                        appInfo.GetInt("su") == 1 ? "agent" : "");
                    }
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                }
            }

            return Json(new { success = success, msg = msg });
        }

        public ActionResult Info()
        {
            return View();
        }

        #region 合作伙伴

        public ActionResult PartnerInfo()
        {
            return View();
        }

        public ActionResult PromoterApply()
        {
            return View();
        }

        [HttpPost]
        public ActionResult PromoterApply(FormCollection collection)
        {
            bool success = false;
            string msg = "";
            // Array positions used: 0 openid, 1 weixin, 3 SMS code, 4 real name, 5 cellphone.
            string[] args = new string[] {
                    collection["openid"],
                    collection["weixin"],
                    collection["imgCode"],
                    collection["msgCode"],
                    collection["userrealname"],
                    collection["cellphone"]
                };
            long userid = 0;
            long.TryParse(collection["userid"], out userid);

            if (string.IsNullOrEmpty(args[3]))
            {
                msg = "请输入短信验证码！";
            }
            else try
            {
                // Unlike AgentApply, the code lookup and the apply call run inside try, so their
                // exceptions come back to the client as msg.
                if (GlobalBLL.GetVCode(GlobalBLL.VCodeType.Promoter, args[5]) != args[3])
                {
                    msg = "短信验证码错误！";
                }
                else
                {
                    HashObject applyInfo = new InnerBLL.BLL.Agent.AgentManager().PromoterApply(args[0], args[1], args[4], args[5], userid);
                    success = bool.Parse(applyInfo.GetString("success", ""));
                    // The Promoter code for the cellphone is expired only after a successful
                    // apply, and no apply id is kept in Session.
                    if (success)
                    {
                        GlobalBLL.ExpireVCode(GlobalBLL.VCodeType.Promoter, args[5]);
                    }
                    msg = applyInfo.GetString("msg", "");
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return Json(new { success = success, msg = msg });
        }

        #endregion
    }
}
