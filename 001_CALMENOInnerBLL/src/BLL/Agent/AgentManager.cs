/*
 * Handles agent and sales-staff assignment for sign-ups, plus applications and WeChat account
 * binding for agents and promoters. Almost every method runs a named query through the shared
 * static dal; each returns a HashObject of flags and messages, or an id where 0 or -1 means
 * nothing was found. Weighted choices (by region, by role percentage, by industry, by agent share)
 * give each candidate a priority: its target share of the total count minus what it has already
 * received. The winner's counters are then written back. GetGroupCurrentDateCount breaks ties by
 * today's assignment counts.
 */
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework.DAL;
using CALMENO.Public;
using CALMENO.Public.Weixin;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using CALMENO.InnerBLL.Enum;

namespace CALMENO.InnerBLL.BLL.Agent
{
    /// <summary>
    /// Mixes static lookups with instance methods (PromoterApply, AgentApply, AgentApplyExtendSave,
    /// AgentValidate), but no instance state exists, so callers of the instance methods may use any
    /// new instance.
    /// </summary>
    public class AgentManager
    {
        /// <summary>
        /// Shared by every method; the second argument selects the query set, and each call names
        /// one query in it, such as "is_agent_exsit".
        /// </summary>
        static SingleDALBaseMysql dal = new SingleDALBaseMysql(Tools._dbname, "agent");
        /// <summary>
        /// True only when the query's "counts" column is above 0; a missing column reads as 0 and
        /// gives false.
        /// </summary>
        public static bool IsExsitAgent(long agentid)
        {
            HashObject result = dal.GetData(HashObject.CreateWith("agentid", agentid), "is_agent_exsit");
            if (result.GetInt("counts", 0) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the "domain" column of the agent row, or an empty string when the query yields
        /// no object.
        /// </summary>
        public static string LoadAgentDomain(long agentid)
        {
            HashObject result = dal.GetData(HashObject.CreateWith("agentid", agentid), "load_agent_domain");
            if (result != null)
            {
                return result.GetString("domain");
            }
            return "";
        }
        /// <summary>
        /// 通过IP地址自动分配，地域分配方法
        /// </summary>
        /// <param name="ip">当前IP地址</param>
        /// <param name="agentid">当前推广员渠道ID</param>
        /// <returns></returns>
        public static HashObject AutoDistributeAgentByIp(string ip, long agentid = 0)
        {
            // Starts with empty area and carriers and the caller's agentid, so an empty ip returns
            // this shape unchanged without a lookup.
            HashObject addressInfo = new HashObject(){
                {"area","" },
                {"carriers","" },
                {"agentid",agentid }
            };
            if (!string.IsNullOrEmpty(ip))
            {
                HashObject address = Tools.GetAddressByIp(ip);
                addressInfo["area_country"] = address.GetString("country");
                addressInfo["area_province"] = address.GetString("province");
                // These four fields are filled from Tools.GetAddressByIp; country and province are
                // only added to the result when an ip was given.
                addressInfo["area"] = address.GetString("city");//比如：吉林 (这个特殊：市级)
                addressInfo["carriers"] = address.GetString("carriers");
                // Only an unassigned caller (agentid 0) gets region-based distribution; a nonzero
                // agentid is kept as passed, even though the address fields are still filled.
                if (agentid == 0)
                {
                    // The country part is blanked when it equals "中国", so a domestic address
                    // reduces to province plus city. fullAddress only gates the lookup; the key
                    // passed below is province followed by city, without the country.
                    string fullAddress = string.Format("{0}{1}{2}", addressInfo.GetString("area_country").Equals("中国") ? "" : addressInfo.GetString("area_country"), addressInfo.GetString("area_province"), addressInfo.GetString("area"));
                    if (!string.IsNullOrEmpty(fullAddress))
                    {
                        addressInfo["agentid"] = LoadAgentByAdrressSet(addressInfo.GetString("area_province") + addressInfo.GetString("area"));
                    }
                }
            }
            return addressInfo;
        }

        /// <summary>
        /// Picks one regional auto-assignment rule for the area, enforcing its daily, weekly and
        /// monthly limits. It bumps that rule's counters and returns its agentid. Returns 0 when no
        /// rule matches, all are capped, or several remain with a zero percent total.
        /// </summary>
        public static long LoadAgentByAdrressSet(string area)
        {
            long agentId = 0;
            HashObjectList addressSetList = dal.GetDataList(HashObject.CreateWith("area", area), "load_agent_auto_set");

            // Collects only the rules that still have capacity in the current day, week and month.
            HashObjectList addressSetList2 = new HashObjectList();

            if (addressSetList != null)
            {
                DateTime now = DateTime.Now;
                int day, week, month;
                bool isHas;
                foreach (HashObject addressSet in addressSetList)
                {
                    // A limit value of 0 or less means no limit for that period; only a positive
                    // limit that the period count has reached removes the rule.
                    DateTime lastDistributeTime = addressSet.GetDateTime("last_distribute_time");
                    day = addressSet.GetInt("max_day_count");
                    week = addressSet.GetInt("max_week_count");
                    month = addressSet.GetInt("max_month_count");
                    #region 每日每周每月数据初始化
                    isHas = true;
                    // A 1970-01-01 last time marks a rule that has never assigned anyone, so all
                    // four counters start from 0 below.
                    if (!lastDistributeTime.ToString("yyyy-MM-dd").Equals("1970-01-01"))
                    {
                        // Same calendar day keeps count_for_day and tests the daily cap; any other
                        // day resets it in memory. That reset reaches the database only if this
                        // rule is the one chosen and saved below.
                        if ((now.Date - lastDistributeTime.Date).Days == 0)
                        {
                            if (day > 0 && day <= addressSet.GetInt("count_for_day"))
                            {
                                isHas = false;
                            }
                        }
                        else
                        {
                            addressSet["count_for_day"] = 0;
                        }
                        if (isHas)
                        {
                            // Week and month checks run only while the rule is still eligible, so
                            // a capped day skips their resets.
                            if (Tools.IsSameWeek(now.Date, lastDistributeTime.Date))
                            {
                                if (week > 0 && week <= addressSet.GetInt("count_for_week"))
                                {
                                    isHas = false;
                                }
                            }
                            else
                            {
                                addressSet["count_for_week"] = 0;
                            }
                        }
                        if (isHas)
                        {
                            // Month match needs both year and month equal; e.g. last time
                            // 2023-05-31 and now 2024-05-02 differ by year, so count_for_month
                            // resets.
                            if (now.Year == lastDistributeTime.Year && now.Month == lastDistributeTime.Month)
                            {
                                if (month > 0 && month <= addressSet.GetInt("count_for_month"))
                                {
                                    isHas = false;
                                }
                            }
                            else
                            {
                                addressSet["count_for_month"] = 0;
                            }
                        }
                    }
                    else
                    {
                        addressSet["count_for_day"] = 0;
                        addressSet["count_for_week"] = 0;
                        addressSet["count_for_month"] = 0;
                        addressSet["count_for_total"] = 0;
                    }
                    #endregion

                    if (isHas)
                    {
                        addressSetList2.Add(addressSet);
                    }
                }
                if (addressSetList2.Count > 0)
                {
                    HashObject current_agent = null;
                    // A single eligible rule wins regardless of its percent, even 0.
                    if (addressSetList2.Count == 1)
                    {
                        current_agent = addressSetList2[0];
                    }
                    else
                    {
                        decimal percentCount = addressSetList2.Sum(m => m.GetDecimal("percent"));
                        if (percentCount > 0)
                        {
                            // Worked example: percents 60 and 40 with month counts 5 and 2 give
                            // totalCount 8. Priorities are 8*0.6-5 = -0.2 and 8*0.4-2 = 1.2, so
                            // the second rule is chosen, as the one furthest below its share. The
                            // +1 counts the assignment being made now.
                            int totalCount = addressSetList2.Sum(m => m.GetInt("count_for_month")) + 1;
                            //求权重数据
                            foreach (HashObject p in addressSetList2)
                            {
                                p["priority"] = totalCount * (p.GetDecimal("percent") / percentCount) - p.GetInt("count_for_month");
                            }
                            // Equal priorities fall back to the larger percent; if those match
                            // too, the first in query order wins.
                            current_agent = addressSetList2.OrderByDescending(m => m.GetDecimal("priority")).ThenByDescending(m => m.GetDecimal("percent")).First();
                        }
                    }
                    #region 注册分配
                    if (current_agent != null)
                    {
                        agentId = current_agent.GetLong("agentid");
                        // All four counters rise by one and last_distribute_time becomes now, so
                        // the next call sees this assignment in the day, week and month tests.
                        current_agent["count_for_day"] = current_agent.GetInt("count_for_day") + 1;
                        current_agent["count_for_week"] = current_agent.GetInt("count_for_week") + 1;
                        current_agent["count_for_month"] = current_agent.GetInt("count_for_month") + 1;
                        current_agent["count_for_total"] = current_agent.GetInt("count_for_total") + 1;
                        current_agent["last_distribute_time"] = now;
                        dal.ExecuteNonQuery(current_agent, "update_agent_auto_address");
                    }
                    #endregion
                }
            }

            return agentId;
        }


        /// <summary>
        /// Reports whether a promoter account (global_agent_op row with su = 0) already exists for
        /// the openid, the phone, or either. With both arguments empty only the su = 0 filter
        /// applies, so any such row marks isExist.
        /// </summary>
        public static HashObject ValidatePromoterApply(string openid = "", string cellphone = "")
        {
            bool isExist = false;
            string msg = "";

            // Uses a direct MySQL helper on the core connection string rather than the shared dal,
            // so the SQL text is built here with @ parameters.
            DbHelper dbHelp = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            string sql = "SELECT COUNT(*) as counts FROM global_agent_op WHERE su = 0 ";
            HashObject tempPara = new HashObject();

            if (!string.IsNullOrEmpty(openid) && string.IsNullOrEmpty(cellphone))
            {
                sql += " AND openid = @openid";
                tempPara.Add("openid", openid);
            }
            else if (string.IsNullOrEmpty(openid) && !string.IsNullOrEmpty(cellphone))
            {
                // A phone number matches either the tel column or the username column, since
                // PromoterApply stores the phone in both.
                sql += " AND (tel = @cellphone OR username = @cellphone)";
                tempPara.Add("cellphone", cellphone);
            }
            else if (!string.IsNullOrEmpty(openid) && !string.IsNullOrEmpty(cellphone))
            {
                sql += " AND (openid = @openid OR tel = @cellphone OR username = @cellphone)";
                tempPara.Add("openid", openid);
                tempPara.Add("cellphone", cellphone);
            }

            var resultData = dbHelp.GetData(sql, tempPara);
            if (resultData.GetInt("counts", 0) > 0)
            {
                isExist = true;
                msg = "您已经拥有推广员账户,请直接绑定";
            }

            return new HashObject() {
                {"isExist",isExist},
                {"msg",msg}
            };
        }

        /// <summary>
        /// Creates a promoter account under the agent of the referring user, when userid is
        /// positive. It returns success, a message and the new id as promoterid. Exceptions are
        /// turned into the message, with success false and promoterid 0.
        /// </summary>
        public HashObject PromoterApply(string openid, string weixin, string userrealname, string cellphone,long userid)
        {
            HashObject dict = new HashObject();
            bool success = false;
            string msg = "";
            long applyid = 0;
            long appagentId = 0;//用于注册代理商客服寻找同代理商才能绑定
            string agentname = "";
            try
            {
                if (userid > 0)
                {
                    // With userid 0 the new account gets agentid 0 and an empty agentname;
                    // agentname is read here but not used later in this method.
                    HashObject tempDict = dal.GetData(HashObject.CreateWith("userid", userid), "get_user_agent_info");
                    appagentId = tempDict.GetLong("agentid", 0);
                    agentname = tempDict.GetString("agentname");
                }

                HashObject paramDict = new HashObject();
                paramDict.Add("agentid", appagentId);
                paramDict.Add("username", cellphone);
                paramDict.Add("userrealname", userrealname);
                // The password is the MD5 form of a fresh random GUID, so the account cannot be
                // logged into with a known password until it is reset elsewhere.
                paramDict.Add("pwd", Crypt.CreateMD5Password(Guid.NewGuid().ToString("N")));
                paramDict.Add("tel", cellphone == null ? "" : cellphone);
                paramDict.Add("modifytime", DateTime.Now);
                paramDict.Add("openid", openid == null ? "" : openid);
                paramDict.Add("weixin_account", weixin == null ? "" : weixin);
                // The referring userid is stored as the new account's higher_up, which
                // LoadSalerInfo(long) later reads back as h_userid.
                paramDict.Add("higher_up", userid);
                var proterId = dal.ExecuteScalar(paramDict, "add_agent_op");
                // The scalar result is the new row id; if it does not parse as a long, applyid
                // stays 0 and the failure message is returned.
                long.TryParse(proterId.ToString(), out applyid);
                if (applyid > 0)
                {
                    success = true;
                    msg = "注册成功！";
                }
                else
                {
                    msg = "注册失败！";
                }

                // Moves the WeChat follower into the agent user group whenever an openid is given,
                // including when the insert above reported failure.
                if (!string.IsNullOrEmpty(openid))
                {
                    WxUtil.ChangeUserGroup(openid, Tools.LoadInnerCfg("weixin_key"), WxUtil.WeixinMpType.代理商);
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            dict.Add("success", success);
            dict.Add("msg", msg);
            dict.Add("promoterid", applyid);
            return dict;
        }

        /// <summary>
        /// Checks two places in order: existing agent accounts (validate_agent_apply_first), then
        /// submitted agent applications (validate_agent_apply_second). The message reflects the
        /// first match. Both queries share the same parameter object.
        /// </summary>
        public static HashObject ValidateAgentApply(string openid = "", string cellphone = "")
        {
            bool isExist = false;
            string msg = "";
            HashObject tempPara = new HashObject();

            // The "#where1"/"#where2" values carry SQL condition text for the two queries, and the
            // plain keys bind the @ placeholders. #where1 matches phones on tel, #where2 on
            // cellphone.
            tempPara["#where1"] = "";
            tempPara["#where2"] = "";

            // 将条件转为参数
            if (!string.IsNullOrEmpty(openid) && string.IsNullOrEmpty(cellphone))
            {
                tempPara["#where1"] += " openid = @openid and";
                tempPara["#where2"] += " openid = @openid and";
                tempPara.Add("openid", openid);
            }
            else if (string.IsNullOrEmpty(openid) && !string.IsNullOrEmpty(cellphone))
            {
                tempPara["#where1"] += " tel = @cellphone and";
                tempPara["#where2"] += " cellphone = @cellphone and";
                tempPara.Add("cellphone", cellphone);
            }
            else if (!string.IsNullOrEmpty(openid) && !string.IsNullOrEmpty(cellphone))
            {
                tempPara["#where1"] += " openid = @openid OR tel = @cellphone and";
                tempPara["#where2"] += " openid = @openid OR cellphone = @cellphone and";
                tempPara.Add("openid", openid);
                tempPara.Add("cellphone", cellphone);
            }
            // Each fragment ends with "and", so appending " 1=1" completes it. With neither input
            // the whole condition is just " 1=1". Example for openid only: " openid = @openid and
            // 1=1".
            tempPara["#where1"] += " 1=1";
            tempPara["#where2"] += " 1=1";

            var resultData = dal.GetData(tempPara, "validate_agent_apply_first");
            if (resultData.GetInt("counts") > 0)
            {
                isExist = true;
                msg = "您已经是代理商，请直接绑定";
            }
            else
            {
                resultData = dal.GetData(tempPara, "validate_agent_apply_second");
                if (resultData.GetInt("counts") > 0)
                {
                    isExist = true;
                    // apply_result 0 is pending review (the value AgentApply inserts), 1 approved,
                    // 2 rejected. Any other value leaves isExist true with an empty message.
                    if (resultData.GetInt("apply_result") == 0)
                    {
                        msg = "您的申请信息正在审核中";
                    }
                    else if (resultData.GetInt("apply_result") == 1)
                    {
                        msg = "您的信息已经申请成功，请直接绑定";
                    }
                    else if (resultData.GetInt("apply_result") == 2)
                    {
                        msg = "您的信息申请失败,如有疑问,请拨打客服电话！";
                    }
                }
            }

            return new HashObject()
            {
                {"isExist",isExist},
                {"msg",msg}
            };
        }

        /// <summary>
        /// Records a new agent application with apply_result 0 (pending), returning success, a
        /// message and applyid. The visitor's traffic source is read from the sourceflag, fromhost,
        /// fromhost_keywords and fromurl cookies of the current request. The region comes from the
        /// client IP.
        /// </summary>
        public HashObject AgentApply(string openid, string weixin, string companyname, string contactor, string qq, string cellphone, string clientip,long userid)
        {
            HashObject dict = new HashObject();
            bool success = false;
            string msg = "";
            long applyid = 0;
            try
            {
                HashObject paramDict = new HashObject();
                paramDict.Add("userid", userid);
                paramDict.Add("openid", openid == null ? "" : openid);
                paramDict.Add("weixin_account", weixin == null ? "" : weixin);
                paramDict.Add("cellphone", cellphone == null ? "" : cellphone);
                paramDict.Add("contactor", contactor == null ? "" : contactor);
                paramDict.Add("company", companyname == null ? "" : companyname);
                paramDict.Add("QQ", qq == null ? "" : qq);
                paramDict.Add("apply_result", 0);
                // from_type comes from the "sourceflag" cookie converted with ToInt; the other
                // cookie values fall back to an empty string when absent.
                paramDict.Add("from_type", CookieHelper.GetCookieValue("sourceflag").ToInt());
                paramDict.Add("clientip", clientip);
                paramDict.Add("fromhost", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost")) ? "" : CookieHelper.GetCookieValue("fromhost"));
                paramDict.Add("fromhostkeywords", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromhost_keywords")) ? "" : CookieHelper.GetCookieValue("fromhost_keywords"));
                paramDict.Add("fromurl", string.IsNullOrEmpty(CookieHelper.GetCookieValue("fromurl")) ? "" : CookieHelper.GetCookieValue("fromurl"));
                HashObject addressInfo = Tools.GetAddressByIp(clientip);
                paramDict.Add("area_country", addressInfo.GetString("country"));
                paramDict.Add("area_province", addressInfo.GetString("province"));
                paramDict.Add("area", addressInfo.GetString("city"));
                paramDict.Add("carriers", addressInfo.GetString("carriers"));
                // The scalar is the new application id; it feeds AgentApplyExtendSave and is
                // parsed the same way as in PromoterApply, with 0 meaning failure.
                var applyId = dal.ExecuteScalar(paramDict, "add_agent_apply");
                long.TryParse(applyId.ToString(), out applyid);
                if (applyid > 0)
                {
                    success = true;
                    msg = "您的申请信息已提交！";
                }
                else
                {
                    msg = "申请信息提交失败！";
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            dict.Add("success", success);
            dict.Add("msg", msg);
            dict.Add("applyid", applyid);
            return dict;
        }

        /// <summary>
        /// Updates company, contact and QQ on an application already created by AgentApply. Success
        /// means at least one row changed, so an unknown applyid reports failure.
        /// </summary>
        public HashObject AgentApplyExtendSave(long applyid, string companyname, string contactor, string qq)
        {
            HashObject result = new HashObject();
            bool success = false;
            string msg = "";
            try
            {
                HashObject paramDict = new HashObject();
                paramDict.Add("contactor", contactor == null ? "" : contactor);
                paramDict.Add("company", companyname == null ? "" : companyname);
                paramDict.Add("QQ", qq == null ? "" : qq);
                paramDict.Add("applyid", applyid);
                var cntNum = dal.ExecuteNonQuery(paramDict, "update_agent_apply");
                if (cntNum > 0)
                {
                    success = true;
                    msg = "您的申请信息已提交！";
                }
                else
                {
                    msg = "申请信息提交失败！";
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            result.Add("success", success);
            result.Add("msg", msg);
            return result;
        }

        /// <summary>
        /// Logs an agent user in by agent name, username and MD5 password, then binds the WeChat
        /// openid to that user. On success it returns a new validate_code and the su value.
        /// </summary>
        public HashObject AgentValidate(string agentname, string username, string password, string openid, string weixin)
        {
            HashObject result = new HashObject();
            bool success = false;
            string msg = "";
            HashObject tempParam = new HashObject();
            tempParam.Add("agentname", agentname);
            tempParam.Add("username", username);
            tempParam.Add("pwd", Crypt.CreateMD5Password(password));
            var dict = dal.GetData(tempParam, "agent_validate");
            if (dict != null && dict.Count > 0)
            {
                // Checks run in this order and the first hit sets the message: agent contract
                // ended, agent flag 1 (disabled), user forbidden, user locked. A user can pass
                // only if the contract end date is not before now.
                if (dict.GetDateTime("pactenddate") < DateTime.Now)
                {
                    msg = "您的代理合同已过期，如需续约，请联系您的客服！";
                }
                else if (dict.GetInt("flag") == 1)
                {
                    msg = "当前代理商已被停用，如需启用，请联系您的客服！";
                }
                else if (dict.GetInt("is_forbidden") == 1)
                {
                    msg = "您的账户已被禁用，请联系您的管理员！";
                }
                else if (dict.GetInt("is_locked") == 1)
                {
                    msg = "您的账户已被锁定，请联系您的管理员！";
                }
                else
                {
                    // A fresh GUID is stored as the user's validate_code together with the openid,
                    // and the same code is returned so the caller can present it later.
                    string code = Guid.NewGuid().ToString();
                    tempParam = new HashObject();
                    tempParam.Add("openid", openid);
                    tempParam.Add("weixin_account", string.IsNullOrEmpty(weixin) ? "" : weixin);
                    tempParam.Add("userid", dict.GetLong("userid"));
                    tempParam.Add("validate_code", code);
                    // No updated row means the binding failed even though the credentials were
                    // valid.
                    var cnt = dal.ExecuteNonQuery(tempParam, "update_user_for_weixin");
                    if (cnt > 0)
                    {
                        success = true;
                        result.Add("code", code);
                        result.Add("su", dict.GetInt("su", 0));
                    }
                    else
                    {
                        msg = "账户绑定失败！";
                    }
                }
            }
            else
            {
                msg = "账户或者密码错误！";
            }
            result.Add("success", success);
            result.Add("msg", msg);
            return result;
        }

        /// <summary>
        /// 加载代理商和用户扩展
        /// fromcustomer 销售对应关联客户id
        /// agentid 是否是代理商客服（大于0代理商客服，-1不是代理商客服）
        /// issaler 是否是自营销售
        /// isservice 是否是自营客服
        /// userid 销售id，满足自营销售条件
        /// h_agentid 上级所属代理商id
        /// h_issaler 上级是否是代理商销售
        /// h_isservice 上级是否是代理商客服
        /// h_userid 上级销售id，满足代理商客服
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static HashObject LoadSalerInfo(string cellphone, string promoteCode, long userid)
        {
            HashObject result = new HashObject();
            HashObject resultInfo = null;
            if (!string.IsNullOrEmpty(cellphone))
            {
                resultInfo = dal.GetData(HashObject.CreateWith("cellphone", cellphone), "load_customer_reserve");
                if (resultInfo != null && resultInfo.GetLong("fromcustomer") > 0)
                {
                    result.Add("fromcustomer", resultInfo.GetLong("fromcustomer"));
                }
            }
            // promoteCode must have exactly two parts split by '_'. Example "123_45": fromcustomer
            // 123 and the user row of promoter 45 is loaded. A non-numeric part parses to 0 and is
            // skipped.
            if (resultInfo == null && !string.IsNullOrEmpty(promoteCode))
            {
                string[] codeArr = promoteCode.Split('_');
                if (codeArr.Length == 2)
                {
                    long fromcustomer = 0;
                    long promoteId = 0;
                    long.TryParse(codeArr[0], out fromcustomer);
                    long.TryParse(codeArr[1], out promoteId);
                    if (fromcustomer > 0)
                    {
                        result.Add("fromcustomer", fromcustomer);
                    }
                    if (promoteId > 0)
                    {
                        resultInfo = dal.GetData(HashObject.CreateWith("userid", promoteId), "load_user_info");
                    }
                }
            }
            // userid is the last source, used only when neither cellphone nor promoteCode produced
            // a row.
            if (resultInfo == null && userid > 0)
            {
                resultInfo = dal.GetData(HashObject.CreateWith("userid", userid), "load_user_info");
            }
            // An agent whose contract has expired or whose flag is not 0 is treated as having no
            // sales staff, and the caller gets agentid -1 with no other keys.
            if (resultInfo == null || resultInfo.Count == 0 || resultInfo.GetDateTime("pactenddate") < DateTime.Now || resultInfo.GetInt("flag", 0) != 0)
            {
                result.Add("agentid", -1);
            }
            else
            {
                long h_userid = 0;
                RoleEnum role = RoleEnum.Unknow;
                // A forbidden or locked user keeps agentid in the result, but userid, su and the
                // role are left out. The role then stays Unknow, so neither toQ nor toK is added.
                if (resultInfo.GetInt("is_forbidden", 0) == 0 && resultInfo.GetInt("is_locked", 0) == 0)
                {
                    result.Add("userid", resultInfo.GetLong("userid"));
                    result.Add("su", resultInfo.GetInt("su"));
                    role = FindRole.FindRoleById(resultInfo.GetLong("roleid"));
                }
                result.Add("agentid", resultInfo.GetLong("agentid"));
                if (resultInfo.GetInt("h_is_forbidden", 0) == 0 && resultInfo.GetInt("h_is_locked", 0) == 0)
                {
                    h_userid = resultInfo.GetLong("h_userid");
                }
                // cannormal wins over canformal: a row with both set to 1 is reported as saler
                // only.
                if (resultInfo.GetInt("cannormal") == 1)
                {
                    result.Add("issaler", true);
                    result.Add("isservice", false);
                }
                else if (resultInfo.GetInt("canformal") == 1)
                {
                    result.Add("isservice", true);
                    result.Add("issaler", false);
                }
                else
                {
                    result.Add("issaler", false);
                    result.Add("isservice", false);
                }
                if (role == RoleEnum.ChannelManager || role == RoleEnum.Channel)
                {
                    result.Add("toQ", true);
                }
                else if (role == RoleEnum.KaManager || role == RoleEnum.KaSaler)
                {
                    result.Add("toK", true);
                }
                // Higher-up details are reported only for an active higher-up in the same agent.
                // Example: user in agent 7 with higher-up in agent 9 gets h_issaler and
                // h_isservice false and no h_userid.
                if (h_userid > 0 && resultInfo.GetLong("agentid") == resultInfo.GetLong("h_agentid"))
                {
                    if (resultInfo.GetInt("h_cannormal") == 1)
                    {
                        result.Add("h_issaler", true);
                        result.Add("h_userid", h_userid);
                        result.Add("h_isservice", false);
                    }
                    else if (resultInfo.GetInt("h_canformal") == 1)
                    {
                        result.Add("h_isservice", true);
                        result.Add("h_userid", h_userid);
                        result.Add("h_issaler", false);
                    }
                    else
                    {
                        result.Add("h_issaler", false);
                        result.Add("h_isservice", false);
                    }
                }
                else
                {
                    result.Add("h_issaler", false);
                    result.Add("h_isservice", false);
                }
            }
            return result;
        }


        /// <summary>
        /// Role-based variant: issaler means the role is Saler or SalerGroup. h_userid is returned
        /// only when the higher-up belongs to the same agent and has one of those roles. This
        /// variant does not check the contract, the flag, or the forbidden and locked states.
        /// </summary>
        public static HashObject LoadSalerInfo(long userid)
        {
            HashObject resultInfo = dal.GetData(HashObject.CreateWith("userid", userid), "load_higher_promoter_info");
            HashObject result = new HashObject();
            if (resultInfo == null || resultInfo.Count == 0)
            {
                result.Add("agentid", -1);
            }
            else
            {
                result.Add("agentid", resultInfo.GetLong("agentid"));
                long roleId = resultInfo.GetLong("roleid");
                long h_userid = resultInfo.GetLong("h_userid");
                long h_roleId = resultInfo.GetLong("h_roleid");
                RoleEnum role = FindRole.FindRoleById(roleId);
                RoleEnum h_role = FindRole.FindRoleById(h_roleId);
                if (role == RoleEnum.Saler || role == RoleEnum.SalerGroup)
                {
                    result.Add("issaler", true);
                }
                else
                {
                    result.Add("issaler", false);
                }
                if (h_userid > 0 && resultInfo.GetLong("agentid") == resultInfo.GetLong("h_agentid"))
                {
                    if (h_role == RoleEnum.Saler || h_role == RoleEnum.SalerGroup)
                    {
                        result.Add("h_issaler", true);
                        result.Add("h_userid", h_userid);
                    }
                    else
                    {
                        result.Add("h_issaler", false);
                    }
                }
                else
                {
                    result.Add("h_issaler", false);
                }
            }
            return result;
        }


        /// <summary>
        /// Appends one assignment log row stamped with the current time; distribute_type and des
        /// default to 0 and empty.
        /// </summary>
        public static void WriteDistributeLog(long companyid, long userid, int distribute_type = 0, string des = "")
        {
            dal.ExecuteNonQuery(
                HashObject.CreateWith("companyid", companyid).With("distribute_type", distribute_type).With("userid", userid).With("modifytime", DateTime.Now).With("des", des),
                "add_distribute_log");
        }

        /// <summary>
        /// 根据agentid获取第一个代理商销售
        /// </summary>
        /// <param name="agentid"></param>
        /// <returns></returns>
        public static long GetAgentFirstSaler(long agentid)
        {
            HashObject searchItem = new HashObject();
            searchItem["agentid"] = agentid;
            searchItem["roleid"] = FindRole.FindRoleidByRole(RoleEnum.Saler);
            HashObject resultDict = dal.GetData(searchItem, "load_agent_first_saler");
            if (resultDict != null && resultDict.Count > 0)
            {
                return resultDict.GetLong("userid");
            }
            return 0;
        }
        /// <summary>
        /// 根据版本获取代理商销售分配
        /// </summary>
        /// <param name="percentType"></param>
        /// <param name="agentid"></param>
        /// <returns></returns>
        public static long AutoDistributeSalerByVersion(PercentType percentType, long agentid = 0)
        {
            try
            {
                // "ult" is the key prefix, so GetCurrentGroup reads "ult_p" as the percent and
                // "ult_c" as the count.
                string version = "ult";
                List<HashObject> percentList = null;
                HashObject tempDict;
                // KaSaler lists skip the grouping and empty checks below and go straight to the
                // final member choice.
                if (percentType == PercentType.KaSaler)
                {
                    percentList = dal.GetDataList(HashObject.CreateWith("agentid", agentid), "load_ka_percent_by_agent");
                }
                else
                {
                    tempDict = new HashObject();
                    tempDict["agentid"] = agentid;
                    // percenttype 0 with Saler/SalerGroup role ids selects sales staff; every
                    // other PercentType uses percenttype 1 with Service/ServiceGroup ids.
                    if (percentType == PercentType.Saler)
                    {
                        tempDict["percenttype"] = 0;
                        tempDict["#roleids"] = string.Format("{0},{1}", FindRole.FindRoleidByRole(RoleEnum.Saler), FindRole.FindRoleidByRole(RoleEnum.SalerGroup));
                    }
                    else
                    {
                        tempDict["percenttype"] = 1;
                        tempDict["#roleids"] = string.Format("{0},{1}", FindRole.FindRoleidByRole(RoleEnum.Service), FindRole.FindRoleidByRole(RoleEnum.ServiceGroup)); ;
                    }
                    percentList = dal.GetDataList(tempDict, "load_percent_by_agent");
                    if (percentList == null || percentList.Count == 0)
                    {
                        return 0;
                    }
                    // A lone candidate is assigned directly, without weighting, even if its
                    // percent is 0.
                    if (percentList.Count == 1)
                    {
                        HashObject agentSalerItem = percentList[0];
                        dal.ExecuteNonQuery(HashObject.CreateWith("userid", agentSalerItem.GetLong("userid")),
                       "update_saler_distribute_count");
                        return agentSalerItem.GetLong("userid");
                    }
                    else
                    {
                        //获取代理商的销售人员列表(分2种：单点，组内单点)
                        //判断为销售组，循环它的所有成员数据
                        List<HashObject> itemList = new List<HashObject>();
                        foreach (HashObject item in percentList)
                        {
                            //同组
                            if (item.GetLong("groupid") == item.GetLong("userid") || item.GetLong("roleid") == FindRole.FindRoleidByRole(RoleEnum.SalerGroup) || item.GetLong("roleid") == FindRole.FindRoleidByRole(RoleEnum.ServiceGroup))
                            {
                                if (item.GetLong("groupid") == 0)
                                {
                                    item["groupid"] = item.GetLong("userid");
                                }
                                itemList.Add(item.Copy());
                            }
                        }
                        foreach (HashObject group in itemList)
                        {
                            // Each group head's ult_p and ult_c become the sums over all rows with
                            // the same groupid. Example: members with ult_p 0.2 and 0.3 give the
                            // group 0.5.
                            group["ult_p"] = percentList.Sum(m => (group.GetLong("groupid") != m.GetLong("groupid") ? 0 : m.GetDecimal("ult_p", 0, 4)));
                            group["ult_c"] = percentList.Sum(m => (group.GetLong("groupid") != m.GetLong("groupid") ? 0 : m.GetDecimal("ult_c", 0, 4)));
                        }
                        //判断组内百分比总和是否大于0，小于0，则不分配该组内所有成员
                        //不大于0的数据
                        itemList.RemoveAll(m => m.GetDecimal("ult_p", 0, 4) == 0);

                        #region [版本计算]
                        // With one or no funded group left, percentList is not narrowed and the
                        // final choice runs over every candidate.
                        if (itemList.Count > 1)
                        {
                            var groupItem = new HashObject();
                            if (percentType == PercentType.Saler)
                            {
                                groupItem = GetCurrentGroup(itemList, version, 0);
                            }
                            else
                            {
                                groupItem = GetCurrentGroup(itemList, version, 0, "客户新签自动分配！");
                            }
                            // Group keys are compared as strings with the chosen group's groupid;
                            // if none matches, percentList stays empty.
                            var memberList = percentList.GroupBy(m => m["groupid"]);
                            percentList = new HashObjectList();
                            foreach (var gItem in memberList)
                            {
                                if (gItem.Key.ToString() == groupItem.GetString("groupid"))
                                {
                                    percentList = gItem.ToList();
                                    break;
                                }
                            }
                            // Member percents are rescaled to fractions of the group total, e.g.
                            // 0.2 and 0.3 become 0.4 and 0.6. With a zero total every member gets
                            // 0.
                            var totalPercent = percentList.Sum(m => m.GetDecimal("ult_p", 0, 4));
                            foreach (var member in percentList)
                            {
                                if (totalPercent > 0)
                                {
                                    member["ult_p"] = member.GetDecimal("ult_p", 0, 4) / totalPercent;
                                    continue;
                                }
                                member["ult_p"] = 0;
                            }
                        }
                        #endregion
                    }
                }
                // Type 1 makes any tie-break count per user rather than per group.
                var resultDict = GetCurrentGroup(percentList, version, 1);
                dal.ExecuteNonQuery(HashObject.CreateWith("userid", resultDict.GetLong("userid")),
                       "update_saler_distribute_count");
                return resultDict.GetLong("userid");
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("注册分配报错").Error(ex.Message, ex);
                return 0;
            }
        }
        /// <summary>
        /// 根据行业获取代理商销售分配
        /// </summary>
        /// <param name="industry"></param>
        /// <param name="agentid"></param>
        /// <returns></returns>
        public static long AutoDistributeSalerByIndustry(Industry industry, long agentid)
        {
            try
            {
                long userid = 0;
                long groupid = 0;
                HashObjectList materialList = dal.GetDataList(HashObject.CreateWith("agentid", agentid),
                   "load_saler_industry_percent_by_agent");
                if (materialList == null || materialList.Count == 0)
                { return 0; }
                // Works on a copy made by a JSON round trip, so the priority and group fields
                // written later go on separate objects from the loaded list.
                List<HashObject> memberList = materialList.ToJsonString().ToHashObjectList();
                #region [根据行业判断符合条件数据]
                // "industrys" is a comma-separated list of industry numbers matched as whole
                // entries. Example "1,3,12" with industry 3 matches; industry 2 does not.
                var membersIndustry = memberList.Where(a => Array.IndexOf(a.GetString("industrys").Split(','), ((int)industry).ToString()) != -1).ToList();
                if (membersIndustry.Count == 0) { return 0; }
                if (membersIndustry.Count == 1)
                {
                    UpdateDistributeCount(membersIndustry[0].GetLong("userid"));
                    return membersIndustry[0].GetLong("userid");
                }
                #endregion

                #region [对组内人员的百分比、数量进行计算]
                // Group heads come from the full list, not just matching members. A head is kept
                // when it or at least one member whose groupid is the head's userid matches the
                // industry.
                var groupList = memberList.Where(a => a.GetLong("roleid") == FindRole.FindRoleidByRole(RoleEnum.SalerGroup) && membersIndustry.Where(b => b.GetLong("groupid") == a.GetLong("userid") || b.GetLong("userid") == a.GetLong("userid")).Count() != 0).ToList();
                groupList.ForEach(a =>
                {
                    a["grouppercent"] = membersIndustry.Where(b => b.GetLong("groupid") == a.GetLong("userid") || b.GetLong("userid") == a.GetLong("userid")).ToList().Sum(m => m.GetDecimal("percent", 0, 4));
                    a["groupcounts"] = membersIndustry.Where(b => b.GetLong("groupid") == a.GetLong("userid") || b.GetLong("userid") == a.GetLong("userid")).ToList().Sum(m => m.GetDecimal("counts", 0, 4));
                });
                // Groups whose matching members have a total percent of 0 are dropped, so the
                // weighting below never divides by zero at group level.
                groupList = groupList.Where(a => a.GetDecimal("grouppercent", 0, 4) > 0).ToList();
                #endregion
                if (groupList.Count == 0) { return 0; }
                if (groupList.Count == 1)
                {
                    groupid = groupList[0].GetLong("userid");
                }
                else
                {
                    groupid = GetIndustryGroup(groupList, 0);
                }

                #region [判断组内人员分配信息]
                // A chosen groupid of 0 or less returns userid 0 without any count update.
                if (groupid > 0)
                {
                    // Members of the group are the matching rows with that groupid plus the head
                    // itself; ids are read through GetInt here.
                    var itemList = membersIndustry.Where(a => a.GetInt("groupid") == groupid || a.GetInt("userid") == groupid).ToList();
                    if (itemList.Count == 0) { return 0; }
                    if (itemList.Count == 1)
                    {
                        UpdateDistributeCount(itemList[0].GetLong("userid"));
                        return itemList[0].GetLong("userid");
                    }
                    userid = GetIndustryGroup(itemList, 1);
                    UpdateDistributeCount(userid);
                }
                #endregion

                return userid;
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("行业分配报错").Error(ex.Message, ex);
                return 0;
            }
        }
        /// <summary>
        /// 更新行业统计数据
        /// </summary>
        /// <param name="userid"></param>
        public static void UpdateDistributeCount(long userid)
        {
            dal.ExecuteNonQuery(HashObject.CreateWith("userid", userid),
                   "update_industry_distribute_count");
        }

        #region [行业分配统计计算]
        /// <summary>
        /// Type 0 weighs groups by "groupcounts"/"grouppercent"; type 1 weighs members by
        /// "counts"/"percent". Priority is (sum of counts + 1) * percent / sum of percents - own
        /// count. Example: percents 50 and 50, counts 4 and 1: (6*50/100)-4 = -1 and 3-1 = 2, so
        /// the second wins.
        /// </summary>
        private static long GetIndustryGroup(List<HashObject> list, int type)
        {
            var group = "";
            if (type == 0) { group = "group"; }
            var sumcount = list.Sum(m => m.GetDecimal(group + "counts", 0, 4)) + 1;
            var sumpercent = list.Sum(m => m.GetDecimal(group + "percent", 0, 4));
            foreach (var p in list)
            {
                p["priority"] = sumcount * p.GetDecimal(group + "percent", 0, 4) / sumpercent - p.GetDecimal(group + "counts", 0, 4);
            }
            var listOrderBy = list.OrderByDescending(m => m.GetDecimal("priority", 6, 4));
            var resut = listOrderBy.First();
            // Every row whose priority equals the top value is a tie. Ties are settled by the
            // fewest assignments today, and equal todaycount keeps the sorted order.
            var todayList = list.FindAll(m => m.GetDecimal("priority", 6, 4) == resut.GetDecimal("priority", 6, 4));
            if (todayList.Count > 1)
            {
                GetGroupCurrentDateCount(todayList, type);
                resut = todayList.OrderBy(m => m.GetInt("todaycount", 0)).First();
            }
            return resut.GetLong("userid");
        }

        /// <summary>
        /// Sets "todaycount" on each listed row from a per-day count query: the group query for
        /// type 0, the member query for type 1. des picks which log description is counted. Rows
        /// the query does not return keep no todaycount and sort as 0.
        /// </summary>
        private static void GetGroupCurrentDateCount(List<HashObject> list, int type, string des = "注册分配")
        {
           string ids= "";
            foreach (var p in list)
            {
                // Builds a comma-separated id list, e.g. "12,15,", and the trailing comma is cut
                // before use as the "#ids" text.
                ids += p.GetLong("userid") + ",";
            }
            if (ids.Length > 0)
            {
                ids = ids.Substring(0, ids.Length - 1);
                HashObjectList countList = new HashObjectList();
                if (type == 0)
                {
                    countList = dal.GetDataList(HashObject.CreateWith("#ids", ids).With("des",des), "load_group_current_date_counts");
                }
                else
                {
                    countList = dal.GetDataList(HashObject.CreateWith("#ids", ids).With("des",des), "load_salers_current_date_counts");
                }
                if (countList != null)
                {
                    foreach (var obj in countList)
                    {
                        var model = list.Find(m => m.GetLong("userid") == obj.GetLong("userid"));
                        if (model != null)
                        {
                            model["todaycount"] = obj.GetInt("counts", 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Weighted choice over "&lt;version&gt;_p" and "&lt;version&gt;_c". Weight is ((sum of
        /// counts + 1) * percent - count) * percent, and 0 when percent is 0. Example: percents 0.5
        /// and 0.5 with counts 3 and 1 give (2.5-3)*0.5 = -0.25 and (2.5-1)*0.5 = 0.75, so the
        /// second wins.
        /// </summary>
        private static HashObject GetCurrentGroup(List<HashObject> groupList, string version, int type, string des = "注册分配")
        {
            var lraycount = groupList.Sum(m => m.GetDecimal((version + "_c"), 0, 4)) + 1;
            foreach (var group in groupList)
            {
                var percent = group.GetDecimal((version + "_p"), 0, 4);
                var count = group.GetDecimal((version + "_c"), 0, 4);
                group[version + "_weighing"] = group.GetDecimal(version + "_p", 0, 4) == 0 ? 0 : ((lraycount * percent - count) * percent);
            }
            var glist = groupList.OrderByDescending(m => m.GetDecimal(version + "_weighing", 6, 4)).ToList();
            var current_group = glist.FirstOrDefault();
            // All rows sharing the top weight go to the today-count tie-break; type and des are
            // passed on unchanged.
            var todayList = glist.FindAll(m => m.GetDecimal(version + "_weighing", 6, 4) == current_group.GetDecimal(version + "_weighing", 6, 4));
            if (todayList.Count > 1)
            {
                GetGroupCurrentDateCount(todayList, type, des);

                current_group = todayList.OrderBy(m => m.GetInt("todaycount", 0)).First();
            }
            return current_group;
        }
        #endregion


        /// <summary>
        /// 返回-1没有
        /// </summary>
        /// <returns></returns>
        public static long AutoDistributeCustomerToAgent()
        {
            HashObjectList agentList = dal.GetDataList(null, "load_agent_percent");
            if (agentList == null || agentList.Count == 0)
            {
                return -1;
            }
            // The +1 counts the customer being placed. Example: percents 0.6 and 0.4 with counts 3
            // and 1 give sum 5, then weights (3-3)*0.6 = 0 and (2-1)*0.4 = 0.4, so the second
            // agent is chosen.
            decimal customerCountSum = agentList.Sum(m => m.GetDecimal("customer_count", 0, 4)) + 1;
            foreach (HashObject dict in agentList)
            {
                dict["weighing"] = (customerCountSum * dict.GetDecimal("percent", 0, 4) - dict.GetDecimal("customer_count", 0, 4)) * dict.GetDecimal("percent", 0, 4);
            }
            var glist = agentList.OrderByDescending(m => m.GetDecimal("weighing", 6, 4));
            var current_agent = glist.First();
            if (glist.First().GetDecimal("weighing", 0, 4) == glist.Last().GetDecimal("weighing", 0, 4))
            {
                current_agent = agentList.OrderByDescending(m => m.GetDecimal("percent", 0, 4)).First();
            }
            return current_agent.GetLong("agentid");
        }

        /// <summary>
        /// Reads the inverse of the count: a positive "counts" from agent_is_trust_service gives
        /// false, and zero or a missing value gives true.
        /// </summary>
        public static bool AgentIsTrustService(long agentid)
        {
            var data = dal.GetData(HashObject.CreateWith("agentid", agentid), "agent_is_trust_service");
            if (data.GetInt("counts", 0) > 0) { return false; }
            return true;
        }
    }
}
