/*
 * An MVC authorization filter for controllers or actions that sends the request to /account/logon
 * when User.Current is null, and otherwise lets it through.
 */
using CALMENO.Framework;
using System;

namespace CALMENO.ERP.Portal.Controllers
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class AuthorizationAttribute : System.Web.Mvc.FilterAttribute, System.Web.Mvc.IAuthorizationFilter
    {
        #region IAuthorizationFilter 成员

        public void OnAuthorization(System.Web.Mvc.AuthorizationContext filterContext)
        {
            if (User.Current == null)
            {
                // Setting Result stops MVC before the action runs; the path is a fixed
                // root-relative redirect.
                filterContext.Result = new System.Web.Mvc.RedirectResult("/account/logon");
                return;
            }
        }

        #endregion
    }
}
