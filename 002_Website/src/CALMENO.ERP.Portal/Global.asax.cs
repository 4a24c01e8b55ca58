/*
 * Starts the MVC site: configures log4net, replaces the view engines with a Razor engine that
 * matches view files regardless of case, and maps the default controller/action/id route. The
 * static properties expose appSettings values and return null when a key is missing. The view
 * engine resolves each segment of a requested path against the real file system before Razor uses
 * it.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;

namespace CALMENO.ERP.Portal
{
    /// <summary>
    /// 站点启动：按 Web.config 配置日志，注册路由；站点地址等设置（appSettings）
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
            log4net.Config.XmlConfigurator.Configure();
            // Clearing first leaves only the case-insensitive engine, so the default engines no
            // longer look views up by exact case.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new CaseInsensitiveRazorViewEngine());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }

    /// <summary>
    /// 视图路径不区分大小写（地址中的控制器、动作名大小写不定，Linux 文件系统区分大小写）
    /// </summary>
    public class CaseInsensitiveRazorViewEngine : RazorViewEngine
    {
        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            // Razor probes candidate locations through FileExists, and any path that resolves to
            // an existing file, in any casing, counts as found.
            return Resolve(virtualPath) != null;
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            // When the master path is empty or not found, the given value passes through unchanged
            // and Razor handles it.
            return base.CreateView(controllerContext, Resolve(viewPath), Resolve(masterPath) ?? masterPath);
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return base.CreatePartialView(controllerContext, Resolve(partialPath));
        }

        /// <summary>
        /// 按实际文件名的大小写返回 ~/ 路径，文件不存在时为 null
        /// </summary>
        private static string Resolve(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath))
            {
                return null;
            }
            string dir = HostingEnvironment.ApplicationPhysicalPath;
            // For "~/Views/Home/Index.cshtml" the parts are Views, Home and Index.cshtml. If the
            // disk holds views/home/index.cshtml, the result is "~/views/home/index.cshtml".
            string[] parts = virtualPath.TrimStart('~', '/').Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                // Only the last part is matched among files; earlier parts are matched among
                // directories. If several names differ only by case, the first one listed wins.
                string found = (last ? Directory.GetFiles(dir) : Directory.GetDirectories(dir))
                    .FirstOrDefault(p => string.Equals(Path.GetFileName(p), parts[i], System.StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    return null;
                }
                parts[i] = Path.GetFileName(found);
                dir = found;
            }
            return "~/" + string.Join("/", parts);
        }
    }
}
