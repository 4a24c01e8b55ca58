/*
 * Error pages: NoAuth and Error404 redirect to Index, which passes the route's 'error' value to
 * the Error view as ViewData 'Exception'.
 */
using CALMENO.Framework;
using System;
using System.Web;
using System.Web.Mvc;

namespace CALMENO.ERP.Portal.Controllers
{
    public class ErrorController : BasePortalController
    {
        public ActionResult NoAuth()
        {
            return RedirectToAction("index");
        }

        public ActionResult Index()
        {
            ViewData["Exception"] = RouteData.Values["error"];
            return View("Error");
        }

        public ActionResult Error404()
        {
            return RedirectToAction("index");
        }
    }
}
