/*
 * Serves the product and marketing pages, most of which either render their view or redirect.
 * Several retired actions redirect to Index, which itself redirects to home/new, so those requests
 * pass through two redirects. A static table of eight demo accounts backs ToTry and Trial, which
 * sign the visitor in through UserLogin.ValidateLogin. The plugin actions read the file version of
 * installers under the site root and use it for the download name, update checks and version
 * queries.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALMENO.InnerBLL.BLL;
using CALMENO.Framework;
using CALMENO.ERP.Portal.Models;
using CALMENO.Public;
using System.Collections.Concurrent;
using System.Security.Principal;
using CALMENO.DataAccess;
using CALMENO.Framework.DAL;
using CALMENO.DataAccess.Extend;

namespace CALMENO.ERP.Portal.Controllers
{
    public class ProductController : BasePortalController
    {
        public ActionResult ValueAdd()
        {
            return View();
        }

        public ActionResult IndurstryCase()
        {
            return View();
        }
        public ActionResult Linkage()
        {
            return View();
        }
        public ActionResult Index()
        {
            return RedirectToAction("new", "home");
        }

        public ActionResult Customized()
        {
            return View();
        }
        public ActionResult CustomizedApply()
        {
            return View();
        }

        public ActionResult Lkerp()
        {
            return RedirectToAction("new", "home");
        }

        public ActionResult Characteristics()
        {
            return View();
        }
        public ActionResult DH()
        {
            return View();
        }

        public ActionResult B2C()
        {
            return RedirectToAction("new", "home");
        }
        public ActionResult OnlineTry()
        {
            return View();
        }
        public ActionResult PayScheme()
        {
            // Signed-in users get their profile's exclusive-service data as the model; anonymous
            // visitors get the view without a model.
            if (User.Current!=null)
            {
                var data = CALMENO.InnerBLL.BLL.Customer.CustomerManager.GetCustomerExclusiveService(User.Current.CurrentProfileid);
                return View(data);
            }
            return View();
        }
        public ActionResult ActivePage()
        {
            return View();
        }

        public ActionResult LkHelp()
        {
            return View();
        }

        /// <summary>
        /// Entries 0–3 are the free edition and 4–7 the commercial edition, in the same industry
        /// order, which ToTry's index arithmetic depends on.
        /// </summary>
        private static LogOnModel[] ACCOUNTS = new LogOnModel[] {new LogOnModel{ companyname="免费版.通用行业",username="mfcsty111",password="123456"},
                                    new LogOnModel{ companyname="免费版.服装行业",username="mfcsfz111",password="123456"},
                                    new LogOnModel{ companyname="免费版.食品行业",username="mfcssp111",password="123456"},
                                    new LogOnModel{ companyname="免费版.通讯3C",username="mfcstx111",password="123456"},
                                    new LogOnModel{ companyname="商业版.通用行业",username="sycsty111",password="123456"},
                                    new LogOnModel{ companyname="商业版.服装行业",username="sycsfz111",password="123456"},
                                    new LogOnModel{ companyname="商业版.食品行业",username="sycssp111",password="123456"},
                                    new LogOnModel{ companyname="商业版.通讯3C",username="sycstx111",password="123456"}};

        /// <summary>
        /// Version 3 selects from the first four entries and any other version from the last four:
        /// version 3, type 2 gives index 2; version 1, type 1 gives index 5. Only types 0–3 stay
        /// inside the array, and the lookup runs before the try block.
        /// </summary>
        public ActionResult ToTry(int version, int type)
        {
            int index = 0;
            if (version == 3)
                index = type;
            else
                index = 4 + type;
            var target = ACCOUNTS[index];
            try
            {
                UserLogin.ValidateLogin(target.username, target.password, UserLogin.LoginPlatform.PC);
            }
            catch (Exception ex)
            {
                // The failure JSON includes the exception message and stack trace in its detail
                // field.
                return Json(new { success=false, msg = "进入体验帐套失败，过一会儿再试吧", detail=ex.Message+ex.StackTrace }, JsonRequestBehavior.AllowGet);
            }
            var user= User.Current;
            return Json(new { success = true }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The id indexes the account table directly, and this overload of ValidateLogin also
        /// receives the company name.
        /// </summary>
        public ActionResult Trial(int id)
        {
            var target = ACCOUNTS[id];
            try
            {
                UserLogin.ValidateLogin(target.username, target.companyname ,target.password, UserLogin.LoginPlatform.PC);
            }
            catch (Exception e)
            {
                // On failure, a script alerts and sends the browser back to the referring page, or
                // to "/" if there is none; the URL is JavaScript-encoded to fit inside the
                // single-quoted string.
                return Content("<script>alert('登录失败了，请联系客服人员');location.href='" + HttpUtility.JavaScriptStringEncode(Request.UrlReferrer == null ? "/" : Request.UrlReferrer.ToString()) + "';</script>");
            }
            var user = User.Current;
            // After a successful login the visitor is sent to the account controller's product
            // entry action.
            return RedirectToAction("enterproduct", "account");
        }
        public ActionResult Lkcrm()
        {
            return RedirectToAction("index");

        }

        public ActionResult Lkoa()
        {
            return RedirectToAction("index");

        }

        public ActionResult Erp()
        {
            return RedirectToAction("index");

        }


        public ActionResult FZ()
        {
            return RedirectToAction("index");

        }


        public ActionResult TX()
        {
            return RedirectToAction("index");

        }


        public ActionResult SP()
        {
            return RedirectToAction("index");

        }


        public ActionResult TY()
        {
            return RedirectToAction("index");

        }


        public ActionResult WXDH()
        {
            return RedirectToAction("index");

        }


        public ActionResult Mobile()
        {
            return RedirectToAction("index");

        }


        public ActionResult Download()
        {
            return RedirectToAction("index");

        }

        public ActionResult Different()
        {
            return RedirectToAction("index");

        }

        /// <summary>
        /// 记录
        /// 开始日期
        /// 结束日期
        /// 下载百分比
        /// 访问url
        /// 备注
        /// 页面加载所用的时间，单位毫秒
        /// 页面加载，并且下载完图片和js,css等文件所耗时间，单位毫秒
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="percent"></param>
        /// <param name="url"></param>
        /// <param name="remark"></param>
        public ActionResult record(long startDate, long endDate, decimal percent
            , String url, String remark, long loadPageTime, long loadAllTime)
        {
            return Content("");
        }
        
        /// <summary>
        /// Builds a semicolon-separated summary of the request's browser capabilities from
        /// HttpContext.Current rather than the controller's own Request.
        /// </summary>
        public string getBrowseInfo()
        {
            System.Web.HttpBrowserCapabilities brvs = System.Web.HttpContext.Current.Request.Browser;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("浏览器名称和版本号：" + brvs.Type);
            sb.Append(";名称：" + brvs.Browser);
            sb.Append(";版本：" + brvs.Version);
            sb.Append(";操作平台：" + brvs.Platform);
            sb.Append(";是否支持框架：" + brvs.Frames.ToString());
            sb.Append(";是否支持表格：" + brvs.Tables.ToString());
            sb.Append(";是否支持cookies：" + brvs.Cookies.ToString());
                        
            return sb.ToString();
        }


        public ActionResult GetPlugin()
        {
            var info= System.Diagnostics.FileVersionInfo.GetVersionInfo(Server.MapPath("~/laikenplugin-setup.exe"));
            return File(Server.MapPath("~/laikenplugin-setup.exe"), "application/exe", $"laikenplugin-setup-{info.FileVersion.Trim()}.exe");
        }

        public ActionResult CheckPlugin(string version)
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Server.MapPath("~/laikenplugin-setup.exe"));
            // A missing version is treated as empty, which fails to parse and so counts as
            // outdated.
            version = version ?? "";
            Version client;
            var res = new { version = info.FileVersion.Trim(), hasnewversion = !Version.TryParse(version.Trim(), out client) || client < new Version(info.FileVersion.Trim()) };
            // The {0} slot receives the script body. The doubled braces in the interpolated string
            // below become the single braces of the JavaScript block, and they survive because
            // that text is a format argument rather than the format string.
            string str = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><script>{0}</script></head><body></body></html>";
            // When an update is found, the page asks the user to confirm and then navigates to
            // GetPlugin; otherwise an empty body is returned.
            if(res.hasnewversion)
                return Content(string.Format(str, $"if(confirm('打印管理器有更新[{res.version}]，更新内容请查阅帮助中心，是否下载？')){{location.href='//www.product-site.example/product/GetPlugin'}}"));
            return Content("");
        }

        /// <summary>
        /// Returns the same plugin installer version as JSON for script clients, allowing GET.
        /// </summary>
        public ActionResult GetPluginVersion()
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Server.MapPath("~/laikenplugin-setup.exe"));
            var res = new { version = info.FileVersion.Trim() };
            return Json(res,JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reports the version of a different installer, setup.exe, in the same JSON shape as
        /// GetPluginVersion.
        /// </summary>
        public ActionResult CheckClient() {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Server.MapPath("~/setup.exe"));
            var res = new { version = info.FileVersion.Trim() };
            return Json(res, JsonRequestBehavior.AllowGet);
        }
        
    }
}
