/*
 * Works out which agent serves the current web request and loads its name, key/value properties
 * and contact rows into an AgentInfo. Current caches the loaded object under the session ID, so
 * GetAgentInfoFromDB runs once per session until that cache entry is gone. The request host is
 * looked up in global_agent_domain, and a positive agentid cookie overrides the mapped id. When no
 * global_agent row exists, it falls back to agent 0, which IsSelsatix flags.
 */
using CALMENO.Caching;
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework.DAL;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace CALMENO.InnerBLL.BLL.Agent
{
    public class AgentInfo
    {
        /// <summary>
        /// Keys are the k column of global_agent_property; when k repeats, the row read last wins.
        /// </summary>
        public HashObject Properties
        {
            get; internal set;
        }

        public bool IsSelsatix
        {
            get; internal set;
        }

        /// <summary>
        /// Every contact row of the agent, ordered by ismain; the three Contactor_ lists and
        /// MainContactor are filtered from it.
        /// </summary>
        public HashObjectList Contactors
        {
            get; internal set;
        }

        /// <summary>
        /// 销售联系方式
        /// </summary>
        public List<HashObject> Contactor_Salers
        {
            get; internal set;
        }

        /// <summary>
        /// 服务人员联系方式
        /// </summary>
        public List<HashObject> Contactor_Services
        {
            get; internal set;
        }

        /// <summary>
        /// 代理会员联系方式
        /// </summary>
        public List<HashObject> Contactor_Agents
        {
            get; internal set;
        }


        /// <summary>
        /// First row with ismain 1 and contacttype 2, or null when there is none.
        /// </summary>
        public HashObject MainContactor
        {
            get; internal set;
        }

        public long AgentID
        {
            get; internal set;
        }

        public string AgentFullName
        {
            get; internal set;
        }

        public HashObject ToHashObject()
        {
            // Exports only the id and the agent-0 flag, under the keys agentid and islaiken.
            return HashObject.CreateWith("agentid", AgentID).With("islaiken", IsSelsatix);
        }

        public static AgentInfo Current
        {
            get
            {
                object obj = WebCache.GetCache(HttpContext.Current.Session.SessionID);
                if (obj == null)
                {
                    // A null result, such as after an unknown domain redirects, is not cached and
                    // surfaces as an exception.
                    obj = GetAgentInfoFromDB();
                    if (obj != null)
                    {
                        WebCache.SetCache(HttpContext.Current.Session.SessionID, obj);
                    }
                    else
                    {
                        throw new Exception("获取不到代理商信息");
                    }
                }
                return obj as AgentInfo;
            }
        }

        #region 2016-06-24 代理商信息
        public static AgentInfo GetAgentInfoFromDB()
        {
            AgentInfo agentInfo = new AgentInfo();
            //4.0 下，从域名捕获代理商 ID
            string domain = HttpContext.Current.Request.Url.DnsSafeHost;
            long agentid = 0;
            DbHelper dbHelper = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            //先通过当前域名获取到当前域名对应的代理商
            HashObject agentFind = dbHelper.GetData("select domain,agentid from global_agent_domain where domain = @domain", HashObject.CreateWith("domain", domain), System.Data.CommandType.Text);
            // An unmapped host is redirected away even when an agentid cookie is present, because
            // this check comes first.
            if (agentFind == null)
            {
                HttpContext.Current.Response.Redirect("//www.vendor.example");
                return null;
            }
            long cookieagentid = 0;
            // The cookie wins when it parses to a positive number; for example a cookie of 15
            // selects agent 15 whatever the host maps to, while an absent or non-numeric cookie
            // leaves 0 and the host mapping is used.
            long.TryParse(CookieHelper.GetCookieValue("agentid"), out cookieagentid);
            //如果cookies中有代理商ID那么获取当前的代理商
            if (cookieagentid > 0)
            {
                agentid = cookieagentid;
            }
            else
            {
                agentid = agentFind.GetLong("agentid", 0);
            }
            HashObject agentInfoFind = new HashObject();
            agentInfoFind["agentid", true] = agentid;
            //根据获取到的代理商查询对应的代理商信息
            HashObject funcAgentInfo = dbHelper.GetData("SELECT agentrealname FROM `global_agent` WHERE agentid=@agentid", agentInfoFind, System.Data.CommandType.Text);
            if (funcAgentInfo == null)
            {
                //就代理商不存在，那么代理商ID和获取代理商信息为0
                agentid = 0;
                agentInfoFind["agentid", true] = agentid;
                funcAgentInfo = dbHelper.GetData("SELECT agentrealname FROM `global_agent` WHERE agentid=@agentid", agentInfoFind, System.Data.CommandType.Text);
            }
            agentInfo.AgentFullName = funcAgentInfo.GetString("agentrealname", "");
            agentInfo.AgentID = agentid;
            agentInfo.IsSelsatix = agentid == 0;

            HashObject whereParams = new HashObject();
            whereParams["agentid", true] = agentid;
            HashObjectList list = dbHelper.GetDataList("SELECT k,v FROM `global_agent_property` WHERE agentid=@agentid", whereParams, 0, System.Data.CommandType.Text);
            HashObject kvPair = new HashObject();
            foreach (var data in list)
            {
                kvPair[data.GetString("k", ""), true] = data.GetString("v", "");
            }
            agentInfo.Properties = kvPair;
            agentInfo.Contactors = dbHelper.GetDataList("SELECT * FROM `global_agent_contacts` WHERE agentid=@agentid ORDER BY ismain", whereParams, 0, System.Data.CommandType.Text);
            // Among rows with contacttype 1, contacts are split by qqtype: 0 to salers, 2 to
            // services, 1 to agents; other qqtype values appear only in Contactors.
            agentInfo.Contactor_Salers = agentInfo.Contactors.FindAll(m => m.GetInt("qqtype", 0) == 0 && m.GetInt("contacttype", 0) == 1);
            agentInfo.Contactor_Services = agentInfo.Contactors.FindAll(m => m.GetInt("qqtype", 0) == 2 && m.GetInt("contacttype", 0) == 1);
            agentInfo.Contactor_Agents = agentInfo.Contactors.FindAll(m => m.GetInt("qqtype", 0) == 1 && m.GetInt("contacttype", 0) == 1);
            agentInfo.MainContactor = agentInfo.Contactors.FirstOrDefault(m => m.GetInt("ismain", 0) == 1 && m.GetInt("contacttype", 0) == 2);

            return agentInfo;
        }

        #endregion
    }
}
