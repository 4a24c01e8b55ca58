/*
 * Drives the running website over HTTP through a Site client that keeps cookies between requests.
 * Each test then checks status codes, redirect targets, page text, cookies and database rows read
 * through Db.Core. Db.Unique markers tag requests so that rows written by this run can be told
 * apart from older data. The tests cover marketing pages, visitor source tracking, agent info,
 * news lists and articles, print template search and download counting, and plugin version checks.
 */
using System.Linq;
using System.Net;
using CALMENO.Public;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 宣传页面、访客来源、经销商、资讯、打印模板、插件与客户端下载（经 HTTP 访问网站）
    /// </summary>
    public class WebsiteTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own Site and
        /// empty cookie jar.
        /// </summary>
        private readonly Site site = new Site();

        [Fact]
        public void MarketingPagesAndRedirects()
        {
            // Each page must answer 200 and contain a closing html tag; the page path goes into
            // the failure message so the failing page is named.
            foreach (var page in new[] { "/", "/home/new", "/home/aboutus", "/mobile/index", "/mobile/landingpage", "/product/valueadd", "/product/payscheme", "/product/onlinetry", "/lottery/index", "/lottery/mobileindex", "/error/index" })
            {
                var res = site.Get(page);
                Assert.True(res.StatusCode == HttpStatusCode.OK, page + " " + res.StatusCode);
                Assert.Contains("</html>", res.Content.ReadAsStringAsync().Result);
            }
            // Location is read from the response itself, so these checks rely on Site not
            // following redirects.
            Assert.Equal("/home/new", site.Get("/product/index").Headers.Location.OriginalString);
            Assert.Equal("/home/aboutus", site.Get("/home/about").Headers.Location.OriginalString);
            Assert.Equal("/error", site.Get("/error/error404").Headers.Location.OriginalString);
            Assert.Equal("/product", site.Get("/product/lkcrm").Headers.Location.OriginalString);
        }

        [Fact]
        public void VisitorSourceCookiesAndLog()
        {
            // The unique marker at the end of the query string lets the visitor row be found by a
            // LIKE suffix match on visitPage.
            string marker = Db.Unique("v");
            // The second argument acts as the referring page: its host ends up in fromhost, and
            // the keywords column checked below must come from its wd parameter, not utm_term.
            site.Get("/home/new?agentid=1&sourceflag=12&customerid=55&promoteCode=55_2&m=" + marker, "https://www.baidu.com/s?wd=%E8%BF%9B%E9%94%80%E5%AD%98&utm_term=erp");
            Assert.Equal("12", site.Cookie("sourceflag"));
            Assert.Equal("55_2", site.Cookie("promoteCode"));
            Assert.Equal("www.baidu.com", site.Cookie("fromhost"));
            Assert.StartsWith("%e5%ae%98%e7%bd%91", site.Cookie("cookieId"));
            HashObject visit = Db.Core.GetData("SELECT * FROM global_visitor WHERE visitPage LIKE CONCAT('%', @m)", HashObject.CreateWith("m", marker));
            Assert.Equal("进销存", visit.GetString("keywords"));

            //已有来源不再覆盖；本站跳转不记日志；没有来源页不记日志
            site.Get("/home/new?m=" + marker + "x", "https://www.so.com/s?q=abc");
            Assert.Equal("www.baidu.com", site.Cookie("fromhost"));
            site.Get("/home/new?m=" + marker + "y");
            Assert.Null(Db.Core.GetData("SELECT id FROM global_visitor WHERE visitPage LIKE CONCAT('%', @m)", HashObject.CreateWith("m", marker + "y")));
            // A fresh Site has no source cookies, so tracking runs again; a utm_term with no value
            // must still give a normal page.
            Site fresh = new Site();
            Assert.Equal(HttpStatusCode.OK, fresh.Get("/home/new", "https://www.baidu.com/s?wd=erp&utm_term").StatusCode);
            // A customerid that is not numeric must leave the fromcustomer cookie unset.
            fresh.Get("/home/new?customerid=abc");
            Assert.Null(fresh.Cookie("fromcustomer"));
        }

        [Fact]
        public void AgentOfDomainAndAccountColumns()
        {
            // Exact string comparison, so key order, casing and spacing of the JSON all matter.
            Assert.Equal("{\"agentid\":1,\"islaiken\":false}", site.Text("/home/getagentinfo"));
            Assert.Contains("\"accountname\"", site.Text("/home/test"));
        }

        [Fact]
        public void NewsListsArticlesAndDownloadLog()
        {
            string list = site.Text("/news/news");
            Assert.Contains("门店管理功能上线", list);
            Assert.DoesNotContain("合作伙伴", list);
            Assert.Contains("云进销存发布新版本", site.Text("/news/news/2-0"));
            // A page index past the last page renders no article links.
            Assert.DoesNotContain("/news/newscontent/2-", site.Text("/news/news/2-9"));

            string article = site.Text("/news/newscontent/2-2");
            Assert.Contains("新版本支持移动开单与扫码", article);
            // The exact expected markup pins down both the neighbouring article and its title
            // text.
            Assert.Contains("下一篇：<a href=\"/news/newscontent/2-4\">门店管理功能上线", article);
            Assert.Contains("服务商：默认经销商 电话 400-000-0000", site.Text("/news/newscontent/2-2?type=1&userid=1"));
            // An unknown article id renders without the article heading.
            Assert.DoesNotContain("<article>\r\n    <h1>云", site.Text("/news/newscontent/0-999"));
            //没有关键字的文章：相关文章取同类文章
            Assert.Contains("<li><a href=\"/news/newscontent/3-5\">合作伙伴</a></li>", site.Text("/news/newscontent/3-5"));

            string ip = "127.0.0.1", info = Db.Unique("client");
            // Posting twice with the same client info from the loopback address must leave a row
            // whose count is 2, so repeated downloads add to one counter.
            Assert.Contains("\"success\":true", site.PostText("/news/savedownlog", "userid=3&clientinfo=" + info));
            site.PostText("/news/savedownlog", "userid=3&clientinfo=" + info);
            Assert.Equal(2, Db.Core.GetData("SELECT count FROM global_appdownlog WHERE clientinfo = @c AND ipaddress = @ip", HashObject.CreateWith("c", info).With("ip", ip)).GetInt("count"));
        }

        [Fact]
        public void PrintTemplatesListSearchAndDownload()
        {
            string all = site.Text("/printtemplate/index");
            Assert.Contains("销售出库单（A4）", all);
            Assert.Contains("采购入库单", all);
            // The key parameter is a URL-encoded search term that drops templates whose names do
            // not match; pnode filters by node instead.
            string search = site.Text("/printtemplate/index?key=%E9%94%80%E5%94%AE");
            Assert.DoesNotContain("采购入库单", search);
            Assert.DoesNotContain("销售出库单（A4）", site.Text("/printtemplate/index?pnode=02"));

            // The count is read before downloading, so the check is +1 and does not depend on
            // earlier runs.
            int before = Db.Core.GetData("SELECT down_count FROM global_print_template WHERE id = 5", null).GetInt("down_count");
            var down = site.Get("/printtemplate/down/5");
            Assert.Equal(HttpStatusCode.Found, down.StatusCode);
            Assert.StartsWith("/Templates/sale-dot.prt?fn=", down.Headers.Location.OriginalString);
            Assert.Equal(before + 1, Db.Core.GetData("SELECT down_count FROM global_print_template WHERE id = 5", null).GetInt("down_count"));
            // An unknown template id gives a page containing error text, not a redirect.
            Assert.Contains("发送异常", site.Text("/printtemplate/down/999"));
        }

        [Fact]
        public void PluginAndClientVersionsAndBrowserInfo()
        {
            Assert.Equal("{\"version\":\"3.2.1.0\"}", site.Text("/product/getpluginversion"));
            Assert.Equal("{\"version\":\"3.2.1.0\"}", site.Text("/product/checkclient"));
            Assert.Contains("打印管理器有更新[3.2.1.0]", site.Text("/product/checkplugin?version=3.1.0.0"));
            Assert.Equal("", site.Text("/product/checkplugin?version=3.2.1.0"));
            Assert.Equal("", site.Text("/product/checkplugin?version=3.10.0.0"));
            var plugin = site.Get("/product/getplugin");
            // The Content-Disposition file name can be quoted, so quotes are trimmed before
            // comparing.
            Assert.Equal("laikenplugin-setup-3.2.1.0.exe", plugin.Content.Headers.ContentDisposition.FileName.Trim('"'));
            // More than 1000 bytes shows that a real installer was served, not an empty body.
            Assert.True(plugin.Content.ReadAsByteArrayAsync().Result.Length > 1000);
            Assert.Equal(HttpStatusCode.OK, site.Get("/product/record?startDate=1&endDate=2&percent=0.5&url=x&remark=y&loadPageTime=3&loadAllTime=4").StatusCode);
            Assert.StartsWith("浏览器名称和版本号：", site.Text("/product/getbrowseinfo"));
        }
    }
}
