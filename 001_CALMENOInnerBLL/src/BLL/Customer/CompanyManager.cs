/*
 * Static helpers for customer companies, each building its own MySQL data-access object from a
 * database name, a table name and a named statement. One group looks up a company's shard and
 * recomputes its star rating. Another maps a license version onto new ERP, B2B and B2C product
 * settings. The assignment path scores a registration through column and keyword score lookups,
 * then picks a salesperson either by lowest current load (AutoDistributeCompany) or by a weighted
 * level-and-percent scheme built on CalcPriority and UpdateDistributeCount. DoErpInterfaceByType
 * resolves the shard, signs and posts a JSON request to a configured ERP endpoint, and merges the
 * outer and inner success flags into one reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Web;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework;
using CALMENO.Public;
using CALMENO.InnerBLL.Enum;
using log4net;

namespace CALMENO.InnerBLL.BLL.Customer
{
    /// <summary>
    /// Holds no fields; every method is static and creates its own data-access object, so no call
    /// depends on another having run first.
    /// </summary>
    public class CompanyManager
    {

        /// <summary>
        /// 获取客户分区ID
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static int GetCompanyShardid(long companyid)
        {
            // Runs the getcompanyshardid statement on global_company. A missing row and a missing
            // shardid column both give 0, which DoErpInterfaceByType treats as "no shard found".
            var item = new SingleDALBaseMysql("ccglobal", "global_company").GetData(HashObject.CreateWith("companyid", companyid),
                                         "getcompanyshardid");
            if (item == null)
                return 0;
            return item.GetInt("shardid", 0);
        }

        /// <summary>
        /// 计算客户星级
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static bool ComputeCustomerStars(long companyid)
        {
            // Stays false unless every step succeeds, so the caller cannot tell "no money", "no
            // star row" and "no row updated" apart.
            bool flag = false;
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_company");
            // This one hash grows as the steps run: companyid, then totalmoney, then stars. Each
            // later statement therefore receives every earlier parameter.
            HashObject hash = new HashObject();
            hash.Add("companyid", companyid);

            HashObject totalMoney = dal.GetData(hash, "compute_customer_total_money");
            // A null row, a missing total or a total of zero or less stops the method before any
            // write.
            if (totalMoney != null && totalMoney.GetDecimal("totalmoney", Decimal.Zero) > Decimal.Zero)
            {
                hash.Add("totalmoney", totalMoney.GetDecimal("totalmoney", Decimal.Zero));

                // get_min_star is queried with the total money, and the id of the row it returns
                // becomes the new star value; a null row or an id of 0 skips the update.
                HashObject min_star = dal.GetData(hash, "get_min_star");

                if (min_star != null && min_star.GetInt("id", 0) > 0)
                {
                    hash.Add("stars", min_star.GetInt("id", 0));

                    // True only when the update reports at least one affected row.
                    flag = dal.ExecuteNonQuery(hash, "update_customer_star") > 0;

                }
            }

            return flag;
        }

        /// <summary>
        /// 根据LK版本获取新的产品版本号
        /// </summary>
        /// <param name="lk_version"></param>
        /// <param name="old_product_version"></param>
        /// <returns></returns>
        public static BaseServiceFlag GetNewProductVersion(LkVersion lk_version, BaseServiceFlag old_product_version)
        {
            // Starts at ERP_Ult, so the default branch and any unlisted version also end up there.
            BaseServiceFlag new_product_version = BaseServiceFlag.ERP_Ult;
            switch (lk_version)
            {
                case LkVersion.Base:
                    new_product_version = BaseServiceFlag.ERP_Base;
                    break;
                case LkVersion.Simplify:
                    new_product_version = BaseServiceFlag.ERP_Sigle;
                    break;
                case LkVersion.Standard:
                    new_product_version = BaseServiceFlag.ERP_Prof;
                    break;
                case LkVersion.Strengthen:
                    new_product_version = BaseServiceFlag.ERP_Ult;
                    break;
                case LkVersion.Integration_Standard:
                    // Integration versions keep ERP_Prof only if the old product was already
                    // ERP_Prof; any other old value, for example ERP_Base, is raised to ERP_Ult.
                    // Integration_Strengthen below applies the same rule.
                    if (old_product_version == BaseServiceFlag.ERP_Prof)
                    {
                        new_product_version = BaseServiceFlag.ERP_Prof;
                    }
                    else
                    {
                        new_product_version = BaseServiceFlag.ERP_Ult;
                    }
                    break;
                case LkVersion.Integration_Strengthen:
                    if (old_product_version == BaseServiceFlag.ERP_Prof)
                    {
                        new_product_version = BaseServiceFlag.ERP_Prof;
                    }
                    else
                    {
                        new_product_version = BaseServiceFlag.ERP_Ult;
                    }
                    break;
                case LkVersion.Linkage:
                    new_product_version = BaseServiceFlag.ERP_Ult;
                    break;
                default:
                    new_product_version = BaseServiceFlag.ERP_Ult;
                    break;
            }
            return new_product_version;
        }

        /// <summary>
        /// 根据LK版本获取新的B2B、B2C的值
        /// </summary>
        /// <param name="lk_version"></param>
        /// <param name="old_b2b_has"></param>
        /// <param name="old_b2c_has"></param>
        /// <returns></returns>
        public static HashObject GetNew2B2C(LkVersion lk_version, YesOrNo old_b2b_has, YesOrNo old_b2c_has)
        {
            // The result always carries b2b_has and b2c_has as ints. The version and user-count
            // keys are added only for a channel that ends up Yes.
            HashObject hash = new HashObject();
            YesOrNo new_b2b_has = old_b2b_has, new_b2c_has = old_b2c_has;
            BaseServiceFlag new_B2B = BaseServiceFlag.B2B_Prof, new_B2C = BaseServiceFlag.B2C_Prof;
            // Both counts are parsed with Int32.Parse before the switch runs, so a missing or
            // non-numeric config value throws for every version, including ones that switch both
            // channels off.
            Int32 edi_usercount = Int32.Parse(Tools.LoadInnerCfg("default_b2b_usercount"));
            Int32 b2c_usercount = Int32.Parse(Tools.LoadInnerCfg("default_b2c_usercount"));
            switch (lk_version)
            {
                // Base, Simplify, Standard, Strengthen and the default case all switch off both
                // channels, whatever the old values were.
                case LkVersion.Base:
                    new_b2b_has = YesOrNo.No;
                    new_b2c_has = YesOrNo.No;
                    break;
                case LkVersion.Simplify:
                    new_b2b_has = YesOrNo.No;
                    new_b2c_has = YesOrNo.No;
                    break;
                case LkVersion.Standard:
                    new_b2b_has = YesOrNo.No;
                    new_b2c_has = YesOrNo.No;
                    break;
                case LkVersion.Strengthen:
                    new_b2b_has = YesOrNo.No;
                    new_b2c_has = YesOrNo.No;
                    break;
                case LkVersion.Integration_Standard:
                    // Exactly one channel ends up on. B2C at B2C_Prof is kept if it was on;
                    // otherwise B2B is switched on at B2B_Prof. For example, old b2b=No and b2c=No
                    // gives B2B on.
                    if (old_b2c_has == YesOrNo.Yes)
                    {

                        new_b2c_has = YesOrNo.Yes;
                        new_B2C = BaseServiceFlag.B2C_Prof;

                        new_b2b_has = YesOrNo.No;
                    }
                    else
                    {
                        new_b2b_has = YesOrNo.Yes;
                        new_B2B = BaseServiceFlag.B2B_Prof;

                        new_b2c_has = YesOrNo.No;
                    }
                    break;
                case LkVersion.Integration_Strengthen:

                    // Unlike Integration_Standard, a customer with neither channel gets B2C (at
                    // B2C_Ult). Only a customer with B2B on and B2C off moves to B2B_Senior. For
                    // example, old b2b=Yes and b2c=Yes gives B2C_Ult.
                    if (old_b2c_has == YesOrNo.Yes || (old_b2b_has == YesOrNo.No && old_b2c_has == YesOrNo.No))
                    {
                        new_b2c_has = YesOrNo.Yes;
                        new_B2C = BaseServiceFlag.B2C_Ult;

                        new_b2b_has = YesOrNo.No;
                    }
                    else
                    {
                        new_b2b_has = YesOrNo.Yes;
                        new_B2B = BaseServiceFlag.B2B_Senior;

                        new_b2c_has = YesOrNo.No;
                    }
                    break;
                case LkVersion.Linkage:
                    // Linkage always results in B2B_Senior with B2C off, ignoring the old flags.
                    new_b2b_has = YesOrNo.Yes;
                    new_B2B = BaseServiceFlag.B2B_Senior;

                    new_b2c_has = YesOrNo.No;
                    break;

                default:
                    new_b2b_has = YesOrNo.No;
                    new_b2c_has = YesOrNo.No;
                    break;
            }
            hash.Add("b2b_has", (int)new_b2b_has);
            if (new_b2b_has == YesOrNo.Yes)
            {
                hash.Add("b2b_version", (int)new_B2B);
                hash.Add("edi_usercount", edi_usercount);
            }
            hash.Add("b2c_has", (int)new_b2c_has);
            if (new_b2c_has == YesOrNo.Yes)
            {
                hash.Add("b2c_version", (int)new_B2C);
                hash.Add("b2c_usercount", b2c_usercount);

            }
            return hash;
        }

        /// <summary>
        /// 按客户记分，按级别分配百分比
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="agentid"></param>
        /// <returns></returns>
        public static HashObject AutoDistributeByLevelPercent(HashObject condition, long agentid)
        {
            HashObject response = new HashObject();
            // A userid of 0 in the reply means nobody was assigned. The score key stays 0
            // throughout this method.
            response.Add("userid", 0);
            response.Add("score", 0);
            int score = condition.GetInt("register_score", 0);
            // A negative register_score skips assignment, and the default reply is returned.
            if (score >= 0)
            {
                int level = 0; int min = 0; int max = 0;
                // Each config value agent_level_1..3_percent holds "min~max". The range excludes
                // min and includes max, and the first level that matches wins. For example,
                // "10~20" matches a score of 15 or 20 but not 10. A value that does not split into
                // exactly two parts is skipped.
                for (int i = 1; i <= 3; i++)
                {
                    string[] scoreArray = Tools.LoadInnerCfg("agent_level_" + i + "_percent").Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                    if (scoreArray.Count() == 2 && (scoreArray[0].ToInt()) < score && score <= (scoreArray[1].ToInt()))
                    {
                        level = i;
                        min = scoreArray[0].ToInt();
                        max = scoreArray[1].ToInt();
                        break;
                    }
                }
                // A score outside every configured range leaves no level, so nobody is assigned.
                if (level == 0)
                    return response;
                try
                {
                    SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
                    var pdic = new HashObject();
                    // The same parameter hash feeds both queries. The first query sees level,
                    // type, agent and role ids; min and max are added only before the second.
                    pdic.With("#level", level);
                    pdic.With("distribute_type", 0);
                    pdic.With("agentid", agentid);
                    pdic["#roleids", true] = String.Format("{0},{1}", FindRole.FindRoleidByRole(RoleEnum.Saler), FindRole.FindRoleidByRole(RoleEnum.SalerGroup));
                    // list supplies the rows that are later read for userid, groupid, roleid,
                    // percent and saturation. rangeList supplies customer counts keyed by userid.
                    HashObjectList list = dal.GetDataList(pdic, "level_percent_list");
                    pdic.Add("min", min);
                    pdic.Add("max", max);
                    pdic["#roleids", true] = String.Format("{0},{1}", FindRole.FindRoleidByRole(RoleEnum.Saler), FindRole.FindRoleidByRole(RoleEnum.SalerGroup));
                    HashObjectList rangeList = dal.GetDataList(pdic, "level_customer_count_list");
                    // Joins the counts onto list by userid. A user with no count row gets 0 for
                    // both counts.
                    foreach (var row in list)
                    {
                        var r1 = rangeList.Find(m => m.GetLong("userid", 0) == row.GetLong("userid", 0));
                        row["customer_count", true] = (r1 == null ? 0 : r1.GetInt("customer_count", 0));
                        row["customer_total_count", true] = (r1 == null ? 0 : r1.GetInt("customer_total_count", 0));
                    }
                    if (list.Count > 0)
                    {
                        //存储：饱和度、工单数、客户数、占比
                        List<HashObject> groupList = list.ToJsonString().ToHashObjectList();
                        // The JSON round trip produces separate row objects, so the group totals
                        // written below do not overwrite values in list. Only rows with the
                        // SalerGroup role id are kept.
                        groupList = groupList.Where(a => a.GetLong("roleid", 0) == FindRole.FindRoleidByRole(RoleEnum.SalerGroup)).ToList();
                        groupList.ForEach(a =>
                        {
                            // A group's percent and customer_count are summed over its own row
                            // (userid equals the group) plus its members (groupid equals the
                            // group). For example, a group row with percent 0 and members with 0.3
                            // and 0.2 totals 0.5.
                            a["percent", true] = list.Where(b => b.GetLong("groupid", 0) == a.GetLong("userid", 0) || b.GetLong("userid", 0) == a.GetLong("userid", 0)).ToList().Sum(c => c.GetDecimal("percent", decimal.Zero));
                            a["customer_count", true] = list.Where(b => b.GetLong("groupid", 0) == a.GetLong("userid", 0) || b.GetLong("userid", 0) == a.GetLong("userid", 0)).ToList().Sum(c => c.GetInt("customer_count", 0));
                        });

                        // Groups whose summed percent is zero or less can never be chosen, so they
                        // are dropped.
                        groupList = groupList.Where(a => a.GetDecimal("percent", decimal.Zero) > decimal.Zero).ToList();

                        if (groupList.Count == 0)//没有小组，直接找销售
                        {
                            // With no usable group, every row in list whose saturation exceeds
                            // customer_total_count is a candidate, regardless of its percent.
                            List<HashObject> users = list.Where(a =>
                            {
                                if (a.GetInt("saturation", 0) > a.GetInt("customer_total_count", 0))
                                    return true;
                                return false;
                            }).ToList();
                            if (users.Count > 0)
                            {
                                response["userid", true] = CalcPriority(users);
                                UpdateDistributeCount(response.GetLong("userid", 0), level);
                            }
                        }
                        else
                        {
                            // Picks the best remaining group with CalcPriority, then looks for
                            // rows in that group with spare saturation and a positive percent. If
                            // there are none, that group is removed and the next best is tried.
                            // The loop stops after the first assignment or when no groups remain.
                            while (groupList.Count > 0)
                            {
                                long groupid = CalcPriority(groupList);
                                if (groupid > 0)
                                {
                                    var grouprow = list.Where(a =>
                                    {
                                        if (a.GetLong("groupid", 0) == groupid || a.GetLong("userid", 0) == groupid)
                                        {
                                            if (a.GetInt("saturation", 0) > a.GetInt("customer_total_count", 0))
                                            {
                                                if (a.GetDecimal("percent", decimal.Zero) > 0)
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                        return false;
                                    }).ToList();

                                    if (grouprow.Count > 0)
                                    {
                                        // CalcPriority writes a priority key onto these shared row
                                        // objects. The chosen userid is then recorded for the
                                        // matched level.
                                        response["userid", true] = CalcPriority(grouprow);
                                        UpdateDistributeCount(response.GetLong("userid", 0), level);
                                        break;
                                    }
                                    else
                                        groupList.Remove(groupList.FirstOrDefault(a => a.GetLong("userid", 0) == groupid));
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the reply is still returned. userid stays 0 unless
                    // it was set before the exception, for example when UpdateDistributeCount
                    // itself fails.
                    LogManager.GetLogger(typeof(CompanyManager)).Error(ex.Message, ex);
                }
            }
            return response;
        }

        /// <summary>
        /// 统计该级别的客户数
        /// </summary>
        /// <param name="userid"></param>
        public static void UpdateDistributeCount(long userid, Int32 level)
        {
            // Runs update_distribute_count with the chosen userid and level; the affected row
            // count is ignored. AutoDistributeByLevelPercent calls it right after each pick.
            HashObject pdic = new HashObject();
            pdic.With("userid", userid);
            pdic.With("#level", level);
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
            dal.ExecuteNonQuery(pdic, "update_distribute_count");
        }

        /// <summary>
        /// 最后计算优先级,优先级为：(所有客户数相加+1)*占比-客户数
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static long CalcPriority(List<HashObject> list)
        {
            // Priority = (sum of customer_count + 1) * percent - customer_count, written onto each
            // row in place. For example, A (percent 0.6, count 2) and B (0.4, 0) give total 3, so
            // A = -0.2 and B = 1.2, and B is chosen. The list must not be empty, because First
            // throws on an empty sequence; every caller checks for this.
            decimal total = list.Sum(m => m.GetDecimal("customer_count", decimal.Zero)) + 1;

            foreach (var row in list)
            {
                row["priority", true] = total * (row.GetDecimal("percent", decimal.Zero)) - row.GetDecimal("customer_count", decimal.Zero);
            }

            var orders = list.OrderByDescending(m => m.GetDecimal("priority", 6));

            //如果优先级相等，取占比大的
            var result = orders.First();
            // Because the order is descending, equal first and last priorities mean all priorities
            // are equal. The row with the largest percent then wins, and on a percent tie the
            // earlier row in list order wins. A single-row list always takes this path and returns
            // that row.
            if ((orders.First().GetDecimal("priority", decimal.Zero)) == (orders.Last().GetDecimal("priority", decimal.Zero)))
            {
                result = list.OrderByDescending(m => m.GetDecimal("percent", decimal.Zero)).First();
            }

            return result.GetLong("userid", 0);

        }

        /// <summary>
        /// 获取最后分配的销售及编辑信息
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static HashObject GetCompanyInfo(long companyid)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
            // Returns the row from get_company_info exactly as the data layer gives it, possibly
            // null.
            return dal.GetData(HashObject.CreateWith("companyid", companyid), "get_company_info");
        }

        /// <summary>
        /// 获取在register_column_score_distribute中的分值
        /// </summary>
        /// <param name="col_name"></param>
        /// <param name="val_name"></param>
        /// <returns></returns>
        public static Int32 GetCompanyColumnScore(String col_name, String val_name)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
            HashObject item = dal.GetData(HashObject.CreateWith("col_name", col_name).With("val_name", val_name), "get_company_column_score");

            // A value with no score row, null or empty, contributes 0 to CalcScore.
            if (item == null)
                return 0;
            if (item.Count == 0)
                return 0;

            return item.GetInt("score", 0);
        }

        /// <summary>
        /// 获取在register_column_score_distribute中包含的分值
        /// </summary>
        /// <param name="col_name"></param>
        /// <param name="val_name"></param>
        /// <returns></returns>
        public static Int32 GetLikeCompanyColumnScore(String col_name, String val_name)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
            // Same lookup and same fallbacks as GetCompanyColumnScore; only the statement name
            // differs.
            HashObject item = dal.GetData(HashObject.CreateWith("col_name", col_name).With("val_name", val_name), "get_like_company_column_score");

            if (item == null)
                return 0;
            if (item.Count == 0)
                return 0;

            return item.GetInt("score", 0);
        }


        /// <summary>
        /// 匹配搜索词语Keywords
        /// </summary>
        /// <param name="col_name"></param>
        /// <param name="val_name"></param>
        /// <returns></returns>
        public static Int32 GetCompanyColumnKeywordsScore(String col_name, String val_name)
        {
            HashObject hash = new HashObject();
            hash.With("val_name", val_name);
            hash.With("col_name", col_name);

            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
            // Each returned row's val_name holds a comma-separated keyword list. The input must
            // contain every keyword in the list, and the first row that matches supplies the
            // score.
            HashObjectList items = dal.GetDataList(hash, "get_company_column_keywords_score");
                        
            // An input that matches no row, including when no rows come back, scores 1. This
            // differs from the column lookups, which default to 0.
            int _value = 1;//对相关页面无关键字匹配的，默认给1分
            //使用if...else不能满足“且”的匹配模式，使用linq的表达式可以拼凑所需要的匹配
            foreach (var row in items)
            {
                string[] keyword_desArray = row.GetString("val_name", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                Expression<Func<string, bool>> predicate = PredicateBuilder.True<string>();
                foreach (string item in keyword_desArray)
                {
                    // The token 非免费 becomes a negative clause: the input must not contain 免费.
                    if (item == "非免费")
                    {
                        predicate = predicate.And(a => !val_name.Contains("免费"));
                    }
                    else
                    {
                        // The lambda captures the foreach variable, which C# creates fresh on each
                        // iteration, so every clause tests its own keyword.
                        predicate = predicate.And(a => val_name.Contains(item));
                    }
                }
                var temp2 = predicate.Compile();
                // The predicate ignores its argument and reads val_name from the closure, so
                // calling it with "" is enough. A row whose list splits to no keywords keeps the
                // True seed and matches any input. For example, the row "a,b" matches the input
                // "xa b".
                if (temp2(""))
                {
                    _value = row.GetInt("score", 0);
                    break;
                }
            }

            return _value;
        }


        /// <summary>
        /// 添加分数
        /// </summary>
        /// <param name="col_name"></param>
        /// <param name="val_name"></param>
        /// <param name="score"></param>
        public static void AddColumnScore(String col_name, String val_name, Int32 score)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "register_column_score_distribute");
            // Passes col_name, val_name and score to add_column_score and ignores the affected row
            // count.
            dal.ExecuteNonQuery(HashObject.CreateWith("col_name", col_name).With("val_name", val_name).With("score", score),
                                "add_column_score");
        }

        /// <summary>
        /// 获取指定角色的列表
        /// </summary>
        /// <param name="roleids"></param>
        /// <returns></returns>
        public static HashObjectList GetServicerAndManagerList(String roleids)
        {
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal","register_column_score_distribute");

            HashObject pdic = new HashObject();
            // distribute_type is fixed to DistributeType.ToRegist, and roleids is passed through
            // unchanged. A null result becomes an empty list, so callers can always enumerate it.
            pdic.With("#distribute_type",(int)DistributeType.ToRegist);//2
            pdic.With("#roleids",roleids);

            return dal.GetDataList(pdic, "get_servicer_and_manager_list") ?? new HashObjectList();

        }

        /// <summary>
        /// 根据分数分配销售
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static HashObject AutoDistributeCompany(HashObject info)
        {
            var response = new HashObject();
            response.Add("userid", 0);
            response.Add("score", 0);

            // The three config strings are read on every call and converted with ToInt where they
            // are used.
            string cfgDistributeScoreLine = Tools.LoadInnerCfg("distribute_score_line");
            string cfgDistributeRoleId = Tools.LoadInnerCfg("distribute_role_id");
            string cfgPerDistributeCount = Tools.LoadInnerCfg("per_distribute_count"); //每个销售人员的限定客户数

            // A company name equal to the configured official name counts as empty, both here and
            // in CalcScore.
            var companyrealname = (info.GetString("companyrealname", "").Equals(Tools.LoadInnerCfg("official_companyrealname")) ? "" : info.GetString("companyrealname", ""));
            // If all five fields are empty, the method returns score 0 and userid 0 without any
            // lookups.
            if (string.IsNullOrEmpty(info.GetString("industry", "")) && string.IsNullOrEmpty(info.GetString("business", "")) && string.IsNullOrEmpty(info.GetString("staff_size", "")) && string.IsNullOrEmpty(info.GetString("area", "")) && string.IsNullOrEmpty(companyrealname))
            {
                return response;
            }

            int score = CalcScore(info);
            response["score", true] = score;
            // Assignment needs the score to reach the configured line and a positive per-person
            // limit. Otherwise the reply carries the score with userid 0.
            if (score >= cfgDistributeScoreLine.ToInt()
                && cfgPerDistributeCount.ToInt() > 0)
            {
                HashObjectList list = GetServicerAndManagerList(cfgDistributeRoleId);
                //限定客户数的，过滤完所有角色还超限制客户数的情况不再收录
                List<IGrouping<string, HashObject>> groupList = list.Where(a => a.GetInt("total", 0) < cfgPerDistributeCount.ToInt()).OrderBy(a => a.GetLong("total", 0)).GroupBy(a => a.GetString("total", "")).ToList();

                if (groupList.Count > 0)
                {
                    var pens = groupList[0].OrderBy(a => a.GetLong("userid", 0)).FirstOrDefault();
                    if (response != null)
                        response["userid", true] = pens["userid", true];
                }
            }
            return response;
        }

        /// <summary>
        /// 计算工单,计算结果大于等于配置的线时，才可自动分配
        /// </summary>
        private static Int32 CalcScore(HashObject info)
        {
            // Empty fromhostsearchwords, industry or business add nothing, but an empty staff_size
            // or area each add 1, and a non-official company name adds 1. For example, with only
            // industry set and scoring 3, the total is 3 + 1 + 1 = 5.
            Int32 score = 0;
            var companyrealname = (info.GetString("companyrealname", "").Equals(Tools.LoadInnerCfg("official_companyrealname")) ? "" : info.GetString("companyrealname", ""));
            if (!string.IsNullOrEmpty(info.GetString("fromhostsearchwords", "")))
            {
                score += GetCompanyColumnKeywordsScore("fromhostsearchwords", info.GetString("fromhostsearchwords", ""));
            }
            if (!string.IsNullOrEmpty(info.GetString("industry", "")))
            {
                score += GetCompanyColumnScore("industry", info.GetString("industry", ""));
            }

            if (!string.IsNullOrEmpty(info.GetString("business", "")))
            {
                score += GetCompanyColumnScore("business", info.GetString("business", ""));
            }

            if (!string.IsNullOrEmpty(info.GetString("staff_size", "")))
            {
                score += GetCompanyColumnScore("staff_size", info.GetString("staff_size", ""));
            }
            else
            {
                score += 1;
            }
            if (!string.IsNullOrEmpty(info.GetString("area", "")))
            {
                score += GetCompanyColumnKeywordsScore("area", info.GetString("area", ""));
            }
            else
            {
                score += 1;
            }
            if (!string.IsNullOrEmpty(companyrealname))
            {
                score += 1;
            }
            return score;

        }

        /// <summary>
        /// erp中http URL接口调用
        /// 数据统一集中到globalserver中，erp只建表
        /// EnableClientModifyRequest:开通客户修改权限
        /// DisableClientModifyRequest：取消客户修改权限
        /// B2BModifyRequest：客户信息修改V4.2
        /// B2BModifyRequestFromB2C:客户信息修改V5.2
        /// </summary>
        public static HashObject DoErpInterfaceByType(ErpInterface type, HashObject data)
        {
            // An empty name from GetEnumName stops the method before any request is sent.
            String method_name = ShowEnumName.GetEnumName<ErpInterface>((int)type);
            String msg = "";
            Boolean success = false;
            HashObject rt = new HashObject();
            // Checks run in this order, and the first failure sets msg. success stays false and rt
            // stays empty apart from the keys added at the end.
            if (string.IsNullOrEmpty(method_name))
            {
                msg = "调用类型未正确传递！";
            }
            else if (string.IsNullOrEmpty(data.GetString("companyid", "")))
            {
                msg = "客户帐套ID参数未正确传递！";
            }
            else if ((type == ErpInterface.change_version_judge || type == ErpInterface.change_version)
                && string.IsNullOrEmpty(data.GetString("productversion", "")))
            {
                msg = "客户需要切换的进销存版本号未正确传递！";
            }
            else
            {
                try
                {
                    // A shard id of 0 sets a message and skips the HTTP call.
                    Int32 shardid = GetCompanyShardid(data.GetLong("companyid", 0));
                    if (shardid > 0)
                    {
                        // Writes companyid into the caller's data hash as profileid, and also as
                        // profileids for clear_cache, before it is serialized into param.
                        data["profileid", true] = data["companyid", true];
                        if (type == ErpInterface.clear_cache)
                            data["profileids", true] = data["companyid", true];
                        //调用各公司普及版后台
                        HashObject result = new HashObject();
                        // The envelope holds the method name, data as a JSON string, and a sign
                        // computed over method, param and shard id concatenated in that order. Any
                        // change to data after param is built is not sent.
                        result["method", true] = method_name;
                        result["param", true] = data.ToJsonString();
                        result["sign", true] = Crypt.CreateSign(String.Format("{0}{1}{2}", result["method", true], result["param", true], shardid), 0, "www.vendor.example", "utf-8"); //暂用此与php验证

                        WebClient webClient = new WebClient();
                        webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                        // The shard id travels both in the lkshardid header and inside the signed
                        // string.
                        webClient.Headers["lkshardid"] = shardid.ToString();
                        webClient.Encoding = Encoding.UTF8;
                        // The parsed JSON response becomes rt, which is returned to the caller
                        // with success and message overwritten at the end.
                        rt = webClient.UploadString(Tools.LoadInnerCfg("erp_interface_url"), "POST", result.ToJsonString()).ToDictionary(false);

                        //接口调用成功说明
                        Boolean.TryParse(rt.GetString("success", ""), out success);
                        msg = rt.GetString("message", "");

                        if (success)
                        {
                            // When the outer call succeeds, an inner data object can still turn
                            // success false and replace the message. For
                            // grant_modify_auth_request, its operatorid is copied onto rt.
                            HashObject cc_result = rt.GetValue<HashObject>("data", null);
                            if (cc_result != null)
                            {
                                Boolean.TryParse(cc_result.GetString("success", ""), out success);
                                if (!success)
                                    msg = cc_result.GetString("message", "");
                                if (type == ErpInterface.grant_modify_auth_request)
                                    rt["operatorid", true] = cc_result.GetLong("operatorid", 0);
                            }
                        }
                        else//发送错误邮件
                        {
                            // An outer failure sends an error email with the message, or with the
                            // response code when the message is empty.
                            String email_msg;
                            if (!string.IsNullOrEmpty(msg))
                            {
                                email_msg = msg;
                            }
                            else
                            {
                                email_msg = rt.GetString("code", "");
                            }
                            Tools.SendErrorEmail(new CCException(email_msg), method_name);
                        }

                    }
                    else
                    {
                        msg = "没找到客户所属分区！";
                    }
                }
                catch (WebException webEx)
                {
                    // The message includes the endpoint, the server's local address from the
                    // current HTTP request, the method name, and the error response body when
                    // there is one. It is logged as Error and emailed.
                    msg = String.Format("【ERP接口调用错误】接口地址：{0},服务器ip：{1},调用方法：{2},错误信息：{3}{4}", Tools.LoadInnerCfg("erp_interface_url"), HttpContext.Current.Request.ServerVariables.Get("Local_Addr").ToString(), method_name, webEx.Message, webEx.Response == null ? "" : "，响应信息：" + new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd());
                    LogManager.GetLogger("【ERP接口调用错误】").Error(msg);
                    Tools.SendErrorEmail(webEx, msg);
                }
                catch (System.Exception ex)
                {
                    // Any other exception is formatted the same way without a response body,
                    // logged at Info level and emailed.
                    msg = String.Format("【ERP接口调用错误】接口地址：{0},服务器ip：{1},调用方法：{2},错误信息：{3}", Tools.LoadInnerCfg("erp_interface_url"), HttpContext.Current.Request.ServerVariables.Get("Local_Addr").ToString(), method_name, ex.Message);
                    LogManager.GetLogger("【ERP接口调用错误】").Info(msg);
                    Tools.SendErrorEmail(ex, msg);
                }
            }
            // These two keys always reflect the final combined outcome and replace any same-named
            // values from the ERP response.
            rt["success", true] = success;
            rt["message", true] = msg;
            return rt;
        }


        /// <summary>
        /// 取消客户修改权限（只用于审核没通过）；认证修改没通过，一直保持开启修改权限
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static void CancelCustomerModify(Int64 companyid, string des)
        {
            HashObject pdic = new HashObject();
            pdic.Add("companyid", companyid);
            pdic.Add("aduitremark", des);
            // Runs cance_customer_modify with companyid, and with des under the aduitremark key.
            // The affected row count is not checked, so the method returns normally even when no
            // company matches.
            new SingleDALBaseMysql("ccglobal", "global_company").ExecuteNonQuery(pdic, "cance_customer_modify");
        }
    }
}
