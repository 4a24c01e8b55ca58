/*
 * Registers self-service customer companies and adjusts existing customers after they log in,
 * against a shared global MySQL store. PublicCustomerRegister fills the caller's HashObject in
 * place with defaults, then decides ownership (agent, saler, service person, promoter) and the
 * product versions. It creates the company with CreateCompany and asks CompanyManager to
 * initialise the ledger. If that step fails or throws, it deletes the row and, where a cached
 * result exists, reverts it. AfterLogin loads the row through GetAllInfo, may pick a new saler,
 * and records a level change through AddLevelChange, CancelLevelAudit and ChangeCompanyLevel.
 * Follow-up tasks and contact lookups are shared helpers.
 */
using System;
using System.Linq;
using System.Text;
using CALMENO.Public;
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;
using CALMENO.InnerBLL.BLL.Agent;
using log4net;
using System.Data;
using CALMENO.Framework.DAL;
using CALMENO.InnerBLL.Enum;
using CALMENO.Caching;
using CALMENO.Framework;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Configuration;

namespace CALMENO.InnerBLL.BLL.Customer
{
    /// <summary>
    /// 公共客户业务管理（不对应某个表）
    /// 提供客户登录、客户注册
    /// </summary>
    public class CustomerManager { 

        /// <summary>
        /// Shared by CloseTimeoutTask and HaveUndealTask, which run named queries against the
        /// "follow" set. Unlike the static helpers further down, it is built without passing
        /// DALConfig.CoreConnString.
        /// </summary>
        private SingleDALBaseMysql dalFollow = new SingleDALBaseMysql("ccglobal", "follow");
        /// <summary>
        /// Instance access to the global_company query set, used by GetAllInfo, ChangeCompanyLevel
        /// and AddAgentDistributCount. The static registration helpers create their own instances
        /// instead, so they can run without a CustomerManager.
        /// </summary>
        private SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_company");

        /// <summary>
        /// 客户登录后的业务处理（调整客户等级、分配服务专员、添加跟进任务）
        /// </summary>
        /// <param name="user"></param>
        public void AfterLogin(CALMENO.Framework.User user)
        {
            // The login's current profile id is the company id. The whole company row is read
            // once, and every branch below decides from that snapshot rather than re-reading the
            // database.
            long companyid = user.CurrentProfileid;
            HashObject company = this.GetAllInfo(companyid);
            // Collects the columns to update on the company row. It is written only through
            // ChangeCompanyLevel inside the level-differs branch. A saler chosen for a filiale or
            // trusted customer is therefore stored in the same update as the level change.
            HashObject companyupdate = new HashObject();
            HashObject data_level = new HashObject();

            // A missing customerlevel column reads as 0 and is cast straight to the enum. The
            // first branch runs only for levels that ShowEnumName relates to parent C. The Z
            // branch is checked only when the first one did not match.
            CustomerLevel customerlevel_self = (CustomerLevel)company.GetInt("customerlevel", 0);

            /*** 25W-死潜逻辑BEGIN ***/
            if (ShowEnumName.IsRelatedCustomerLevel(CustomerLevelParent.C, (int)customerlevel_self))
            {
                //是否分公司或信任客户
                if (company.GetInt("is_filiale", YesOrNo.No._Int()) == YesOrNo.Yes._Int() || company.GetInt("agent_trust", YesOrNo.No._Int()) == YesOrNo.Yes._Int())
                {
                    //没有专属服务专员
                    if (company.GetLong("salerid", 0) == 0)
                    {
                        // The agent whose salers are candidates starts as the company's own agent.
                        // For trusted customers it is replaced by the default_agentid setting. If
                        // that setting does not parse, TryParse leaves use_aid at 0.
                        long use_aid = company.GetLong("agentid");
                        if (company.GetInt("agent_trust", YesOrNo.No._Int()) == YesOrNo.Yes._Int())
                        {
                            //信任客户，使用固定的经销商进行自动分配
                            long.TryParse(Tools.LoadInnerCfg("default_agentid"), out use_aid);
                        }
                        //获取其他服务专员
                        string[] userids = this.LoadOtherSalers(companyid, use_aid);
                        // LoadOtherSalers returns null only when its query gives no row. An empty
                        // id list still splits into one empty string, which TryParse turns into 0.
                        // The newuid > 0 guard then skips the assignment.
                        if (userids != null && userids.Length > 0)
                        { 
                            // Picks one candidate uniformly. With three ids, Next(3) yields 0, 1
                            // or 2, and a single id always uses index 0. A new Random per call is
                            // fine here because only one value is drawn.
                            Random r = new Random();
                            int index = 0;
                            if (userids.Length > 1)
                            {
                                index = r.Next(userids.Length);
                            }
                            long newuid = 0;
                            //给客户自动分配一个新的服务专员
                            long.TryParse(userids[index], out newuid);
                            if (newuid > 0)
                            {
                                companyupdate.Add("salerid", newuid);
                                // Logs the automatic assignment with distribution type 0. The log
                                // is written at once, before the companyupdate that actually
                                // stores salerid.
                                AgentManager.WriteDistributeLog(companyid, newuid, 0, "客户登录后自动分配");
                            }
                        }
                    }
                }
                //公共客户
                CustomerLevel customerlevel_ = CustomerLevel.N1;
                // Demotion to N1 happens only once. A customer already at N1 skips the update, the
                // level record and the audit cancellation on later logins.
                if (customerlevel_self != customerlevel_)
                {
                    companyupdate.Add("customerlevel", customerlevel_);
                    //如果今天跟进过，明天再跟进
                    if (!string.IsNullOrEmpty(company.GetString("lastfollowtime")))
                    {
                        // Compares calendar days as formatted strings, so the clock time is
                        // ignored. For example, a last follow at 09:00 today with a login at 15:00
                        // schedules the next follow for 15:00 tomorrow. A last follow on any
                        // earlier day schedules it for now.
                        if (company.GetDateTime("lastfollowtime").ToString("yyyy-MM-dd") == DateTime.Now.ToString("yyyy-MM-dd"))
                        {
                            companyupdate.Add("nextfollowtime", DateTime.Now.AddDays(1));
                        }
                        else
                        {
                            companyupdate.Add("nextfollowtime", DateTime.Now);
                        }
                    }
                    else
                    {
                        companyupdate.Add("nextfollowtime", DateTime.Now);
                    }
                    companyupdate.Add("is_login_again", YesOrNo.Yes._Int()); //登录后CRMOA级别调整为N1时重置为老客户状态（重复登录转公共客户不计算首席销售业绩）
                    //存储客户等级变更信息
                    data_level.Add("new_level", customerlevel_);
                    // Both the old and new active type are the current active_type, because this
                    // path changes only the level. The level record still needs both columns
                    // filled.
                    data_level.Add("new_active_type", company.GetInt("active_type", 0));
                    data_level.Add("companyid", companyid);
                    data_level.Add("old_level", customerlevel_self);
                    data_level.Add("old_active_type", company.GetInt("active_type", 0));
                    data_level.Add("is_sys_change", YesOrNo.Yes);
                    data_level.Add("userid", 0);
                    data_level.Add("change_time", DateTime.Now);
                    // First the change is recorded with is_sys_change Yes and userid 0. Then
                    // pending level audits of type 1 (the default) are cancelled. Only then is the
                    // company row updated. None of these three writes is wrapped in a TransScope
                    // here.
                    this.AddLevelChange(data_level);
                    //取消客户等级调整申请
                    this.CancelLevelAudit(companyid);
                    // The where clause targets only this company. The update carries
                    // customerlevel, nextfollowtime and is_login_again, plus salerid when one was
                    // chosen above.
                    ChangeCompanyLevel(companyupdate, HashObject.CreateWith("companyid", companyid));
                }
            }
            /*** 25W-死潜逻辑END ***/
            /*** Z级客户逻辑BEGIN ***/
            else if (customerlevel_self == CustomerLevel.Z && user.IfExpire && !this.HaveUndealTask(companyid))
            {
                // Measures idle days from whichever follow time is later. For example, a sales
                // follow 3 days ago and a service follow 10 days ago give 3. The int cast
                // truncates, so 23 hours gives 0 and no task is added.
                var diffdays = company.GetDateTime("lastfollowtime") > company.GetDateTime("lastservicefllowtime") ?
                    (int)DateTime.Now.Subtract(company.GetDateTime("lastfollowtime")).TotalDays : (int)DateTime.Now.Subtract(company.GetDateTime("lastservicefllowtime")).TotalDays;
                if (diffdays > 0)
                {
                    //已过期Z级客户
                    DateTime tasktime = DateTime.Now;
                    // On a holiday the base date becomes the working day that
                    // Tools.GetLatelyWorkDay returns for today's midnight, plus one day.
                    // AddFollowTask, with its default computeTargetTime, then passes that date
                    // through GetLatelyWorkDay again.
                    if (Tools.IsHolidays(DateTime.Now))
                    {
                        tasktime = Tools.GetLatelyWorkDay(new DateTime(tasktime.Year, tasktime.Month, tasktime.Day));
                    }
                    AddFollowTask(companyid, company.GetLong("serviceid"), tasktime.AddDays(1), FollowType.SH_Pay_Login_Expire);
                }
            }
            /*** Z级客户逻辑END ***/
        }

        #region 客户自助注册
        /// <summary>
        /// 公共客户注册接口
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public HashObject PublicCustomerRegister(HashObject data, bool checkCellphone = true)
        {
            // The result carries companyid and success only when the transaction block reaches its
            // end. Validation exceptions thrown before the try, such as CCAlarm, CheckMobile or
            // CheckOp failures, propagate to the caller. An exception inside the try leaves this
            // object empty.
            HashObject return_ = new HashObject();
            bool success = true;
            int registertype = data.GetInt("register_type", 0);
            // The bracketed register-type name prefixes every registration log message. For the
            // Other type, the caller's register_type_name is used, with a default label when it is
            // absent.
            string registertype_name = string.Format("【{0}】", ShowEnumName.GetEnumName<RegisterType>(registertype));
            if (registertype == RegisterType.Other._Int())
            {
                registertype_name = data.GetString("register_type_name", "【第三方平台】");
            }
            //注册流程框架
            //组织注册必须参数
            data["clientip"] = string.IsNullOrEmpty(data.GetString("clientip")) ? "" : data["clientip"];
            data["_clientip"] = data["clientip"];
            this.WriteRegLog(registertype_name + "接收注册信息", "POST_REGISTER_BEFORE", data.ToJsonString(), data);

            // The phone is read with the indexer and ToString, so the cellphone key must be
            // present. The same value becomes telephone, is the default adminname, and is the SMS
            // recipient.
            string telephone = data["cellphone"].ToString();
            if (checkCellphone)
            {
                //测试手机号屏蔽
                Regex phoneRegex = new Regex(@"^1[3-9]{1}\d{9}$");
                Match m2 = phoneRegex.Match(telephone);
                if (!m2.Success)
                {
                    throw new CCAlarm("请输入有效的手机号码");
                }
                GlobalBLL.CheckMobile(telephone);
            }

            //账号不传将使用手机号做账号
            string operatorname = string.IsNullOrEmpty(data.GetString("adminname")) ? data.GetString("cellphone") : data.GetString("adminname");

            GlobalBLL.CheckOp(operatorname);

            data["adminname"] = operatorname;

            //公司注册必须参数
            data["isexp"] = string.IsNullOrEmpty(data.GetString("isexp")) ? "1" : data["isexp"];
            // Falls back to the official_companyrealname setting both when the name is empty and
            // when it still contains the form's placeholder text "点击修改".
            data["companyrealname"] = string.IsNullOrEmpty(data.GetString("companyrealname")) || data.GetString("companyrealname").IndexOf("点击修改") >= 0 ? Tools.LoadInnerCfg("official_companyrealname") : data["companyrealname"];
            data["contacts"] = string.IsNullOrEmpty(data.GetString("contacts")) ? "" : data["contacts"];
            data["telephone"] = telephone;
            data["qq"] = data.GetString("qq");
            data["email"] = string.IsNullOrEmpty(data.GetString("email")) ? "" : data["email"];
            data["scale"] = 0;
            // The password is replaced with its hash in data. Logs written after this point
            // serialise the hash, not the submitted value.
            data["password"] = Crypt.CreateMD5Password(data.GetString("password"));

            //组织注册赠送
            data["drpusercount"] = 0;
            //公司默认行业
            data["industry"] = string.IsNullOrEmpty(data.GetString("industry")) ? "40" : data["industry"];
            data["ifinit"] = 0;
            data["regtype"] = 0;

            // Collapses any value other than Yes to No, so only the two enum integers reach the
            // database.
            data["is_for_free"] = data.GetInt("is_for_free", YesOrNo.No._Int()) == YesOrNo.Yes._Int() ? YesOrNo.Yes._Int() : YesOrNo.No._Int();
            //搜索词统计
            data["fromhostsearchwords"] = data.GetString("fromhostsearchwords");

            //注册后首次 高级销售(实际为客服专员)
            DateTime thistime = DateTime.Now;
            data["follow_type"] = FollowType.SQ_First_Time;
            data["nextfollowtime"] = thistime;

            //默认活跃空间初始化
            data["active_space"] = Tools.LoadInnerCfg("active_space_default");
            data["addtime"] = thistime;
            data["lastlogindate"] = thistime;
            int expiredays = 0;
            // The trial length comes from register_add_days. A missing, unparsable, zero or
            // negative setting gives 15 days. For example, "30" makes expiredate 30 days after
            // addtime, and the B2B and B2C expiry dates reuse this value.
            int.TryParse(Tools.LoadInnerCfg("register_add_days"), out expiredays);
            if (expiredays <= 0) expiredays = 15;
            data["expiredate"] = thistime.AddDays(expiredays); //使用天数 = 有效期 - 添加时间
            data["customerlevel"] = CustomerLevel.N0; //注册后等级为N0（紧急跟进）

            #region 组织客户来源数据
            //来源访问网址(兼容没有传值的情况)
            data["fromhost"] = string.IsNullOrEmpty(data.GetString("fromhost")) ? "" : data["fromhost"];
            //来源URL
            data["fromurl"] = string.IsNullOrEmpty(data.GetString("fromurl")) ? "" : data["fromurl"];
            //来源关键字
            data["fromhostkeywords"] = string.IsNullOrEmpty(data.GetString("fromhostkeywords")) ? "" : data["fromhostkeywords"];
            //对生意行，sourceflag是榜单id。公共的注册入口有传sourceflag，但表单中sourceflag是纯客服填写内容，与域名对不上，这里根据域名特征解析其实际来源。
            data["sourceflag"] = CustomerManager.AnalyzeSourceFlag(data.GetInt("sourceflag", 0), data.GetString("fromhost"), data.GetString("fromurl"), registertype);
            #endregion

            #region 获取上下级信息
            // When parentid is positive but GetAllInfo finds no row, parentid is reset to 0. The
            // registration then runs as top-level in every later branch. A found parent passes its
            // salerid, agentid and serviceid to the child.
            long parentid = data.GetLong("parentid");
            HashObject father = parentid > 0 ? GetAllInfo(parentid) : null;
            if (father == null)
            {
                parentid = 0;
                data["parentid"] = parentid;
            }
            else
            {
                //母版中的客户也继承归属（共享/拆分账号 除外）
                data["salerid"] = father.GetLong("salerid");
                data["agentid"] = father.GetLong("agentid");
                data["serviceid"] = father.GetLong("serviceid");
            }
            #endregion

            #region 获取客户归属

            //1、客户信息中带手机号
            //2、从手机号中获取归属信息（兼容）
            //3、归属判断：salerid=0且agentid=0在最后兼容 default_agentid

            /***************客户归属逻辑BEGIN***************/

            long agentid = data.GetLong("agentid");
            long salerid = data.GetLong("salerid");

            long serviceid = 0;     //服务专员
            long promoterid = 0;    //地推人员
            long fromcustomer = data.GetLong("fromcustomer");     //推荐客户
            string promoteCode = data.GetString("promoteCode");
            // The IP-based promoter lookup is used only for Android or iOS registrations that
            // inherited no saler and no agent. Its result is also passed to LoadSalerInfo as the
            // candidate saler.
            if (salerid == 0 && agentid == 0)
            {
                //APP下载注册的客户，按IP获取推广人
                if (registertype == RegisterType.Android._Int() || registertype == RegisterType.IOS._Int())
                {
                    salerid = GetAppDownloadPromoterByIp(data.GetString("clientip"));
                }
            }
            /****************分配客户给分销商BEGIN***************/
            HashObject agentinfo = AgentManager.LoadSalerInfo(data.GetString("cellphone"), promoteCode, salerid);
            // The agent returned for the phone and promote code replaces the inherited one. The
            // caller's original agentid stays readable through data.GetLong("agentid") for the
            // fallback further down.
            agentid = agentinfo.GetLong("agentid");
            bool toQ = false;        //是否直接分配给Q级,只需要分配分销商
            bool toK = false;        //是否直接分配给K级客户,只需分配专员，不需要分配分销商
            // Missing or malformed toQ/toK values parse as false. toK is honoured only for
            // top-level registrations, so a child account is never sent straight to a K-level
            // saler.
            bool.TryParse(agentinfo.GetString("toQ"), out toQ);
            if (parentid == 0)
            {
                bool.TryParse(agentinfo.GetString("toK"), out toK);
            }
            if (toQ)
            {
                //添加直接分配分销商Q级客户
                data["customerlevel"] = CustomerLevel.Q;
            }

            // An agentid of -1 from LoadSalerInfo means the phone has no owner. Every other value
            // sets promoterid to the returned userid.
            if (agentid == -1)
            {
                //没有手机归属（孤岛生客）
                salerid = 0;
            }
            else
            {
                promoterid = agentinfo.GetLong("userid");
                // bool.Parse throws when these keys are missing or not "true"/"false", so
                // LoadSalerInfo must fill them whenever agentid is not -1. The checks run in order
                // (issaler, isservice, h_issaler, h_isservice), and the first true one decides
                // between a saler and a service person.
                if (bool.Parse(agentinfo.GetString("issaler")))
                {
                    //如果是销售(会存在是分销商下线属于母版客户进行分配而自动变成该情况)，订单会到专员板块
                    salerid = agentinfo.GetLong("userid");
                }
                else if (bool.Parse(agentinfo.GetString("isservice")))
                {
                    //专属客服有归属
                    serviceid = agentinfo.GetLong("userid");
                    salerid = 0;
                }
                else if (bool.Parse(agentinfo.GetString("h_issaler")))
                {
                    //如果是销售(会存在是分销商下线属于母版客户进行分配而自动变成该情况)，订单会到专员板块
                    salerid = agentinfo.GetLong("h_userid");
                }
                else if (bool.Parse(agentinfo.GetString("h_isservice")))
                {
                    //专属客服添加的客户
                    serviceid = agentinfo.GetLong("h_userid");
                    salerid = 0;
                }
                else
                {
                    salerid = 0;
                }
            }
            //推荐过来的客户，记录推荐客户
            if (agentinfo.GetLong("fromcustomer") > 0)
            {
                fromcustomer = agentinfo.GetLong("fromcustomer");
            }

            // A service owner becomes exclusive (1) only for top-level accounts. Without one, both
            // serviceid and service_exclusive are cleared, which also drops a serviceid inherited
            // from a parent.
            if (serviceid > 0)
            {
                data["serviceid"] = serviceid;
                if (parentid == 0)
                {
                    data["service_exclusive"] = 1;      //转本人账户
                }
            }
            else
            {
                data["serviceid"] = 0;
                data["service_exclusive"] = 0;
            }
            /****************分配客户给分销商END***************/

            if (salerid == 0 && serviceid == 0 && promoterid == 0)
            {
                // This branch runs when no saler, service person or promoter was found. It
                // restores the caller's agentid when the phone lookup gave -1, then marks an agent
                // that does not exist as -1.
                if (agentid == -1)
                {
                    agentid = data.GetLong("agentid") > 0 ? data.GetLong("agentid") : -1;
                }
                //分销商不存在时不使用
                if (agentid > 0 && !AgentManager.IsExsitAgent(agentid))
                {
                    agentid = -1;
                }
                //指定来源的客户与推荐客户归属同一分销商
                string[] sameAgentFlags = Tools.LoadInnerCfg("same_agent_source_flags").Split(new char[] { ',' });
                // The same_agent_source_flags setting is split on commas and compared exactly with
                // the string sourceflag. With "5, 7", the entry " 7" does not match 7. A match,
                // together with a recommending customer, copies that customer's agentid.
                bool isSameAgentSource = false;
                foreach (string flag in sameAgentFlags)
                {
                    if (flag.Equals(data.GetString("sourceflag")))
                    {
                        isSameAgentSource = true;
                        break;
                    }
                }
                if (agentid == -1 && fromcustomer > 0 && isSameAgentSource)
                {
                    HashObject fromcompany = GetAllInfo(fromcustomer);
                    if (fromcompany != null)
                    {
                        agentid = fromcompany.GetLong("agentid");
                    }
                }
            }
            else
            {
                data["promoter_flag"] = 1;
            }

            //根据IP获取地区信息及分销商
            int ipDistributeType = (agentid <= 0 && promoterid <= 0 && parentid <= 0) ? 0 : 1;
            // The IP lookup always fills the area and carrier columns. Type 0 is passed only when
            // there is no agent, promoter or parent.
            HashObject ipinfo = AgentManager.AutoDistributeAgentByIp(data.GetString("clientip"), ipDistributeType);
            data["area_country"] = ipinfo.GetString("area_country");
            data["area_province"] = ipinfo.GetString("area_province");
            data["area"] = ipinfo.GetString("area");
            data["carriers"] = ipinfo.GetString("carriers");
            // The IP agent is used only when agentid is negative and nobody else owns the
            // customer. An agentid of exactly 0 does not qualify. If the lookup also returns 0,
            // the flag is cleared, so service_exclusive 3 marks only a real IP assignment.
            bool distributedByIp = agentid < 0 && promoterid <= 0 && salerid <= 0 && serviceid <= 0 && parentid <= 0;
            if (distributedByIp)
            {
                agentid = ipinfo.GetLong("agentid");
                if (agentid == 0)
                {
                    distributedByIp = false;
                }
            }

            //注册评分及自动分配客服
            HashObject distribute = CompanyManager.AutoDistributeCompany(data);
            // Scoring runs on the partly assembled data. Its userid, when positive, later routes
            // the customer directly to that service person.
            data["register_score"] = distribute.GetInt("score", 0);

            /****************分配客户给专员BEGIN***************/
            if (salerid == 0 && serviceid == 0 && !toQ && parentid == 0)
            {
                // Applies only to top-level, non-Q customers with no saler or service person. An
                // agentid of 0 or less gets an automatic agent. If that returns -1,
                // default_agentid is used. Otherwise the chosen agent's distribution count is
                // incremented.
                if (agentid <= 0)
                {
                    agentid = AgentManager.AutoDistributeCustomerToAgent();
                    if (agentid == -1)
                    {
                        //分配给默认分销商
                        long.TryParse(Tools.LoadInnerCfg("default_agentid"), out agentid);
                    }
                    else
                    {
                        //统计厂商分发数量
                        this.AddAgentDistributCount(agentid);
                    }
                }

                //添加直接分配专员K级客户
                if (toK)
                {
                    salerid = AgentManager.AutoDistributeSalerByVersion(PercentType.KaSaler, agentid);
                }
                else if (distribute.GetLong("userid") > 0)
                {
                    //直接分配给客服
                    agentid = 0;
                    // A direct service assignment clears agentid to 0 and marks the service as
                    // exclusive. It also sets is_register_for_service, which CreateCompany turns
                    // into distribution log type 2.
                    data["serviceid"] = distribute.GetLong("userid");
                    data["service_exclusive"] = 1;
                    data["is_register_for_service"] = 1;
                }
                else
                {
                    //按经营业务分配行业专员
                    string manage_busniness = data.GetString("manage_busniness");
                    // The listed business items are matched by substring in the manage_busniness
                    // text. Any hit assigns an SJTX industry saler under the chosen agent.
                    if (!string.IsNullOrEmpty(manage_busniness))
                    {
                        if (HasManageBusiness(manage_busniness, ManageBusiness.Dmd) || HasManageBusiness(manage_busniness, ManageBusiness.Xswq) || HasManageBusiness(manage_busniness, ManageBusiness.Sc) || HasManageBusiness(manage_busniness, ManageBusiness.Sc2c) || HasManageBusiness(manage_busniness, ManageBusiness.JxsKc) || HasManageBusiness(manage_busniness, ManageBusiness.JxsXs))
                        {
                            salerid = AgentManager.AutoDistributeSalerByIndustry(Industry.SJTX, agentid);
                        }
                    }

                    // parentid is always 0 inside this block because of the outer condition, so
                    // only salerid matters. The version-based saler is the fallback, then the
                    // agent's first saler.
                    if (salerid == 0 && parentid == 0)
                    {
                        //(A)根据版本分配
                        salerid = AgentManager.AutoDistributeSalerByVersion(PercentType.Saler, agentid);
                        if (salerid == 0)
                        {
                            //此时为订单销售，从固定销售获取
                            salerid = AgentManager.GetAgentFirstSaler(agentid);
                        }
                    }
                }
            }
            /****************分配客户给专员END***************/

            if (toK)
            {
                // toK is checked first, so a K assignment records 2 even when the IP lookup also
                // assigned the agent. Otherwise 3 marks an IP assignment. The 0 or 1 set earlier
                // remains in other cases.
                data["service_exclusive"] = 2;
            }
            else if (distributedByIp)
            {
                data["service_exclusive"] = 3;
            }

            /****************客户初始化信息END***************/
            data["agentid"] = agentid;
            data["salerid"] = salerid;
            data["promoterid"] = promoterid;

            /***************客户归属逻辑END***************/
            data["fromcustomer"] = fromcustomer;
            // The default is 1. App registrations, or an isnewversion setting of exactly "0",
            // force 0, and the setting wins regardless of forapp.
            data["isnewversion"] = 1;       //默认新老，都使用新版
            if (data.GetInt("forapp", 0) == 1)
            {
                data["isnewversion"] = 0;   //APP注册老客户
            }

            string isnewversion = Tools.LoadInnerCfg("isnewversion");
            if (!string.IsNullOrEmpty(isnewversion))
            {
                //对于某些中国电信客户，直接走老流程
                if (isnewversion.Equals("0"))
                {
                    data["isnewversion"] = 0;
                }
            }
            #endregion

            #region 根据行业自动选择购买产品 抽取公共方法
            //lk_version lk800L plus lk_lk800 lk2000 零售版 lk2000p 小超市版 lk3000 专业版
            int lk_version = (int)LkVersion.lk800L;
            int productversion = (int)ProductVersionType.Ultimate; //默认旗舰版
            int cloud_usercount_settings = 0; //云服务默认用户数
            int staff_size_ = data.GetInt("staff_size", 0);
            if (staff_size_ > 0)
            {
                //公司人数
                //1.2
                //3-5
                //5-20
                //20-60
                //60-99
                //99以上
                if (!toK)
                {
                    // Maps the staff-size bucket to versions. For example, 1 or 2 gives the lite
                    // edition with Profession, 3 gives lk800, 4 to 6 give lk800L, and any other
                    // positive value gives lk800L with Ultimate. K customers and non-positive
                    // sizes keep lk800L with Ultimate.
                    switch (staff_size_)
                    {
                        case 1:
                        case 2:
                            lk_version = (int)LkVersion.lk800Lite_Service_Lkservice_No_Installment;
                            productversion = (int)ProductVersionType.Profession;
                            break;
                        case 3:
                            lk_version = (int)LkVersion.lk800;
                            break;
                        case 4:
                        case 5:
                        case 6:
                            lk_version = (int)LkVersion.lk800L;
                            break;
                        default:
                            lk_version = (int)LkVersion.lk800L;
                            productversion = (int)ProductVersionType.Ultimate; //默认旗舰版
                            break;
                    }
                }
            }

            //子公司同步产品
            if (parentid > 0)
            {
                // Child accounts always register as Profession, whatever the staff size chose.
                productversion = (int)ProductVersionType.Profession;
            }
            // The user count comes from the setting for the final product version. Any version
            // other than Single or Ultimate is normalised to Profession. An unparsable setting
            // leaves the count at 0.
            if (productversion == (int)ProductVersionType.Single)
            {
                int.TryParse(Tools.LoadInnerCfg("usercount_signle"), out cloud_usercount_settings);
            }
            else if (productversion == (int)ProductVersionType.Ultimate)
            {
                int.TryParse(Tools.LoadInnerCfg("usercount_ult"), out cloud_usercount_settings);
            }
            else
            {
                productversion = (int)ProductVersionType.Profession;
                int.TryParse(Tools.LoadInnerCfg("usercount_prof"), out cloud_usercount_settings);
            }
            
            data["lk_version"] = lk_version;
            data["productversion"] = productversion;
            data["usercount"] = cloud_usercount_settings;
            data["customertype"] = CustomerType.Try;
            data["register_version"] = data["productversion"];

            //自动选择B2B2C产品
            int business = data.GetInt("business");
            int isb2b = 0;
            int isb2c = 0;
            if (business > 0)
            {
                if (business == EsonBusiness.B2C_Shop._Int())
                {
                    isb2c = 1;
                }
                else
                {
                    isb2b = 1;
                }
            }
            // A business of 0 requests neither channel. B2C_Shop requests B2C, and any other
            // positive value requests B2B. GetNew2B2C makes the final decision, except for
            // children, whose result is replaced by an empty object.
            HashObject openB2B2C = CompanyManager.GetNew2B2C((LkVersion)lk_version, (YesOrNo)isb2b, (YesOrNo)isb2c);

            //如果是分公司就不开通B2B2C了，走总公司的账套结算
            if (parentid > 0)
            {
                openB2B2C = new HashObject();
            }
            isb2b = openB2B2C.GetInt("b2b_has");
            // When a channel opens, it gets the default user count, its version, and the trial
            // expiry date. When it does not, count and version are 0 and the expiry is DBNull.
            if (isb2b == 1)
            {
                data["ediusercount"] = Tools.LoadInnerCfg("default_b2b_usercount");
                data["b2b_version"] = openB2B2C.GetInt("b2b_version");
                data["b2b_expiredate"] = data["expiredate"];
            }
            else
            {
                data["ediusercount"] = 0;
                data["b2b_version"] = 0;
                data["b2b_expiredate"] = DBNull.Value;
            }
            data["b2b_has"] = isb2b;
            isb2c = openB2B2C.GetInt("b2c_has");
            if (isb2c == 1)
            {
                data["b2c_usercount"] = Tools.LoadInnerCfg("default_b2c_usercount");
                data["b2c_version"] = openB2B2C.GetInt("b2c_version");
                data["b2c_expiredate"] = data["expiredate"];
            }
            else
            {
                data["b2c_usercount"] = 0;
                data["b2c_version"] = 0;
                data["b2c_expiredate"] = DBNull.Value;
            }
            data["b2c_has"] = isb2c;

            #endregion

            this.WriteRegLog(registertype_name + "开始处理注册", "POST_REGISTER_START", data.ToJsonString(), data);

            //组织注册时 需要创建账套数据库
            long newcid = 0;
            try
            {
                // CreateCompany and DeleteCompanyById each open their own scope with the Suppress
                // option. A failed ERP step therefore deletes the new row explicitly instead of
                // relying on this scope not completing.
                using (TransScope ts = new TransScope(TransScopeOption.RequiredNew))
                {
                    newcid = CreateCompany(data);
                    // Q customers get a level record whose old level and both active types are
                    // DBNull, marking a first assignment rather than a change.
                    if (toQ)
                    {
                        //添加直接分配分销商Q级客户
                        var dadd = new HashObject();
                        dadd.Add("companyid", newcid);
                        dadd.Add("old_level", DBNull.Value);
                        dadd.Add("new_level", CustomerLevel.Q);
                        dadd.Add("old_active_type", DBNull.Value);
                        dadd.Add("new_active_type", DBNull.Value);
                        dadd.Add("is_sys_change", YesOrNo.Yes);
                        dadd.Add("userid", 0);
                        dadd.Add("change_time", DateTime.Now);
                        this.AddLevelChange(dadd);
                    }
                    // The new id and the registerShard setting are written into data before the
                    // ERP call. That call reads them from the same object. The shardid stored by
                    // CreateCompany in data is overwritten here.
                    data["companyid"] = newcid;
                    data["shardid"] = Tools.LoadInnerCfg("registerShard");

                    //自动创建账套数据，注销后解除该步骤
                    HashObject init_res = CompanyManager.DoErpInterfaceByType(ErpInterface.Init_Profile, data);
                    data["operatorid"] = init_res.GetLong("operatorid", 0);
                    if (init_res.GetValue<bool>("success", false))
                    {
                        //添加 rpc 缓存
                        CALMENO.Framework.CacheManager.SetRequestCache(RequestCacheKey.HasRegisterSuccess, init_res, 0);
                        this.WriteRegLog(registertype_name + "注册成功", "POST_REGISTER_END", data.ToJsonString(), data);
                        this.WriteRegLog(data.GetString("cookieId"), "CookieID", newcid.ToString(), data);
                        ts.Complete();
                    }
                    else
                    {
                        //写入日志
                        this.WriteRegLog(registertype_name + "注册失败（ERP初始化失败）", "POST_REGISTER_END", "【ERP初始化数据】" + init_res.ToJsonString(), data);
                        LogManager.GetLogger("客户注册").Error("账套初始化错误：" + init_res.ToJsonString() + Tools.LoadInnerCfg("erp_interface_url"));
                        success = false;
                        DeleteCompanyById(newcid);
                    }
                    //账套调用
                    return_.Add("companyid", newcid);
                    return_.Add("success", success);

                }
            }
            catch (Exception ex)
            {
                // Runs for any exception after the try starts. A created row is deleted. The
                // cached ERP result exists only if the exception came after the success branch
                // cached it, so the revert call runs only in that case.
                if (newcid > 0)
                {
                    //删除公司
                    DeleteCompanyById(newcid);
                }
                success = false;
                var init_res = CALMENO.Framework.CacheManager.GetRequestCache(RequestCacheKey.HasRegisterSuccess);

                this.WriteRegLog(registertype_name + "注册失败（ERP初始化失败）", "POST_REGISTER_END", init_res.ToJsonString() + "【异常信息】:" + ex.Message, data);
                LogManager.GetLogger("客户注册").Error("账套初始化错误：" + init_res.ToJsonString() + Tools.LoadInnerCfg("erp_interface_url"), ex);
                //账套撤销
                if (init_res != null)
                {
                    //账套初始化错误时，调用还原账套服务器资源
                    CompanyManager.DoErpInterfaceByType(ErpInterface.init_profile_revert, (HashObject)init_res);
                }
            }

            //注册成功发送短信内容
            if (success)
            {
                try
                {
                    //发送注册短信(如果注册切换账户，可能会导致报没收到短信发送失败的提示)
                    string config = ConfigurationManager.AppSettings["is_send_msg"];
                    // SMS is sent unless is_send_msg is exactly "false", and a missing setting
                    // still sends. The register_message template receives the phone as {0}. Send
                    // failures are only logged and do not change the returned success.
                    if (string.IsNullOrEmpty(config) || !config.Equals("false"))
                    {
                        string smscontent = string.Format(Tools.LoadInnerCfg("register_message"), telephone);
                        SmsManager.GetSMSService(null).Send(telephone, smscontent, 0);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("客户注册").Error("短信发送错误：" + ex.Message);
                }
            }

            return return_;
        }

        /// <summary>
        /// 获取app下载客户的推广客归属
        /// </summary>
        /// <param name="ipadress"></param>
        /// <returns></returns>
        public static long GetAppDownloadPromoterByIp(string ipadress)
        {
            // An app_download_expire_hours value of 0, or a missing one, disables the lookup and
            // returns 0. Otherwise load_appdown_info matches the IP within that many hours, and no
            // row also yields 0.
            long salerid = 0;
            int hours = 0;
            int.TryParse(Tools.LoadInnerCfg("app_download_expire_hours"), out hours);
            if (hours > 0)
            {
                SingleDALBaseMysql dal = new SingleDALBaseMysql(Tools._dbname, "public_sql", DALConfig.CoreConnString);
                HashObject pro_m = dal.GetData(HashObject.CreateWith("ip", ipadress).With("hours", hours), "load_appdown_info", SqlType.Select);
                if (pro_m != null)
                {
                    salerid = pro_m.GetLong("userid");
                }
            }
            return salerid;
        }

        /// <summary>
        /// 分析客户来源方式 在注册的时候 确定未来的客户性质
        /// </summary>
        /// <param name="sourceflag"></param>
        /// <param name="fromhost"></param>
        /// <param name="fromurl"></param>
        /// <param name="register_type">1分享注册 2自主注册 3公司客户 4Android用户 5IOS 6其它平台用户</param>
        /// <returns></returns>
        public static int AnalyzeSourceFlag(int sourceflag, string fromhost, string fromurl, int register_type = 0)
        {
            // A nonzero flag that Tools.HaveSourceFlag knows is returned unchanged. Zero or
            // unknown flags are rebuilt from the host and URL, with the first matching host rule
            // winning. When no rule matches, the result stays 0.
            if ((sourceflag > 0 && !Tools.HaveSourceFlag(sourceflag)) || sourceflag == 0)
            {//5W公司，百度抓取
                sourceflag = 0;
                // IndexOf(...) > 0 needs the text after position 0, so a host that starts with it
                // does not match this rule. The later rules use Contains and also match at the
                // start.
                if (fromhost.IndexOf(".baidu.com") > 0)
                {
                    if (fromurl.Contains("/baidu.php"))
                    {
                        sourceflag = 10;
                    }
                    else if (fromhost.Equals("cpro.baidu.com"))
                    {
                        sourceflag = 11;
                    }
                    else
                    {
                        sourceflag = 12; //自然(未知)
                    }
                }
                else if (fromhost.Contains(".so.com") || fromhost.Contains(".haosou.com"))
                {
                    if (fromurl.Contains("www.so.com/b") || fromurl.Contains("www.so.com/s") || fromurl.Contains("www.haosou.com/s"))
                    {
                        sourceflag = 20;
                    }
                    else
                    {
                        sourceflag = 21; //自然（360导航）*注：360导航的fromhost是空的，暂时没有进行判断
                    }
                }
                else if (fromhost.Contains("vendor-site.example"))
                {
                    if (fromhost.Contains("m.vendor-site.example"))
                    {
                        sourceflag = 31; //广告（m版 站内）
                    }
                    else
                    {
                        sourceflag = 30; //广告（站内）
                    }
                }
                else if (fromhost.Contains(".sogou.com") || fromhost.Contains(".soso.com"))
                {
                    //搜狗(fromurl包含/bill_cpc判断为 sogou cpc)
                    sourceflag = 40; //自然（sogou）
                    if (fromurl.Contains("/bill_cpc"))
                    {
                        sourceflag = 50; //广告（搜狗 CPC）
                    }
                }
                else if (fromhost.Contains("qq."))
                {
                    sourceflag = 41;//自然(腾讯)
                }
                else if (register_type == (int)RegisterType.Company || register_type == (int)RegisterType.Android || register_type == (int)RegisterType.IOS)
                {
                    // Reached only when no host rule matched. Company, Android and iOS
                    // registrations get 32, and every other type keeps 0.
                    sourceflag = 32; //广告（公司客户及APP）
                }
            }

            return sourceflag;
        }

        /// <summary>
        /// 创建公司
        /// </summary>
        /// <param name="company"></param>
        /// <returns></returns>
        public static long CreateCompany(HashObject company)
        {
            // The caller's data object is updated in place: agentid, hascrmoa, profileid and
            // shardid all remain visible afterwards. Its writes run under a Suppress scope that
            // completes on its own, independent of the registration scope.
            using (TransScope ts = new TransScope(TransScopeOption.Suppress))
            {
                SingleDALBaseMysql companyDal = new SingleDALBaseMysql("ccglobal", "global_company", DALConfig.CoreConnString);
                //分销商不存在时清空归属
                if (company.GetValue<long>("agentid", 0) != 0 && companyDal.GetData(company, "for_register_has_agent_by_agentid", SqlType.Select) == null)
                {
                    company["agentid"] = 0;
                }
                // An agentid that for_register_has_agent_by_agentid cannot find is reset to 0
                // before insertion. CRM/OA is enabled only for app registrations on the Ultimate
                // version.
                int forapp = company.GetInt("forapp", 0);
                company["hascrmoa"] = 0;
                if (forapp == 1 && company.GetInt("productversion", 0) == (int)ProductVersionType.Ultimate)
                {
                    company["hascrmoa"] = 1;
                }
                // create_company returns the new id, which is converted to Int32 and stored as
                // profileid for the shard and extend writes that follow.
                int companyid = Convert.ToInt32(companyDal.ExecuteScalar(company, "create_company", SqlType.Select));
                company["profileid"] = companyid;

                //账套服务器分配
                if (company.GetValue<int>("isexp", 0) == 999)
                {
                    // The shard is chosen in this order: isexp values 999 and 1000 reuse
                    // themselves as shard ids, children share the parent's shard, app
                    // registrations use app_register_shard, and everything else uses
                    // registerShard.
                    company["shardid"] = 999;
                }
                else if (company.GetValue<int>("isexp", 0) == 1000)
                {
                    company["shardid"] = 1000;
                }
                else if (company.GetLong("parentid") > 0)
                {
                    //子公司与母公司同一账套服务器
                    HashObject parentShard = companyDal.GetData(HashObject.CreateWith("companyid", company.GetLong("parentid")), "getcompanyshardid", SqlType.Select);
                    company["shardid"] = parentShard.GetInt("shardid", 0);
                }
                else if (forapp == 1)
                {
                    company["shardid"] = Tools.LoadInnerCfg("app_register_shard");
                }
                else
                {
                    company["shardid"] = Tools.LoadInnerCfg("registerShard");
                }
                // These three named inserts all receive the full company object after profileid
                // and shardid are set, so their order relative to that assignment matters.
                companyDal.ExecuteNonQuery(company, "for_register_add_company_shard", SqlType.Select);
                companyDal.ExecuteNonQuery(company, "for_register_company_reserve_sign", SqlType.Select);
                companyDal.ExecuteNonQuery(company, "for_register_company_potential_sign", SqlType.Select);

                //分配日志
                if (company.GetLong("salerid") > 0)
                {
                    AgentManager.WriteDistributeLog(companyid, company.GetLong("salerid"), 0, company.GetInt("promoter_flag", 0) == 1 ? "推广客户" : "注册分配");
                }
                if (company.GetLong("serviceid") > 0)
                {
                    AgentManager.WriteDistributeLog(companyid, company.GetLong("serviceid"), company.GetInt("is_register_for_service", 0) == 1 ? 2 : 1, "注册分配");
                    //客服首次跟进任务
                    DateTime tasktime = DateTime.Now;
                    // A service person gets a distribution log and a first follow task for the
                    // next working day, with visittype 0. The holiday handling matches AfterLogin.
                    if (Tools.IsHolidays(DateTime.Now))
                    {
                        tasktime = Tools.GetLatelyWorkDay(new DateTime(tasktime.Year, tasktime.Month, tasktime.Day));
                    }
                    AddFollowTask(companyid, company.GetLong("serviceid"), tasktime.AddDays(1), FollowType.SH_First_Time, 0);
                }
                AddCompanyDefaultContacter(companyid, company.GetString("contacts"), company.GetString("cellphone"), companyDal);
                // After the extend row, three shop domains are saved with types 1, 2 and 4. For
                // company 123 they are "shop123.<b2b2cdomain>", "shop123.<wxb2b2cdomain>" and
                // "123_<wxb2b2cdomain>".
                AddCompanyExtend(companyid, company, companyDal);

                //默认商城域名
                GlobalBLL.SaveDomain(companyid, string.Format("{0}.{1}", "shop" + companyid, Tools.LoadInnerCfg("b2b2cdomain")), 1);
                GlobalBLL.SaveDomain(companyid, string.Format("{0}.{1}", "shop" + companyid, Tools.LoadInnerCfg("wxb2b2cdomain")), 2);
                GlobalBLL.SaveDomain(companyid, string.Format("{0}_{1}", companyid, Tools.LoadInnerCfg("wxb2b2cdomain")), 4);
                ts.Complete();
                return companyid;
            }
        }

        /// <summary>
        /// 删除公司
        /// </summary>
        /// <param name="companyid"></param>
        private static void DeleteCompanyById(long companyid)
        {
            // Runs under its own suppressed scope so that the delete commits even while the
            // caller's registration scope is left incomplete.
            using (TransScope ts = new TransScope(TransScopeOption.Suppress))
            {
                SingleDALBaseMysql companyDal = new SingleDALBaseMysql("ccglobal", "global_company", DALConfig.CoreConnString);
                companyDal.ExecuteNonQuery(HashObject.CreateWith("companyid", companyid), "delete_company_by_id", SqlType.Select);
                ts.Complete();
            }
        }

        /// <summary>
        /// 添加公司默认联系人
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="contacter"></param>
        /// <param name="cellphone"></param>
        /// <param name="db"></param>
        protected static void AddCompanyDefaultContacter(long companyid, string contacter, string cellphone, SingleDALBaseMysql db = null)
        {
            // When no DAL is passed, a new one is built without the core connection string. The
            // contact is stored as the default one, with an empty position.
            if (db == null)
            {
                db = new SingleDALBaseMysql("ccglobal", "global_company");
            }
            HashObject contact = new HashObject();
            contact.Add("companyid", companyid);
            contact.Add("contacter", contacter);
            contact.Add("position", "");
            contact.Add("cellphone", cellphone);
            contact.Add("is_default", YesOrNo.Yes);
            db.ExecuteNonQuery(contact, "for_register_add_default_contactor", SqlType.Select);
        }

        /// <summary>
        /// 添加公司扩展信息（行业、经营业务）
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="data"></param>
        /// <param name="db"></param>
        protected static void AddCompanyExtend(long companyid, HashObject data, SingleDALBaseMysql db = null)
        {
            // Stores the industry as its enum name, not its number. Each is_manage_* column is 2
            // when manage_busniness contains that item's name and 1 otherwise. The
            // manage_busniness column receives the free-text other_bussiness field.
            string industry = ShowEnumName.GetEnumName<Industry>(data.GetInt("industry", 0));
            string business = data.GetString("business");
            string staff_size = data.GetString("staff_size");
            string manage_busniness = data.GetString("manage_busniness");
            string other_bussiness = data.GetString("other_bussiness");
            int register_score = data.GetInt("register_score", 0);
            if (db == null)
            {
                db = new SingleDALBaseMysql("ccglobal", "global_company");
            }
            HashObject extend = new HashObject();
            extend.Add("companyid", companyid);
            extend.Add("indurstry", industry);
            extend.Add("business", business);
            extend.Add("staff_size", staff_size);
            extend.Add("is_manage_kc", HasManageBusiness(manage_busniness, ManageBusiness.Kc) ? 2 : 1);
            extend.Add("is_manage_dmd", HasManageBusiness(manage_busniness, ManageBusiness.Dmd) ? 2 : 1);
            extend.Add("is_manage_xs", HasManageBusiness(manage_busniness, ManageBusiness.Xs) ? 2 : 1);
            extend.Add("is_manage_cg", HasManageBusiness(manage_busniness, ManageBusiness.Cg) ? 2 : 1);
            extend.Add("is_manage_cw", HasManageBusiness(manage_busniness, ManageBusiness.Cw) ? 2 : 1);
            extend.Add("is_manage_wlz", HasManageBusiness(manage_busniness, ManageBusiness.Wlz) ? 2 : 1);
            extend.Add("is_manage_hy", HasManageBusiness(manage_busniness, ManageBusiness.Hy) ? 2 : 1);
            extend.Add("is_manage_sc", HasManageBusiness(manage_busniness, ManageBusiness.Sc) ? 2 : 1);
            extend.Add("is_manage_ydbg", HasManageBusiness(manage_busniness, ManageBusiness.Ydbg) ? 2 : 1);
            extend.Add("is_manage_xswq", HasManageBusiness(manage_busniness, ManageBusiness.Xswq) ? 2 : 1);
            extend.Add("is_manage_sc_2c", HasManageBusiness(manage_busniness, ManageBusiness.Sc2c) ? 2 : 1);
            extend.Add("is_manage_jxs_kc", HasManageBusiness(manage_busniness, ManageBusiness.JxsKc) ? 2 : 1);
            extend.Add("is_manage_jxs_xs", HasManageBusiness(manage_busniness, ManageBusiness.JxsXs) ? 2 : 1);
            extend.Add("manage_busniness", other_bussiness);
            extend.Add("difficult_point", data.GetString("difficult_point"));
            extend.Add("register_score", register_score);
            db.ExecuteNonQuery(extend, "for_register_add_extends", SqlType.Select);
        }

        /// <summary>
        /// 经营业务中是否包含指定业务
        /// </summary>
        /// <param name="manage_busniness"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private static bool HasManageBusiness(string manage_busniness, ManageBusiness item)
        {
            // This is a plain substring test on the enum name. When one item's name occurs inside
            // another's, both items report true for a text that lists only the longer one.
            return manage_busniness.Contains(ShowEnumName.GetEnumName<ManageBusiness>((int)item));
        }

        /// <summary>
        /// 统计分销商分发数量
        /// </summary>
        /// <param name="agentid"></param>
        private void AddAgentDistributCount(long agentid)
        {
            // Counts one distribution for the agent that AutoDistributeCustomerToAgent returned.
            dal.ExecuteNonQuery(HashObject.CreateWith("agentid", agentid), "add_agent_distribut_count", SqlType.Select);
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="action"></param>
        /// <param name="actionresult"></param>
        /// <param name="data"></param>
        public void WriteRegLog(string msg, string action, string actionresult, HashObject data)
        {
            try
            {
                // The underscore-prefixed keys hold request metadata that callers put into data.
                // Any failure, including a database error, is logged under "register" and
                // swallowed, so logging cannot abort a registration.
                var ip = data.GetString("_clientip");                  //注册者IP
                var useragent = data.GetString("_user_agent"); //注册者UserAgent
                var sessionid = data.GetString("_session_id");         //sessionid
                HashObject para = new HashObject();
                para["ip"] = ip;
                para["user_agent"] = useragent;
                para["session_id"] = sessionid;
                para["action"] = action;
                para["action_result"] = actionresult;
                para["msg"] = msg;

                string sql = @"INSERT INTO `log_register` (
                                  `ip`, `user_agent`, `session_id`, `action`, `action_result`,`msg`
                                ) 
                                VALUES
                                  (
                                    @ip, @user_agent, @session_id, @action, @action_result,@msg
                                  ) ;
                                ";

                DbHelper dbhelper = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
                dbhelper.ExecuteNonQuery(sql, para, CommandType.Text);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("register").Error("日志记录错误", ex);
            }
        }
        #endregion

        #region 客户调整申请

        /// <summary>
        /// 添加客户等级变更记录
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool AddLevelChange(HashObject data)
        {
            // data must carry all eight parameter keys used by the insert, as both callers in this
            // class supply. The method returns true without checking the affected row count.
            DbHelper db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            var sql = @"insert into global_company_level_modify (companyid,old_level,new_level,old_active_type,new_active_type,is_sys_change,userid,change_time)
                        values (@companyid,@old_level,@new_level,@old_active_type,@new_active_type,@is_sys_change,@userid,@change_time);";
            db.ExecuteNonQuery(sql, data, CommandType.Text);
            return true;
        }
        /// <summary>
        /// 取消客户等级调整申请
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public void CancelLevelAudit(long companyid, int auditype = 1)
        {
            DbHelper db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            // Marks pending audits (status 0) of the given type for this company as status 4.
            // Audits in other statuses are left alone.
            var sql = @"UPDATE `global_company_level_modify` SET aduit_status = 4 WHERE aduit_status = 0 AND aduit_type = @aduit_type AND companyid = @companyid;";
            db.ExecuteNonQuery(sql, HashObject.CreateWith("companyid", companyid).With("aduit_type", auditype), CommandType.Text);
        }
        /// <summary>
        /// 获取其他非本公司的客服专员
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="agentid"></param>
        /// <returns></returns>
        public string[] LoadOtherSalers(long companyid, long agentid)
        {
            DbHelper dbhelper = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            // Returns, as one comma-joined string, the salers of the agent who are neither locked
            // nor forbidden and have never followed this company. Salers who already followed it
            // are excluded, so a reassignment picks someone new.
            string sql = @"SELECT GROUP_CONCAT(userid) as ids
                            FROM global_agent_op
                            WHERE agentid = @agentid 
                            AND roleid = @roleid
                            AND is_locked = 0 
                            AND is_forbidden = 0
                            AND userid NOT IN(
                            SELECT DISTINCT(userid) FROM global_company_follow WHERE companyid = @companyid);";
            HashObject para = new HashObject();
            para["roleid"] = FindRole.FindRoleidByRole(RoleEnum.Saler);
            para["companyid"] = companyid;
            para["agentid"] = agentid;
            HashObject res = dbhelper.GetData(sql, para, CommandType.Text);
            if (res != null)
            {
                // Split never returns null or an empty array. A non-null row therefore always
                // returns at least one element, possibly an empty string.
                string[] ids = res.GetString("ids").Split(new char[] { ',' });
                if (ids != null && ids.Length > 0)
                {
                    return ids;
                }
            }
            return null;
        }
        /// <summary>
        /// 变更等级及是否免费用户（主账套）
        /// </summary>
        /// <param name="data"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public bool ChangeCompanyLevel(HashObject data, HashObject where)
        {
            // Updates the rows matched by where. It returns true whatever the update affected.
            dal.UpdateByWhere(data, where);
            return true;
        }
        #endregion

        #region 客户信息及业务信息

        /// <summary>
        /// 根据companyname获取公司信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public HashObject GetCompany(HashObject param)
        {
            HashObject res = new HashObject();

            // An empty name returns an "invalid parameter" error without a lookup. Only
            // CompanyNotFoundException is mapped to "company not found", so other exceptions reach
            // the caller.
            string companyname = param.GetValue<string>("companyname", "");
            if (string.IsNullOrEmpty(companyname))
            {
                res["success"] = false;
                res["errcode"] = "invalid parameter";
                res["errmsg"] = "公司名不能为空";
            }
            else
            {
                try
                {
                    res["data"] = CALMENO.Framework.UserLogin.GetCompany(companyname);
                    res["success"] = true;
                }
                catch (CALMENO.Framework.CompanyNotFoundException)
                {
                    res["success"] = false;
                    res["errcode"] = "company not found";
                    res["errmsg"] = "公司不存在";
                }
            }
            return res;
        }
        /// <summary>
        /// 获取客户所有信息
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public HashObject GetAllInfo(long companyid)
        {
            HashObject where = new HashObject(); 
            where["companyid"] = companyid;

            // Returns null when the company is missing. Otherwise it adds productversionname,
            // which costs a second query through GetProductVersionName.
            HashObject res = dal.GetData(where, "getone", SqlType.Select);

            if (res != null)
            {
                res["productversionname"] = CustomerManager.GetProductVersionName(companyid); 
            }
            return res;
        }
         /// <summary>
        /// 客户版本
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static string GetProductVersionName(long companyid)
        {
            // The display name comes from lk_version alone. A missing company returns the fixed
            // "not found" text instead of throwing.
            DbHelper dbhelper = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            string sql = @"SELECT c.lk_version,c.ProductVersion,c.HasCRMOA,c.ifoldpay,c.isnewversion,c.customertype,c.paytime,a.show_free
                            FROM global_company c
                            LEFT JOIN global_agent a ON c.AgentID = a.agentid
                            WHERE c.CompanyID = @companyid;";
            HashObject para = HashObject.CreateWith("companyid", companyid);
            HashObject status = dbhelper.GetData(sql, para, CommandType.Text);
            if (status == null)
            {
                return "客户信息未找到";
            }
            else
            {
                return GetProductName((LkVersion)status.GetInt("lk_version"));
            }

        }
        /// <summary>
        /// Returns the enum name that ShowEnumName gives for the given lk version.
        /// </summary>
        public static string GetProductName(LkVersion lkversion)
        {
            return ShowEnumName.GetEnumName<LkVersion>((int)lkversion);
        }
        /// <summary>
        /// 客户归属人
        /// *子帐户归属上级客户
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public static HashObject GetCustomerExclusiveService(long companyid)
        {
            // Ids of 0 or less skip the lookup, and the method returns the official fallbacks. The
            // id is cast to int for UserLogin.GetCompany.
            HashObject company = companyid > 0 ? UserLogin.GetCompany((int)companyid) : null;

            DbHelper dbhelper = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            string sql = "";

            if (company != null)
            {
                //对于某些子账户，则取主账户信息
                long parentid = company.GetLong("parentid");
                // For child accounts, both the id and the company row switch to the parent, so the
                // contact shown is the parent's owner.
                if (parentid > 0)
                {
                    companyid = parentid;
                    company = UserLogin.GetCompany((int)companyid);
                }
            }

            sql = @"SELECT o.userrealname AS saler_name,o.QQ AS saler_qq,o.tel AS saler_tel,
                            s.userrealname AS service_name,s.QQ AS service_qq,s.tel AS service_tel
                            FROM global_company c
                            LEFT JOIN global_agent_op o ON c.salerid = o.userid
                            LEFT JOIN global_agent_op s ON c.serviceid = s.userid
                            WHERE companyid = @companyid;";
            HashObject res = dbhelper.GetData(sql, HashObject.CreateWith("companyid", companyid), CommandType.Text);
            string servicename = "";
            string tel = "";
            string qq = "";

            if (company != null)
            {
                //子账户将主账户客服层级赋予子账户
                long agentid = company.GetLong("agentid");
                // A count of 0 means the agent has no untrusted service entry, and the service
                // person is preferred over the saler. Otherwise only the saler is shown.
                sql = @"SELECT COUNT(*) AS counts FROM global_agent_trust WHERE agentid = @agentid AND service_trust = 0;";
                if (dbhelper.GetData(sql, HashObject.CreateWith("agentid", agentid), CommandType.Text).GetInt("counts") == 0)
                {
                    //非信任
                    if (company.GetLong("serviceid") > 0)
                    {
                        servicename = res.GetString("service_name");
                        tel = res.GetString("service_tel");
                        qq = res.GetString("service_qq");
                    }
                    else if (company.GetLong("salerid") > 0)
                    {
                        servicename = res.GetString("saler_name");
                        tel = res.GetString("saler_tel");
                        qq = res.GetString("saler_qq");
                    }
                }
                else
                {
                    //信任分销商
                    if (company.GetLong("salerid") > 0)
                    {
                        servicename = res.GetString("saler_name");
                        tel = res.GetString("saler_tel");
                        qq = res.GetString("saler_qq");
                    }
                }
            }

            // Empty values fall back independently: the generic label for the name, and the
            // official_tell and official_qq settings for phone and QQ.
            servicename = string.IsNullOrEmpty(servicename) ? "专属客服" : servicename;
            tel = string.IsNullOrEmpty(tel) ? Tools.LoadInnerCfg("official_tell") : tel;
            qq = string.IsNullOrEmpty(qq) ? Tools.LoadInnerCfg("official_qq") : qq;
            return new HashObject { { "servicename", servicename }, { "cellphone", tel }, { "qq", qq } };
        }
        #endregion

        #region 客户跟进

        /// <summary>
        /// 添加任务
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="userid"></param>
        /// <param name="targetTime"></param>
        /// <param name="followReason"></param>
        /// <param name="visittype">回访方式，默认1</param>
        /// <param name="computeTargetTime"></param>
        /// <returns></returns>
        public static bool AddFollowTask(long companyid, long userid, DateTime targetTime, FollowType followReason, int visittype = 1, bool computeTargetTime=true)
        {
            // By default the target time is moved with Tools.GetLatelyWorkDay. Callers that have
            // already adjusted the time can pass false to keep it as is.
            if(computeTargetTime) targetTime = Tools.GetLatelyWorkDay(targetTime);
            HashObject data = new HashObject() {
                {"companyid", companyid},
                {"userid", userid},
                {"target_time", targetTime},
                {"visittype", visittype},
                {"follow_reason", followReason}
            };
            SingleDALBaseMysql follow_dal = new SingleDALBaseMysql("ccglobal", "follow");
            // Returns true only when add_follow_task reports at least one affected row.
            if (follow_dal.ExecuteNonQuery(data, "add_follow_task", SqlType.Select) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 关闭超期任务
        /// </summary>
        public void CloseTimeoutTask(int intervaldays = 5)
        {
            // close_timeout_task receives the day threshold, 5 unless the caller gives another
            // value.
            dalFollow.ExecuteNonQuery(HashObject.CreateWith("intervaldays", intervaldays), "close_timeout_task", SqlType.Select);
        }

        /// <summary>
        /// 是否存在任务
        /// </summary>
        /// <param name="companyid"></param>
        /// <returns></returns>
        public bool HaveUndealTask(long companyid)
        {
            var res = dalFollow.GetData(HashObject.CreateWith("companyid", companyid), "have_undeal_task", SqlType.Select);
            // A zero or negative count means no open task. AfterLogin adds a Z-level follow task
            // only in that case.
            if (res.GetInt("counts") <= 0)
            {
                return false;
            }
            return true;
        }

        #endregion

    }
}
