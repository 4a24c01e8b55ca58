using System.Configuration;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace CALMENO.ERP.Portal
{
    /// <summary>
    /// 站点启动：注册路由；站点地址等设置（appSettings）
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// 本站地址（协议与主机，不以 / 结尾）
        /// </summary>
        public static string urlprefix_s
        {
            get { return ConfigurationManager.AppSettings["urlprefix_s"]; }
        }

        /// <summary>
        /// ERP 产品的默认域名
        /// </summary>
        public static string ErpDomain
        {
            get { return ConfigurationManager.AppSettings["erp_domain"]; }
        }

        /// <summary>
        /// 一体化（CRM/OA）产品的默认域名
        /// </summary>
        public static string AllInOneDomain
        {
            get { return ConfigurationManager.AppSettings["allinone_domain"]; }
        }

        /// <summary>
        /// 订货商城的默认域名
        /// </summary>
        public static string Mall2bDomain
        {
            get { return ConfigurationManager.AppSettings["mall2b_domain"]; }
        }

        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
