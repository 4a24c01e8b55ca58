using System.Web;

namespace CALMENO.Public
{
    /// <summary>
    /// 当前请求的 Cookie
    /// </summary>
    public static class CookieHelper
    {
        /// <summary>
        /// Cookie 值，不在请求中或没有时为空串
        /// </summary>
        public static string GetCookieValue(string name)
        {
            HttpCookie cookie = HttpContext.Current == null ? null : HttpContext.Current.Request.Cookies[name];
            return cookie == null ? "" : HttpUtility.UrlDecode(cookie.Value ?? "");
        }
    }
}
