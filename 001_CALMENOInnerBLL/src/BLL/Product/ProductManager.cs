/*
 * Reads the product catalogue and customer product balances through named statements on the
 * ccglobal product store. Types, products, scale prices and period prices are built into nested
 * trees, with each level calling the next loader once per row when children are requested. Most
 * catalogue loaders pass a visibility fragment from VisibleTypeSql under a "#" key. Balance and
 * upgrade loading hand some rows to classes named in the data, created by reflection through
 * IBalanceManager or ILoadDataManager, such as the b2b and b2c callbacks.
 */
using CALMENO.DataAccess.Extend;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.Product.Interface;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace CALMENO.InnerBLL.BLL.Product
{
    public class ProductManager
    {
        /// <summary>
        /// All queries in this class run against this single product store by statement name.
        /// </summary>
        SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "product");


        /// <summary>
        /// 【获取产品类型】
        /// </summary>
        /// <param name="serviceType">产品大类：基础产品，增值服务</param>
        /// <param name="visibleType">展示范围</param>
        /// <returns></returns>
        public HashObjectList LoadProductTypeByFlag(ServiceType serviceType, VisibleType visibleType)
        {
            HashObject param = new HashObject();
            param["flag"] = serviceType;
            // The fragment travels under a "#" key next to the bound flag, the same form the other
            // loaders use for SQL conditions.
            param["#visible_type"] = VisibleTypeSql.loadSql(visibleType);
            var rtn = dal.GetDataList(param, "load_type_by_flag", SqlType.MySql, 0);
            return rtn;
        }
        /// <summary>
        /// Builds the tree type → product → scale → period when loadChildren is set. Without
        /// loadChildren it returns the bare type list, and is_for_franchiser and for_set_agent have
        /// no effect.
        /// </summary>
        public HashObjectList LoadProductTypeTreeByFlag(ServiceType serviceType, VisibleType visibleType,bool is_for_franchiser,bool loadChildren = false,bool for_set_agent= false)
        {
            var rtn = this.LoadProductTypeByFlag(serviceType, visibleType);
            if (loadChildren)
            {
                foreach (var item in rtn)
                {
                    // The base-price statements are used only for the base service type.
                    var productlist = this.LoadProductTreeByType(item.GetLong("typeid", 0), visibleType, loadChildren, serviceType != ServiceType.BaseService ? false : true,for_set_agent);
                    //判断是否为合同系统：展示产品教育版；目前产品逻辑
                    if(serviceType == ServiceType.BaseService && is_for_franchiser)
                    {
                        // Franchiser requests for base services keep only products with
                        // product_flag 2, so productCount and exsitProduct describe that filtered
                        // list.
                        var list = productlist.FindAll(o => o.GetInt("product_flag",0) == 2);
                        item.Add("productList", list);
                        item.Add("productCount", list.Count);
                        item.Add("exsitProduct", list.Count > 0 ? true : false);
                    }
                    else
                    {
                        item.Add("productList", productlist);
                        item.Add("productCount", productlist.Count);
                        item.Add("exsitProduct", productlist.Count > 0 ? true : false);
                    }
                }
            }
            return rtn;
        }
        /// <summary>
        /// 【根据类型获取产品列表】
        /// </summary>
        /// <param name="typeid"></param>
        /// <param name="loadChildren"></param>
        /// <returns></returns>
        public HashObjectList LoadProductTreeByType(long typeid, VisibleType visibleType, bool loadChildren = false, bool isbase = false,bool for_set_agent = false)
        {
            var data_condition = VisibleTypeSql.loadSql(visibleType);
            if (!for_set_agent)
            {
                // Unless the request is for agent setup, the visibility condition is tightened.
                // For example, a condition X becomes " (X AND for_set_agent = 0) ", which hides
                // agent-only products.
                data_condition = string.Format(" ({0} AND for_set_agent = 0) ", data_condition);
            }
            HashObject param = new HashObject();
            param.Add("typeid", typeid);
            param.Add("#visible_type", data_condition);
            if (isbase)
            {
                // Base products come back ordered by edition flag, ascending.
                param.Add("#order", "product_flag ASC");
            }
            var rtn = dal.GetDataList(param, "load_product_by_type", SqlType.MySql, 0);
            if (loadChildren)
            {
                foreach (var item in rtn)
                {
                    // Each product row gets its scale list, and each scale in turn gets its
                    // periods, through LoadPriceTreeByProduct.
                    var scalelist = this.LoadPriceTreeByProduct(item.GetLong("productid", 0), visibleType, loadChildren, isbase);
                    item.Add("scaleList", scalelist);
                    item.Add("scaleCount", scalelist.Count);
                    item.Add("exsitScale", scalelist.Count > 0 ? true : false);
                }
            }
            return rtn;
        }
        /// <summary>
        /// 【获取定单商品类且是客户定购的数据】
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public HashObjectList LoadValueAddProductForCustomer(long typeid = 0)
        {
            // A typeid of 0 means no type filter: the statement without a type parameter is run.
            if (typeid == 0)
            {
                var rtn = dal.GetDataList(null, "load_value_add_product_for_customer", SqlType.MySql, 0);
                return rtn;
            }
            else
            {
                var param = HashObject.CreateWith("typeid", typeid);
                var rtn = dal.GetDataList(param, "load_value_add_product_for_customer_by_type", SqlType.MySql, 0);
                return rtn;
            }
        }
        /// <summary>
        /// 【根据产品flag获取产品数据】
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public HashObjectList LoadProductByFlagForCustomer(ServiceType serviceType, bool loadChildren = false)
        {
            var param = HashObject.CreateWith("flag", (int)serviceType);
            var rtn = dal.GetDataList(param, "load_product_by_flag_for_customer", SqlType.MySql, 0);

            if (loadChildren)
            {
                foreach (var item in rtn)
                {
                    // Customer-facing children always use the ForDetail visibility, whatever the
                    // caller's context, and base-price statements are used only for base services.
                    var scalelist = this.LoadPriceTreeByProduct(item.GetLong("productid", 0), VisibleType.ForDetail, loadChildren, serviceType == ServiceType.BaseService ? true : false);
                    item.Add("scaleList", scalelist);
                    item.Add("scaleCount", scalelist.Count);
                    item.Add("exsitScale", scalelist.Count > 0 ? true : false);
                }
            }
            return rtn;
        }


        /// <summary>
        /// 【根据产品id获取产品列表】
        /// </summary>
        /// <param name="typeid"></param>
        /// <param name="loadChildren"></param>
        /// <returns></returns>
        public HashObjectList LoadPriceTreeByProduct(long productid, VisibleType visibleType, bool loadChildren = false, bool isbase = false)
        {
            // isbase switches both this query and the period query below to their base-price
            // statements.
            var load_sql = isbase ? "load_base_price_tree_by_product" : "load_price_tree_by_product";
            var rtn = dal.GetDataList(HashObject.CreateWith("productid", productid).With("#visible_type", VisibleTypeSql.loadSql(visibleType)), load_sql, SqlType.MySql, 0);
            if (loadChildren)
            {
                foreach (var item in rtn)
                {
                    // Periods are looked up by this productid and the row's scale with the same
                    // visibility, so every scale row gets its own periodList.
                    var periodlist = this.LoadPriceTreeByProductAndScale(productid, item.GetInt("scale", 0), visibleType, isbase);
                    item.Add("periodList", periodlist);
                    item.Add("periodCount", periodlist.Count);
                    item.Add("exsitPeriod", periodlist.Count > 0 ? true : false);
                }
            }
            return rtn;
        }
        #region 加载商品相关的详情和列表
        /// <summary>
        /// 【根据商品ID获取产品列表】
        /// </summary>
        /// <param name="productid"></param>
        /// <returns></returns>
        public HashObjectList LoadPriceByProduct(long productid, VisibleType visibleType)
        {
            var rtn = dal.GetDataList(HashObject.CreateWith("productid", productid).With("#visible_type", VisibleTypeSql.loadSql(visibleType)), "load_price_by_product", SqlType.MySql, 0);
            return rtn;
        }
        /// <summary>
        /// 【根据商品，标准获取定价列表】
        /// </summary>
        /// <param name="productid"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public HashObjectList LoadPriceTreeByProductAndScale(long productid, int scale, VisibleType visibleType, bool isbase = false)
        {
            var load_sql = isbase ? "load_base_price_by_product_and_scale" : "load_price_by_product_and_scale";
            var rtn = dal.GetDataList(HashObject.CreateWith("productid", productid).With("scale", scale).With("#visible_type", VisibleTypeSql.loadSql(visibleType)), load_sql, SqlType.MySql, 0);
            return rtn;
        }
        /// <summary>
        /// 【加载单个商品】
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public HashObject LoadOneProduct(long id, int type = 1)
        {
            // type selects the statement: 0 loads a type, 2 loads a price, and 1 or any other
            // value loads a product.
            var load_sql = "load_one_product";
            if (type == 0)
            {
                load_sql = "load_one_type";
            }
            else if (type == 2)
            {
                load_sql = "load_one_price";
            }
            var param = HashObject.CreateWith("id", id);
            var rtn = dal.GetData(param, load_sql, SqlType.MySql);
            return rtn;
        }
        /// <summary>
        /// 【根据priceid加载一条价格的所有信息】
        /// </summary>
        /// <param name="priceid"></param>
        /// <returns></returns>
        public HashObject LoadOnePriceDetail(long priceid)
        {
            var param = HashObject.CreateWith("priceid", priceid);
            var rtn = dal.GetData(param, "load_one_price_detail", SqlType.MySql);
            return rtn;
        }
        /// <summary>
        /// 【加载某个商品的图片地址】
        /// </summary>
        /// <param name="productid"></param>
        /// <returns></returns>
        public HashObject LoadImgByProduct(long productid)
        {
            var param = HashObject.CreateWith("productid", productid);
            var rtn = dal.GetData(param, "load_img_by_product", SqlType.MySql);
            return rtn;
        }
        #endregion
        /// <summary>
        /// 【商品加入购物车】
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public int AddToCart(HashObject param)
        {

            // Returns the statement's ExecuteNonQuery result as is.
            var rtn = dal.ExecuteNonQuery(param, "add_price_to_cart", SqlType.MySql);
            return rtn;
        }

        /// <summary>
        /// 【根据价格Id获取一组价格】
        /// </summary>
        /// <param name="priceids"></param>
        /// <returns></returns>
        public HashObjectList LoadPriceByIds(string priceids)
        {
            // Keeps only ids that parse as long after trimming spaces and single quotes; for
            // example "12, '34',abc" becomes "12,34". A null input stays null, and an input with
            // no valid id becomes an empty string.
            var safeIds = priceids == null ? null : string.Join(",", priceids.Split(',').Select(o => o.Trim().Trim('\'')).Where(o => { long v; return long.TryParse(o, out v); }));
            HashObject param = HashObject.CreateWith("#priceids", safeIds);
            HashObjectList rtn = dal.GetDataList(param, "load_price_by_ids", SqlType.MySql, 0);
            return rtn;

        }
        /// <summary>
        /// 【客户/企业产品余额--某条产品】
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public HashObject LoadProductBalance(long companyid, long productid)
        {
            HashObject param = HashObject.CreateWith("companyid", companyid).With("productid", productid);
            return dal.GetData(param, "load_customer_product_by_productid", SqlType.MySql);
        }
        /// <summary>
        /// 【客户/企业产品余额--所有产品】
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public HashObjectList LoadProductBalance(long companyid)
        {
            HashObject param = HashObject.CreateWith("companyid", companyid);
            return dal.GetDataList(param, "load_customer_product", SqlType.MySql, 0);
        }
        /// <summary>
        /// 【客户/企业产品余额--->品类】
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public HashObjectList LoadProductBalanceByFlag(long companyid, ServiceType serviceType = ServiceType.BaseService)
        {
            HashObject param = HashObject.CreateWith("companyid", companyid).With("flag", serviceType);
            var rtn = dal.GetDataList(param, "load_customer_product_by_flag", SqlType.MySql, 0);

            // Only value-add rows can have their stored balance replaced by a live one.
            if (serviceType == ServiceType.ValueAddService)
            {
                foreach (var item in rtn)
                {
                    var dealtype = item.GetInt("deal_type", 0);
                    if (dealtype == (int)ValueAddDealType.AddOrMinus)
                    {
                        // balance_url names a type to instantiate when balance_url_type is 0. Rows
                        // with other url types, or with an empty url, keep their stored
                        // balance_count.
                        var serviceZOrl = item.GetString("balance_url", "", 0, 0, "...");
                        if (!string.IsNullOrEmpty(serviceZOrl) && item.GetInt("balance_url_type", 0) == 0)
                        {
                            var z_serviceManage = Activator.CreateInstance(Type.GetType(serviceZOrl));
                            if (z_serviceManage is IBalanceManager)
                            {
                                IBalanceManager z_srvManage = (IBalanceManager)z_serviceManage;
                                HashObject o = new HashObject();
                                o.Add("companyid", companyid);
                                o.Add("productflag", item["product_flag", true]);
                                // The live balance is capped at total_count: a reported 120
                                // against a total of 100 gives 100.
                                var balance = z_srvManage.LoadProductBalance(o);
                                if (balance > item.GetInt("total_count", 0))
                                {
                                    balance = item.GetInt("total_count", 0);
                                }
                                item["balance_count", true] = balance;
                            }
                        }
                    }
                }
            }


            return rtn;

        }
        /// <summary>
        /// 【客户/企业产品余额 保存】
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public long SaveProductBalance(HashObject data)
        {
            // A missing balanceid selects the insert statement; any present value selects the
            // update.
            var load_sql = "update_balance";
            var balanceid = data["balanceid", true];
            if (balanceid == null)
            {
                load_sql = "insert_balance";
            }
            return dal.ExecuteNonQuery(data, load_sql, SqlType.MySql);
        }
        /// <summary>
        /// 【续费加载服务续订】
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public HashObjectList LoadRenewData(long companyid, bool is_for_franchiser, ServiceType serviceType = ServiceType.BaseService)
        {

            HashObject  param = new HashObject();
            param.Add("companyid", companyid);
            param.Add("flag", serviceType);
            var rtn = new HashObjectList();
            // Franchiser base-service renewals list the flag 2 products and give each one the
            // company's franchiser_usercount as its scale. Other cases load the company's current
            // price details, which carry their own scale.
            if (serviceType == ServiceType.BaseService&&is_for_franchiser)
            {
                //续费合同系统为教育版
                //分账号点数已购买
                param.Add("product_flag", 2);
                rtn = dal.GetDataList(param, "load_product_by_flag", SqlType.MySql, 0);
                var companybll = new CustomerManager();
                var companyinfo = companybll.GetAllInfo(companyid);
                var childrenCount = companyinfo.GetInt("franchiser_usercount", 0);
                foreach (var item in rtn)
                {
                    item.Add("scale", childrenCount);
                }

            }
            else
            {
                rtn = dal.GetDataList(param, "load_one_price_detail_by_companyinfo", SqlType.MySql, 0);
            }
            
            
            if (rtn != null && rtn.Count > 0)
            {
                foreach (var item in rtn)
                {
                    // Renewal periods are searched with VisibleType.ALL, so a scale's periods
                    // appear regardless of the caller's visibility.
                    var periodlist = this.LoadPriceTreeByProductAndScale(item.GetLong("productid", 0), item.GetInt("scale", 0), VisibleType.ALL);
                    item.Add("periodList", periodlist);
                }
            }
            return rtn;
        }
        /// <summary>
        /// 【服务升级】
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="visibleType"></param>
        /// <returns></returns>
        public HashObjectList LoadUpgradeData(long companyid, bool is_for_franchiser, VisibleType visibleType = VisibleType.ALL,bool for_set_agent = false)
        {

            var rtn = new HashObjectList();
            var producttypes = this.LoadProductTypeByFlag(ServiceType.BaseService, visibleType);
            if (producttypes == null)
            {
                // A null type list yields null rather than an empty list.
                rtn = null;
            }
            else
            {
                var companybll = new CustomerManager();
                var companyinfo = companybll.GetAllInfo(companyid);
                foreach (var item in producttypes)
                {
                    // Types without an upgrade_url, or whose class does not implement
                    // ILoadDataManager, add nothing to the result.
                    var upgradeUrl = item.GetString("upgrade_url", "", 0, 0, "...");
                    if (!string.IsNullOrEmpty(upgradeUrl))
                    {
                        HashObject tmp = new HashObject();
                        HashObject para = new HashObject();
                        para.Add("companyid", companyid);
                        para.Add("typeid", item.GetLong("typeid", 0));
                        para.Add("visibletype", visibleType);
                        para.Add("for_set_agent", for_set_agent);
                        // The callbacks in this document read only companyid, typeid and
                        // visibletype from this set.
                        para.Add("is_for_franchiser", is_for_franchiser);
                        var managebll = Activator.CreateInstance(Type.GetType(upgradeUrl));
                        if (managebll is ILoadDataManager)
                        {
                            //调用加载数据的接口
                            tmp = ((ILoadDataManager)managebll).ExceteLoadUpgradeData(para);    
                            // Labels each upgrade offer with its type name, so the result holds
                            // one entry per type with a loader.
                            tmp.Add("type_name", item.GetString("type_name", "", 0, 0, "..."));

                            rtn.Add(tmp);
                        }
                    }
                }
            }
            return rtn;
        }
    }
}
