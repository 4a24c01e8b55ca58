/*
 * Handles the steps around a portal purchase. A GET page checks that a purchase type arrived in
 * the query string. A POST resolves a company from an administrator's mobile number and redirects
 * to a purchase page chosen by buyType. An order detail page shows one order of the signed-in
 * company. The POST runs its checks in a fixed order: mobile format, operator lookup, admin
 * rights, company fetch, customer type, then the redirect. For upgrade orders, the order page
 * splits the body lines and adds a display-only price formula.
 */
#region 引用命名空间
using System;
using System.Web.Mvc;
using CALMENO.Framework;
using CALMENO.Public;
using CALMENO.InnerBLL.Enum;
using System.Text.RegularExpressions;
#endregion

namespace CALMENO.ERP.Portal.Controllers
{
    /// <summary>
    /// 购买前相关操作控制器
    /// </summary>
    public class BuyController : BasePortalController
    {
        #region 购买验证
        /// <summary>
        /// 购买验证获取
        /// </summary>
        /// <returns>视图结果</returns>
        public ActionResult CompanySure()
        {
            string buyType = "";
            // buyType stays empty when the "type" key is absent, so a missing value and an empty
            // value both take the error branch below.
            if (Request.QueryString["type"] != null)
            {
                buyType = Request.QueryString["type"].ToString();
            }
            if (buyType == null || buyType == "")
            {
                ViewBag.ErrorMsg = "参数丢失，请重新到购买页面点击购买";
                ViewBag.result = true;
            }
            else
            {
                ViewBag.buyType = buyType;
            }
            return View();
        }
        #endregion

        /// <summary>
        /// 购买验证提交
        /// </summary>
        /// <param name="collection">表单数据</param>
        /// <returns>视图结果</returns>
        [HttpPost]
        public ActionResult CompanySure(FormCollection collection)
        {
            string mobile = collection["telephone"].ToString();
            string buyType = collection["buyType"].ToString();
            // 验证手机号码
            if (mobile == null || mobile == "" || !Regex.IsMatch(mobile, @"^1[3-9]\d{9}$", RegexOptions.IgnoreCase))
            {
                // The pattern accepts exactly 11 digits that start with 1 followed by 3–9, so
                // 13800000000 passes while 12800000000 and 1380000000 fail. buyType is put back
                // into ViewBag for the redisplayed view.
                ViewBag.buyType = buyType;
                ViewBag.ErrorMsg = "请填写正确的手机号码";
                ViewBag.Result = true;
                return View();
            }
            //购买类型 为空判断
            if (buyType == null || buyType == "")
            {
                ViewBag.ErrorMsg = "参数丢失，请重新到购买页面点击购买";
                ViewBag.Result = true;
                return View();
            }
            // enterprisesInfo stays null unless the operator lookup and the admin check both pass,
            // and bReturn then decides between redirect and error view.
            HashObject enterprisesInfo = null;
            bool bReturn = false;
            int profileid = 0;
            // 根据手机号查询企业信息
            //1、新生产企业是对应的手机，（以前的就不用管了）
            //2、以前的企业（手机跟企业的对应可能和用户的手机不一样）
            try
            {
                // The mobile is looked up as a company operator, and a null result means no
                // operator has this number.
                HashObject opInfo = CALMENO.Framework.User.GetCompanyOpByMobile(mobile);
                if (opInfo != null) //如果该手机是一个操作员
                {
                    // profileid identifies the operator's company, and both it and opid default to
                    // 0 when absent from the record.
                    profileid = opInfo.GetInt("profileid", 0);
                    if (!Public.IsAdminByOp(opInfo.GetLong("opid", 0), profileid))//验证是否该操作员有权限
                    {
                        ViewBag.buyType = buyType;
                        ViewBag.ErrorMsg = "您不是管理员，请使用管理员手机进行验证购买";
                        ViewBag.Result = true;
                        return View();
                    }
                    enterprisesInfo = UserLogin.GetCompany(profileid);
                }
                else
                {
                    ViewBag.buyType = buyType;
                    ViewBag.ErrorMsg = "没有找到相关信息，请确认您的手机号码是否正确";
                    ViewBag.Result = true;
                    return View();
                }

                //验证客户类型							
                if (enterprisesInfo.GetValue("customertype", "").Equals("2") && buyType.Equals("0"))
                {
                    // A customer of type "2" cannot start a new product purchase (buyType "0").
                    // Any other buyType continues on to the value-added service page.
                    ViewBag.buyType = buyType;
                    ViewBag.ErrorMsg = "您已经是正式用户，如需续费或者升级，请先登录后在用户中心进行操作";
                    ViewBag.Result = true;
                    return View();
                }

            }
            catch (CompanyNotFoundException)
            {
                // A CompanyNotFoundException from the lookups leaves enterprisesInfo null, so
                // bReturn stays false and the "company name does not exist" view is returned.
                ViewBag.buyType = buyType;
                bReturn = false;
            }

            // 验证公司名称跳转页面需根据buyType类型确定跳转页面
            if (enterprisesInfo != null && enterprisesInfo.GetValue("companyid", 0L) > 0)
            {
                // A company counts as found only when its companyid is positive.
                bReturn = true;
            }
            if (bReturn)
            {
                // buyType "0" goes to the product payment scheme and any other non-empty value to
                // value-added services, both carrying companyid in the query string.
                if (buyType.Equals("0"))
                {
                    // 跳转到购买页面 			
                    return Redirect("/product/payscheme?companyid=" + enterprisesInfo.GetLong("companyid", 0));
                }
                else
                {
                    return Redirect("/Service/BuyValueAdd?companyid=" + enterprisesInfo.GetLong("companyid", 0));
                }

            }
            else
            {
                ViewBag.ErrorMsg = "公司名称不存在，请检查您的输入是否正确";
                ViewBag.Result = true;
                return View();
            }
        }

        /// <summary>
        /// 订单详情页
        /// </summary>
        /// <returns></returns>
        [AuthorizationAttribute]
        public ActionResult OrderDetail()
        {
            // orderID stays 0 when orderid is missing or not a valid long, which ends in the
            // CCException below.
            long orderID = 0;
            if (Request.QueryString["orderid"] != null)
            {
                long.TryParse(Request.QueryString["orderid"].ToString(), out orderID);
            }
            HashObject orderDetailInfo = new HashObject();
            if (orderID > 0)
            {
                BuyBLL buyBLL = new BuyBLL();
                // A null order becomes an empty HashObject, so the header is empty and companyid
                // reads 0.
                orderDetailInfo = buyBLL.GetOneOrder(orderID) ?? new HashObject();
                HashObject header = orderDetailInfo.GetValue<HashObject>("header", new HashObject());
                int orderType = header.GetValue<int>("ordertype", 0);//服务类型  0：购买订单  非0 ：续费+升级
                long profileid = header.GetLong("companyid", 0);
                // An order whose companyid differs from the current profile is refused with a
                // CCException instead of being shown.
                if (profileid != User.Current.CurrentProfileid)
                {
                    throw new CCException("参数传递错误");
                }
                // The company's system operator username is added to the header, and the header is
                // written back under the "header" key.
                header.Add("username", new BuyBLL().GetSysopByProfleid(profileid).GetString("username", "", 0, 0, "..."));
                orderDetailInfo["header", true] = header;
                if (orderType == (int)OrderType.Upgrade)
                {
                    HashObjectList oldList = new HashObjectList();//旧订单列表
                    HashObjectList pList = new HashObjectList();//升级订单列表
                    foreach (HashObject detail in orderDetailInfo.GetValue<HashObjectList>("body", new HashObjectList()))
                    {
                        // Body lines with flag 1 go to pList as upgraded services, and all other
                        // lines go to oldList.
                        if (detail.GetValue<int>("flag", 0) == 1)//服务是否为升级类型
                        {
                            pList.Add(detail);
                        }
                        else
                        {
                            oldList.Add(detail);
                        }
                    }
                    orderDetailInfo.Add("oldList", oldList);
                    orderDetailInfo.Add("pList", pList);
                    //升级服务信息

                    DateTime newexpired = header.GetValue<DateTime>("newexpiredate", default(DateTime));
                    DateTime createtime = header.GetValue<DateTime>("createtime", default(DateTime));
                    // days counts whole days from createtime to newexpiredate. Creation on 1
                    // January with expiry one non-leap year later gives 365.
                    TimeSpan sp = newexpired.Subtract(createtime);
                    int days = sp.Days;
                    // The price is only a display string and is not computed. With newprice 1200,
                    // oldprice 800 and 100 days, it reads "(1200 - 800)/365 * 100".
                    string upgradePrice = "(" + header.GetValue<string>("newprice", "") + " - " + header.GetValue<string>("oldprice", "") + ")/365 * " + days;
                    orderDetailInfo.Add("upgradePrice", upgradePrice);
                    orderDetailInfo.Add("days", days);
                }
            }
            else
            {
                // Reached when orderid is missing, unparsable, zero or negative.
                throw new CCException("参数传递错误");
            }
            return View(orderDetailInfo);
        }

    }
}
