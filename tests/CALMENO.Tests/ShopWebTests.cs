/*
 * Drives the running website over HTTP through the Site client, whose cookie container keeps a
 * logon alive across requests. Helpers register and log on a customer, submit orders through the
 * site and read order rows back from the database. The signing helpers rebuild the payment
 * gateways' signatures so that the tests can post notifications that are either accepted or
 * rejected. Most tests log on first and then move one order through submission, payment and
 * execution, checking redirects, page text and database state at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using CALMENO.Public;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 购买方案、选购与下单、客户中心、支付与订单执行、抽奖（经 HTTP）
    /// </summary>
    public class ShopWebTests
    {
        /// <summary>
        /// There is one client per test instance, so the logon made by LoggedOnCustomer stays in
        /// its cookies for later calls on site.
        /// </summary>
        private readonly Site site = new Site();

        /// <summary>
        /// 注册并登录一个新客户（管理员），返回公司 ID
        /// </summary>
        private long LoggedOnCustomer(out string mobile)
        {
            mobile = CustomerJobsTests.NewMobile();
            long cid = new CALMENO.InnerBLL.BLL.Customer.CustomerManager().PublicCustomerRegister(HashObject.CreateWith("cellphone", mobile).With("password", "pw1")).GetLong("companyid");
            // Logs on through the ajax form with the registered mobile and password, so later
            // calls on site run as that company's administrator.
            Assert.Contains("\"success\":true", site.PostText("/account/auth", "username=" + mobile + "&password=pw1&type=授权手机号", true));
            return cid;
        }

        private long SubmitOnSite(long cid, int type, params long[] priceids)
        {
            // Builds the JSON list, which is then escaped for the form body; for example, 102 and
            // 601 become [{"priceid":102,"qty":1},{"priceid":601,"qty":1}].
            string list = "[" + string.Join(",", priceids.Select(p => "{\"priceid\":" + p + ",\"qty\":1}")) + "]";
            Db.NewOrderSecond();
            HashObject ret = site.PostText("/service/submitorder", "companyid=" + cid + "&type=" + type + "&list=" + Uri.EscapeDataString(list)).ToDictionary();
            // Passes the site's message to the assertion so that a refused order reports its
            // reason.
            Assert.True(ret.GetValue("success", false), ret.GetString("message"));
            // On success, the message holds the order id after an '=' sign, and that id is parsed
            // out.
            return long.Parse(ret.GetString("message").Split('=')[1]);
        }

        private static HashObject Order(long orderid) => Db.Core.GetData("SELECT * FROM global_companyorder WHERE orderid = @o", HashObject.CreateWith("o", orderid));

        private static string Root()
        {
            // Starts at the test binary folder and walks up parent folders until one contains
            // 002_Website, so the tests can build file paths from that root.
            var dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(dir.FullName, "002_Website")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        private static string Md5(string s) => CALMENO.Public.Crypt.MD5Hex(s, Encoding.UTF8);

        /// <summary>
        /// Builds the string the gateways sign. It drops sign, and also sign_type unless
        /// withSignType is set, orders the rest by key ordinally and joins unescaped key=value
        /// pairs; for example, {total_fee 1, out_trade_no 7} gives
        /// "out_trade_no=7&amp;total_fee=1".
        /// </summary>
        private static string SortedJoin(IDictionary<string, string> p, bool withSignType = false) => string.Join("&", p.Where(x => x.Key != "sign" && (withSignType || x.Key != "sign_type")).OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));

        /// <summary>
        /// Encodes the request itself: values are URL-escaped and the pairs keep the dictionary's
        /// order.
        /// </summary>
        private static string Query(IDictionary<string, string> p) => string.Join("&", p.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value)));

        [Fact]
        public void PaySchemeAndFreeService()
        {
            // Anonymous visitors see no exclusive service contact on the scheme page. After logon,
            // the page names one and the free-service page shows a cellphone span.
            Assert.DoesNotContain("您的专属客服", site.Text("/product/payscheme"));
            Assert.Contains("专属客服", site.Text("/service/applyfree"));
            LoggedOnCustomer(out _);
            Assert.Contains("您的专属客服：销售", site.Text("/product/payscheme"));
            Assert.Contains("<span class=\"cellphone\">1370000000", site.Text("/service/applyfree"));
        }

        [Fact]
        public void ChooseAndOrderProducts()
        {
            // Company lookup rejects a missing parameter, a malformed number and an unknown one.
            // The seeded admin mobile redirects to the scheme page for company 1.
            Assert.Contains("参数丢失", site.Text("/buy/companysure"));
            Assert.Contains("请填写正确的手机号码", site.PostText("/buy/companysure", "telephone=12&buyType=0"));
            Assert.Contains("没有找到相关信息", site.PostText("/buy/companysure", "telephone=13000000000&buyType=0"));
            Assert.Equal("/product/payscheme?companyid=1", Site.Location(site.Post("/buy/companysure", "telephone=" + SeedAdminMobile() + "&buyType=0")));
            // A value-added purchase without a company redirects to company selection; with
            // companyid=1, the page lists the SMS package.
            Assert.Equal("/buy/CompanySure?type=1", Site.Location(site.Get("/service/buyvalueadd")));
            Assert.Contains("短信包", site.Text("/service/buyvalueadd?companyid=1"));
            //购买方案页列出的基础产品及其价格
            HashObject erp = site.PostText("/service/loadbuyproduct", "").ToDictionary().GetValue<HashObjectList>("list", null)[0];
            Assert.Equal("ERP进销存", erp.GetString("type_name"));
            // Takes the second scale (5 users) of the first ERP product and that scale's first
            // period; the same price costs 3000 further down.
            long fiveUsersOneYear = erp.GetValue<HashObjectList>("productList", null)[0].GetValue<HashObjectList>("scaleList", null)[1].GetValue<HashObjectList>("periodList", null)[0].GetLong("priceid");
            Assert.Equal("/product/payscheme", Site.Location(site.Get("/service/buy")));
            Assert.Equal(0xFF, site.Get("/service/showimg/1").Content.ReadAsByteArrayAsync().Result[0]);
            // Product 2 has no stored image, so the site serves the portal logo file instead, and
            // its bytes must match that file exactly.
            Assert.Equal(System.IO.File.ReadAllBytes(System.IO.Path.Combine(Root(), "002_Website/src/CALMENO.ERP.Portal/Images/LOGO.jpg")), site.Get("/service/showimg/2").Content.ReadAsByteArrayAsync().Result);

            //未登录按公司下单，记在管理员名下；参数缺失
            long orderid = SubmitOnSite(1, 1, 601);
            // An order placed for company 1 without logon is recorded with an operator name
            // starting with 未登录购买. A companyid of 0 counts as a missing parameter, and an empty
            // list is a parameter error.
            Assert.StartsWith("未登录购买", Order(orderid).GetString("opname"));
            Assert.Contains("参数丢失", site.PostText("/service/submitorder", "companyid=0&type=0&list=[]"));
            Assert.Contains("参数传递错误", site.PostText("/service/submitorder", "companyid=1&type=0&list=[]"));

            long cid = LoggedOnCustomer(out _);
            Assert.Contains("短信包", site.Text("/service/buyvalueadd"));
            long newbuy = SubmitOnSite(cid, 0, fiveUsersOneYear);
            Assert.Equal(3000m, Order(newbuy).GetDecimal("customermoney"));
            // Once the first order is executed, the customer is paying, so a second new buy
            // through the site is refused.
            Assert.Contains("您已经是正式客户", "" + RefusedSecondBuy(cid));
        }

        private string RefusedSecondBuy(long cid)
        {
            // Executes the company's order directly through OrderManager, so the next new-buy
            // request, for price 103, meets a paying customer.
            new CALMENO.InnerBLL.BLL.Order.OrderManager().ExecuteOrder(Db.Core.GetData("SELECT orderid FROM global_companyorder WHERE companyid = @c", HashObject.CreateWith("c", cid)).GetLong("orderid"));
            return site.PostText("/service/submitorder", "companyid=" + cid + "&type=0&list=" + Uri.EscapeDataString("[{\"priceid\":103,\"qty\":1}]"));
        }

        private static string SeedAdminMobile()
        {
            // Gives operator 1 a known mobile so that /buy/companysure can find company 1 by
            // phone.
            Db.Erp.ExecuteNonQuery("UPDATE cfg_op SET mobile = '13000000001' WHERE opid = 1", null);
            return "13000000001";
        }

        [Fact]
        public void CustomerCentreAndCancel()
        {
            // The customer centre needs a logon; anonymous requests redirect to the logon page.
            Assert.Equal("/account/logon", Site.Location(site.Get("/service/usercenter")));
            long cid = LoggedOnCustomer(out string mobile);
            Assert.Contains("试用客户", site.Text("/service/usercenter"));
            long orderid = SubmitOnSite(cid, 0, 102);
            Assert.Contains(orderid.ToString(), site.Text("/service/ordercenter"));
            Assert.Contains("<span class=\"money\">3000.00</span>", site.Text("/service/orderdetail/" + orderid));
            Assert.Contains("参数传递错误", site.Text("/service/orderdetail/0"));
            Assert.Contains("进销存标准版", site.Text("/buy/orderdetail?orderid=" + orderid));

            // Cancelling sets status 9, and an unknown id answers false.
            Assert.Equal("{\"success\":true}", site.PostText("/order/cancle", "orderid=" + orderid));
            Assert.Equal(9, Order(orderid).GetInt("status"));
            Assert.Equal("{\"success\":false}", site.PostText("/order/cancle", "orderid=-1"));
            //别家公司的订单
            long others = OrderJobsTests.Submit(new CALMENO.InnerBLL.BLL.Customer.CustomerManager().PublicCustomerRegister(HashObject.CreateWith("cellphone", CustomerJobsTests.NewMobile()).With("password", "p")).GetLong("companyid"), CALMENO.InnerBLL.Enum.OrderType.BuyBase, 102);
            // Another company's order is hidden on both detail pages and cannot be cancelled, so
            // it stays at status 1.
            Assert.Contains("没有找到该订单", site.Text("/service/orderdetail/" + others));
            Assert.DoesNotContain("进销存标准版", site.Text("/buy/orderdetail?orderid=" + others));
            Assert.Equal("{\"success\":false}", site.PostText("/order/cancle", "orderid=" + others));
            Assert.Equal(1, Order(others).GetInt("status"));

            //非管理员
            Db.Erp.ExecuteNonQuery("INSERT INTO cfg_op (profileid, username, password, su) VALUES (@p, @u, MD5('op1'), 0)", HashObject.CreateWith("p", cid).With("u", "op" + mobile));
            // A second client logs on as an operator of the same company with su = 0. The centre
            // pages send it to the no-power page, and ordering requires an administrator.
            Site op = new Site();
            Assert.Contains("\"success\":true", op.PostText("/account/auth", "username=op" + mobile + "&password=op1&type=用户名", true));
            Assert.Equal("/nopower.html", Site.Location(op.Get("/service/usercenter")));
            Assert.Equal("/nopower.html", Site.Location(op.Get("/service/ordercenter")));
            Assert.Contains("管理员才能下单", op.PostText("/service/submitorder", "companyid=" + cid + "&type=0&list=[]"));
            Assert.Contains("没有权限", op.Text("/nopower.html"));
        }

        [Fact]
        public void PayingAndNotifications()
        {
            long cid = LoggedOnCustomer(out _);
            long alipayOrder = SubmitOnSite(cid, 0, 102);
            // Pay type 2 redirects to the Alipay gateway with the configured partner, and the
            // buy-success page shows the 3000.00 amount.
            string alipay = Site.Location(site.Post("/order/buysuccess", "order=" + alipayOrder + "&selectPayType=2&note=n"));
            Assert.StartsWith("https://mapi.alipay.com/gateway.do?", alipay);
            Assert.Contains("partner=2088000000000000", alipay);
            Assert.Contains("<span class=\"money\">3000.00</span>", site.Text("/order/buysuccess?orderid=" + alipayOrder));

            //签名不对的通知被拒绝；正确的通知执行订单
            var note = new SortedDictionary<string, string> { { "out_trade_no", alipayOrder.ToString() }, { "total_fee", "3000.00" }, { "trade_status", "TRADE_SUCCESS" } };
            // A notification signed with the wrong key still gets the answer "success", but the
            // order stays at status 1. With the right key, the order is executed to status 10 and
            // the company's customertype becomes 2.
            note["sign"] = Md5(SortedJoin(note) + "wrongkey");
            Assert.Equal("success", site.PostText("/order/alipaynotify", Query(note)));
            Assert.Equal(1, Order(alipayOrder).GetInt("status"));
            note["sign"] = Md5(SortedJoin(note) + "alipaytestkey");
            site.PostText("/order/alipaynotify", Query(note));
            Assert.Equal(10, Order(alipayOrder).GetInt("status"));
            Assert.Equal(2, Db.Core.GetData("SELECT customertype FROM global_company WHERE companyid = @c", HashObject.CreateWith("c", cid)).GetInt("customertype"));

            // The return callback adds is_success. A valid signature shows payment success, and a
            // garbled one shows failure.
            var back = new SortedDictionary<string, string> { { "is_success", "T" }, { "out_trade_no", alipayOrder.ToString() }, { "total_fee", "3000.00" }, { "trade_status", "TRADE_SUCCESS" } };
            back["sign"] = Md5(SortedJoin(back) + "alipaytestkey");
            Assert.Contains("支付成功!", site.Text("/order/alipaycallback?" + Query(back)));
            back["sign"] = "x";
            Assert.Contains("支付失败!", site.Text("/order/alipaycallback?" + Query(back)));

            //支付宝关闭交易
            long closed = SubmitOnSite(cid, 1, 601);
            // A closed-trade notification for a 601 order moves it to status 11.
            var close = new SortedDictionary<string, string> { { "out_trade_no", closed.ToString() }, { "total_fee", "100.00" }, { "trade_status", "TRADE_CLOSED" } };
            close["sign"] = Md5(SortedJoin(close) + "alipaytestkey");
            site.PostText("/order/alipaynotify", Query(close));
            Assert.Equal(11, Order(closed).GetInt("status"));

            //财付通：sign_type 也算入签名
            long tenOrder = SubmitOnSite(cid, 1, 601);
            // Pay type 1 redirects to the Tenpay gateway.
            Assert.StartsWith("https://gw.tenpay.com/gateway/pay.htm?", Site.Location(site.Post("/order/buysuccess", "order=" + tenOrder + "&selectPayType=1")));
            var ten = new SortedDictionary<string, string> { { "retcode", "0" }, { "trade_mode", "1" }, { "trade_state", "0" }, { "out_trade_no", tenOrder.ToString() }, { "total_fee", "10000" }, { "sign_type", "MD5" } };
            // Tenpay also signs sign_type, appends &key= plus the key and expects upper-case hex.
            // Both return and notify accept this signature, the order reaches status 10, and SMS
            // grows from 100 to 1100.
            ten["sign"] = Md5(SortedJoin(ten, true) + "&key=tenpaytestkey").ToUpperInvariant();
            Assert.Contains("支付成功!", site.Text("/order/tenpayreturn?" + Query(ten)));
            site.Text("/order/tenpaynotify?" + Query(ten));
            Assert.Equal(10, Order(tenOrder).GetInt("status"));
            Assert.Equal(1100, CALMENO.Framework.User.GetSmsBalance((int)cid));

            //微信：二维码、未支付、签名通知、重复通知
            long wxOrder = SubmitOnSite(cid, 1, 601);
            // Pay type 0 goes to the site's WeChat page, which shows the amount 100 and serves a
            // JPEG QR code. Before payment, the result poll answers false.
            Assert.Equal("/order/wxpay?orderid=" + wxOrder, Site.Location(site.Post("/order/buysuccess", "order=" + wxOrder + "&selectPayType=0")));
            Assert.Contains("100", site.Text("/order/wxpay?orderid=" + wxOrder));
            var qr = site.Get("/order/getqrcode?orderid=" + wxOrder);
            Assert.Equal("image/jpeg", qr.Content.Headers.ContentType.MediaType);
            Assert.Contains("\"success\":false", site.PostText("/order/getweixinpayresult", "orderid=" + wxOrder));
            var wx = new SortedDictionary<string, string> { { "tradeno", wxOrder.ToString() }, { "wxtradeno", "wx1" }, { "nostr", "n" }, { "totalfee", "100" }, { "callbackparams", wxOrder.ToString() } };
            // WeChat signing appends &key=wxkey to the sorted string. A bad sign is rejected, the
            // signed call succeeds, the same call again is reported as a repeated request, and the
            // poll then answers true.
            string signed = Query(wx) + "&sign=" + Md5(SortedJoin(wx) + "&key=wxkey");
            Assert.Contains("\"success\":false", site.PostText("/order/weixinnotify?" + Query(wx) + "&sign=bad", ""));
            Assert.Contains("支付成功", site.PostText("/order/weixinnotify?" + signed, ""));
            Assert.Contains("微信重复请求", site.PostText("/order/weixinnotify?" + signed, ""));
            Assert.Contains("\"success\":true", site.PostText("/order/getweixinpayresult", "orderid=" + wxOrder));
            Assert.Contains("支付成功", site.Text("/order/weixinpaysuccess"));

            //银行转账：待确认，转到订单中心
            long bank = SubmitOnSite(cid, 1, 501);
            // Bank transfer redirects to the order list, where the order shows as awaiting
            // confirmation with status 2. The already executed Alipay order can no longer be paid.
            string index = Site.Location(site.Post("/order/buysuccess", "order=" + bank + "&selectPayType=3&bank=" + Uri.EscapeDataString("工商银行")));
            Assert.Contains("<td class=\"status\">支付待确认</td>", site.Text(Site.Location(site.Get(index))));
            Assert.Equal(2, Order(bank).GetInt("status"));
            Assert.Contains("订单当前状态不能支付", site.PostText("/order/buysuccess", "order=" + alipayOrder + "&selectPayType=2"));
            //订单执行失败（ERP 刷新缓存失败）：通知答失败，订单记为执行异常
            Db.Core.ExecuteNonQuery("UPDATE global_company_shard SET shardid = 999 WHERE companyid = @c", HashObject.CreateWith("c", cid));
            // With the company's shard id changed to 999, execution after a valid WeChat notify
            // fails. The notify answers false, and the order's excuteresult records Exception.
            long failing = SubmitOnSite(cid, 1, 601);
            var wx2 = new SortedDictionary<string, string> { { "tradeno", failing.ToString() }, { "wxtradeno", "wx2" }, { "nostr", "n" }, { "totalfee", "100" }, { "callbackparams", failing.ToString() } };
            Assert.Contains("\"success\":false", site.PostText("/order/weixinnotify?" + Query(wx2) + "&sign=" + Md5(SortedJoin(wx2) + "&key=wxkey"), ""));
            Assert.Equal((int)CALMENO.InnerBLL.Enum.OrderExcuteResult.Exception, Order(failing).GetInt("excuteresult"));
        }

        [Fact]
        public void Lottery()
        {
            // Anonymous users are asked to log on for their chance count. The prize list shows the
            // thank-you entry and no range field.
            Assert.Contains("请先登录", site.Text("/lottery/gettodaylotterychancecount"));
            Assert.DoesNotContain("range", site.Text("/lottery/getlotterylist"));
            Assert.Contains("谢谢参与", site.Text("/lottery/getlotterylist"));
            LoggedOnCustomer(out string mobile);
            // A fresh customer gets one draw. The draw returns an index from 0 to 3, a second draw
            // is refused, the prize message appears in the user's history, and a congratulating
            // SMS is sent to the mobile.
            Assert.Contains("\"leftcount\":1", site.Text("/lottery/gettodaylotterychancecount"));
            HashObject draw = site.Text("/lottery/getlotteryindex").ToDictionary();
            Assert.False(draw.GetValue("error", true));
            Assert.InRange(draw.GetInt("lindex"), 0, 3);
            Assert.Contains("您抽奖次数已经用完", site.Text("/lottery/getlotteryindex"));
            Assert.Contains(draw.GetValue<HashObject>("item").GetString("msg"), site.Text("/lottery/getmylottery"));
            Assert.StartsWith("[", site.Text("/lottery/gettooklotterylist"));
            Assert.Contains("恭喜" + mobile + "抽中", CustomerJobsTests.SmsSentTo(mobile));
        }
    }
}
