/*
 * Reads portal orders and writes their payment rows and status changes in the core database. It
 * also builds signed payment links for several gateways and checks the signatures on their
 * callbacks. BuyBLL loads an order with its detail lines, checks its status before payment,
 * records a payment row and moves orders into the two cancelled statuses. PaySign holds the shared
 * signing rule: drop empty values and sign, sort keys ordinally and join them as k=v with &. Each
 * gateway class appends its key in its own way before the MD5 digest is taken. Each link is built
 * from the same dictionary that was signed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using CALMENO.DataAccess.Extend;
using CALMENO.Public;

namespace CALMENO.Framework
{
    /// <summary>
    /// 门户的订单与支付记录
    /// </summary>
    public class BuyBLL
    {
        /// <summary>
        /// Bound to ccglobal.global_companyorder and used only by UpdateOrder; the other methods
        /// send raw SQL through User.Core.
        /// </summary>
        private readonly SingleDALBaseMysql orderDal = new SingleDALBaseMysql("ccglobal", "global_companyorder");

        /// <summary>
        /// 订单：{ header（订单，升级订单带 newprice、oldprice）, body（明细；升级订单中新价格 flag 为 1，原价格 flag 为 0） }，不存在时为 null
        /// </summary>
        public HashObject GetOneOrder(long orderid)
        {
            // When no order matches, the whole result is null, so callers must null-check before
            // reading header or body.
            HashObject header = User.Core.GetData("SELECT * FROM global_companyorder WHERE orderid = @orderid;", HashObject.CreateWith("orderid", orderid));
            if (header == null)
            {
                return null;
            }
            // The first query lists each detail at its current price, with flag 1 when oldpriceid
            // > 0 and 0 otherwise. The second adds a flag 0 row with totalmoney 0 for each detail
            // whose oldpriceid matches a product_price row. Sorting by orderdetailid, then flag
            // DESC, puts a line's new-price row just before its old-price row.
            HashObjectList body = User.Core.GetDataList(@"SELECT d.orderdetailid, d.priceid, d.product_id, d.scale, d.years, d.qty, d.totalmoney, i.product_name, i.scale_name, p.price, IF(d.oldpriceid > 0, 1, 0) AS flag
                FROM global_companyorder_detail d INNER JOIN product_info i ON d.product_id = i.productid INNER JOIN product_price p ON d.priceid = p.priceid WHERE d.orderid = @orderid
                UNION ALL
                SELECT d.orderdetailid, d.oldpriceid, p.productid, p.scale, p.years, d.qty, 0, i.product_name, i.scale_name, p.price, 0
                FROM global_companyorder_detail d INNER JOIN product_price p ON d.oldpriceid = p.priceid INNER JOIN product_info i ON p.productid = i.productid WHERE d.orderid = @orderid
                ORDER BY orderdetailid, flag DESC;", HashObject.CreateWith("orderid", orderid));
            // For ordertype 3, newprice and oldprice sum the unit price over flag 1 and flag 0
            // rows, without multiplying by qty. Example: one line upgraded from price 300 to 500
            // gives newprice 500 and oldprice 300. Any flag 0 row, including a line with no
            // earlier price, also adds to oldprice.
            if (header.GetInt("ordertype") == 3)
            {
                header["newprice"] = body.Where(d => d.GetInt("flag") == 1).Sum(d => d.GetDecimal("price"));
                header["oldprice"] = body.Where(d => d.GetInt("flag") == 0).Sum(d => d.GetDecimal("price"));
            }
            return HashObject.CreateWith("header", header).With("body", body);
        }

        /// <summary>
        /// 可以支付的订单（待付款、待确认）
        /// </summary>
        public void CheckPay(HashObject order)
        {
            // Only status 1 or 2 passes. Any other value, including a missing status that reads as
            // 0, throws a CCException whose message goes to the user.
            int status = order.GetInt("status");
            if (status != 1 && status != 2)
            {
                throw new CCException("订单当前状态不能支付");
            }
        }

        public long InsertPayOrder(HashObject pay)
        {
            // pay must carry orderid, paytype, totalmoney, status, pay_account and note. The
            // INSERT and SELECT LAST_INSERT_ID() run in one command, so the scalar is the id of
            // the new payment row.
            return Convert.ToInt64(User.Core.ExecuteScalar(@"INSERT INTO global_companyorder_pay (orderid, paytype, money, status, pay_account, note)
                VALUES (@orderid, @paytype, @totalmoney, @status, @pay_account, @note); SELECT LAST_INSERT_ID();", pay));
        }

        public int UpdateOrder(HashObject set, HashObject where)
        {
            // set and where are passed unchanged to the table-bound helper, whose return value is
            // passed back.
            return orderDal.UpdateByWhere(set, where);
        }

        /// <summary>
        /// 客户取消未支付的订单
        /// </summary>
        public int Cancle(long orderid)
        {
            // The status IN (1, 2, 3, 4) guard leaves an order in any other status untouched, so a
            // second call changes nothing and returns 0.
            return User.Core.ExecuteNonQuery("UPDATE global_companyorder SET status = 9 WHERE orderid = @orderid AND status IN (1, 2, 3, 4);", HashObject.CreateWith("orderid", orderid));
        }

        /// <summary>
        /// 交易关闭时自动取消
        /// </summary>
        public int AutoCancle(long orderid)
        {
            // Same guard as Cancle but writes status 11, so the two cancellation paths can be told
            // apart in the data.
            return User.Core.ExecuteNonQuery("UPDATE global_companyorder SET status = 11 WHERE orderid = @orderid AND status IN (1, 2, 3, 4);", HashObject.CreateWith("orderid", orderid));
        }

        /// <summary>
        /// 账套管理员
        /// </summary>
        public HashObject GetSysopByProfleid(long profileid)
        {
            // Reads from the ERP database, not the core one. If several operators have su = 1, the
            // lowest opid is returned; if none has, the result is null.
            return User.Erp.GetData("SELECT * FROM cfg_op WHERE profileid = @profileid AND su = 1 ORDER BY opid LIMIT 1;", HashObject.CreateWith("profileid", profileid));
        }
    }

    /// <summary>
    /// 参数签名：按键名排序拼成 k=v&amp;...，MD5；不含空值与 sign，sign_type 只有财付通算入
    /// </summary>
    internal static class PaySign
    {
        /// <summary>
        /// Drops null or empty values and the sign key; sign_type is dropped unless withSignType is
        /// true. Keys are sorted ordinally. Example: {b=2, a=1, c=, sign=x} joins to a=1&amp;b=2.
        /// </summary>
        public static string Join(IEnumerable<KeyValuePair<string, string>> items, bool withSignType = false)
        {
            return string.Join("&", items.Where(p => !string.IsNullOrEmpty(p.Value) && p.Key != "sign" && (withSignType || p.Key != "sign_type"))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        public static string Url(string gateway, IEnumerable<KeyValuePair<string, string>> items, string sign)
        {
            // Only values are URL-encoded, while the signature covers the raw values. sign goes
            // last and is not encoded. Empty values still appear in the URL even though Join left
            // them out of the signed string.
            return gateway + "?" + string.Join("&", items.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value))) + "&sign=" + sign;
        }
    }

    /// <summary>
    /// 支付宝即时到账：付款链接与通知的签名（MD5(参数串 + key)）
    /// </summary>
    public class Aplipay
    {
        public static string BuildURL(string key, string partner, string notifyUrl, string returnUrl, string errorNotifyUrl, string outTradeNo, string subject, decimal totalFee, string sellerEmail)
        {
            // total_fee uses two decimals, so 12.5 is sent and signed as 12.50.
            SortedDictionary<string, string> p = new SortedDictionary<string, string>
            {
                { "service", "create_direct_pay_by_user" }, { "partner", partner }, { "_input_charset", "utf-8" }, { "payment_type", "1" },
                { "notify_url", notifyUrl }, { "return_url", returnUrl }, { "error_notify_url", errorNotifyUrl }, { "out_trade_no", outTradeNo },
                { "subject", subject }, { "total_fee", totalFee.ToString("0.00") }, { "seller_email", sellerEmail }
            };
            // The key is appended straight after the joined string with no separator, unlike
            // Tenpay and WebUtils.
            string sign = Crypt.MD5Hex(PaySign.Join(p) + key, Encoding.UTF8);
            // sign_type is added after sign, so it is in the link but outside the signature. A
            // missing alipay_gateway setting leaves a link that starts with '?'.
            return PaySign.Url(ConfigurationManager.AppSettings["alipay_gateway"], p, sign) + "&sign_type=MD5";
        }

        public static bool VerifyCallbackParam(SortedDictionary<string, string> param, string key)
        {
            string sign;
            // Returns false when sign is absent. Otherwise it recomputes over all other non-empty
            // parameters, without sign_type, and compares case-sensitively with the lowercase hex
            // digest.
            return param.TryGetValue("sign", out sign) && Crypt.MD5Hex(PaySign.Join(param) + key, Encoding.UTF8) == sign;
        }
    }

    /// <summary>
    /// 财付通：付款链接与通知的签名（MD5(参数串 + &amp;key=key) 大写）
    /// </summary>
    public class Tenpay
    {
        public static string BuildURL(string key, string partner, string notifyUrl, string returnUrl, string outTradeNo, string body, decimal totalFee, string clientIp)
        {
            // Casting total_fee to long drops any fraction: 199.99 is sent as 199.
            SortedDictionary<string, string> p = new SortedDictionary<string, string>
            {
                { "partner", partner }, { "notify_url", notifyUrl }, { "return_url", returnUrl }, { "out_trade_no", outTradeNo }, { "body", body },
                { "total_fee", ((long)totalFee).ToString() }, { "spbill_create_ip", clientIp }, { "fee_type", "1" }, { "input_charset", "UTF-8" }
            };
            return PaySign.Url(ConfigurationManager.AppSettings["tenpay_gateway"], p, Sign(p, key));
        }

        public static bool isTenpaySign(Hashtable param, string key)
        {
            // Keys and values are turned into strings. A null value becomes an empty string, which
            // Join then leaves out of the signature.
            Dictionary<string, string> p = param.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => Convert.ToString(param[k]));
            // The comparison ignores case because Sign returns uppercase hex.
            return p.ContainsKey("sign") && Sign(p, key).Equals(p["sign"], StringComparison.OrdinalIgnoreCase);
        }

        internal static string Sign(IEnumerable<KeyValuePair<string, string>> p, string key)
        {
            // Unlike the other gateways, a present sign_type is included in the signed string, the
            // key is appended as &key=, and the digest is uppercased.
            return Crypt.MD5Hex(PaySign.Join(p, true) + "&key=" + key, Encoding.UTF8).ToUpperInvariant();
        }
    }

    /// <summary>
    /// 微信支付（公司的聚合支付服务 multipay_url）
    /// </summary>
    public class MultiPayHelper
    {
        /// <summary>
        /// GetPayUrl sends member names as text through ToString, so renaming a member changes the
        /// request and its signature.
        /// </summary>
        public enum TradeType
        {
            Native,
            JsApi
        }

        /// <summary>
        /// Fields that GetPayUrl puts into the signed request. A null string is left out of the
        /// signature but still appears in the URL as an empty value.
        /// </summary>
        public class PayRequestData
        {
            public string ProductId { get; set; }
            public string Title { get; set; }
            public string Tradeno { get; set; }
            public decimal Totalfee { get; set; }
            public string Notifyurl { get; set; }
            public long Profileid { get; set; }
            public string OrderType { get; set; }
            public string CallbackParams { get; set; }
        }

        /// <summary>
        /// 下单地址（参数已签名）；POST 它得到 { return_code, code_url }
        /// </summary>
        public static string GetPayUrl(string key, PayRequestData data, TradeType type)
        {
            // nostr gets a new 32-digit GUID on every call, so two links for the same order carry
            // different signatures.
            SortedDictionary<string, string> p = new SortedDictionary<string, string>
            {
                { "productid", data.ProductId }, { "title", data.Title }, { "tradeno", data.Tradeno }, { "totalfee", data.Totalfee.ToString("0.00") },
                { "notifyurl", data.Notifyurl }, { "profileid", data.Profileid.ToString() }, { "ordertype", data.OrderType },
                { "callbackparams", data.CallbackParams }, { "tradetype", type.ToString() }, { "nostr", Guid.NewGuid().ToString("N") }
            };
            // Signed with WebUtils.Sign, so WebUtils.CheckUrlSign with the same key can verify a
            // link built here.
            return PaySign.Url(ConfigurationManager.AppSettings["multipay_url"], p, WebUtils.Sign(p, key));
        }
    }

    /// <summary>
    /// 地址签名：sign = MD5(其余参数按键名排序的 k=v&amp;... + &amp;key=key)
    /// </summary>
    public class WebUtils
    {
        public static bool CheckUrlSign(string url, string key)
        {
            // Only the text after the first '?' is parsed. With no '?' the query is empty, sign is
            // missing and the result is false.
            int q = url.IndexOf('?');
            var query = HttpUtility.ParseQueryString(q < 0 ? "" : url.Substring(q + 1));
            // Null keys, from parameters without '=', are dropped. A repeated key yields its
            // values joined by commas, and that joined value is what gets signed.
            Dictionary<string, string> p = query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]);
            // Case-sensitive comparison against Sign's lowercase hex, so an uppercase signature
            // fails.
            return p.ContainsKey("sign") && Sign(p, key) == p["sign"];
        }

        internal static string Sign(IEnumerable<KeyValuePair<string, string>> p, string key)
        {
            // Same recipe as Tenpay.Sign, except that sign_type is excluded and the hex stays
            // lowercase.
            return Crypt.MD5Hex(PaySign.Join(p) + "&key=" + key, Encoding.UTF8);
        }
    }
}
