/*
 * Serves the public portal pages. Index renders the news set from Public.LoadNews, About redirects
 * to AboutUs, and the remaining actions render their own views, all with the base class's referral
 * tracking.
 */
using CALMENO.Framework;
using CALMENO.Framework.DAL;
using CALMENO.Public;
using System;
using System.Web;
using System.Web.Mvc;

namespace CALMENO.ERP.Portal.Controllers
{
    public class HomeController : BasePortalController
    {
        public ActionResult Index()
        {
            HashObject PageList = Public.LoadNews();
            return View(PageList);
        }

        public ActionResult New()
        {
            return View();
        }

        public ActionResult JoinUs()
        {
            return View();
        }

        public ActionResult About()
        {
            return RedirectToAction("aboutus");
        }

        public ActionResult AboutUs()
        {
            return View();
        }

        public ActionResult Service()
        {
            return View();
        }

        public ActionResult Contact()
        {
            return View();
        }

        public ActionResult Download()
        {
            return View();
        }

        public ActionResult GetAgentInfo()
        {
            // The reply is a JavaScript result whose body is the current agent info serialized as
            // JSON.
            return JavaScript(InnerBLL.BLL.Agent.AgentInfo.Current.ToHashObject().ToJsonString());
        }
	
	    public ActionResult Test()
	    {
	        // Opens a read-mode data accessor on the bas_account table of the erp source and
	        // returns its column list as JSON, allowed over GET.
	        DALBase dal = new DALBase("erp", "bas_account", DataAccess.Extend.DBrwType.Read, true);
	        return Json(dal.AllColumns, JsonRequestBehavior.AllowGet);
	    }
    }
}
