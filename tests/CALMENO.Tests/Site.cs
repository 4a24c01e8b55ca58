/*
 * Wraps an HttpClient aimed at the running site and gives tests blocking GET and form POST calls.
 * Cookies persist for each instance, and redirects are not followed, so tests read targets through
 * Location.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace CALMENO.Tests
{
    /// <summary>
    /// 访问已启动的网站（地址取环境变量 CALMENO_SITE_URL，默认 http://127.0.0.1:18080）；每个实例有自己的 Cookie
    /// </summary>
    internal class Site
    {
        public static readonly string Root = Environment.GetEnvironmentVariable("CALMENO_SITE_URL") ?? "http://127.0.0.1:18080";

        public readonly CookieContainer Cookies = new CookieContainer();

        private readonly HttpClient client;

        public Site()
        {
            // With auto-redirect off, 3xx responses stay visible to the tests; the timeout is 90
            // seconds.
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(90) };
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) CALMENO.Tests");
        }

        public HttpResponseMessage Get(string path, string referer = null)
        {
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, Root + path);
            if (referer != null)
            {
                req.Headers.Referrer = new Uri(referer);
            }
            // Blocks on the async send and returns the raw response.
            return client.SendAsync(req).Result;
        }

        public string Text(string path) => Get(path).Content.ReadAsStringAsync().Result;

        public HttpResponseMessage Post(string path, string form, bool ajax = false)
        {
            // A null form is sent as an empty body.
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, Root + path) { Content = new StringContent(form ?? "", Encoding.UTF8, "application/x-www-form-urlencoded") };
            if (ajax)
            {
                // Adds the header that ajax requests carry.
                req.Headers.Add("X-Requested-With", "XMLHttpRequest");
            }
            return client.SendAsync(req).Result;
        }

        public string PostText(string path, string form, bool ajax = false) => Post(path, form, ajax).Content.ReadAsStringAsync().Result;

        /// <summary>
        /// 跳转地址的路径与查询（去掉本站的协议和主机）
        /// </summary>
        public static string Location(HttpResponseMessage res) => res.Headers.Location == null ? null : res.Headers.Location.OriginalString.Replace(Root, "");

        /// <summary>
        /// Returns null when the container holds no cookie of that name for Root.
        /// </summary>
        public string Cookie(string name) => Cookies.GetCookies(new Uri(Root))[name]?.Value;
    }
}
