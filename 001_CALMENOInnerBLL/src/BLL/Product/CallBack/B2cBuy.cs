/*
 * Saves a company's b2c purchase into its global_company record and prepares the upgrade choices
 * for the b2c product type. Both the purchase callback and the upgrade callback set the b2c
 * edition, user count, ownership flag and paid type from the request. The upgrade loader takes the
 * company's present b2c level and fetches one-year prices not below it. It then gathers those
 * prices per product and keeps the company's current price apart as the starting price.
 */
using CALMENO.DataAccess.Extend;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.Product.Interface;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using System;
using System.Text;

namespace CALMENO.InnerBLL.BLL.Product.CallBack
{
    /// <summary>
    /// 【b2c账号购买的产品回调】
    /// </summary>
    public class B2cBuy : ICallBackManager, ILoadDataManager, ICallUpgradeBackManage
    {
        /// <summary>
        /// Price queries use this product-store field. The write callbacks create a separate store
        /// bound to global_company.
        /// </summary>
        SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "product");
        /// <summary>
        /// 【回调函数】
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool ExcuteCallBack(HashObject data)
        {
            // Absent keys fall back to 0: without companyid the update targets companyid 0, and
            // without scale the user count is written as 0.
            var companyid = data.GetLong("companyid", 0);
            var productflag = data.GetInt("productflag", 0);
            var ediusercount = data.GetInt("scale", 0);
            var bll = new CustomerManager();
            var companyinfo = bll.GetAllInfo(companyid);
            HashObject cParam = new HashObject();
            cParam.Add("b2c_version", productflag);
            cParam.Add("b2c_usercount", ediusercount);
            // Sets b2c_has to 1 and the type to Pay, the pair that ExceteLoadUpgradeData checks
            // before treating the company as an existing buyer.
            cParam.Add("b2c_has", 1);
            cParam.Add("b2c_customertype", CustomerType.Pay);
            var dal = new SingleDALBaseMysql("ccglobal", "global_company");
            dal.UpdateByWhere(cParam, HashObject.CreateWith("companyid", companyid));
            // The result is true no matter how many rows were updated.
            return true;
        }

        /// <summary>
        /// 【升级数据加载】
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public HashObject ExceteLoadUpgradeData(HashObject data)
        {
            var companyid = data.GetLong("companyid", 0);
            // The request has to carry visibletype as a VisibleType value. It decides which
            // visibility condition is added to the price query.
            var visibletype = (VisibleType)data["visibletype", true];
            var companybll = new CustomerManager();
            var companyinfo = companybll.GetAllInfo(companyid);

            var b2cversion = companyinfo.GetInt("b2c_version", 0);
            var b2ccustomertype = companyinfo.GetInt("b2c_customertype", 0);
            var b2chas = companyinfo.GetInt("b2c_has", 0);
            // The company counts as a buyer only if b2c_customertype is Pay and b2c_has equals 1.
            // Non-buyers are offered prices starting from Googo2013 and the b2c_opcount scale.
            var isHasbuy = b2ccustomertype == (int)CustomerType.Pay && b2chas == 1 ? true : false;
            var productflag = isHasbuy ? b2cversion : (int)ProductFlag.Googo2013;
            var scale = isHasbuy ? companyinfo.GetInt("b2c_usercount", 0) : companyinfo.GetInt("b2c_opcount", 0);

            HashObject param = new HashObject();
            param.Add("scale", scale);
            // The offer is limited to one-year prices.
            param.Add("years", 1);
            param.Add("typeid", data.GetLong("typeid", 0));
            param.Add("product_flag", (int)productflag);
            var showSql = VisibleTypeSql.loadSql(visibletype).Trim();
            // Returns every price of the requested type whose edition and scale reach at least the
            // current level. For instance, edition 2 with 10 users yields rows with product_flag
            // >= 2 and scale >= 10.
            var sql = @"SELECT p.*,i.product_name,i.scale_name,i.scale_unit,i.product_flag
                            FROM product_price p
                            LEFT JOIN product_info i ON p.productid = i.productid
                            LEFT JOIN product_type t ON i.typeid = t.typeid 
                            WHERE i.typeid = @typeid
                            AND p.years = @years
                            AND (i.product_flag >= @product_flag AND p.scale >= @scale)";

            // The visibility condition is repeated for the type, product and price aliases, so all
            // three must satisfy it.
            sql = sql + " AND t." + showSql + " AND i." + showSql + " AND p." + showSql;
            sql = sql + " ORDER BY i.orderindex,p.scale";
            var list = dal.GetDataList(param, sql, SqlType.Text, 0);
            HashObject rtn = new HashObject();
            rtn["beforeprice", true] = 0;
            rtn["oldpriceid", true] = 0;
            HashObjectList productList = new HashObjectList();
            foreach (var item in list)
            {
                var isnew = false;
                // Looks for an entry with this productid already in productList, so that several
                // price rows of one product share a single entry.
                var proInfo = productList.SearchOne(new string[] { "productid" }, new string[] { item.GetString("productid", "", 0, 0, "...") });
                if (proInfo == null)
                {
                    proInfo = new HashObject();
                    proInfo.Add("productid", item["productid", true]);
                    proInfo.Add("product_name", item["product_name", true]);
                    proInfo.Add("scale_name", item["scale_name", true]);
                    proInfo.Add("scale_unit", item["scale_unit", true]);
                    isnew = true;
                }
                // For a buyer, the row equal to the current edition and scale is the price already
                // paid. It is stored as beforeprice and oldpriceid instead of being listed. For a
                // non-buyer, it is listed like any other row.
                if (item.GetInt("product_flag", 0) == productflag && item.GetInt("scale", 0) == scale)
                {
                    if (isHasbuy)
                    {
                        rtn["beforeprice", true] = item["price", true];
                        rtn["oldpriceid", true] = item.GetLong("priceid", 0);
                    }
                    else
                    {
                        var itemList = proInfo.GetValue<HashObjectList>("prices", new HashObjectList());
                        itemList.Add(item);
                        proInfo["prices", true] = itemList;
                    }

                }
                else
                {
                    var itemList = proInfo.GetValue<HashObjectList>("prices", new HashObjectList());
                    itemList.Add(item);
                    proInfo["prices", true] = itemList;
                }
                // Only a fresh entry that has gained a prices list is appended. An entry whose
                // first row went to beforeprice is rebuilt by the next row of that product.
                if (isnew && proInfo["prices", true] != null)
                {
                    productList.Add(proInfo);
                }
            }
            rtn.Add("productList", productList);
            // Remaining time until expiredate; the rounding up below turns 0.4 days into 1, while
            // an expired company gets zero or less.
            var days = companyinfo.GetDateTime("expiredate") - DateTime.Now;

            rtn.Add("days", Math.Ceiling(days.TotalDays));

            return rtn;
        }

        /// <summary>
        /// Writes the same four b2c columns as ExcuteCallBack, replacing the stored edition and
        /// user count with those of the upgrade.
        /// </summary>
        public bool ExcuteUpgradCallBack(HashObject data)
        {
            var companyid = data.GetLong("companyid", 0);
            var productflag = data.GetInt("productflag", 0);
            var ediusercount = data.GetInt("scale", 0);
            var bll = new CustomerManager();
            var companyinfo = bll.GetAllInfo(companyid);
            HashObject cParam = new HashObject();
            cParam.Add("b2c_version", productflag);
            cParam.Add("b2c_usercount", ediusercount);
            cParam.Add("b2c_has", 1);
            cParam.Add("b2c_customertype", CustomerType.Pay);
            var dal = new SingleDALBaseMysql("ccglobal", "global_company");
            dal.UpdateByWhere(cParam, HashObject.CreateWith("companyid", companyid));
            return true;
        }
    }
}
