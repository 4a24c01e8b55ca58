/*
 * Exercises the order and product services directly against the database. Trial customers are
 * registered, orders are submitted through the shared Submit helpers and then executed, and the
 * tests read back company, balance, rebate and order rows to check the effects. Submit is internal
 * so that the web tests can reuse it for orders placed outside the site. State builds up within
 * each test: an order must be submitted before it is executed, and a customer must hold an
 * executed base purchase before renew, upgrade or service orders are accepted.
 */
using System;
using System.Linq;
using CALMENO.Framework;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.Order;
using CALMENO.InnerBLL.BLL.Product;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 产品目录与余额、订单提交与执行（回调、余额、返点）
    /// </summary>
    public class OrderJobsTests
    {
        /// <summary>
        /// Registers a fresh trial company under a new mobile number. When agentid is positive, a
        /// direct update attaches the company to that agent; zero or a negative value leaves the
        /// company with no agent.
        /// </summary>
        private static long NewTrialCustomer(long agentid = 0)
        {
            long cid = new CustomerManager().PublicCustomerRegister(HashObject.CreateWith("cellphone", CustomerJobsTests.NewMobile()).With("password", "p")).GetLong("companyid");
            if (agentid > 0)
            {
                Db.Core.ExecuteNonQuery("UPDATE global_company SET agentid = @a WHERE companyid = @c", HashObject.CreateWith("a", agentid).With("c", cid));
            }
            return cid;
        }

        /// <summary>
        /// Turns each price id into a detail with quantity 1 and forwards to the detail overload,
        /// so Submit(cid, type, 102) sends one detail {priceid 102, qty 1}.
        /// </summary>
        internal static long Submit(long cid, OrderType type, params long[] priceids) => Submit(cid, type, priceids.Select(p => HashObject.CreateWith("priceid", p).With("qty", 1)).ToArray());

        internal static long Submit(long cid, OrderType type, params HashObject[] details)
        {
            // The payload carries an order header marked as a customer operation, the detail list
            // and a comma-joined copy of the price ids; for example, details 601 and 501 give
            // "601,501".
            HashObject data = HashObject.CreateWith("order", HashObject.CreateWith("companyid", cid).With("optype", (int)OrderOpType.Customer).With("ordertype", (int)type).With("opname", "客户"))
                .With("detailList", new HashObjectList(details)).With("priceids", string.Join(",", details.Select(d => d.GetLong("priceid"))));
            // Db.NewOrderSecond runs before every submission, both in this helper and in the web
            // helper.
            Db.NewOrderSecond();
            return new OrderManager().SubmitOrder(data).GetLong("orderid");
        }

        private static HashObject Company(long cid) => new CustomerManager().GetAllInfo(cid);

        private static HashObject One(string sql, long id) => Db.Core.GetData(sql, HashObject.CreateWith("id", id));

        [Fact]
        public void NewBuyMakesTrialCustomerPayingThenRefusesSecondBuy()
        {
            long cid = NewTrialCustomer();
            OrderManager om = new OrderManager();
            // Price 103 costs 5400. The order stays unfinished, with its payment record at status
            // 0, until ExecuteOrder runs.
            long orderid = Submit(cid, OrderType.BuyBase, 103);
            HashObject order = om.LoadOneOrder(orderid).GetValue<HashObject>("order", null);
            Assert.Equal(5400m, order.GetDecimal("customermoney"));
            Assert.Equal(1, om.GetCustomerUnfinishOrderCount(cid));
            Assert.Equal(0, om.LoadOrderPay(orderid).GetInt("status"));

            // Execution turns the trial into a paying Z-level standard customer with a two-year
            // expiry and 100 SMS. It also sets payment status 2, order status 10 and a successful
            // back flag on the detail.
            om.ExecuteOrder(orderid);
            HashObject company = Company(cid);
            Assert.Equal((int)CustomerType.Pay, company.GetInt("customertype"));
            Assert.Equal((int)CustomerLevel.Z, company.GetInt("customerlevel"));
            Assert.Equal((int)LkVersion.Standard, company.GetInt("lk_version"));
            Assert.Equal((int)BaseServiceFlag.ERP_Prof, company.GetInt("productversion"));
            Assert.Equal(DateTime.Now.Date.AddYears(2), company.GetDateTime("expiredate").Date);
            Assert.Equal(100, User.GetSmsBalance((int)cid));
            Assert.Equal(2, om.LoadOrderPay(orderid).GetInt("status"));
            Assert.Equal(10, om.LoadOneOrder(orderid).GetValue<HashObject>("order", null).GetInt("status"));
            Assert.Equal((int)BackFlag.Successed, One("SELECT backflag FROM global_companyorder_detail WHERE orderid = @id", orderid).GetInt("backflag"));
            Assert.Equal(2, One("SELECT years FROM global_company_product WHERE companyid = @id", cid).GetInt("years"));
            Assert.Contains(One("SELECT signingid FROM global_companyorder_users WHERE orderid = @id", orderid).GetLong("signingid"), new long[] { 2, 3 });
            Assert.Equal(0, om.GetCustomerUnfinishOrderCount(cid));
            // Executing the same order a second time is refused with a CCException.
            Assert.Equal("订单已经执行成功，请不要重复执行！", Assert.Throws<CCException>(() => om.ExecuteOrder(orderid)).Message);

            // Once the customer is paying, another new buy is refused. A renewal must also match
            // the current version and user count, which price 105 does not.
            Assert.Equal("您已经是正式客户，请选择续费、升级操作！", Assert.Throws<CCException>(() => Submit(cid, OrderType.BuyBase, 102)).Message);
            Assert.Equal("您选择的商品版本或者用户数与当前客户信息不一致！", Assert.Throws<CCException>(() => Submit(cid, OrderType.BaseRenew, 105)).Message);
            HashObject customerOrders = om.LoadCustomerOrder(cid);
            Assert.Single((HashObjectList)customerOrders["list"]);
            Assert.Equal(5400m, customerOrders.GetValue<HashObject>("sum", null).GetDecimal("paymoney"));
            Assert.Equal(1, om.LoadLotteryCondition(cid, DateTime.Today, DateTime.Today.AddDays(1)).GetInt("counts"));
        }

        [Fact]
        public void RenewUpgradeAndValueAddedProducts()
        {
            long cid = NewTrialCustomer();
            OrderManager om = new OrderManager();
            ProductManager pm = new ProductManager();
            // A renewal before any base purchase is refused.
            Assert.Equal("您还不是正式客户，请先进行新签！", Assert.Throws<CCException>(() => Submit(cid, OrderType.BaseRenew, 102)).Message);
            om.ExecuteOrder(Submit(cid, OrderType.BuyBase, 102));
            DateTime expire = Company(cid).GetDateTime("expiredate");

            // The renew offer for the bought price has scale 5 with three period choices.
            // Executing a renewal of 102 moves the expiry exactly one year past its previous
            // value.
            HashObject renew = pm.LoadRenewData(cid, false).Single();
            Assert.Equal(5, renew.GetInt("scale"));
            Assert.Equal(3, ((HashObjectList)renew["periodList"]).Count);
            om.ExecuteOrder(Submit(cid, OrderType.BaseRenew, 102));
            Assert.Equal(expire.AddYears(1), Company(cid).GetDateTime("expiredate"));

            // The upgrade entry for ERP points back at old price 102 and offers products 1 and 2.
            // The B2B entry offers a single price whose product_flag is 10.
            HashObjectList upgrade = pm.LoadUpgradeData(cid, false, VisibleType.Customer);
            HashObject erp = upgrade.Single(u => u.GetString("type_name") == "ERP进销存");
            Assert.Equal(102, erp.GetLong("oldpriceid"));
            Assert.Equal(new long[] { 1, 2 }, ((HashObjectList)erp["productList"]).Select(p => p.GetLong("productid")));
            Assert.Equal(10, upgrade.Single(u => u.GetString("type_name") == "B2B商城").GetValue<HashObjectList>("productList", null).Single().GetValue<HashObjectList>("prices", null).Single().GetInt("product_flag"));
            DateTime newExpire = Company(cid).GetDateTime("expiredate");
            //剩余两年每年差价 (800-600)*5，延长一年按新价 4000
            Assert.Equal(DateTime.Today.AddYears(2), newExpire.Date);
            // Worked check: with the expiry unchanged, the charge covers the two remaining years
            // at (800 − 600) × 5 = 1000 each, which is 2000. Moving the expiry one year further
            // adds 800 × 5 = 4000, which gives 6000.
            Assert.Equal(2000m, Math.Round(om.ComputeUpgradeMoneyByOneUser(newExpire, newExpire, 202, 102)));
            Assert.Equal(6000m, Math.Round(om.ComputeUpgradeMoneyByOneUser(newExpire.AddYears(1), newExpire, 202, 102)));
            // The upgrade detail names both the new price 202 and the replaced price 102.
            long upgradeOrder = Submit(cid, OrderType.Upgrade, HashObject.CreateWith("priceid", 202).With("oldpriceid", 102).With("qty", 1));
            Assert.True(om.LoadOneOrder(upgradeOrder).GetValue<HashObject>("order", null).GetDecimal("customermoney") > 0);
            om.ExecuteOrder(upgradeOrder);
            Assert.Equal((int)LkVersion.Strengthen, Company(cid).GetInt("lk_version"));

            // One service order holds two of 601, one of 501 and one of 301. SMS rises from 100 to
            // 2100, so each 601 adds 1000. The 501 gives product 5 a balance of 100, and the 301
            // switches B2B on with version 10.
            om.ExecuteOrder(Submit(cid, OrderType.BuyService, HashObject.CreateWith("priceid", 601).With("qty", 2), HashObject.CreateWith("priceid", 501).With("qty", 1), HashObject.CreateWith("priceid", 301).With("qty", 1)));
            Assert.Equal(2100, User.GetSmsBalance((int)cid));
            Assert.Equal(1, Company(cid).GetInt("b2b_has"));
            Assert.Equal(10, Company(cid).GetInt("b2b_version"));
            HashObjectList balances = pm.LoadProductBalanceByFlag(cid, ServiceType.ValueAddService);
            Assert.Equal(2000, balances.Single(b => b.GetLong("productid") == 6).GetInt("balance_count"));
            Assert.Equal(100, balances.Single(b => b.GetLong("productid") == 5).GetInt("balance_count"));
            // Balances now exist for products 2, 3, 5 and 6. They are sorted here because the
            // order in which they are returned is not asserted.
            Assert.Equal(new long[] { 2, 3, 5, 6 }, pm.LoadProductBalance(cid).Select(b => b.GetLong("productid")).OrderBy(p => p));

            //产品回调报告失败：订单不执行
            Db.Core.ExecuteNonQuery(@"INSERT IGNORE INTO product_info (productid, typeid, product_name, product_flag, deal_type, visible_type, buy_back_url) VALUES (99, 5, '回调失败', 1, 1, 0, 'CALMENO.InnerBLL.BLL.Product.CallBack.YuntongxunBalance');
                INSERT IGNORE INTO product_price (priceid, productid, scale, price, visible_type) VALUES (9901, 99, 1, 1, 0)", null);
            // INSERT IGNORE above lets reruns keep the existing product 99 and price 9901. The
            // product's buy_back_url names a callback class, and when that callback reports
            // failure, ExecuteOrder throws and the order never reaches status 10.
            long failing = Submit(cid, OrderType.BuyService, 9901);
            Assert.Equal("订单执行失败！", Assert.Throws<CCException>(() => om.ExecuteOrder(failing)).Message);
            Assert.NotEqual(10, om.LoadOneOrder(failing).GetValue<HashObject>("order", null).GetInt("status"));
        }

        [Fact]
        public void RebatesAndPromoterShares()
        {
            // Builds a three-level agent chain with discounts 0.4, 0.5 and 0.6 from top to bottom;
            // the customer belongs to the lowest agent.
            long grand = Db.Core.Insert("INSERT INTO global_agent (agentname, discount) VALUES (@n, 0.4)", HashObject.CreateWith("n", Db.Unique("g")));
            long parent = Db.Core.Insert("INSERT INTO global_agent (agentname, discount, parentid) VALUES (@n, 0.5, @p)", HashObject.CreateWith("n", Db.Unique("p")).With("p", grand));
            long agent = Db.Core.Insert("INSERT INTO global_agent (agentname, discount, parentid) VALUES (@n, 0.6, @p)", HashObject.CreateWith("n", Db.Unique("a")).With("p", parent));
            long cid = NewTrialCustomer(agent);
            // Creates two operator accounts. The update makes one the higher-up of the other and
            // sets the latter as the company's promoter.
            long up = Db.NewAgentOp(16), promoter = Db.NewAgentOp(16);
            Db.Core.ExecuteNonQuery("UPDATE global_agent_op SET higher_up = @u WHERE userid = @p; UPDATE global_company SET promoterid = @p WHERE companyid = @c",
                HashObject.CreateWith("u", up).With("p", promoter).With("c", cid));

            OrderManager om = new OrderManager();
            long orderid = Submit(cid, OrderType.BuyBase, 102);
            HashObject order = om.LoadOneOrder(orderid).GetValue<HashObject>("order", null);
            // Order 102 costs 3000. The expected shares match 10% (300) for the promoter and 5%
            // (150) for the promoter's higher-up.
            Assert.Equal(300m, order.GetDecimal("promoter_money"));
            Assert.Equal(150m, order.GetDecimal("up_promoter_money"));
            // The order's discount is set to the agent's 0.6. Writing rebates before execution
            // leaves no rebate row.
            Db.Core.ExecuteNonQuery("UPDATE global_companyorder SET discount = 0.6 WHERE orderid = @o", HashObject.CreateWith("o", orderid));
            om.WritePromoterPercentageAndAgentRebate(orderid);
            Assert.Null(One("SELECT rebate FROM global_agent_rebate WHERE orderid = @id", orderid));

            om.ExecuteOrder(orderid);
            // After execution, the expected rebates match 3000 × (1 − 0.6) = 1200 for the agent
            // and 3000 × 0.1 = 300 for each level above, which is the gap between adjacent
            // discounts. The agent's preinmoney receives the same 1200.
            om.WritePromoterPercentageAndAgentRebate(orderid);
            Func<long, decimal> rebate = a => Db.Core.GetData("SELECT rebate FROM global_agent_rebate WHERE orderid = @o AND agentid = @a", HashObject.CreateWith("o", orderid).With("a", a)).GetDecimal("rebate");
            Assert.Equal(1200m, rebate(agent));
            Assert.Equal(300m, rebate(parent));
            Assert.Equal(300m, rebate(grand));
            Assert.Equal(1200m, One("SELECT preinmoney FROM global_agent WHERE agentid = @id", agent).GetDecimal("preinmoney"));

            // Crediting 300 to the promoter shows up as that operator's balance.
            om.WritePromoterPercentage(promoter, orderid, 300m, 1, 0, "系统");
            Assert.Equal(300m, One("SELECT balance FROM global_agent_op WHERE userid = @id", promoter).GetDecimal("balance"));
        }

        [Fact]
        public void CatalogueTreesAndCart()
        {
            ProductManager pm = new ProductManager();
            // The customer-visible base-service tree lists ERP, B2B and B2C in that order. ERP's
            // first product offers 1, 5 and 10 users, and the 5-user scale has three periods.
            HashObjectList types = pm.LoadProductTypeTreeByFlag(ServiceType.BaseService, VisibleType.Customer, false, true);
            Assert.Equal(new[] { "ERP进销存", "B2B商城", "B2C商城" }, types.Select(t => t.GetString("type_name")));
            HashObject erp = types[0].GetValue<HashObjectList>("productList", null)[0];
            Assert.Equal(new[] { 1, 5, 10 }, erp.GetValue<HashObjectList>("scaleList", null).Select(s => s.GetInt("scale")));
            Assert.Equal(3, erp.GetValue<HashObjectList>("scaleList", null)[1].GetInt("periodCount"));
            // Passing true as the third argument narrows ERP's products to product 1.
            Assert.Equal(new long[] { 1 }, pm.LoadProductTypeTreeByFlag(ServiceType.BaseService, VisibleType.Customer, true, true)[0].GetValue<HashObjectList>("productList", null).Select(p => p.GetLong("productid")));
            // The value-added products are 5 and 6; passing 5 leaves only 6.
            Assert.Equal(new long[] { 5, 6 }, pm.LoadValueAddProductForCustomer().Select(p => p.GetLong("productid")));
            Assert.Equal(new long[] { 6 }, pm.LoadValueAddProductForCustomer(5).Select(p => p.GetLong("productid")));
            Assert.Equal(4, pm.LoadProductByFlagForCustomer(ServiceType.BaseService, true).Count);
            Assert.Equal(5, pm.LoadPriceByProduct(1, VisibleType.ALL).Count);
            Assert.Equal("进销存标准版", pm.LoadOnePriceDetail(103).GetString("product_name"));
            // Product 1 has a stored image beginning with byte 0xFF. Product 2 has none, so its
            // img is null.
            Assert.Equal(0xFF, ((byte[])pm.LoadImgByProduct(1)["img"])[0]);
            Assert.Null(pm.LoadImgByProduct(2)["img"]);
            Assert.Equal(600m, pm.LoadOneProduct(101, 2).GetDecimal("price"));
            Assert.Equal("B2B商城", pm.LoadOneProduct(2, 0).GetString("type_name"));
            // Only numeric ids produce prices: the quoted 601 is accepted, the token x;drop yields
            // nothing, and the result is prices 101 and 601.
            Assert.Equal(new long[] { 101, 601 }, pm.LoadPriceByIds("101, '601', x;drop").Select(p => p.GetLong("priceid")));
            Assert.Equal(1, pm.AddToCart(HashObject.CreateWith("companyid", 1).With("priceid", 101).With("qty", 2)));
        }
    }
}
