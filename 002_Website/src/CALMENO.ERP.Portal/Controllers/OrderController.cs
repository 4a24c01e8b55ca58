/*
 * Takes buyers through online payment of their orders and applies confirmed payments. A POST to
 * BuySuccess records a pay row and then sends the buyer to WeChat Pay, Alipay or Tenpay, or marks
 * the order for offline bank payment. For WeChat, GetQrCode asks the gateway for a native pay URL
 * and renders it as a JPEG QR code, WeiXinNotify applies the payment, and GetWeiXinPayResult is
 * polled for the outcome. The Alipay and Tenpay notify actions verify the gateway signature and
 * then call ExecuteOrder, which executes the order, writes rebates and clears the company's ERP
 * cache in one TransScope; the return and callback actions only display a result. WeiXinNotify and
 * GetWeiXinPayResult share a WebCache entry keyed by a fixed prefix plus the order id, with a
 * five-minute expiry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Mvc;

using CALMENO.Framework;
using CALMENO.Framework.DAL;
using CALMENO.InnerBLL;

using CALMENO.Public;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.Order;
using CALMENO.InnerBLL.Enum;
using log4net;
using MySql.Data.MySqlClient;
using CALMENO.Caching;
using ThoughtWorks.QRCode.Codec;

namespace CALMENO.ERP.Portal.Controllers
{
    public class OrderController : BasePortalController
    {
        //
        // GET: /Order/
        public ActionResult Index()
        {
            // The bare order URL has no page of its own; it redirects to the OrderCenter action of
            // the Service controller.
            return RedirectToAction("OrderCenter", "Service");
        }

        /// <summary>
        /// Cancels the order only when the companyid in the order header equals the current user's
        /// profile id; success in the JSON reports whether the cancel ran.
        /// </summary>
        [Authorization]
        public ActionResult Cancle(long orderid)
        {
            var biz = new BuyBLL();
            var find = biz.GetOneOrder(orderid);

            // A missing order and an order of another company both return success false, and the
            // order is left untouched.
            if (find != null && find.GetValue<HashObject>("header").GetLong("companyid") == User.Current.CurrentProfileid)
            {
                biz.Cancle(orderid);
            }
            else
            {
                return Json(new { success = false });
            }


            return Json(new { success = true });
        }

        private string GetUrlRoot()
        {
          return   Request.Url.Scheme + "://" + Request.Url.Authority;
        }

        /// <summary>
        /// Passes the orderid from the request and the totalmoney from the order header to the
        /// WeChat payment view.
        /// </summary>
        public ActionResult WxPay()
        {
            HashObject hashparams = new HashObject();
           
            hashparams.Add("orderid", Request["orderid"]);

            var orderDetail = new BuyBLL().GetOneOrder(hashparams.GetLong("orderid"));
            hashparams.Add("totalmoney", orderDetail.GetValue<HashObject>("header").GetDecimal("totalmoney"));

            return View(hashparams);
        }

        /// <summary>
        /// Polled with an order id. It answers from WebCache when an entry exists; otherwise it
        /// reads the pay record and caches true only when that record's status is
        /// PayStatus.Successed.
        /// </summary>
        public ActionResult GetWeiXinPayResult(long orderid)
        {
            bool success = false;
            string msg = "";
            try
            {
                object cacheObject = WebCache.GetCache("FBB9AC82-C96F-45F2-9FCC-B1EF62E84E0E-WEIXIN_PAY_RESULT" + orderid);

                if (cacheObject == null)
                {
                    var orderInfo = new OrderManager().LoadOrderPay(orderid);
                    // A false result is cached for five minutes as well. A payment that succeeds
                    // later becomes visible sooner only because WeiXinNotify overwrites the entry
                    // with true.
                    cacheObject = orderInfo != null && orderInfo.GetInt("status") == (int)PayStatus.Successed;

                    WebCache.SetCache("FBB9AC82-C96F-45F2-9FCC-B1EF62E84E0E-WEIXIN_PAY_RESULT" + orderid, cacheObject, DateTime.Now.AddMinutes(5));
                }

                // The cached value is a boxed bool, so ToString yields "True" or "False", which
                // TryParse accepts; any other value leaves success false.
                bool.TryParse(cacheObject.ToString(), out success);

            }
            catch (Exception ex)
            {
                // Errors from the cache or the pay lookup come back in msg, with success false.
                msg = ex.Message;
            }

            return Json(new { success = success, msg = msg });
        }

        public ActionResult GetQrCode()
        {
            var errmsg = "";
            long orderid = 0;
            // A missing or non-numeric orderid parses to 0 and takes the parameter-error branch.
            long.TryParse(Request["orderid"], out orderid);

            if (orderid > 0)
            {
                var biz = new BuyBLL();

                var find = biz.GetOneOrder(orderid);

                if (find != null)
                {
                    try
                    {
                        var totalmoney = find.GetValue<HashObject>("header").GetDecimal("totalmoney");

                        // The order id goes into both Tradeno and CallbackParams. The notify URL
                        // targets WeiXinNotify on this host, which parses tradeno back into the
                        // order id.
                        var reqData = new MultiPayHelper.PayRequestData()
                        {
                            ProductId = "0",
                            Title = " ",
                            Tradeno =  orderid.ToString(),
                            Totalfee = totalmoney,
                            Notifyurl = GetUrlRoot() + "/order/WeiXinNotify",
                            Profileid = 0,
                            OrderType = "WW",
                            CallbackParams = orderid.ToString()
                        };

                        // The Native trade type asks for a code URL that the buyer scans, not an
                        // in-app payment.
                        var url = MultiPayHelper.GetPayUrl(Tools.LoadInnerCfg("weixin_key"), reqData, MultiPayHelper.TradeType.Native);

                        var webClient = new WebClient()
                        {
                            Headers = { [HttpRequestHeader.ContentType] = "application/json" },
                            Encoding = Encoding.UTF8
                        };

                        // The request is a POST with an empty body; the XML-style reply is turned
                        // into a dictionary that is read by key.
                        var wxResult = webClient.UploadString(url, "");

                        var result = wxResult.ToDictionary();

                        // Only a return_code of SUCCESS produces an image; any other code falls
                        // through to the null result below.
                        if (result.GetString("return_code").Equals("SUCCESS"))
                        {

                            var code_url = result.GetString("code_url");

                            //有二维码URL生成二维码
                            var qrCodeEncoder = new QRCodeEncoder()
                            {
                                QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                                QRCodeScale = 4,
                                QRCodeVersion = 4,
                                QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M
                            };

                            // The QR version is fixed at 4 (33 modules per side, drawn at 4 pixels
                            // each) with error correction M. Under the QR standard that holds up
                            // to 62 bytes in byte mode, so code_url has to fit within that.
                            using (var bitmap = qrCodeEncoder.Encode(code_url))
                            using (var ms = new MemoryStream())
                            {
                                //将二维码转换为输出流
                                bitmap.Save(ms, ImageFormat.Jpeg);
                                var qrCodeData = new byte[ms.Length];
                                // Save leaves the stream positioned at its end, so the position is
                                // reset to 0 before the bytes are copied out.
                                ms.Position = 0;
                                ms.Read(qrCodeData, 0, (int)ms.Length);
                                ms.Close();
                                //FileResult返回二维码
                                return File(qrCodeData, "image/jpeg");
                            }
                        }

                        // When the gateway does not answer SUCCESS, the action returns a null
                        // result rather than the JSON error message.
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // Gateway, network and encoder exceptions are returned to the caller as
                        // the JSON msg.
                        errmsg = ex.Message;

                    }
                }
                else
                {
                    errmsg = "订单信息不存在！";
                }
            }
            else
            {
                errmsg = "参数传递错误！";
            }
            return Json(new { msg = errmsg });
        }

        /// <summary>
        /// The signature is checked over the full request URL with the WeChat key. Only tradeno is
        /// used afterwards: the amount comes from the order header, not from the totalfee
        /// parameter.
        /// </summary>
        public ActionResult WeiXinNotify(string tradeno, string wxtradeno, string nostr, string sign, decimal totalfee, string callbackparams)
        {
            var valid = WebUtils.CheckUrlSign(Request.Url.ToString(), Tools.LoadInnerCfg("weixin_key"));

            bool success = false;
            string msg = "";

            if (valid)
            {
                long orderId = 0;
                // A tradeno that cannot be parsed leaves orderId at 0.
                long.TryParse(tradeno, out orderId);

                var biz = new BuyBLL();
                var find = biz.GetOneOrder(orderId);
                decimal total_fee = ((HashObject)find["header", true]).GetDecimal("totalmoney");

                LogManager.GetLogger("WeiXinNotify_TRADE_SUCCESS").Info(orderId + ":" + total_fee);

                try
                {
                    // Repeated notifications for an order whose header status is already Finished
                    // are only logged and answered with success false, so ExecuteOrder is not run
                    // a second time.
                    if (((HashObject)find["header", true]).GetInt("status") != (int)OrderStatus.Finished)
                    {
                        ExecuteOrder(orderId, total_fee);

                        // Setting the cache to true right after execution lets a polling
                        // GetWeiXinPayResult report success at once, even if a false was cached
                        // earlier.
                        WebCache.SetCache("FBB9AC82-C96F-45F2-9FCC-B1EF62E84E0E-WEIXIN_PAY_RESULT" + orderId, true, DateTime.Now.AddMinutes(5));

                        msg = "支付成功！";
                        success = true;
                    }
                    else
                    {
                        msg = orderId + ":微信重复请求";

                        LogManager.GetLogger("WeiXinNotify_TRADE_SUCCESS").Info(orderId + ":微信重复请求");
                    }
                }
                catch (Exception ex)
                {
                    // An ExecuteOrder failure is logged and returned in msg, with success false.
                    msg = ex.Message;

                    LogManager.GetLogger("WeiXinNotify_TRADE_SUCCESS_Exception").Info(ex);


                }
            }
            else
            {
                msg = "支付失败！";
            }


            return Json(new { success = success, msg = msg });
        }

        public ActionResult WeiXinPaySuccess()
        {
            return View();
        }

        /// <summary>
        /// Browser return page for Alipay. It verifies the signed query string and shows a result
        /// text only; applying the payment is left to AlipayNotify.
        /// </summary>
        public ActionResult AlipayCallback()
        {
            LogManager.GetLogger("AlipayCallback").Info(Request.Url.OriginalString);

            ViewBag.result = "";

            // Keys with empty values are dropped, and the rest are kept in key order before they
            // go to signature verification.
            SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
            foreach (string s in Request.QueryString.AllKeys)
            {
                if (!String.IsNullOrEmpty(Request[s]))
                {
                    sPara.Add(s, Request[s]);
                }
            }

            if (Aplipay.VerifyCallbackParam(sPara, Tools.LoadInnerCfg("online_pay_ali_key")))
            {
                // Both is_success equal to T and trade_status equal to TRADE_SUCCESS are needed to
                // show success.
                if (sPara["is_success"] == "T" && (sPara["trade_status"] == "TRADE_SUCCESS"))
                {
                    var orderId = Convert.ToInt64(sPara["out_trade_no"]);
                    var totalfee = Convert.ToDecimal(sPara["total_fee"]);

                    try
                    {
                        ViewBag.result = "支付成功!";
                    }
                    catch (Exception ex)
                    {
                        ViewBag.result = ex.Message;

                        LogManager.GetLogger("AlipayNotify_TRADE_SUCCESS_Exception").Info(ex);
                    }
                }
                else
                {
                    ViewBag.result = "支付失败!";
                }
            }
            else
            {
                ViewBag.result = "支付失败!";
            }
            return View();
        }

        /// <summary>
        /// Server-to-server notification from Alipay. Form fields are verified, then TRADE_SUCCESS
        /// executes the order, TRADE_CLOSED auto-cancels it, and other statuses do nothing. The
        /// reply is the plain text "success" on every path, including failed verification and
        /// exceptions, which the gateway reads as an acknowledgment.
        /// </summary>
        public ActionResult AlipayNotify()
        {
            try
            {
                LogManager.GetLogger("AlipayNotify").Info(Request.Url.OriginalString);

                SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();

                var callbackparams = new StringBuilder();
                foreach (string s in Request.Form.AllKeys)
                {
                    // The keys come from the form, but Request[s] searches the query string before
                    // the form, so a query parameter with the same name supplies the value.
                    if (!String.IsNullOrEmpty(Request[s]))
                    {
                        sPara.Add(s, Request[s]);
                        callbackparams.AppendFormat("{0}={1}&", s, Request[s]);
                    }
                }

                LogManager.GetLogger("AlipayNotify").Info(callbackparams.ToString());

                if (Aplipay.VerifyCallbackParam(sPara, Tools.LoadInnerCfg("online_pay_ali_key")))
                {
                    var orderId = Convert.ToInt64(sPara["out_trade_no"]);
                    var totalfee = Convert.ToDecimal(sPara["total_fee"]);

                    if (sPara["trade_status"] == "TRADE_SUCCESS")
                    {
                        LogManager.GetLogger("AlipayNotify_TRADE_SUCCESS").Info(orderId + ":" + totalfee);

                        try
                        {
                            // The order is executed with the total_fee reported by the gateway.
                            // Any exception is only logged, so the acknowledgment still goes out.
                            ExecuteOrder(orderId, totalfee);
                        }
                        catch (Exception ex)
                        {
                            ViewBag.result = ex.Message;

                            LogManager.GetLogger("AlipayNotify_TRADE_SUCCESS_Exception").Info(ex);
                        }
                    }
                    else if (sPara["trade_status"] == "TRADE_CLOSED")
                    {
                        LogManager.GetLogger("AlipayNotify_TRADE_CLOSED").Info(orderId + ":" + totalfee);

                        try
                        {
                            new BuyBLL().AutoCancle(orderId);
                        }
                        catch (Exception ex)
                        {
                            ViewBag.result = ex.Message;

                            LogManager.GetLogger("AlipayNotify_TRADE_SUCCESS_Exception").Info(ex);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("AlipayNotify").Error(ex.Message + ex.StackTrace);
            }

            return Content("success"); ;
        }

        /// <summary>
        /// Error notifications are only logged and acknowledged.
        /// </summary>
        public ActionResult AlipayErrorNotify()
        {
            LogManager.GetLogger("AlipayErrorNotify").Info(Request.Url.OriginalString);

            return Content("success"); ;
        }

        /// <summary>
        /// Tenpay notification, read from the query string. The order is executed only when retcode
        /// is 0, trade_mode is 1, the signature matches the Tenpay key and trade_state is "0".
        /// Every path, failures included, replies "success".
        /// </summary>
        public ActionResult TenpayNotify()
        {
            try
            {
                LogManager.GetLogger("TenpayNotify").Info(Request.Url.OriginalString);

                var callbackparams = new StringBuilder();
                var hashtable = new Hashtable();
                foreach (string s in Request.QueryString.AllKeys)
                {
                    if (!String.IsNullOrEmpty(Request[s]))
                    {
                        hashtable[s] = Request[s];
                        callbackparams.AppendFormat("{0}={1}&", s, Request[s]);
                    }
                }

                LogManager.GetLogger("TenpayNotify").Info(callbackparams.ToString());

                // Convert.ToInt32 of a missing key (null) gives 0. A missing retcode therefore
                // passes its check, while a missing trade_mode fails it. Non-numeric values throw
                // and end in the outer catch.
                var retcode = Convert.ToInt32(hashtable["retcode"]);
                var trade_mode = Convert.ToInt32(hashtable["trade_mode"]);

                if (retcode == 0 && trade_mode == 1 && Tenpay.isTenpaySign(hashtable, Tools.LoadInnerCfg("online_pay_ten_key")))
                {
                    var orderId = Convert.ToInt64(hashtable["out_trade_no"]);
                    var totalfee = Convert.ToDecimal(hashtable["total_fee"]);

                    // A missing trade_state makes ToString throw, which the outer catch logs.
                    if (hashtable["trade_state"].ToString() == "0")
                    {
                        LogManager.GetLogger("TenpayNotify_TRADE_SUCCESS").Info(orderId + ":" + totalfee);

                        try
                        {
                            ExecuteOrder(orderId, totalfee);
                        }
                        catch (Exception ex)
                        {
                            ViewBag.result = ex.Message;

                            LogManager.GetLogger("TenpayNotify_TRADE_SUCCESS_Exception").Info(ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.GetLogger("TenpayNotify").Error(ex.Message + ex.StackTrace);
            }

            return Content("success"); ;
        }

        /// <summary>
        /// Browser return page for Tenpay. It applies the same retcode, trade_mode, signature and
        /// trade_state checks as TenpayNotify but only sets a result text. If retcode or trade_mode
        /// does not match, the result stays empty.
        /// </summary>
        public ActionResult TenpayReturn()
        {
            LogManager.GetLogger("TenpayReturn").Info(Request.Url.OriginalString);

            ViewBag.result = "";

            Hashtable hashtable = new Hashtable();
            foreach (string s in Request.QueryString.AllKeys)
            {
                if (!String.IsNullOrEmpty(Request[s]))
                {
                    hashtable[s] = Request[s];
                }
            }

            var retcode = Convert.ToInt32(hashtable["retcode"]);
            var trade_mode = Convert.ToInt32(hashtable["trade_mode"]);

            if (retcode == 0 && trade_mode == 1)
            {
                if (Tenpay.isTenpaySign(hashtable, Tools.LoadInnerCfg("online_pay_ten_key")))
                {
                    if (hashtable["trade_state"].ToString() == "0")
                    {
                        try
                        {
                            ViewBag.result = "支付成功!";
                        }
                        catch (Exception ex)
                        {
                            ViewBag.result = ex.Message;

                            LogManager.GetLogger("TenpayReturn_TRADE_SUCCESS_Exception").Info(ex);
                        }
                    }
                    else
                    {
                        ViewBag.result = "支付失败!";
                    }
                }
                else
                {
                    ViewBag.result = "支付失败!";
                }
            }
            return View();
        }

        public ActionResult BuySuccess()
        {
            // A missing orderid converts to 0.
            var orderid = Convert.ToInt64(Request["orderid"]);
            this.ViewData["orderid"] = orderid;

            var biz = new BuyBLL();
            var orderInfo = biz.GetOneOrder(orderid);

            this.ViewData["totalmoney"] = ((HashObject)orderInfo["header", true])["totalmoney", true];

            return View();
        }

        /// <summary>
        /// Handles the buyer's choice of payment method. selectPayType 0 is WeChat, 1 is Tenpay, 2
        /// is Alipay, and any other number is an offline bank payment named by the bank field; a
        /// non-numeric value defaults to 2.
        /// </summary>
        [HttpPost]
        public ActionResult BuySuccess(FormCollection collection)
        {
            long orderid = 0;
            long.TryParse(collection["order"].ToString(), out orderid);

            int paytype = 0;
            var selectTypeId = 2;
            if (!int.TryParse(collection["selectPayType"].ToString(), out selectTypeId))
            {
                selectTypeId = 2;
            }

            // The stored paytype merges Tenpay and Alipay: selections 1 and 2 both store 2, while
            // 0 and the bank numbers are stored as they are. For example, selection 5 stores
            // paytype 5.
            paytype = (selectTypeId == 1 || selectTypeId == 2 ? 2 : selectTypeId);


            // The bank field is read only for selections other than 0, 1 and 2.
            var pay_name = selectTypeId == 2 ? "支付宝" : (selectTypeId == 1 ? "财付通" : (selectTypeId == 0 ? "微信支付" : collection["bank"].ToString()));

            var note = collection["note"] == null ? "" : collection["note"].ToString();

            var biz = new BuyBLL();

            decimal totalmoney = 0;

            try
            {
                var orderInfo = biz.GetOneOrder(orderid);

                if (orderInfo == null)
                    throw new Exception("订单不存在");

                var order = (HashObject)orderInfo["header", true];

                totalmoney = order.GetDecimal("totalmoney");

                // When the testApply app setting is "true", the pay record and the gateway URLs
                // use 0.01 instead of the order total; the order header itself is not changed.
                if (System.Configuration.ConfigurationManager.AppSettings["testApply"] != null && System.Configuration.ConfigurationManager.AppSettings["testApply"].ToString().Equals("true"))
                {
                    totalmoney = (decimal)0.01;
                }

                // CheckPay runs before the pay row is inserted. Any exception it or later steps
                // throw lands in the catch, which shows the page again with a model error.
                biz.CheckPay(order);
                var newPay = new HashObject();
                newPay["orderid", true] = orderid;
                newPay["agentid", true] = -1;
                newPay["totalmoney", true] = totalmoney;
                newPay["pay_account", true] = pay_name;
                newPay["status", true] = 0;
                newPay["paytype", true] = paytype;
                newPay["note", true] = note;
                // Each submit inserts a new pay row with status 0 and agentid -1, before the buyer
                // is sent to any gateway.
                biz.InsertPayOrder(newPay);

                //微信支付
                if (selectTypeId == 0)
                {
                    return RedirectToAction("wxpay", new { orderid = orderid });
                }
                else
                if (selectTypeId == 2)
                {
                    var payUrl = Aplipay.BuildURL(Tools.LoadInnerCfg("online_pay_ali_key"), Tools.LoadInnerCfg("online_pay_ali_partner"), GetUrlRoot() + "/order/AlipayNotify", GetUrlRoot() + "/order/AlipayCallback", GetUrlRoot() + "/order/AlipayErrorNotify", orderid.ToString(), "示例商城购买", totalmoney, "seller@shop.example");

                    return Redirect(payUrl);
                }
                // Selections 0 and 2 have already returned by this point, so only Tenpay and the
                // bank selections reach here.
                if (selectTypeId == 1)
                {
                    // Tenpay takes the amount in fen, rounded down: 12.345 becomes 1234, and the
                    // test amount 0.01 becomes 1.
                    string payUrl = Tenpay.BuildURL(Tools.LoadInnerCfg("online_pay_ten_key"), Tools.LoadInnerCfg("online_pay_ten_partner"), GetUrlRoot() + "/order/TenPayNotify", GetUrlRoot() + "/order/TenPayReturn", orderid.ToString(), "示例商城购买", Math.Floor(totalmoney * 100), Request.UserHostAddress);

                    return Redirect(payUrl);
                }
                else
                {
                    // For an offline bank payment, the order's status is set to 2 and no gateway
                    // is involved.
                    var status = new HashObject();
                    status["status", true] = 2;

                    var condition = new HashObject();
                    condition["orderid", true] = orderid;

                    biz.UpdateOrder(status, condition);
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                // The view data the GET action would set is restored so the page can render again
                // alongside the error.
                this.ViewData["orderid"] = orderid;
                this.ViewData["totalmoney"] = totalmoney;

                this.ModelState.AddModelError("error", ex.Message);
                return View();
            }
        }

        /// <summary>
        /// Applies a confirmed payment and is called by every notify handler. Order execution,
        /// promoter percentage and agent rebate, and the ERP cache clear for the order's company
        /// all run inside one TransScope.
        /// </summary>
        public void ExecuteOrder(long orderid, decimal total_fee)
        {
            LogManager.GetLogger("ExecuteOrder").Info(orderid + ":" + total_fee);

            OrderManager obiz = new OrderManager();
            try
            {
                using (var scope = new TransScope())
                {
                    obiz.ExecuteOrder(orderid);
                    obiz.WritePromoterPercentageAndAgentRebate(orderid);
                    // The order is reloaded here only to get the companyid for the ERP cache-clear
                    // call.
                    var h = Public.LoadOrderById(orderid);
                    if (!CompanyManager.DoErpInterfaceByType(ErpInterface.clear_cache, CALMENO.Public.HashObject.CreateWith("companyid", h.GetLong("companyid"))).GetValue<bool>("success"))
                    {
                        // A failed cache clear throws before scope.Complete, so the scope is
                        // disposed without being completed.
                        throw new CCException("刷新缓存失败！");
                    }
                    scope.Complete();
                    LogManager.GetLogger("ExecuteOrder").Info("执行成功！");
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger("ExecuteOrder").Info("执行异常：" + e.Message);
                // On any failure, the order's execution result is marked Exception and promoter
                // and rebate writing is attempted again, outside the scope. The error is then
                // rethrown as a CCException that carries only the message.
                obiz.UpdateOrderExcuteResult(orderid, OrderExcuteResult.Exception);
                obiz.WritePromoterPercentageAndAgentRebate(orderid);
                LogManager.GetLogger("ExecuteOrder").Info(e.Message);
                throw new CCException(e.Message);
            }
        }
    }
}
