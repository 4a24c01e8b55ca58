/*
 * Reads and writes cookies for the current ASP.NET request. Values are URL-encoded on write and
 * decoded on read, and each written cookie is also placed in the request collection.
 */
using System;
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

        /// <summary>
        /// 写 Cookie（值按 URL 编码；domain 为空时为当前域名）
        /// </summary>
        public static void WriteCookie(string name, string value, DateTime expires, string domain)
        {
            HttpCookie cookie = new HttpCookie(name, HttpUtility.UrlEncode(value ?? "")) { Expires = expires, Path = "/" };
            if (!string.IsNullOrEmpty(domain))
            {
                cookie.Domain = domain;
            }
            HttpContext.Current.Response.Cookies.Set(cookie);
            // Setting it on the request as well lets GetCookieValue return the new value later in
            // the same request.
            HttpContext.Current.Request.Cookies.Set(cookie);
        }
    }
}
