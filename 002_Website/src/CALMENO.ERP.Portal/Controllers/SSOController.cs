/*
 * Answers the single sign-on login post with a script that hands the outcome to
 * window.parent.authCallback: it writes the login cookie from the URL, then copies success, msg,
 * needvcode and needaccounttype from the form into JSON.
 */
using CALMENO.Public;
using System.Web.Mvc;
using System;
using CALMENO.Framework;

/*
 * 客户登录跳转页面，单点登录验证数据。
 * */

namespace CALMENO.ERP.Portal.Controllers
{
    public class SSOController : Controller
    {
        public ActionResult Login(string token, string sign)
        {
            UserLogin.WriteCookieFromUrl();

            HashObject htb = new HashObject();// 回调参数对象
            try
            {
                // bool.Parse throws when a field is missing or not true/false, and the exception
                // message is then returned as plain content.
                htb["success", true] = bool.Parse(Request.Form["success"]);
                htb["msg", true] = Request.Form["msg"];
                htb["needvcode", true] = bool.Parse(Request.Form["needvcode"]);
                htb["needaccounttype", true] = bool.Parse(Request.Form["needaccounttype"]);
                //"<" 写作 \u003c，消息中的标记不能结束脚本块
                return Content("<script>window.parent.authCallback(" + htb.ToJsonString().Replace("<", "\\u003c") + ");</script>");
            }
            catch (Exception ex)
            {
                return Content(ex.Message);
            }
        }
    }
}
