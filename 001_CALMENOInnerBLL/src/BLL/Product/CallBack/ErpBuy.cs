/*
 * Applies purchase, renewal and upgrade results to a company's row in the global_company table,
 * and builds the upgrade price list shown before an upgrade. ExcuteCallBack and
 * ExcuteUpgradCallBack both read the company's current state through CustomerManager.GetAllInfo
 * and collect the changed columns in one HashObject. They then write it with a single
 * UpdateByWhere keyed on companyid. For non-franchiser companies both share the same logic:
 * B2B/B2C module flags come from CompanyManager.GetNew2B2C, and when the ordered product flag
 * differs from the stored one, the ERP change_version interface is called before anything is
 * written. ExceteLoadUpgradeData only reads, querying product pricing through the dal field.
 */
using System;
using System.Collections.Generic;
using CALMENO.Public;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.Enum;
using CALMENO.InnerBLL.BLL.Product.Interface;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework;
using CALMENO.Framework.DAL;

namespace CALMENO.InnerBLL.BLL.Product.CallBack
{
    /// <summary>
    /// The instance keeps no per-call state apart from the dal field, so each call takes everything
    /// it needs from its data argument.
    /// </summary>
    public class ErpBuy : ICallBackManager, ILoadDataManager,ICallUpgradeBackManage
    {
        /// <summary>
        /// Connection to the product tables; only ExceteLoadUpgradeData uses it, while both
        /// callbacks open their own connection to global_company.
        /// </summary>
        SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "product");

        /// <summary>
        /// Handles a paid order. Franchiser orders only touch franchiser_* columns; other orders
        /// recompute expiry, B2B/B2C modules and seat count, and for BuyBase also the product
        /// flags. Returns true when the update affects at least one row.
        /// </summary>
        public bool ExcuteCallBack(HashObject data)
        {
            #region B2B增加
            long _companyid = data.GetLong("companyid");
            int _scale = data.GetInt("scale");
            int _years = data.GetInt("years");
            int _trydays = data.GetInt("trydays");

            bool isFranchiser = false;
            // A missing or unparsable is_for_franchiser leaves isFranchiser false, so the order is
            // handled as a normal product order.
            bool.TryParse(data.GetString("is_for_franchiser"), out isFranchiser);

            OrderType _orderType = (OrderType)data.GetInt("ordertype");
            
            // Snapshot of the company before the order; every comparison and every renewal base
            // date below is taken from it.
            HashObject oldinfo = new CustomerManager().GetAllInfo(_companyid);

            HashObject updateData = new HashObject();

            // BuyBase sets the franchiser seats and an expiry counted from now, while BaseRenew
            // extends the stored franchiser expiry, e.g. stored expiry plus 2 years for years = 2;
            // any other order type adds no columns here.
            if (isFranchiser)
            {
                if (_orderType == OrderType.BuyBase)
                {
                    updateData.Add("franchiser_usercount", _scale);
                    updateData.Add("franchiser_expiredate", DateTime.Now.AddYears(_years));
                }
                else if ((_orderType == OrderType.BaseRenew))
                {
                    updateData.Add("franchiser_expiredate", oldinfo.GetDateTime("franchiser_expiredate").AddYears(_years));
                }
            }
            else
            {
                int _productFlag = data.GetInt("productflag");
                int oldProductVersion = oldinfo.GetInt("lk_version");

                int _version = oldinfo.GetInt("productversion");
                int _productVersion = _version;
                // Module flags and versions for the ordered edition, given the modules the company
                // already has; b2b_has and b2c_has from it are written as they are and decide
                // whether each module's version, seats and expiry are set.
                HashObject v2b2c = CompanyManager.GetNew2B2C((LkVersion)_productFlag, (YesOrNo)oldinfo.GetInt("b2b_has"), (YesOrNo)oldinfo.GetInt("b2c_has"));

                // Renewing a service that has not yet lapsed stacks onto the current expiry, while
                // a first purchase or a lapsed service starts from today's date. E.g. years = 1
                // with 40 days left gives the current expiry plus one year; with the expiry
                // already past it gives today plus one year.
                DateTime _oldexpiredate = _orderType != OrderType.BuyBase && oldinfo.GetDateTime("expiredate") >= DateTime.Now ? oldinfo.GetDateTime("expiredate") : DateTime.Now.Date;
                DateTime _expiredate = _oldexpiredate.AddYears(_years);
                // A trial replaces the year-based result: expiry becomes now + trydays unless the
                // stored expiry is already later, in which case the stored date is kept.
                if (_trydays > 0)
                {
                    DateTime oldexpiredate = oldinfo.GetDateTime("expiredate");

                    // TimeSpan.Days truncates toward zero, so a stored expiry less than one whole
                    // day before now + trydays gives 0 here and the stored date is kept.
                    if ((oldexpiredate - DateTime.Now.AddDays(_trydays)).Days < 0)
                    {
                        _expiredate = DateTime.Now.AddDays(_trydays);
                    }
                    else
                    {
                        _expiredate = oldinfo.GetDateTime("expiredate");
                    }
                }

                updateData.Add("expiredate", _expiredate);
                int iB2BHas = v2b2c.GetInt("b2b_has");
                updateData.Add("b2b_has", iB2BHas);

                if (iB2BHas == (int)YesOrNo.Yes)
                {
                    updateData.Add("b2b_version", v2b2c.GetInt("b2b_version"));
                    updateData.Add("ediusercount", v2b2c.GetInt("edi_usercount"));
                    // Module expiry follows the main expiry so that both lapse together.
                    updateData.Add("b2b_expiredate", _expiredate);
                }

                int iB2CHas = v2b2c.GetInt("b2c_has");
                updateData.Add("b2c_has", iB2CHas);

                if (iB2CHas == (int)YesOrNo.Yes)
                {
                    updateData.Add("b2c_version", v2b2c.GetInt("b2c_version"));
                    updateData.Add("b2c_usercount", v2b2c.GetInt("b2c_usercount"));
                    updateData.Add("b2c_expiredate", _expiredate);
                }

                // The ERP version switch is considered only when the ordered flag differs from the
                // stored lk_version.
                if (_productFlag != oldinfo.GetInt("lk_version"))
                {
                    _productVersion = (int)CompanyManager.GetNewProductVersion((LkVersion)_productFlag, (BaseServiceFlag)_version);

                    // && binds tighter than ||, so the ERP call happens on a switch to or from
                    // Standard, or when the computed product version or either module flag differs
                    // from the stored value. Inside this block the flag always differs, because
                    // oldProductVersion holds lk_version.
                    if (_productFlag != oldProductVersion && (_productFlag == (int)LkVersion.Standard || oldProductVersion == (int)LkVersion.Standard) ||
                        (_version != _productVersion ||
                         oldinfo.GetInt("b2b_has") != iB2BHas ||
                         oldinfo.GetInt("b2c_has") != iB2CHas))
                    {
                        HashObject paramsv = new HashObject();
                        paramsv.Add("companyid", _companyid);
                        paramsv.Add("productversion", _productVersion);
                        paramsv.Add("lk_version", _productFlag);
                        paramsv.Add("b2b_has", iB2BHas);
                        paramsv.Add("b2b_version", updateData.GetInt("b2b_version"));
                        paramsv.Add("b2c_has", iB2CHas);
                        paramsv.Add("b2c_version", updateData.GetInt("b2c_version"));
                        // On success the ERP response is kept in the request cache under ErpData.
                        // On failure a CCException carries the ERP message, and the database
                        // update below never runs.
                        HashObject resultdata = CompanyManager.DoErpInterfaceByType(ErpInterface.change_version, paramsv);
                        bool success = false;
                        bool.TryParse(resultdata.GetString("success"), out success);
                        if (success)
                        {
                            CacheManager.SetRequestCache(RequestCacheKey.ErpData, resultdata);
                        }
                        else
                        {
                            throw new CCException("ERP版本切换失败！" + resultdata.GetString("message"));
                        }
                    }
                }

                // usercount is always the ordered scale; hascrmoa is 1 only when the resulting
                // product version is OAWUYE.
                updateData.Add("usercount", _scale);
                updateData.Add("hascrmoa", _productVersion == (int)ProductVersion.OAWUYE ? 1 : 0);
                // Only a first purchase writes paytime and the product flags, so renewals leave
                // lk_version and productversion unchanged. A company already marked Payed is
                // rejected with a CCException.
                if (_orderType == OrderType.BuyBase)
                {
                    if (oldinfo.GetInt("customertype") == (int)CustomerType.Payed)
                    {
                        throw new CCException("该客户已经购买了基础服务，请不要重复购买！");
                    }
                    updateData.Add("paytime", DateTime.Now);
                    updateData.Add("lk_version", _productFlag);
                    updateData.Add("productversion", _productVersion);
                }
            }

            // One write for every branch, keyed on companyid; the method returns true only when at
            // least one row was updated.
            return new SingleDALBaseMysql("ccglobal", "global_company").UpdateByWhere(updateData, HashObject.CreateWith("companyid", _companyid)) > 0;
            #endregion
        }

        /// <summary>
        /// Builds the upgrade offer. The price row matching the company's current flag and seat
        /// count becomes beforeprice/oldpriceid, and all other matching rows are grouped by product
        /// under productList. days holds the time left before the current expiry.
        /// </summary>
        public HashObject ExceteLoadUpgradeData(HashObject data)
        {
            long _companyid = data.GetLong("companyid");
            long _typeid = data.GetLong("typeid");
            // The visibility type selects a SQL fragment that is applied to the t, i and p tables.
            VisibleType _visibletype = (VisibleType)data["visibletype", true];

            string where = "";
            string filterWhere = "";
            string _sql = VisibleTypeSql.loadSql(_visibletype).Trim();
            string source_sql = _sql;

            bool for_set_agent = false;
            bool isFranchiser = false;
            bool.TryParse(data.GetString("for_set_agent"), out for_set_agent);
            bool.TryParse(data.GetString("is_for_franchiser"), out isFranchiser);
            // Unless for_set_agent parses as true, products flagged for_set_agent are excluded
            // from the product-table condition.
            if (!for_set_agent)
            {
                source_sql = source_sql + " AND i.for_set_agent = 0";
            }

            HashObject oldinfo = new CustomerManager().GetAllInfo(_companyid);

            int _productFlag = oldinfo.GetInt("lk_version");

            // Franchisers are priced under the Franchiser flag with their franchiser seat count;
            // other companies use their stored edition and usercount.
            int _priceFlag = isFranchiser ? (int)LkVersion.Franchiser : _productFlag;

            int iscale = (isFranchiser ? oldinfo.GetInt("franchiser_usercount") : oldinfo.GetInt("usercount"));
            // Only one-year prices are offered.
            int iyear = 1;

            HashObject objParamsValue = new HashObject();
            objParamsValue.Add("scale", iscale);
            objParamsValue.Add("years", iyear);
            objParamsValue.Add("typeid", _typeid);
            objParamsValue.Add("product_flag", _priceFlag);


            string sql = @"SELECT p.*,i.product_name,i.scale_name,i.scale_unit,i.product_flag,i.ultmust
                            FROM product_price p
                            LEFT JOIN product_info i ON p.productid = i.productid
                            LEFT JOIN product_type t ON i.typeid = t.typeid ";
            // Rows must match the company's product type and one year, with at least the current
            // seat count. Franchisers see only their own flag; others see their edition or any
            // higher flag.
            filterWhere = @"WHERE i.typeid = @typeid
                            AND p.years = @years
                            AND p.scale >= @scale #where";
            filterWhere += isFranchiser ?
                            " AND i.product_flag = @product_flag " :
                            " AND i.product_flag >= @product_flag ";
            where += " AND t." + _sql +
                        " AND (i." + source_sql + " OR i.product_flag = @product_flag) AND p." + _sql;

            sql += filterWhere;
            sql += " ORDER BY i.orderindex,p.scale,p.years;";

            // The visibility conditions on t, i and p go in as the #where parameter, matching the
            // #where token left in filterWhere. The i condition also admits rows whose flag equals
            // the priced flag.
            objParamsValue.Add("#where", where);

            HashObject data_map = new HashObject();

            // Both stay 0 when no row matches the current flag and seat count.
            data_map["beforeprice", true] = 0;
            data_map["oldpriceid", true] = 0;

            HashObjectList plist = new HashObjectList();

            var result = dal.GetDataList(objParamsValue, sql, SqlType.MySql);
            foreach (HashObject r in result)
            {
                bool isAdd = false;
                // Rows are grouped by productid. The first row of a product creates its entry with
                // name and scale fields.
                HashObject pobj = plist.SearchOne(new string[] { "productid" }, new string[] { r.GetString("productid") });

                if (pobj == null)
                {
                    pobj = new HashObject();
                    pobj.Add("productid", r["productid", true]);
                    pobj.Add("product_name", r["product_name", true]);
                    pobj.Add("scale_name", r["scale_name", true]);
                    pobj.Add("scale_unit", r["scale_unit", true]);
                    isAdd = true;
                }

                // The row for the current flag and seat count is the company's present price. It
                // is recorded, with a later matching row overwriting it, and it is kept out of the
                // prices list.
                if (r.GetInt("product_flag") == _priceFlag && r.GetInt("scale") == iscale)
                {
                    data_map["beforeprice", true] = r["price", true];
                    data_map["oldpriceid", true] = r.GetLong("priceid");
                }
                else
                {
                    HashObjectList prices = pobj.GetValue<HashObjectList>("prices", new HashObjectList());
                    prices.Add(r);
                    pobj["prices", true] = prices;
                }

                // A newly created entry joins plist only if a prices list was attached to it on
                // this row.
                if (isAdd && pobj["prices", true] != null)
                {
                    plist.Add(pobj);
                }
            }
            data_map.Add("productList", plist);

            TimeSpan ts = oldinfo.GetDateTime("expiredate") - DateTime.Now;

            // Rounded up, e.g. 10.2 days left gives 11; a lapsed expiry gives zero or a negative
            // count.
            data_map.Add("days", Math.Ceiling(ts.TotalDays));

            return data_map;
        }

        /// <summary>
        /// Applies an upgrade. Franchisers only get the new seat count. Other companies keep their
        /// expiry unless a trial or an explicit expiredate changes it, and always have the ordered
        /// flag, product version and seat count written.
        /// </summary>
        public bool ExcuteUpgradCallBack(HashObject data)
        {
            #region 升级增加
            long _companyid = data.GetLong("companyid");
            int _scale = data.GetInt("scale");

            bool isFranchiser = false;
            bool.TryParse(data.GetString("is_for_franchiser"), out isFranchiser);

            HashObject oldinfo = new CustomerManager().GetAllInfo(_companyid);

            HashObject updateData = new HashObject();

            if (isFranchiser)
            {
                updateData.Add("franchiser_usercount", _scale);
            }
            else
            {
                int _productFlag = data.GetInt("productflag");
                int oldProductVersion = oldinfo.GetInt("lk_version");

                int _version = oldinfo.GetInt("productversion");
                int _productVersion = _version;
                HashObject v2b2c = CompanyManager.GetNew2B2C((LkVersion)_productFlag, (YesOrNo)oldinfo.GetInt("b2b_has"), (YesOrNo)oldinfo.GetInt("b2c_has"));

                // By default the upgrade does not move the expiry.
                DateTime _expiredate = oldinfo.GetDateTime("expiredate");

                int _trydays = data.GetInt("trydays");

                if (_trydays > 0)
                {
                    DateTime oldexpiredate = oldinfo.GetDateTime("expiredate");

                    // A trial only extends: the expiry becomes now + trydays when the stored
                    // expiry is earlier by at least a whole day, as TimeSpan.Days counts;
                    // otherwise the stored date stays.
                    if ((oldexpiredate - DateTime.Now.AddDays(_trydays)).Days < 0)
                    {
                        _expiredate = DateTime.Now.AddDays(_trydays);
                    }
                }
                else if (data["expiredate", true] != null)
                {
                    // Without a trial, an expiredate supplied in data overrides the stored one.
                    _expiredate = data.GetDateTime("expiredate");
                }

                updateData.Add("expiredate", _expiredate);
                int iB2BHas = v2b2c.GetInt("b2b_has");
                updateData.Add("b2b_has", iB2BHas);

                if (iB2BHas == (int)YesOrNo.Yes)
                {
                    updateData.Add("b2b_version", v2b2c.GetInt("b2b_version"));
                    updateData.Add("ediusercount", v2b2c.GetInt("edi_usercount"));
                    updateData.Add("b2b_expiredate", _expiredate);
                }

                int iB2CHas = v2b2c.GetInt("b2c_has");
                updateData.Add("b2c_has", iB2CHas);

                if (iB2CHas == (int)YesOrNo.Yes)
                {
                    updateData.Add("b2c_version", v2b2c.GetInt("b2c_version"));
                    updateData.Add("b2c_usercount", v2b2c.GetInt("b2c_usercount"));
                    updateData.Add("b2c_expiredate", _expiredate);
                }

                // Same switch rule as in ExcuteCallBack: a failed ERP change_version call throws
                // before the update.
                if (_productFlag != oldinfo.GetInt("lk_version"))
                {
                    _productVersion = (int)CompanyManager.GetNewProductVersion((LkVersion)_productFlag, (BaseServiceFlag)_version);

                    if (_productFlag != oldProductVersion && (_productFlag == (int)LkVersion.Standard || oldProductVersion == (int)LkVersion.Standard) ||
                        (_version != _productVersion ||
                         oldinfo.GetInt("b2b_has") != iB2BHas ||
                         oldinfo.GetInt("b2c_has") != iB2CHas))
                    {
                        HashObject paramsv = new HashObject();
                        paramsv.Add("companyid", _companyid);
                        paramsv.Add("productversion", _productVersion);
                        paramsv.Add("lk_version", _productFlag);
                        paramsv.Add("b2b_has", iB2BHas);
                        paramsv.Add("b2b_version", updateData.GetInt("b2b_version"));
                        paramsv.Add("b2c_has", iB2CHas);
                        paramsv.Add("b2c_version", updateData.GetInt("b2c_version"));
                        HashObject resultdata = CompanyManager.DoErpInterfaceByType(ErpInterface.change_version, paramsv);
                        bool success = false;
                        bool.TryParse(resultdata.GetString("success"), out success);
                        if (success)
                        {
                            CacheManager.SetRequestCache(RequestCacheKey.ErpData, resultdata);
                        }
                        else
                        {
                            throw new CCException("ERP版本切换失败！" + resultdata.GetString("message"));
                        }
                    }
                }

                // Unlike ExcuteCallBack, the flags are written on every upgrade, not only on a
                // first purchase.
                updateData.Add("lk_version", _productFlag);
                updateData.Add("productversion", _productVersion);

                updateData.Add("usercount", _scale);
                updateData.Add("hascrmoa", _productVersion == (int)ProductVersion.OAWUYE ? 1 : 0);
            }

            //更新全局客户信息
            return new SingleDALBaseMysql("ccglobal", "global_company").UpdateByWhere(updateData, HashObject.CreateWith("companyid", _companyid)) > 0;
            #endregion
        }
    }
}
