/*
 * Handles the life cycle of customer orders: pricing and validating a new order, executing it once
 * paid, and paying out agent rebates and promoter percentages afterwards. SubmitOrder prices each
 * detail, calls CanBuyBaseProduct for base products and, for upgrades, prorates money with
 * GetInterverYears, GetInterverDays and ComputeUpgradeMoneyByOneUser. It then inserts the order
 * and its details inside one TransScope. ExecuteOrder reloads the order through LoadOneOrder,
 * marks it finished and paid, runs product callbacks found by reflection, saves product balances
 * and updates the company row. On any failure it reverts the ERP version change from
 * request-cached data. Most reads and writes go through the shared dal field; company and order
 * tables get their own short-lived DAL instances.
 */
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework;
using CALMENO.Framework.DAL;
using CALMENO.InnerBLL.BLL.Agent;
using CALMENO.InnerBLL.BLL.Customer;
using CALMENO.InnerBLL.BLL.Product;
using CALMENO.InnerBLL.BLL.Product.Interface;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using CALMENO.Public.Weixin;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace CALMENO.InnerBLL.BLL.Order
{

	/// <summary>
	/// Holds no state other than the dal field, so each method stands alone and is driven only by
	/// its arguments and the rows it loads.
	/// </summary>
	public class OrderManager
	{
		/// <summary>
		/// Bound to the "ccglobal" connection and the "order" statement set; every named statement
		/// below runs through it except where a method builds its own SingleDALBaseMysql for
		/// global_companyorder or global_company.
		/// </summary>
		private SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "order");

		/// <summary>
		/// Counts the order's detail rows flagged toformal; ExecuteOrder uses a non-zero count to
		/// turn the company into a paying, level-Z customer. A missing row gives 0.
		/// </summary>
		public int LoadOrderToformalProductCount(long orderid)
		{
			return dal.GetData(HashObject.CreateWith("orderid", orderid).With("toformal", YesOrNo.Yes), "load_order_toformal_product_count").GetInt("counts", 0);
		}

		/// <summary>
		/// Writes rebates only for finished, non-filiale orders whose is_old_pay is 0; any other
		/// order returns without writing. The direct agent's rebate is written here, then
		/// WriteParentAgentRebate cascades to the parent and grandparent agents.
		/// </summary>
		public void WritePromoterPercentageAndAgentRebate(long orderid)
		{
			HashObject order = dal.GetData(HashObject.CreateWith("orderid", orderid), "load_one_order");
			if (order.GetInt("is_old_pay", 0) == 0)
			{
				OrderType orderType = (OrderType)order.GetInt("ordertype", 0);
				OrderOpType optype = (OrderOpType)order.GetInt("optype", 0);
				// Sums only detail totals priced by the order discount (no agent_discount), and
				// later becomes the base for the parent agent cascade on service orders.
				decimal service_money = 0m;
				if (order.GetInt("status", 0) != OrderStatus.Finished._Int())
				{
					return;
				}
				decimal customerMoney = order.GetDecimal("customermoney", 0m, 4);
				long agentid = order.GetLong("agentid", 0L);
				if (order.GetInt("is_filiale", 0) == 0)
				{
					decimal discount = order.GetDecimal("discount", 0m, 4);
					decimal preinMoney = order.GetDecimal("preinmoney", 0m, 4);
					decimal rebateRatio = 0m;
					// Capping discount at 1 keeps the base ratio from going negative: a discount
					// of 0.8 gives a rebateRatio of 0.2, while 1.2 is treated as 1 and gives 0.
					discount = ((discount > 1m) ? 1m : discount);
					rebateRatio = 1m - discount;
					if (orderType == OrderType.BuyService)
					{
						HashObjectList details = dal.GetDataList(HashObject.CreateWith("orderid", orderid), "load_order_detail_price_and_discount");
						decimal rebate = default(decimal);
						// A detail with its own agent price earns the gap to that price; any other
						// earns totalmoney times (1 - discount). Example: totalmoney 1000 at
						// discount 0.8 adds 200 to rebate and 1000 to service_money.
						foreach (HashObject item in details)
						{
							decimal totalMoney = item.GetDecimal("totalmoney", 0m, 4);
							if (item.GetDecimal("agent_discount", 0m, 4) > 0m)
							{
								rebate += totalMoney - item.GetDecimal("agent_discount", 0m, 4);
								continue;
							}
							rebate += totalMoney * (1m - discount);
							service_money += totalMoney;
						}
						// The order's cutoffmoney reduces both the agent's rebate and the cascade
						// base by the same amount.
						rebate -= order.GetDecimal("cutoffmoney", 0m, 4);
						service_money -= order.GetDecimal("cutoffmoney", 0m, 4);
						// Service rebates go to the agent only for orders the customer placed and
						// only when positive; rows written through parent_agent_rebate carry the
						// new balance in remianmoney.
						if (rebate > 0m && optype == OrderOpType.Customer)
						{
							HashObject rebateInfo = new HashObject();
							rebateInfo.Add("agentid", agentid);
							rebateInfo.Add("rebate", rebate);
							rebateInfo.Add("orderid", orderid);
							// The balance written with the row is the order's preinmoney plus this
							// rebate, e.g. 300 + 200 = 500.
							rebateInfo.Add("remianmoney", preinMoney + rebate);
							rebateInfo.Add("opid", order.GetLong("opid", 0L));
							rebateInfo.Add("oprealname", order.GetString("opname", "", 0, 0, "..."));
							rebateInfo.Add("modifytime", DateTime.Now);
							rebateInfo.Add("remark", $"来自客户订单{orderid}返点");
							HashObject parameter = rebateInfo;
							dal.ExecuteNonQuery(parameter, "parent_agent_rebate");
						}
					}
					else
					{
						// For a trusted base purchase the lk_percent share is taken out of the
						// ratio: discount 0.7 and lk_percent 0.1 leave 0.2.
						if (orderType == OrderType.BuyBase && order.GetInt("agent_trust", 0) == 1)
						{
							rebateRatio -= order.GetDecimal("lk_percent", 0m, 4);
						}
						// The rebate is customermoney times the remaining ratio, e.g. 5000 × 0.2 =
						// 1000; a ratio of zero or less writes nothing.
						if (rebateRatio > 0m)
						{
							HashObject rebateInfo = new HashObject();
							rebateInfo.Add("agentid", agentid);
							rebateInfo.Add("rebate", customerMoney * rebateRatio);
							rebateInfo.Add("orderid", orderid);
							rebateInfo.Add("remianmoney", preinMoney + customerMoney * rebateRatio);
							rebateInfo.Add("opid", order.GetLong("opid", 0L));
							rebateInfo.Add("oprealname", order.GetString("opname", "", 0, 0, "..."));
							rebateInfo.Add("modifytime", DateTime.Now);
							rebateInfo.Add("remark", $"来自客户订单{orderid}返点");
							HashObject parameter = rebateInfo;
							dal.ExecuteNonQuery(parameter, "parent_agent_rebate");
						}
					}
					// A trusted base purchase also hands the company over to the agent's first
					// saler through modify_company_agent_trust.
					if (orderType == OrderType.BuyBase && order.GetInt("agent_trust", 0) == 1)
					{
						long agentFirstSaler = AgentManager.GetAgentFirstSaler(agentid);
						HashObject trustInfo = HashObject.CreateWith("companyid", order.GetLong("companyid", 0L));
						trustInfo.With("salerid", agentFirstSaler);
						dal.ExecuteNonQuery(trustInfo, "modify_company_agent_trust");
					}
					// For service orders the cascade base switches to the summed service money,
					// floored at zero; other order types keep customermoney.
					if (orderType == OrderType.BuyService)
					{
						customerMoney = ((service_money > 0m) ? service_money : 0m);
					}
					if (customerMoney > 0m)
					{
						// Runs for any positive base, so the parent cascade happens even when the
						// direct agent received no rebate.
						WriteParentAgentRebate(agentid, orderid, customerMoney, order.GetLong("opid", 0L), order.GetString("opname", "", 0, 0, "..."));
					}
				}
			}
		}

		/// <summary>
		/// Pays the parent the gap between the order's discount and the parent's, and the
		/// grandparent the gap between the parent's and its own, both times ordermoney. A stored
		/// discount of 0 is read as 1. Example: order 0.8, parent 0.7, grandparent 0.6 on 10000
		/// give 1000 each. The grandparent is only considered when a parent exists, and a
		/// non-positive gap writes nothing.
		/// </summary>
		public void WriteParentAgentRebate(long agentid, long orderid, decimal ordermoney, long opid, string opname)
		{
			HashObject agentInfo = dal.GetData(HashObject.CreateWith("orderid", orderid), "load_parent_agent_info");
			long parentAgentid = agentInfo.GetLong("p_agentid", 0L);
			long grandParentAgentid = agentInfo.GetLong("pp_agentid", 0L);
			decimal orderDiscount = (agentInfo.GetDecimal("order_discount", 0m, 4) == 0m) ? 1m : agentInfo.GetDecimal("order_discount", 0m, 4);
			decimal parentDiscount = (agentInfo.GetDecimal("p_discount", 0m, 4) == 0m) ? 1m : agentInfo.GetDecimal("p_discount", 0m, 4);
			decimal grandParentDiscount = (agentInfo.GetDecimal("pp_discount", 0m, 4) == 0m) ? 1m : agentInfo.GetDecimal("pp_discount", 0m, 4);
			decimal parentPreinMoney = agentInfo.GetDecimal("p_preinmoney", 0m, 4);
			decimal grandParentPreinMoney = agentInfo.GetDecimal("pp_preinmoney", 0m, 4);
			if (parentAgentid > 0)
			{
				decimal parentRebate = (orderDiscount - parentDiscount) * ordermoney;
				// The remaining balance recorded with the rebate row is the parent's preinmoney
				// plus this rebate.
				decimal parentRemain = parentPreinMoney + parentRebate;
				if (parentRebate > 0m)
				{
					HashObject rebateInfo = new HashObject();
					rebateInfo.Add("agentid", parentAgentid);
					rebateInfo.Add("rebate", parentRebate);
					rebateInfo.Add("orderid", orderid);
					rebateInfo.Add("remianmoney", parentRemain);
					rebateInfo.Add("opid", opid);
					rebateInfo.Add("oprealname", opname);
					rebateInfo.Add("modifytime", DateTime.Now);
					rebateInfo.Add("remark", $"来自子级代理{agentInfo.GetString("agentrealname", "", 0, 0, "...")}的订单返点");
					HashObject parameter = rebateInfo;
					dal.ExecuteNonQuery(parameter, "parent_agent_rebate");
				}
				if (grandParentAgentid > 0)
				{
					// Measured against the parent's discount, not the order's, so each level earns
					// only its own margin.
					decimal grandParentRebate = (parentDiscount - grandParentDiscount) * ordermoney;
					decimal grandParentRemain = grandParentPreinMoney + grandParentRebate;
					if (grandParentRebate > 0m)
					{
						HashObject rebateInfo = new HashObject();
						rebateInfo.Add("agentid", grandParentAgentid);
						rebateInfo.Add("rebate", grandParentRebate);
						rebateInfo.Add("orderid", orderid);
						rebateInfo.Add("remianmoney", grandParentRemain);
						rebateInfo.Add("opid", opid);
						rebateInfo.Add("oprealname", opname);
						rebateInfo.Add("modifytime", DateTime.Now);
						rebateInfo.Add("remark", $"来自子级代理{agentInfo.GetString("p_agentrealname", "", 0, 0, "...")}的下属代理{agentInfo.GetString("agentrealname", "", 0, 0, "...")}的订单返点");
						HashObject parameter = rebateInfo;
						dal.ExecuteNonQuery(parameter, "parent_agent_rebate");
					}
				}
			}
		}

		/// <summary>
		/// Credits the agent linked to the user with money; remianmoney is that agent's current
		/// balance plus money. When get_agent_op returns nothing, nothing is written.
		/// </summary>
		public void WritePromoterPercentage(long userid, long orderid, decimal money, int paytype, long opid, string oprealname)
		{
			HashObject agentOp = dal.GetData(HashObject.CreateWith("userid", userid), "get_agent_op");
			if (agentOp != null && agentOp.Count > 0)
			{
				HashObject percentage = new HashObject();
				percentage.Add("agentid", agentOp.GetLong("agentid", 0L));
				percentage.Add("userid", userid);
				percentage.Add("orderid", orderid);
				percentage.Add("money", money);
				percentage.Add("remianmoney", agentOp.GetDecimal("balance", 0m, 4) + money);
				percentage.Add("paytype", paytype);
				percentage.Add("opid", opid);
				percentage.Add("oprealname", oprealname);
				percentage.Add("modifytime", DateTime.Now);
				HashObject parameter = percentage;
				dal.ExecuteNonQuery(parameter, "promoter_percentage");
			}
		}

		/// <summary>
		/// Both statements receive the same companyid/optype parameters, so the list and its sum
		/// describe the same set of orders.
		/// </summary>
		public HashObject LoadCustomerOrder(long companyid, OrderOpType optype = OrderOpType.Customer)
		{
			HashObject result = new HashObject();
			HashObject condition = new HashObject();
			condition.Add("companyid", companyid);
			condition.Add("optype", optype);
			HashObject parameter = condition;
			result.Add("list", dal.GetDataList(parameter, "load_orders_by_customer"));
			result.Add("sum", dal.GetData(parameter, "load_sum_orders_by_customer"));
			return result;
		}

		/// <summary>
		/// Passes a fixed type and three fixed status codes to the statement; SubmitOrder refuses
		/// to submit for a company while this count is above zero, except for customer-placed or
		/// service orders.
		/// </summary>
		public int GetCustomerUnfinishOrderCount(long companyid)
		{
			HashObject condition = new HashObject();
			condition.Add("companyid", companyid);
			condition.Add("type", 4);
			condition.Add("status1", 10);
			condition.Add("status2", 9);
			condition.Add("status3", 11);
			HashObject parameter = condition;
			return dal.GetData(parameter, "get_customer_unfinish_order_count").GetInt("counts", 0);
		}

		/// <summary>
		/// Bundles the order row, its detail rows and its pay row under "order", "list" and
		/// "paylog"; ExecuteOrder and UpdateOrderExcuteResult read from this shape.
		/// </summary>
		public HashObject LoadOneOrder(long orderid)
		{
			HashObject result = new HashObject();
			result.Add("order", dal.GetData(HashObject.CreateWith("orderid", orderid), "load_one_order"));
			result.Add("list", dal.GetDataList(HashObject.CreateWith("orderid", orderid), "load_order_details"));
			result.Add("paylog", LoadOrderPay(orderid));
			return result;
		}

		public HashObject LoadOrderPay(long orderid)
		{
			return dal.GetData(HashObject.CreateWith("orderid", orderid), "load_order_pay");
		}

		/// <summary>
		/// Uses a fresh DAL bound to global_companyorder rather than the shared dal.
		/// </summary>
		public void UpdateOrder(HashObject setParameters, HashObject whereParameters)
		{
			SingleDALBaseMysql orderDal = new SingleDALBaseMysql("ccglobal", "global_companyorder");
			orderDal.UpdateByWhere(setParameters, whereParameters);
		}

		/// <summary>
		/// The order's pay row id is added to the caller's where object before updating, so the
		/// update is narrowed to the row that LoadOrderPay found; with no pay row the id is 0. The
		/// same object is then changed to status 2 and passed to the delete_unuse_order_pay stored
		/// procedure, which leaves the caller's object altered.
		/// </summary>
		public void UpdateOrderPay(HashObject setParameters, HashObject whereParameters)
		{
			long payid = LoadOrderPay(whereParameters.GetLong("orderid", 0L)).GetLong("id", 0L);
			whereParameters["id"] = payid;
			dal.UpdateByWhere(setParameters, whereParameters);
			whereParameters["status"] = 2;
			dal.ExecuteNonQuery(whereParameters, "delete_unuse_order_pay", SqlType.StoredProcedure);
		}

		/// <summary>
		/// Returns flag and message. The first failing rule sets the message and leaves flag false.
		/// Franchiser orders are checked against franchiser user counts. Other orders must match
		/// customer type to order type, cover at least the current operator count, and, for renew
		/// and upgrade, match or raise the current version and users. Passing orders that change
		/// the product version, or move to or from Linkage, are also checked by the ERP.
		/// </summary>
		public HashObject CanBuyBaseProduct(long companyid, int productFlag, int usercount, OrderType orderType, bool is_for_franchiser)
		{
			HashObject result = new HashObject();
			bool flag = false;
			string message = "";
			HashObject allInfo = new CustomerManager().GetAllInfo(companyid);
			LkVersion lkVersion = (LkVersion)productFlag;
			LkVersion currentLkVersion = (LkVersion)allInfo.GetInt("lk_version", 0);
			BaseServiceFlag baseServiceFlag = (BaseServiceFlag)allInfo.GetInt("productversion", 0);
			// The product version the company would have after buying this lk version, compared
			// below with its current version.
			BaseServiceFlag newProductVersion = CompanyManager.GetNewProductVersion(lkVersion, baseServiceFlag);
			CustomerType customerType = (CustomerType)allInfo.GetInt("customertype", 0);
			int opCount = allInfo.GetInt("opcount", 0);
			int currentUserCount = allInfo.GetInt("usercount", 0);
			int franchiserUserCount = allInfo.GetInt("franchiser_usercount", 0);
			if (is_for_franchiser)
			{
				// Franchiser orders only accept the Standard lk version that maps to ERP_Prof;
				// later rules compare usercount with franchiser_usercount instead of the company's
				// own counts.
				if (lkVersion != LkVersion.Standard || newProductVersion != BaseServiceFlag.ERP_Prof)
				{
					message = "经销商仅支持" + ShowEnumName.GetEnumName<LkVersion>((int)LkVersion.Standard);
				}
				else if (orderType != OrderType.BuyBase && franchiserUserCount == 0)
				{
					message = "您还未曾购买经销商账号，请先进行购买操作！";
				}
				else if (orderType == OrderType.BaseRenew && franchiserUserCount != usercount)
				{
					message = "您选择的用户数和当前经销商用户不一致！";
				}
				else if (orderType == OrderType.Upgrade && franchiserUserCount >= usercount)
				{
					message = "升级订单经销商用户数必须大于当前经销商用户数！";
				}
				else
				{
					flag = true;
				}
			}
			else if (customerType != CustomerType.Pay && orderType != OrderType.BuyBase)
			{
				message = "您还不是正式客户，请先进行新签！";
			}
			else if (customerType == CustomerType.Pay && orderType == OrderType.BuyBase)
			{
				message = "您已经是正式客户，请选择续费、升级操作！";
			}
			else if (usercount < opCount)
			{
				message = "您选择的用户数小于当前操作员数！";
			}
			else
			{
				switch (orderType)
				{
				case OrderType.BaseRenew:
					if (lkVersion != currentLkVersion || newProductVersion != baseServiceFlag || usercount != currentUserCount)
					{
						message = "您选择的商品版本或者用户数与当前客户信息不一致！";
					}
					break;
				case OrderType.Upgrade:
					// Rejects any downgrade and any order that changes nothing: current Standard
					// with 10 users and a request for Standard with 10 users fails, while 15 users
					// passes.
					if (lkVersion < currentLkVersion || newProductVersion < baseServiceFlag || usercount < currentUserCount || (lkVersion == currentLkVersion && newProductVersion == baseServiceFlag && usercount == currentUserCount))
					{
						message = "升级订单中产品版本和用户数至少需要升级一项！";
					}
					break;
				}
				if (string.IsNullOrEmpty(message))
				{
					// Only a move to or from Linkage or a product version change needs the ERP;
					// any other passing order sets flag true without a remote call.
					if ((lkVersion == LkVersion.Linkage && lkVersion != currentLkVersion) || (currentLkVersion == LkVersion.Linkage && lkVersion != currentLkVersion) || newProductVersion != baseServiceFlag)
					{
						try
						{
							HashObject judgeParameter = new HashObject();
							judgeParameter.Add("companyid", companyid);
							judgeParameter.Add("productversion", newProductVersion);
							judgeParameter.Add("lk_version", lkVersion);
							HashObject judgeResult = CompanyManager.DoErpInterfaceByType(ErpInterface.change_version_judge, judgeParameter);
							// The ERP's "success" text decides the flag; text that does not parse
							// as a boolean leaves it false.
							bool.TryParse(judgeResult.GetString("success", "", 0, 0, "..."), out flag);
							if (!flag)
							{
								message = "当前ERP不支持切换到所选版本：" + judgeResult.GetString("message", "", 0, 0, "...");
							}
						}
						catch (Exception ex)
						{
							// An exception from the ERP call is returned as the message instead of
							// thrown, with flag still false.
							message = ex.Message;
						}
					}
					else
					{
						flag = true;
					}
				}
			}
			result.Add("flag", flag);
			result.Add("message", message);
			return result;
		}

		/// <summary>
		/// Builds the id from the 14-digit local time, the last four digits of DateTime.Ticks and a
		/// trailing 0, giving 19 digits that fit in a long. If parsing fails the id stays 0. The id
		/// is written into data before the insert and returned, because the insert statement's
		/// scalar is not used.
		/// </summary>
		public long InsertOrder(HashObject data)
		{
			long result = 0L;
			string ticks = DateTime.Now.Ticks.ToString();
			long.TryParse(string.Format("{0}{1}{2}", DateTime.Now.ToString("yyyyMMddHHmmss"), ticks.Substring(ticks.Length - 4), 0), out result);
			data["orderid"] = result;
			// An order carrying an expiredate needs the statement that also writes that column.
			if (data["expiredate", true] != null)
			{
				dal.ExecuteScalar(data, "insert_order_have_expiredate");
			}
			else
			{
				dal.ExecuteScalar(data, "insert_order");
			}
			return result;
		}

		public long InsertOrderDetail(HashObject data)
		{
			// The detail's new id is read from the statement's scalar result.
			return long.Parse(dal.ExecuteScalar(data, "insert_order_detail").ToString());
		}

		public int UpdateOrderBackFlag(HashObject obj)
		{
			return dal.ExecuteNonQuery(obj, "update_order_detail_backflag");
		}

		/// <summary>
		/// With no flag given, the detail is marked Sended.
		/// </summary>
		public int UpdateOrderSendFlag(long id, SendFlag sendFlag = SendFlag.Sended)
		{
			return dal.ExecuteNonQuery(HashObject.CreateWith("id", id).With("sendflag", sendFlag), "update_order_detail_sendflag");
		}

		/// <summary>
		/// The order is loaded first only to learn its companyid, which the final
		/// canclecompanyoldorder call needs. It then marks the order Finished with the given result
		/// and sets the pay row to Successed.
		/// </summary>
		public void UpdateOrderExcuteResult(long orderid, OrderExcuteResult orderExcuteResult)
		{
			long companyid = LoadOneOrder(orderid).GetValue<HashObject>("order", null).GetLong("companyid", 0L);
			HashObject orderUpdate = new HashObject();
			orderUpdate["paytime"] = DateTime.Now;
			orderUpdate["status"] = OrderStatus.Finished;
			orderUpdate["excuteresult"] = orderExcuteResult;
			UpdateOrder(orderUpdate, HashObject.CreateWith("orderid", orderid));
			HashObject payUpdate = new HashObject();
			payUpdate["status"] = PayStatus.Successed;
			payUpdate["verifytime"] = DateTime.Now;
			UpdateOrderPay(payUpdate, HashObject.CreateWith("orderid", orderid));
			SingleDALBaseMysql orderDal = new SingleDALBaseMysql("ccglobal", "global_companyorder");
			orderDal.ExecuteNonQuery(HashObject.CreateWith("companyid", companyid), "canclecompanyoldorder");
		}

		/// <summary>
		/// Returns all zeros when the is_promoter_percentage setting is not "true", when the
		/// company has no promoter row, or when su is 1. Otherwise each ratio comes from config
		/// only if that promoter id is set, e.g. 0.05 and 0.02 give a total_ratio of 0.07. An
		/// unparseable setting counts as 0.
		/// </summary>
		public HashObject GetCustomerPromoterPercentage(long companyid)
		{
			decimal totalRatio = 0m;
			decimal promoterRatio = 0m;
			decimal upPromoterRatio = 0m;
			long promoterid = 0L;
			long upPromoterid = 0L;
			bool enabled = false;
			bool.TryParse(Tools.LoadInnerCfg("is_promoter_percentage"), out enabled);
			if (enabled)
			{
				SingleDALBaseMysql companyDal = new SingleDALBaseMysql("ccglobal", "global_company");
				HashObject condition = HashObject.CreateWith("companyid", companyid);
				HashObject promoter = companyDal.GetData(condition, "getpromoter");
				if (promoter != null && promoter.Count > 0)
				{
					if (promoter.GetInt("su", 0) != 1)
					{
						promoterid = promoter.GetLong("promoterid", 0L);
						upPromoterid = promoter.GetLong("higher_up", 0L);
						if (promoterid > 0)
						{
							decimal.TryParse(Tools.LoadInnerCfg("promoter_percentage"), out promoterRatio);
						}
						if (upPromoterid > 0)
						{
							decimal.TryParse(Tools.LoadInnerCfg("promoter_percentage_up"), out upPromoterRatio);
						}
						totalRatio = promoterRatio + upPromoterRatio;
					}
				}
			}
			HashObject result = new HashObject();
			result.Add("total_ratio", totalRatio);
			result.Add("promoterid", promoterid);
			result.Add("promoter_ratio", promoterRatio);
			result.Add("up_promoterid", upPromoterid);
			result.Add("up_promoter_ratio", upPromoterRatio);
			return result;
		}

		public HashObject GetCustomerServices(long companyid, long orderid)
		{
			SingleDALBaseMysql companyDal = new SingleDALBaseMysql("ccglobal", "global_company");
			HashObject condition = HashObject.CreateWith("companyid", companyid);
			condition.With("orderid", orderid);
			return companyDal.GetData(condition, "getcompanyusers");
		}

		/// <summary>
		/// True only when write_order_users reports at least one affected row.
		/// </summary>
		public bool WriteOrderUsers(long orderid, long salerid, long groupid, long serviceid, long signingid)
		{
			HashObject orderUsers = new HashObject();
			orderUsers.Add("orderid", orderid);
			orderUsers.Add("groupid", groupid);
			orderUsers.Add("salerid", salerid);
			orderUsers.Add("serviceid", serviceid);
			orderUsers.Add("signingid", signingid);
			HashObject parameter = orderUsers;
			if (dal.ExecuteNonQuery(parameter, "write_order_users") > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts whole years, taking one off when end's month and day fall before begin's: begin
		/// on 10 May and end on 1 March of the next year gives 1 - 1 = 0.
		/// </summary>
		public int GetInterverYears(DateTime end, DateTime begin)
		{
			int years = end.Year - begin.Year;
			if (end.Month < begin.Month || (end.Month == begin.Month
				&& end.Day < begin.Day))
			{
				years--;
			}
			return years;
		}

		/// <summary>
		/// Days left over after the whole years. The ToShortDateString round trip drops the time of
		/// day: begin 10 May and end 20 May two years later gives 2 years, then 10 days.
		/// </summary>
		public int GetInterverDays(DateTime end, DateTime begin)
		{
			int interverYears = GetInterverYears(end, begin);
			begin = begin.AddYears(interverYears);
			return (DateTime.Parse(end.ToShortDateString()) - DateTime.Parse(begin.ToShortDateString())).Days;
		}

		public HashObject LoadLotteryCondition(long companyid, DateTime begin, DateTime end)
		{
			HashObject parameter = new HashObject();
			parameter.Add("companyid", companyid);
			parameter.Add("begin", begin);
			parameter.Add("end", end);
			return dal.GetData(parameter, "load_lottery_condition_bycompany");
		}

		/// <summary>
		/// Prices an upgrade for one user from the new and old price rows and each product's
		/// single-user (scale 1) row. diffPerYear adds the extra users at the new unit price and,
		/// when the product changes, the unit price difference over the old user count. The result
		/// prorates diffPerYear from now to the old expiry, then the full new price from the old to
		/// the new expiry. Example: 5 to 8 users on the same product at 100 each give diff 300; one
		/// year and 73 days left give 300 + 60 = 360.
		/// </summary>
		public decimal ComputeUpgradeMoneyByOneUser(DateTime expiredate, DateTime oldexpiredate, long priceid, long oldpriceid)
		{
			decimal result = 0m;
			decimal diffPerYear = 0m;
			decimal newPrice = 0m;
			HashObjectList prices = dal.GetDataList(HashObject.CreateWith("#productids", priceid.ToString() + "," + oldpriceid.ToString()), "load_price_for_upgrade");
			if (prices != null)
			{
				HashObject oldprice = prices.Find((HashObject m) => m.GetLong("priceid", 0L) == oldpriceid);
				HashObject oldUnitPrice = prices.Find((HashObject m) => m.GetLong("productid", 0L) == oldprice.GetLong("productid", 0L) && m.GetInt("scale", 0) == 1);
				HashObject price = prices.Find((HashObject m) => m.GetLong("priceid", 0L) == priceid);
				HashObject unitPrice = prices.Find((HashObject m) => m.GetLong("productid", 0L) == price.GetLong("productid", 0L) && m.GetInt("scale", 0) == 1);
				if (oldprice.GetInt("scale", 0) < price.GetInt("scale", 0))
				{
					diffPerYear += (decimal)(price.GetInt("scale", 0) - oldprice.GetInt("scale", 0)) * unitPrice.GetDecimal("price", 0m, 4);
				}
				if (oldprice.GetLong("productid", 0L) != price.GetLong("productid", 0L))
				{
					diffPerYear += (unitPrice.GetDecimal("price", 0m, 4) - oldUnitPrice.GetDecimal("price", 0m, 4)) * (decimal)oldprice.GetInt("scale", 0);
				}
				newPrice = price.GetDecimal("price", 0m, 4);
				result = (decimal)GetInterverYears(oldexpiredate, DateTime.Now) * diffPerYear + (decimal)GetInterverDays(oldexpiredate, DateTime.Now) * diffPerYear / 365m + (decimal)GetInterverYears(expiredate, oldexpiredate) * newPrice + (decimal)GetInterverDays(expiredate, oldexpiredate) * newPrice / 365m;
			}
			return result;
		}

		/// <summary>
		/// Validates and prices the submitted order and its details, fills in derived money,
		/// discount and promoter fields, and inserts everything. It returns the new orderid and a
		/// message that is non-empty only when the order is held for discount approval. Rule
		/// violations throw CCException.
		/// </summary>
		public HashObject SubmitOrder(HashObject data)
		{
			HashObject result = new HashObject();
			string message = "";
			long orderid = 0L;
			HashObject order = data.GetValue("order", new HashObject());
			HashObjectList detailList = data.GetValue("detailList", new HashObjectList());
			HashObjectList validDetails = new HashObjectList();
			OrderOpType orderOpType = (OrderOpType)order.GetInt("optype", 0);
			OrderType orderType = (OrderType)order.GetInt("ordertype", 0);
			long companyid = order.GetLong("companyid", 0L);
			// Blocks a second open order for the company unless the customer placed it or it only
			// buys services.
			if (orderOpType != OrderOpType.Customer && orderType != OrderType.BuyService && GetCustomerUnfinishOrderCount(companyid) > 0)
			{
				throw new CCException("该客户还存在未完结的订单，请取消后再进行提交！");
			}
			HashObject customer = new CustomerManager().GetAllInfo(companyid);
			bool isFiliale = customer.GetInt("is_filiale", 0) == 1;
			bool isForFranchiser = false;
			bool.TryParse(order.GetString("is_for_franchiser", "", 0, 0, "..."), out isForFranchiser);
			string priceids = data.GetString("priceids", "", 0, 0, "...");
			decimal orderMoney = 0m;
			// An order without a discount is priced at full rate.
			decimal discount = (order["discount", true] == null) ? 1m : order.GetDecimal("discount", 0m, 4);
			decimal originalMoney = 0m;
			// Complete is reached only after the order and all its details are inserted, so any
			// throw inside this block leaves the scope uncompleted.
			using (TransScope transScope = new TransScope())
			{
				HashObjectList prices = new ProductManager().LoadPriceByIds(priceids);
				List<int> productFlags = new List<int>();
				int years = 1;
				foreach (HashObject detail in detailList)
				{
					long priceid = detail.GetLong("priceid", 0L);
					// Details whose priceid is not among the loaded prices are skipped and never
					// inserted.
					HashObject price = prices.SearchOne(new string[] { "priceid" }, new string[] { priceid.ToString() });
					if (price == null)
					{
						continue;
					}
					// Price flag 0 marks a base product: it must pass CanBuyBaseProduct with the
					// price's scale as the user count, its qty is forced to 1, and its
					// product_flag is collected for the mix check below.
					if (price.GetInt("flag", 0) == 0)
					{
						int productFlag = price.GetInt("product_flag", 0);
						HashObject check = CanBuyBaseProduct(companyid, productFlag, price.GetInt("scale", 0), orderType, isForFranchiser);
						if (!check.GetValue("flag", true))
						{
							throw new CCException(check.GetString("message", "", 0, 0, "..."));
						}
						if (detail["qty", true] == null || detail.GetInt("qty", 0) != 1)
						{
							detail["qty", true] = 1;
						}
						productFlags.Add(productFlag);
					}
					// Products with deal_type 2 are marked for later sending; all others are
					// marked as not needing it.
					if (price.GetInt("deal_type", 0) == 2)
					{
						detail["sendflag", true] = SendFlag.UnSend;
					}
					else
					{
						detail["sendflag", true] = SendFlag.UnNeed;
					}
					decimal money = price.GetDecimal("price", 0m, 4) * detail.GetInt("qty", 0);
					// Overwritten on each priced detail, so the multi-year discount below uses the
					// last one's years.
					years = price.GetInt("years", 0);
					// Upgrades are prorated to expiry dates; without an expiredate on the order
					// the new expiry equals the old one. The same price only extends time at the
					// old price. A new price no higher than the old goes through
					// ComputeUpgradeMoneyByOneUser. Otherwise the new price up to the new expiry
					// minus the old price up to the old expiry is charged, e.g. 1200 - 1000 = 200
					// for one year. A rounded result of zero or less falls back to
					// ComputeUpgradeMoneyByOneUser.
					if (orderType == OrderType.Upgrade)
					{
						decimal oldPrice = 0m;
						long oldpriceid = detail.GetLong("oldpriceid", 0L);
						if (oldpriceid > 0L)
						{
							oldPrice = new ProductManager().LoadOneProduct(oldpriceid, 2).GetDecimal("price", 0m, 4);
						}
						DateTime expiredate;
						DateTime oldExpiredate = isForFranchiser ? customer.GetDateTime("franchiser_expiredate") : customer.GetDateTime("expiredate");
						if (order["expiredate", true] != null)
						{
							expiredate = order.GetDateTime("expiredate");
						}
						else
						{
							expiredate = oldExpiredate;
						}
						if (oldpriceid == priceid)
						{
							money = GetInterverYears(expiredate, oldExpiredate) * oldPrice + GetInterverDays(expiredate, oldExpiredate) * oldPrice / 365m;
						}
						else if (money - oldPrice <= 0m)
						{
							money = ComputeUpgradeMoneyByOneUser(expiredate, oldExpiredate, priceid, oldpriceid);
						}
						else
						{
							money = GetInterverYears(expiredate, DateTime.Now) * money + GetInterverDays(expiredate, DateTime.Now) * money / 365m - GetInterverYears(oldExpiredate, DateTime.Now) * oldPrice - GetInterverDays(oldExpiredate, DateTime.Now) * oldPrice / 365m;
						}
						money = Math.Round(money, 0);
						if (money <= 0m)
						{
							money = ComputeUpgradeMoneyByOneUser(expiredate, oldExpiredate, priceid, oldpriceid);
						}
					}
					// The detail keeps the list-price amount; originalMoney sums these before any
					// agent pricing.
					detail["totalmoney", true] = money;
					originalMoney += money;
					// An agent buying services for a non-filiale customer pays the agent price, or
					// the list price times the discount: price 500, discount 0.6 and qty 2 give
					// 600.
					if (!isFiliale && orderType == OrderType.BuyService && orderOpType == OrderOpType.Agent)
					{
						money = detail.GetInt("qty", 0) * ((price.GetDecimal("agent_discount", 0m, 4) > 0m) ? price.GetDecimal("agent_discount", 0m, 4) : (price.GetDecimal("price", 0m, 4) * discount));
					}
					orderMoney += money;
					validDetails.Add(detail);
				}
				// A product_flag of 1 may not be combined with another base product in one order.
				if (productFlags.Count > 0 && productFlags.Contains(1) && productFlags.Count > 1)
				{
					throw new CCException("当前所选ERP版本不支持商城！");
				}
				string maxAddExpireCfg = ConfigurationManager.AppSettings["max_add_expire"];
				int maxAddExpire = 0;
				if (isFiliale)
				{
					maxAddExpireCfg = ConfigurationManager.AppSettings["max_lk_add_expire"];
				}
				if (orderType == OrderType.Upgrade)
				{
					orderMoney = Math.Round(orderMoney, 0);
				}
				// discountmoney is the amount before customer reductions: the list total for
				// service orders, and the computed order money otherwise.
				if (orderType == OrderType.BuyService)
				{
					order["discountmoney", true] = originalMoney;
				}
				else
				{
					order["discountmoney", true] = orderMoney;
				}
				// Multi-year base orders get the two-year or three-year config discount, or 1 if
				// the setting does not parse, rounded to whole units: 10000 × 0.9 = 9000.
				// discountmoney was already recorded before this step.
				if (orderType != OrderType.BuyService && years > 1)
				{
					decimal yearDiscount = 1m;
					if (years == 2)
					{
						yearDiscount = decimal.TryParse(Tools.LoadInnerCfg("discount_two_year"), out decimal twoYear) ? twoYear : 1m;
					}
					else if (years >= 3)
					{
						yearDiscount = decimal.TryParse(Tools.LoadInnerCfg("discount_three_year"), out decimal threeYear) ? threeYear : 1m;
					}
					orderMoney = Math.Round(orderMoney * yearDiscount);
				}
				// customermoney defaults to the computed money; customerCutoff is whatever the
				// customer was let off, e.g. 9000 - 8000 = 1000.
				order["customermoney", true] = ((order["customermoney", true] == null) ? orderMoney : order.GetDecimal("customermoney", 0m, 4));
				decimal customerCutoff = orderMoney - order.GetDecimal("customermoney", 0m, 4);
				// These checks run only when an agent gives the customer a price below
				// discountmoney. The customer_money_discount_limit setting is read as an object
				// with max_customer_money and min_discount. With 5000 and 0.8, a customer paying
				// 4000 of 6000 (0.67) is rejected.
				if (orderOpType == OrderOpType.Agent && order.GetDecimal("customermoney", 0m, 4) < order.GetDecimal("discountmoney", 0m, 4))
				{
					bool isOldPay = false;
					bool.TryParse(order.GetString("is_old_pay", "", 0, 0, "..."), out isOldPay);
					if (isOldPay && orderType == OrderType.BuyBase)
					{
						throw new CCException("没有优惠权限!");
					}
					if (orderType != OrderType.BaseRenew && orderType != OrderType.Upgrade)
					{
						string discountLimit = ConfigurationManager.AppSettings["customer_money_discount_limit"];
						if (!string.IsNullOrEmpty(discountLimit))
						{
							HashObject limit = discountLimit.ToHashObject();
							if (limit != null)
							{
								decimal maxCustomerMoney = limit.GetDecimal("max_customer_money", 0m, 4);
								decimal minDiscount = limit.GetDecimal("min_discount", 0m, 4);
								if (maxCustomerMoney > 0m && order.GetDecimal("customermoney", 0m, 4) <= maxCustomerMoney && order.GetDecimal("customermoney", 0m, 4) / order.GetDecimal("discountmoney", 0m, 4) < minDiscount)
								{
									throw new CCException($"客户实付小于等于{maxCustomerMoney}时，客户实付折扣不能低于{minDiscount * 10m}折");
								}
							}
						}
					}
					decimal discountMin = order.GetDecimal("discount_min", 0m, 4);
					// Falling below discount_min does not throw: the order is saved with status
					// UnDiscountAduit and the message is returned.
					if (order.GetDecimal("customermoney", 0m, 4) < order.GetDecimal("discountmoney", 0m, 4) * discountMin && orderType != OrderType.BaseRenew)
					{
						message = ((!(discountMin == 1m)) ? $"当前客户实付价格折扣低于{discountMin * 10m}折,需要折扣审核才能进行支付开通" : "没有折扣优惠权限，需要折扣审核才能支付开通");
						order["status", true] = OrderStatus.UnDiscountAduit;
					}
				}
				// Without a configured cap, addexpire is not limited; a set cap rejects larger
				// values in days.
				if (!string.IsNullOrEmpty(maxAddExpireCfg))
				{
					int.TryParse(maxAddExpireCfg, out maxAddExpire);
					if (order.GetInt("addexpire", 0) > maxAddExpire)
					{
						throw new CCException("客户有效期赠送时长超过系统预设上限，最长赠送时长为" + maxAddExpire + "天");
					}
				}
				order["addexpire", true] = ((order["addexpire", true] != null) ? order["addexpire", true] : 0);
				order["customercutoff", true] = customerCutoff;
				HashObject customerPromoterPercentage = GetCustomerPromoterPercentage(companyid);
				decimal promoterMoney = customerPromoterPercentage.GetDecimal("total_ratio", 0m, 4) * orderMoney;
				// Non-filiale totals. Agent base orders keep the promoter share undiscounted and
				// discount the rest: customermoney 10000, promoter 700 and discount 0.8 give 700 +
				// 9300 × 0.8 = 8140. Agent service orders already use agent prices. Any other
				// order is customermoney times discount.
				if (!isFiliale)
				{
					if (orderOpType == OrderOpType.Agent && orderType == OrderType.BuyBase)
					{
						order["totalmoney", true] = promoterMoney + (order.GetDecimal("customermoney", 0m, 4) - promoterMoney) * discount;
					}
					else if (orderOpType == OrderOpType.Agent && orderType == OrderType.BuyService)
					{
						order["totalmoney", true] = orderMoney;
					}
					else
					{
						order["totalmoney", true] = order.GetDecimal("customermoney", 0m, 4) * discount;
					}
					order["cutoffmoney", true] = order.GetDecimal("discountmoney", 0m, 4) - order.GetDecimal("customermoney", 0m, 4);
				}
				else
				{
					order["totalmoney", true] = order["customermoney", true];
					// With customercutoff equal to orderMoney minus customermoney, this works out
					// to discountmoney minus customermoney, the same cutoff as the non-filiale
					// branch.
					order["cutoffmoney", true] = order.GetDecimal("discountmoney", 0m, 4) - orderMoney + order.GetDecimal("customercutoff", 0m, 4);
				}
				decimal promoterShare = 0m;
				decimal upPromoterShare = 0m;
				if (orderOpType == OrderOpType.Agent)
				{
					// Agent totals are rounded to whole units before the promoter shares are taken
					// from them.
					order["totalmoney", true] = Math.Round(order.GetDecimal("totalmoney", 0m, 4), 0);
				}
				// Promoter shares are only recorded for base purchases, as fractions of the final
				// totalmoney.
				if (orderType == OrderType.BuyBase)
				{
					promoterShare = order.GetDecimal("totalmoney", 0m, 4) * customerPromoterPercentage.GetDecimal("promoter_ratio", 0m, 4);
					upPromoterShare = order.GetDecimal("totalmoney", 0m, 4) * customerPromoterPercentage.GetDecimal("up_promoter_ratio", 0m, 4);
				}
				order["discount", true] = discount;
				order["promoter_money", true] = promoterShare;
				order["up_promoter_money", true] = upPromoterShare;
				order["agentid", true] = customer["agentid", true];
				order["createtime", true] = DateTime.Now;
				order["paytime", true] = CCDate.MinValue;
				// Optional text fields are stored as empty strings rather than null.
				order["recevier", true] = ((order["recevier", true] == null) ? "" : order["recevier", true]);
				order["cellphone", true] = ((order["cellphone", true] == null) ? "" : order["cellphone", true]);
				order["address", true] = ((order["address", true] == null) ? "" : order["address", true]);
				order["zipcode", true] = ((order["zipcode", true] == null) ? "" : order["zipcode", true]);
				order["remark", true] = ((order["remark", true] == null) ? "" : order["remark", true]);
				// oldexpiredate records the franchiser or main expiry that the order started from.
				order["oldexpiredate", true] = isForFranchiser ? customer.GetDateTime("franchiser_expiredate").ToShortDateString() : customer.GetDateTime("expiredate").ToShortDateString();
				order["is_for_franchiser", true] = isForFranchiser ? 1 : 0;
				// The details get the id generated by InsertOrder, so they must be inserted after
				// the order row.
				orderid = InsertOrder(order);
				foreach (HashObject detail in validDetails)
				{
					detail["orderid", true] = orderid;
					InsertOrderDetail(detail);
				}
				transScope.Complete();
			}
			result.Add("orderid", orderid.ToString());
			result.Add("message", message);
			return result;
		}

		/// <summary>
		/// Fulfils an order: marks it finished and paid, runs each detail's product callback, saves
		/// product balances, then updates company type, level, expiry and staff. It also records
		/// the order's users. A failed callback throws, and every exception passes through the
		/// outer catch. is_recevie_customer_money is stored on the order as given.
		/// </summary>
		public void ExecuteOrder(long orderid, YesOrNo is_recevie_customer_money = CALMENO.InnerBLL.Enum.YesOrNo.No)
		{
			HashObject orderInfo = LoadOneOrder(orderid);
			HashObject order = (orderInfo == null) ? null : orderInfo.GetValue("order", (HashObject)null);
			HashObjectList details = (orderInfo == null) ? null : orderInfo.GetValue("list", (HashObjectList)null);
			HashObject paylog = (orderInfo == null) ? null : orderInfo.GetValue("paylog", (HashObject)null);
			long companyid = (order == null) ? 0L : order.GetLong("companyid", 0L);
			ProductManager productManager = new ProductManager();
			// Loaded before the null check, with companyid 0 when the order is missing.
			HashObjectList productBalances = productManager.LoadProductBalance(companyid);
			int years = 1;
			if (order == null)
			{
				throw new CCException("没有找到该订单");
			}
			// Only an order that is both Finished and Normal counts as done; one recorded with
			// another result can be executed again.
			if (order.GetInt("status", 0) == OrderStatus.Finished._Int() && order.GetInt("excuteresult", 0) == OrderExcuteResult.Normal._Int())
			{
				throw new CCException("订单已经执行成功，请不要重复执行！");
			}
			bool isForFranchiser = order.GetInt("is_for_franchiser", 0) == 1;
			try
			{
				using (TransScope transScope = new TransScope())
				{
					OrderType orderType = (OrderType)order.GetInt("ordertype", 0);
					// Each detail carries separate callback settings for buy, renew and upgrade;
					// these keys pick the set matching the order type.
					string backUrlTypeKey = "buy_back_url_type";
					string backUrlKey = "buy_back_url";
					if (orderType == OrderType.BaseRenew)
					{
						backUrlTypeKey = "renew_back_url_type";
						backUrlKey = "renew_back_url";
					}
					else if (orderType == OrderType.Upgrade)
					{
						backUrlTypeKey = "upgrade_back_url_type";
						backUrlKey = "upgrade_back_url";
					}
					HashObject orderUpdate = new HashObject();
					orderUpdate["is_recevie_customer_money", true] = (int)is_recevie_customer_money;
					// A Normal result here means the order has not run yet, so it is finished and
					// paid now and the company's older orders are cancelled. Otherwise this is a
					// retry, and only the result is reset to Normal.
					if (order.GetInt("excuteresult", 0) == OrderExcuteResult.Normal._Int())
					{
						orderUpdate["paytime", true] = DateTime.Now;
						orderUpdate["status", true] = OrderStatus.Finished;
						UpdateOrder(orderUpdate, HashObject.CreateWith("orderid", orderid));
						if (paylog == null || paylog.GetInt("status", 0) != PayStatus.Successed._Int())
						{
							HashObject payUpdate = new HashObject();
							payUpdate["status", true] = PayStatus.Successed;
							payUpdate["verifytime", true] = DateTime.Now;
							UpdateOrderPay(payUpdate, HashObject.CreateWith("orderid", orderid));
						}
						SingleDALBaseMysql orderDal = new SingleDALBaseMysql("ccglobal", "global_companyorder");
						orderDal.ExecuteNonQuery(HashObject.CreateWith("companyid", companyid), "canclecompanyoldorder");
					}
					else
					{
						orderUpdate["excuteresult", true] = OrderExcuteResult.Normal;
						UpdateOrder(orderUpdate, HashObject.CreateWith("orderid", orderid));
					}
					foreach (HashObject detail in details)
					{
						// Details whose callback-type column is non-zero are skipped entirely: no
						// callback, no backflag and no balance change.
						if (detail.GetInt(backUrlTypeKey, 0) == 0)
						{
							string backUrl = detail.GetString(backUrlKey, "", 0, 0, "...");
							bool callbackSucceeded = false;
							if (!string.IsNullOrEmpty(backUrl))
							{
								// Base products are checked again at execution time; any text
								// other than "true" or "false" in flag keeps canBuy true.
								if (detail.GetInt("type_flag", 0) == 0)
								{
									HashObject check = CanBuyBaseProduct(companyid, detail.GetInt("product_flag", 0), detail.GetInt("scale", 0), orderType, isForFranchiser);
									bool canBuy = true;
									bool.TryParse(check.GetString("flag", "", 0, 0, "..."), out canBuy);
									if (!canBuy)
									{
										throw new CCException(check.GetString("message", "", 0, 0, "..."));
									}
								}
								HashObject callbackData = new HashObject();
								callbackData.Add("companyid", companyid);
								callbackData.Add("productflag", detail["product_flag", true]);
								// Scale and years are multiplied by qty, so two 1-year units are
								// passed as 2 years.
								callbackData.Add("scale", detail.GetInt("scale", 0) * detail.GetInt("qty", 0));
								callbackData.Add("years", detail.GetInt("years", 0) * detail.GetInt("qty", 0));
								callbackData.Add("priceid", detail["priceid", true]);
								callbackData.Add("ordertype", order.GetInt("ordertype", 0));
								callbackData.Add("productcount", details.Count);
								callbackData.Add("is_for_franchiser", isForFranchiser);
								if (orderType == OrderType.BuyBase || orderType == OrderType.BaseRenew)
								{
									// Kept for the renew_money division; the last matching
									// detail's value wins, and it stays 1 if none sets it.
									years = callbackData.GetInt("years", 0);
								}
								// A stored newexpiredate is passed on unless it equals the epoch
								// date the code treats as unset.
								if (order["newexpiredate", true] != null && !order.GetDateTime("newexpiredate").ToString("yyyy-MM-dd").Equals("1970-01-01"))
								{
									callbackData.Add("expiredate", order["newexpiredate", true]);
								}
								// backUrl holds a type name that is instantiated by reflection.
								// Upgrades need ICallUpgradeBackManage and other orders need
								// ICallBackManager; a type implementing neither counts as a failed
								// callback.
								object callback = Activator.CreateInstance(Type.GetType(backUrl));
								if (orderType == OrderType.Upgrade)
								{
									if (callback is ICallUpgradeBackManage)
									{
										callbackSucceeded = ((ICallUpgradeBackManage)callback).ExcuteUpgradCallBack(callbackData);
									}
								}
								else if (callback is ICallBackManager)
								{
									callbackSucceeded = ((ICallBackManager)callback).ExcuteCallBack(callbackData);
								}
							}
							else
							{
								callbackSucceeded = true;
							}
							// The backflag is written before a failure throws, and it is written
							// inside the same transaction.
							HashObject backFlagInfo = new HashObject();
							backFlagInfo["ModifyTime", true] = DateTime.Now;
							backFlagInfo["backflag", true] = (callbackSucceeded ? BackFlag.Success : BackFlag.Error);
							backFlagInfo["orderdetailid", true] = detail["orderdetailid", true];
							UpdateOrderBackFlag(backFlagInfo);
							if (callbackSucceeded)
							{
								HashObject shopdetail = null;
								DealType dealType;
								// Upgrades match the existing balance by typeid and move it to the
								// new priceid; other orders match by productid.
								foreach (HashObject balance in productBalances)
								{
									if (orderType == OrderType.Upgrade)
									{
										if (balance.GetLong("typeid", 0L) != detail.GetLong("typeid", 0L))
										{
											continue;
										}
										shopdetail = balance;
										shopdetail["priceid", true] = detail["priceid", true];
										break;
									}
									if (balance.GetLong("productid", 0L) == detail.GetLong("product_id", 0L))
									{
										shopdetail = balance;
										break;
									}
								}
								if (shopdetail == null)
								{
									shopdetail = new HashObject();
									shopdetail.Add("companyid", companyid);
									shopdetail.Add("priceid", detail["priceid", true]);
									shopdetail.Add("productid", detail["product_id", true]);
								}
								else if (shopdetail.GetDateTime("end_time") < DateTime.Now)
								{
									shopdetail["end_time", true] = DateTime.Now;
								}
								// Counts and times are reset and then filled by deal type. Balance
								// products get scale × qty as the count; Time products end qty ×
								// years from now, with years recorded as 0 for upgrades; other
								// deal types keep the zeros.
								shopdetail["total_count", true] = 0;
								shopdetail["balance_count", true] = 0;
								shopdetail["end_time", true] = CCDate.MinValue;
								shopdetail["scale", true] = 0;
								shopdetail["years", true] = 0;
								dealType = (DealType)detail.GetInt("deal_type", 0);
								if (dealType == DealType.Balance)
								{
									shopdetail["total_count", true] = detail.GetInt("scale", 0) * detail.GetInt("qty", 0);
									shopdetail["balance_count", true] = detail.GetInt("scale", 0) * detail.GetInt("qty", 0);
									shopdetail["scale", true] = detail.GetInt("scale", 0) * detail.GetInt("qty", 0);
								}
								else if (dealType == DealType.Time)
								{
									shopdetail["end_time", true] = DateTime.Now.AddYears(detail.GetInt("years", 0) * detail.GetInt("qty", 0));
									shopdetail["years", true] = detail.GetInt("years", 0) * detail.GetInt("qty", 0);
									if (orderType == OrderType.Upgrade)
									{
										shopdetail["years", true] = 0;
									}
								}
								productManager.SaveProductBalance(shopdetail);
							}
							else
							{
								throw new CCException("订单执行失败！");
							}
						}
					}
					// Read after the callbacks so the checks below see the company as it is now.
					HashObject customer = new CustomerManager().GetAllInfo(companyid);
					HashObject companyUpdate = new HashObject();
					// Gift days extend only the franchiser expiry for franchiser orders; otherwise
					// they extend the main expiry and, where the company has them, the b2b and b2c
					// expiries.
					int addExpire = order.GetInt("addexpire", 0);
					DateTime expiredate = customer.GetDateTime("expiredate").AddDays(addExpire);
					if (addExpire > 0)
					{
						if (isForFranchiser)
						{
							companyUpdate.Add("franchiser_expiredate", customer.GetDateTime("franchiser_expiredate").AddDays(addExpire));
						}
						else
						{
							companyUpdate.Add("expiredate", expiredate);
							if (customer.GetInt("b2b_has", 0) == 1)
							{
								companyUpdate.Add("b2b_expiredate", expiredate);
							}
							if (customer.GetInt("b2c_has", 0) == 1)
							{
								companyUpdate.Add("b2c_expiredate", expiredate);
							}
						}
					}
					// Only orders containing a toformal product, and not for a franchiser, promote
					// the company. The first switch to Pay grants the configured SMS count, and a
					// level change to Z is logged, cancels any level audit, sets paytime and ends
					// agent trust.
					if (LoadOrderToformalProductCount(orderid) > 0 && !isForFranchiser)
					{
						if (orderType == OrderType.BuyBase || orderType == OrderType.BuyBaseAndService)
						{
							companyUpdate.Add("customertype", CustomerType.Pay);
							if (customer.GetInt("customertype", 0) != CustomerType.Pay._Int())
							{
								int smsCount = 0;
								int.TryParse(Tools.LoadInnerCfg("sms_present_count"), out smsCount);
								if (smsCount > 0)
								{
									User.ModifyYuntongxunBalance(User.BalanceType.Network, smsCount, 0, (int)companyid);
								}
							}
						}
						companyUpdate.Add("customerlevel", CustomerLevel.Z);
						DbHelper dbHelper = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
						if (customer.GetInt("customerlevel", 0) != CustomerLevel.Z._Int())
						{
							string sql = "insert into global_company_level_modify (companyid,old_level,new_level,is_sys_change,change_time) values (@companyid,@old_level,@new_level,@is_sys_change,@change_time);";
							HashObject levelLog = new HashObject();
							levelLog.Add("companyid", companyid);
							levelLog.Add("old_level", customer.GetInt("customerlevel", 0));
							levelLog.Add("new_level", CustomerLevel.Z);
							levelLog.Add("is_sys_change", YesOrNo.Yes);
							levelLog.Add("change_time", DateTime.Now);
							dbHelper.ExecuteNonQuery(sql, levelLog, CommandType.Text);
							new CustomerManager().CancelLevelAudit(companyid, 1);
							companyUpdate.Add("paytime", DateTime.Now);
							if (customer.GetInt("agent_trust", 0) == 1)
							{
								companyUpdate.Add("agent_trust", 0);
								companyUpdate.Add("salerid", 0);
							}
						}
						if (customer.GetInt("customerlevel", 0) == CustomerLevel.Z._Int() || companyUpdate.GetInt("customerlevel", 0) == CustomerLevel.Z._Int())
						{
							companyUpdate.Add("is_intention", 0);
						}
						// A company without a servicer, whose agent trusts service and which is
						// not an industry customer, is assigned one automatically. A first
						// follow-up is set for the day after today, or for the day after the
						// nearest workday when today is a holiday, and the assignment is logged.
						if (customer.GetLong("serviceid", 0L) == 0L && AgentManager.AgentIsTrustService(customer.GetLong("agentid", 0L)) && customer.GetInt("is_industry_customer", 0) == 0)
						{
							long serviceid = AgentManager.AutoDistributeSalerByVersion(PercentType.Servicer, 0L);
							companyUpdate.Add("serviceid", serviceid);
							DateTime now = DateTime.Now;
							if (Tools.IsHolidays(DateTime.Now))
							{
								now = Tools.GetLatelyWorkDay(new DateTime(now.Year, now.Month, now.Day), 0);
							}
							CustomerManager.AddFollowTask(companyid, serviceid, now.AddDays(1.0), FollowType.SH_Formal_First_Time, 1, true);
							string sql2 = "INSERT INTO global_agent_op_distribute(companyid,opid,distribute_type,userid,olduserid,modifytime,des) VALUE(@companyid,@opid,@distribute_type,@userid,@olduserid,@modifytime,@des);";
							HashObject distributeLog = new HashObject();
							distributeLog.Add("companyid", companyid);
							distributeLog.Add("opid", 0);
							distributeLog.Add("distribute_type", 1);
							distributeLog.Add("userid", serviceid);
							distributeLog.Add("olduserid", 0);
							distributeLog.Add("modifytime", DateTime.Now);
							distributeLog.Add("des", "客户新签自动分配！");
							dbHelper.ExecuteNonQuery(sql2, distributeLog, CommandType.Text);
						}
					}
					// Pending customer modifications are cancelled for paying customers, except on
					// service-only or franchiser orders.
					if (customer.GetInt("customertype", 0) == CustomerType.Pay._Int() || companyUpdate.GetInt("customertype", 0) == CustomerType.Pay._Int())
					{
						if (orderType != OrderType.BuyService && !isForFranchiser)
						{
							CompanyManager.CancelCustomerModify(companyid, "下单自动取消");
						}
					}
					// Missing servicer and group values are filled from the new assignment and
					// from the saler when the saler's role is SalerGroup. The signer is the saler
					// or servicer depending on who placed the order, trust and type, falling back
					// to the order's opid.
					HashObject customerServices = GetCustomerServices(companyid, orderid);
					if (customerServices != null && customerServices.Count > 0)
					{
						long signingid = 0L;
						if (customerServices.GetLong("serviceid", 0L) == 0L)
						{
							customerServices["serviceid", true] = companyUpdate.GetLong("serviceid", 0L);
						}
						if (customerServices.GetLong("groupid", 0L) == 0L && customerServices.GetLong("roleid", 0L) == FindRole.FindRoleidByRole(RoleEnum.SalerGroup))
						{
							customerServices["groupid", true] = customerServices.GetLong("salerid", 0L);
						}
						if (order.GetInt("optype", 0) == OrderOpType.Customer._Int())
						{
							signingid = (customerServices.GetLong("salerid", 0L) > 0L) ? customerServices.GetLong("salerid", 0L) : customerServices.GetLong("serviceid", 0L);
						}
						else if (customerServices.GetLong("agent_trust", 0L) == 1L)
						{
							signingid = customerServices.GetLong("salerid", 0L);
						}
						else
						{
							signingid = (customerServices.GetInt("type", 0) == 1) ? customerServices.GetLong("serviceid", 0L) : customerServices.GetLong("salerid", 0L);
						}
						if (signingid == 0L)
						{
							signingid = order.GetLong("opid", 0L);
						}
						WriteOrderUsers(orderid, customerServices.GetLong("salerid", 0L), customerServices.GetLong("groupid", 0L), customerServices.GetLong("serviceid", 0L), signingid);
					}
					if (!isForFranchiser)
					{
						if (orderType == OrderType.BuyBase || orderType == OrderType.BaseRenew)
						{
							// Yearly renewal value is customer money over the years bought, e.g.
							// 9000 / 3 = 3000.
							companyUpdate.Add("renew_money", order.GetDecimal("customermoney", 0m, 4) / (decimal)years);
						}
						else if (orderType == OrderType.Upgrade)
						{
							companyUpdate.Add("renew_money_un_audit", 1);
						}
					}
					if (companyUpdate != null && companyUpdate.Count > 0)
					{
						new SingleDALBaseMysql("ccglobal", "global_company").UpdateByWhere(companyUpdate, HashObject.CreateWith("companyid", companyid));
					}
					// Completed before stars and WeChat grouping. A WeChat failure is ignored, but
					// an exception from ComputeCustomerStars still reaches the outer catch.
					transScope.Complete();
					CompanyManager.ComputeCustomerStars(companyid);
					try
					{
						WxUtil.SetCompanyUserGroup(companyid.ToString(), Tools.LoadInnerCfg("weixin_key"));
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure asks the ERP to revert a version change, if revert data was cached
				// for this request, and then rethrows the message as a CCException.
				HashObject revertData = CacheManager.GetRequestCache(RequestCacheKey.OrderExcuteFail, 0L) as HashObject;
				if (revertData != null)
				{
					CompanyManager.DoErpInterfaceByType(ErpInterface.change_version_revert, revertData);
				}
				throw new CCException(ex.Message);
			}
		}
	}
}
