/*
 * Before every action of the derived portal controllers, stores tracking query values in
 * long-lived cookies: agentid, salerid, sourceflag, customerid and promoteCode. For each browser
 * it records the referring host, search words and utm_term keywords once, and it writes a
 * visit-log row for outside referrers. getParam reads single values from the referrer's query, and
 * User exposes the framework's current operator in place of the MVC principal.
 */
using CALMENO.Framework;
using CALMENO.Public;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALMENO.ERP.Portal.Controllers
{
    public class BasePortalController : Controller
    {
        /// <summary>
        /// 当前登录的操作员（未登录为 null）
        /// </summary>
        public new User User
        {
            get { return CALMENO.Framework.User.Current; }
        }

        #region 读取上网地址URL参数
        /// <summary>
        /// Returns the value of the first parameter whose name matches strName, ignoring case, or
        /// "" when there is no '?', no match or no '='. Only the text between the first and second
        /// '=' is returned: "?wd=abc&amp;ie=utf-8" with "WD" gives "abc", and "?a=b=c" with "a"
        /// gives "b".
        /// </summary>
        private string getParam(string strHref, string strName)
        {
            int index = strHref.IndexOf("?");
            if (index < 0) return "";
            string p = strHref.Substring(index + 1);
            foreach (string each in p.Split(new char[] { '&' }))
            {
                string[] vv = each.Split(new char[] { '=' });
                if (vv[0].ToLower() == strName.ToLower()) return vv.Length > 1 ? vv[1] : "";
            }
            return "";
        }
        #endregion

        #region AgentId的处理
        /// <summary>
        /// All cookie writes happen first, so they take effect even for requests with no referrer,
        /// and base.OnActionExecuting is called last in every case.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            Uri urlRefUri = filterContext.RequestContext.HttpContext.Request.UrlReferrer;

            if (string.IsNullOrEmpty(CookieHelper.GetCookieValue("cookieId")))
            {
                CookieHelper.WriteCookie("cookieId", "官网" + System.Guid.NewGuid().ToString(), DateTime.Now.AddYears(10), "");
            }
            string free = CookieHelper.GetCookieValue("for_free");
            // This only extends an existing 'free' flag, in any letter case, to expire three days
            // from now; the method never creates the flag.
            if (!string.IsNullOrEmpty(free) && free.ToLower() == "free")
            {
                CookieHelper.WriteCookie("for_free", "free", DateTime.Now.AddDays(3), "");
            }
            string param_agentid = Request["agentid"];
            if (!string.IsNullOrEmpty(param_agentid))
            {
                CookieHelper.WriteCookie("agentid", param_agentid, DateTime.Now.AddYears(2), "");
            }
            string param_salerid = Request["salerid"];
            if (!string.IsNullOrEmpty(param_salerid))
            {
                CookieHelper.WriteCookie("salerid", param_salerid, DateTime.Now.AddYears(2), "");
            }
            string param_sourceflag = Request["sourceflag"];
            if (!string.IsNullOrEmpty(param_sourceflag))
            {
                CookieHelper.WriteCookie("sourceflag", param_sourceflag, DateTime.Now.AddYears(2), "");
            }
            
            string param_customerid = Request["customerid"];
            // The value is stored only when it parses to a positive long, so "abc", "0" or "-5"
            // leave the fromcustomer cookie unchanged.
            if (!string.IsNullOrEmpty(param_customerid))
            {
                long cvalue = 0;
                long.TryParse(param_customerid, out cvalue);
                if (cvalue > 0)
                {
                    CookieHelper.WriteCookie("fromcustomer", param_customerid, DateTime.Now.AddYears(2), "");
                }
            }
            // promotecode
            string promotecode = Request["promoteCode"];
            if (!string.IsNullOrEmpty(promotecode))
            {
                CookieHelper.WriteCookie("promoteCode", promotecode, DateTime.Now.AddYears(2), "");
            }

            if (urlRefUri != null)
            {
                // For the log row, the client address comes from the X-Forwarded-For header, with
                // REMOTE_ADDR as the fallback when it is empty.
                string visitIp = filterContext.RequestContext.HttpContext.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]; ;
                string requestUrl = filterContext.RequestContext.HttpContext.Request.Url.ToString();
                string agent = Request.Browser.Type + " " + Request.Browser.Browser + " " + Request.Browser.Version + " " + Request.Browser.Platform;
                string keywords = "";
                string searchwords = "";
                string urlRef = urlRefUri.Host;//获取跳转到本地址页URL地址
                string query = Server.UrlDecode(urlRefUri.Query);

                //记录来源信息
                if (string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost")))
                {
                    // The source is recorded only while fromhost is empty, so the first referral
                    // keeps its cookies for two years. On later visits searchwords stays "", and
                    // the visit log receives that empty value.
                    if (urlRef == "www.baidu.com")
                    {
                        searchwords = getParam(query, "wd");
                        if (string.IsNullOrEmpty(searchwords)) searchwords = getParam(query, "word");
                    }
                    else if (urlRef == "www.so.com")
                    {
                        searchwords = getParam(query, "q");
                    }
                    else if (urlRef == "www.sogou.com")
                    {
                        searchwords = getParam(query, "query");
                    }
                    // A qz_gdt parameter on this request takes precedence over the referrer and
                    // records the fixed qq URL with host 'qq'.
                    if (!string.IsNullOrEmpty(Request["qz_gdt"]))
                    {
                        CookieHelper.WriteCookie("fromurl", Server.UrlDecode("http://www.qq.com"), DateTime.Now.AddYears(2), "");
                        CookieHelper.WriteCookie("fromhost", "qq", DateTime.Now.AddYears(2), "");
                    }
                    else
                    {
                        CookieHelper.WriteCookie("fromurl", Server.UrlDecode(urlRefUri.AbsoluteUri), DateTime.Now.AddYears(2), "");
                        CookieHelper.WriteCookie("fromhost", urlRef, DateTime.Now.AddYears(2), "");
                    }
                    
                    CookieHelper.WriteCookie("fromhost_searchwords", searchwords, DateTime.Now.AddYears(2), "");
                    keywords = getParam(query, "utm_term");
                    CookieHelper.WriteCookie("fromhost_keywords", keywords, DateTime.Now.AddYears(2), "");
                }

                // Referrers whose host contains either listed domain are left out of the visit
                // log, though the source cookies above may still have been set for them.
                if (!urlRef.Contains("vendor-site.example") && !urlRef.Contains("vendor-short.example"))
                {
                    Public.AddVisiteLog(string.IsNullOrEmpty(visitIp) ? Request.ServerVariables["REMOTE_ADDR"] : visitIp,
                        Server.UrlDecode(urlRefUri.AbsoluteUri), searchwords, requestUrl, agent);
                }
            }
            base.OnActionExecuting(filterContext);
        }
        #endregion
    }
}
