/*
 * Serves the customer self-service pages: login cookie writing, exclusive-service and user-center
 * views, order list and detail, purchasable and value-added product loading, order submission and
 * product images. Account pages require User.Current.IsAdministrator and send other users to
 * nopower_url. Product data comes through the ProductManager field and orders through the
 * OrderManager field. BuyValueAdd and SubmitOrder also work without a logged-in user: BuyValueAdd
 * takes the company from the query and checks that it exists, and SubmitOrder files the order
 * under the posted company and its system administrator.
 */
using CALMENO.Framework;
using CALMENO.Public;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.Product;
using CALMENO.InnerBLL;
using System;
using System.Web.Mvc;
using CALMENO.InnerBLL.BLL.Order;
using CALMENO.InnerBLL.Enum;
using CALMENO.Caching;
using System.Web;
using System.Text;

namespace CALMENO.ERP.Portal.Controllers
{
    public class ServiceController : BasePortalController
    {
        #region 客户登录完成调用
        public ActionResult WriteLoginInfoTo(string tok = "", string s = "")
        {
            // The cookies are written only when both values are present; otherwise nothing
            // changes, and the body is empty in every case.
            if (!string.IsNullOrEmpty(tok) && !string.IsNullOrEmpty(s))
            {
                Response.Cookies["tok"].Value = tok;
                Response.Cookies["s"].Value = s;
            }
            return Content("");
        }
        #endregion
        #region 申请免费服务【客户资料显示及前台模板】
        public ActionResult ApplyFree()
        {
            // A visitor who is not logged in is looked up with profile id 0.
            var exInfo = CustomerManager.GetCustomerExclusiveService(User.Current == null ? 0 : User.Current.CurrentProfileid);
            return View(exInfo);
        }
        #endregion
        #region  客户中心
        [Authorization]
        public ActionResult UserCenter()
        {
            // Beyond the Authorization attribute, only company administrators may open this page;
            // everyone else is redirected to nopower_url.
            if (!User.Current.IsAdministrator)
            {
                return Redirect(this.nopower_url);
            }
            var profileid = User.Current.CurrentProfileid;
            var info = new HashObject();
            CustomerManager customerManager = new CustomerManager();
            // The view model carries account details under user and the exclusive service data
            // under servicer.
            var servicerInfo = customerManager.GetAllInfo(profileid);
            info.Add("user", servicerInfo);
            var exInfo = CustomerManager.GetCustomerExclusiveService(profileid);
            info.Add("servicer", exInfo);

            return View(info);
        }
        #endregion


        #region  订单中心
        [Authorization]
        public ActionResult OrderCenter()
        {
            if (!User.Current.IsAdministrator)
            {
                return Redirect(this.nopower_url);
            }
            // Lists the current company's orders for the PlaceOrder operation type.
            var data = orderManager.LoadCustomerOrder(User.Current.CurrentProfileid, OrderOpType.PlaceOrder);  //获取客户的订单列表          
            return View(data);
        }
        #endregion

        #region  订单详情

        [Authorization]
        public ActionResult OrderDetail(long id)
        {
            if (!User.Current.IsAdministrator)
            {
                return Redirect(this.nopower_url);
            }
            if (id > 0)
            {
                long maxid = 0;
                // If max_orderid is missing or not a number, TryParse leaves maxid at 0 and no id
                // is redirected.
                long.TryParse(Tools.LoadInnerCfg("max_orderid"), out maxid);
                // Ids below max_orderid are served by the buy controller's orderdetail action;
                // with max_orderid 5000, id 4999 redirects and id 5000 is loaded here.
                if (maxid > id)
                {
                    return RedirectToAction("orderdetail", "buy", new { id });
                }

                HashObject data = orderManager.LoadOneOrder(id);
                // The order must belong to the current company; another company's order yields an
                // empty model rather than an error.
                if (data.GetValue<HashObject>("order", new HashObject()).GetLong("companyid") != User.Current.CurrentProfileid)
                {
                    return View(new HashObject());
                }
                return View(data);
            }
            else
            {
                // A non-positive id gets a model holding only an error message.
                return View(HashObject.CreateWith("message", "参数传递错误！"));
            }
        }
        #endregion

        /// <summary>
        /// 立即购买/续费
        /// </summary>        
        /// <returns></returns>
        public ActionResult Buy()
        {
            return Redirect("/product/payscheme");
        }

        #region  购买加载产品
        /// <summary>
        /// 加载购买产品
        /// </summary>
        /// <returns></returns>
        public ActionResult LoadBuyProduct()
        {
            HashObject result = new HashObject();
            bool success = false;
            string message = "信息获取失败！";
            try
            {
                HashObjectList dt = manager.LoadProductTypeTreeByFlag(ServiceType.SOFTSERVICE, VisibleType.SELFBUY, false, true);
                // success stays false with the default message when the tree is null or empty; an
                // exception replaces the message with its own text.
                if (dt != null && dt.Count > 0)
                {
                    result.Add("list", dt);
                    success = true;
                    message = "";
                }

            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            result.Add("success", success);
            result.Add("message", message);
            return Json(result);
        }
        #endregion

        #region  增值服务加载

        /// <summary>
        /// 加载增值服务
        /// </summary>
        /// <returns></returns>
        public ActionResult BuyValueAdd(long typeid = 0)
        {
            long companyid = 0;
            // Anonymous callers must pass a positive companyid in the query that resolves through
            // UserLogin.GetCompany, or they are redirected to the company confirmation page;
            // logged-in users always use their current profile id and any query value is ignored.
            if (User.Current == null)
            {

                bool ifgetdata = false;

                //页面传入companyid、每次都用账户加载

                if (!string.IsNullOrEmpty(Request.QueryString["companyid"]))
                {
                    long.TryParse(Request.QueryString["companyid"], out companyid);
                    if (companyid > 0 && UserLogin.GetCompany((int)companyid) != null)
                    {
                        ifgetdata = true;
                    }
                }
                if (!ifgetdata)
                {
                    //内购
                    return Redirect("/buy/CompanySure?type=1");
                }
            }
            else
            {
                companyid = User.Current.CurrentProfileid;
            }

            HashObject result = new HashObject();
            bool success = false;
            string message = "产品获取失败！";
            try
            {
                var dt = manager.LoadValueAddProductForCustomer(typeid);
                if (dt != null && dt.Count > 0)
                {
                    success = true;
                    message = "产品获取成功！";
                    result.Add("list", dt);
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            result.Add("success", success);
            result.Add("message", message);
            // companyid is passed to the view; SubmitOrder rejects a form without a positive
            // companyid.
            result.Add("companyid", companyid);
            return View(result);
        }
        #endregion

        #region  订单提交

        /// <summary>
        /// 提交订单
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SubmitOrder(FormCollection collection)
        {
            bool success = false;
            string message = "订单提交失败！";
            long companyid = 0;
            long.TryParse(collection["companyid"], out companyid);

            // Only logged-in non-administrators are refused here; anonymous submissions continue.
            if (User.Current != null && !User.Current.IsAdministrator)
            {
                message = "管理员才能下单哦！";
                return Json(new { success, message });
            }
            // The form companyid must be positive even for logged-in users, although their order
            // is then filed under their own profile id.
            if (companyid <= 0)
            {
                message = "参数丢失,请重新进入！";
                return Json(new { success, message });
            }
            long type = 0;
            long.TryParse(collection["type"], out type);
            HashObject data = new HashObject();
            try
            {
                var order = new HashObject();
                if (User.Current != null)
                {
                    order["companyid", true] = User.Current.CurrentProfileid;//该处参数中的公司ID，读取出现问题，手动赋予客户的企业ID                  
                    order["opid", true] = User.Current.OpID;
                    order["opname", true] = User.Current.UserName;
                }
                else
                {
                    // For anonymous purchases, the operator returned by GetSysopByProfleid for the
                    // company is recorded on the order, and opname notes that nobody was logged
                    // in.
                    var sysop = new Framework.BuyBLL().GetSysopByProfleid(companyid);
                    order["companyid", true] = companyid;
                    order["opid", true] = sysop["opid", true];
                    order["opname", true] = "未登录购买，默认记录为系统管理员【" + sysop.GetString("username") + "】";
                }
                order["status", true] = OrderStatus.Placed;
                // type 0, which includes a missing or unparsable type, marks a new purchase; any
                // other value marks a software add-on service order.
                order["ordertype", true] = type == 0 ? OrderType.NEWBUY : OrderType.SOFTADDSERVICE;
                order["optype", true] = OrderOpType.PlaceOrder;
                //记录是否是 old_pay_zfb
                order["is_old_pay", true] = 0;
                order["is_ticked", true] = 0;

                // Collects positive priceid values from the posted list into a comma list;
                // priceids 12, 0 and 7 build "12,7,", which is trimmed to "12,7".
                var list = collection["list"].ToHashObjectList();
                var priceids = "";
                foreach (HashObject o in list)
                {
                    if (o.GetLong("priceid") > 0)
                    {
                        priceids += String.Format("{0},", o.GetLong("priceid"));
                    }
                }
                // A list with no positive priceid is rejected before anything is submitted.
                if (priceids.Length > 0)
                {
                    priceids = priceids.Substring(0, priceids.Length - 1);
                    data.Add("order", order);
                    data.Add("detailList", list);
                    data.Add("priceids", priceids);
                    HashObject submitresult = orderManager.SubmitOrder(data);
                    if (submitresult.GetLong("orderid") > 0)
                    {
                        // On success the message carries the success page URL rather than text.
                        message = "/order/buysuccess?orderid=" + submitresult.GetLong("orderid");
                        success = true;
                    }
                    else
                    {
                        message = submitresult.GetString("message");
                    }
                }
                else
                {
                    message = "参数传递错误！";
                }
            }
            catch (Exception ex)
            {
                // Any exception is returned as the message with success false.
                message = ex.Message;
            }
            return Json(new { success, message });
        }
        #endregion

        #region  商品图片
        /// <summary>
        /// 显示图片
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ShowImg(long id)
        {
            if (id > 0)
            {
                HashObject data = manager.LoadImgByProduct(id);
                // Stored image bytes are returned as JPEG; a product without image data, like an
                // id of 0 or less, gets the site logo file instead.
                if (null != data["img", true])
                {
                    byte[] img = (byte[])data["img", true];
                    return File(img, "image/jpeg");
                }
                return File(Server.MapPath("~/Images/LOGO.jpg"), "image/jpeg");
            }
            else
            {
                return File(Server.MapPath("~/Images/LOGO.jpg"), "image/jpeg");
            }
        }
        #endregion

        #region  参数
        /// <summary>
        /// MVC creates a controller per request, so these fields are not shared between requests.
        /// </summary>
        private string nopower_url = "/nopower.html";
        private ProductManager manager = new ProductManager();
        private OrderManager orderManager = new OrderManager();
        #endregion


    }
}
