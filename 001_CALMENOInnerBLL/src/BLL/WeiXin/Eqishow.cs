/*
 * Reads and updates data for scene listings and agent users across MySQL databases, each method
 * opening its own DbHelper from a named connection string or reusing the shared static DAL.
 * GetList and GetCateList serve a paged, filtered scene list and its categories from the "eqishow"
 * database. The agent lookups go to "ccglobal": GetAgentUserInfoByOpenId matches an openid, and
 * optionally a validate code, then blanks that row's validate_code through the private
 * UpdateAgentOpCode overload on the same connection. GetAgentInfoByUserId falls back to a
 * configured user id when the lookup fails.
 */
using CALMENO.DataAccess;
using CALMENO.DataAccess.Extend;
using CALMENO.Framework.DAL;
using CALMENO.Public;
using System;
using System.Configuration;
using System.Data;

namespace CALMENO.InnerBLL.BLL.WeiXin
{
    /// <summary>
    /// Eqishow相关
    /// </summary>
    public class Eqishow
    {
        /// <summary>
        /// Static, so every instance shares it; only GetAgentApplyInfoByOpenId uses it.
        /// </summary>
        private static SingleDALBaseMysql dal = new SingleDALBaseMysql(Tools._dbname, "agent");

        public CALMENO.Public.HashObject GetList(int pageIndex, int pageSize, string cate = "")
        {
            CALMENO.Public.HashObject res = new CALMENO.Public.HashObject();
            // A non-positive page size becomes 10.
            pageSize = pageSize <= 0 ? 10 : pageSize;

            try
            {
                // pageIndex is zero-based; for example pageIndex 2 with pageSize 10 gives LIMIT
                // 20,10.
                int offset = pageIndex * pageSize;
                DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["eqishow"].ToString());
                HashObject p = new HashObject();
                string sWhere = "1=1 and userid_int > 0 and delete_int = 0 and publishTime > 0 ";
                // An empty category or "0" means no category filter.
                if (!string.IsNullOrEmpty(cate) && cate.Trim() != "0")
                {
                    sWhere += " and scenetype_int=@cate";
                    p["@cate", true] = cate;
                }

                string strexcept = ConfigurationManager.AppSettings["wenku_except_ids"];
                if (!string.IsNullOrWhiteSpace(strexcept))
                {
                    // Each comma-separated id becomes its own parameter code0, code1, and so on,
                    // and adds one exclusion to the filter; RemoveEmptyEntries drops blanks, so
                    // "a,,b" gives two exclusions, not three.
                    string[] arr = strexcept.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arr.Length > 0)
                    {
                        for (int i = 0, j = arr.Length; i < j; i++)
                        {
                            sWhere += string.Format(" and scenecode_varchar <> @code{0} ", i);
                            p["code" + i, true] = arr[i];
                        }
                    }
                }

                string sql = string.Format("SELECT * FROM cj_scene WHERE {0} ORDER BY createtime_time DESC LIMIT {1},{2}", sWhere, offset.ToString(), pageSize.ToString());
                var dtList = db.GetDataList(sql, p, 0, CommandType.Text);

                res.Add("itemslist", dtList);

                // The count reuses the same filter and parameters but has no LIMIT, so it gives
                // the total number of matches for paging.
                string countsql = string.Format("select count(*) as count FROM cj_scene WHERE {0}", sWhere);

                var dtCount = db.GetData(countsql, p, CommandType.Text);
                // The key is spelled "itmescount" here, and callers must read it under that
                // spelling.
                res.Add("itmescount", dtCount.GetInt("count", 0));
                return res;
            }
            catch (Exception)
            {

            }
            // If a query throws, the exception is swallowed and whatever was added to res so far
            // is returned.
            return res;
        }

        public HashObjectList GetCateList()
        {
            DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["eqishow"].ToString());

            // Only categories whose TYPE is scene_type are returned.
            string sql = string.Format("SELECT * FROM `cj_cate` WHERE TYPE='{0}'", "scene_type");
            return db.GetDataList(sql, null, 0, CommandType.Text);
        }

        /// <summary>
        /// 获取指定openid代理商用户的信息
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="code"></param>
        /// <param name="validatecode"></param>
        /// <returns></returns>
        public HashObject GetAgentUserInfoByOpenId(string openid, string code = "", bool validatecode = false, int su = 1)
        {
            HashObject agentuserinfo = null;
            string sql = @"SELECT * FROM global_agent_op WHERE openid=@openid";
            // When validatecode is set, an empty code returns null without touching the database.
            if (validatecode)
            {
                sql += " and validate_code=@code ";
                if (string.IsNullOrEmpty(code))
                {
                    return agentuserinfo;
                }
            }
            // Rows are ordered by roleid, so the lowest roleid comes first.
            sql += " ORDER BY roleid ASC";


            // An empty openid also yields null.
            if (!string.IsNullOrEmpty(openid))
            {
                DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["ccglobal"].ToString());
                agentuserinfo = db.GetData(sql, HashObject.CreateWith("openid", openid)
                    .With("code", code), CommandType.Text);

                if (agentuserinfo != null && agentuserinfo.Count > 0)
                {
                    // The stored code is blanked on this connection after a match, so a later
                    // validated call with the same code no longer finds the row.
                    UpdateAgentOpCode("", agentuserinfo.GetLong("userid", 0), db);
                }
            }
            return agentuserinfo;
        }

        /// <summary>
        /// 获取指定userid的代理商信息
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public HashObject GetAgentInfoByUserId(long userid)
        {
            HashObject agentinfo = null;
            DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["ccglobal"].ToString());
            // tel falls back to the agent's phone when the user's own tel is empty.
            string sql = @"SELECT a.userid,a.agentid,a.openid,a.username,a.userrealname,if(a.tel='',b.phone,a.tel) as tel,a.qq,b.agentname,b.agentrealname 
                                FROM global_agent_op a
                                INNER JOIN global_agent b ON a.agentid=b.agentid
                                WHERE a.userid=@userid ";
            if (userid > 0)
            {
                agentinfo = db.GetData(sql, CALMENO.Public.HashObject.CreateWith("userid", userid), System.Data.CommandType.Text);
            }
            // When userid is not positive or no row came back, the lookup is repeated for the user
            // id in the eqishow_userid app setting; a non-numeric value there makes
            // Convert.ToInt64 throw.
            if (userid <= 0 || agentinfo == null)
            {
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["eqishow_userid"]))
                {
                    userid = Convert.ToInt64(ConfigurationManager.AppSettings["eqishow_userid"]);
                    agentinfo = db.GetData(sql, CALMENO.Public.HashObject.CreateWith("userid", userid), System.Data.CommandType.Text);
                }
            }
            return agentinfo;
        }

        /// <summary>
        /// 获取代理商申请信息
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        public HashObject GetAgentApplyInfoByOpenId(string openid)
        {
            HashObject data = null;
            // An empty openid returns null without calling the stored procedure.
            if (!string.IsNullOrEmpty(openid))
            {
                data = dal.GetData(HashObject.CreateWith("openid", openid), "get_agent_apply_info_by_openid",
                      SqlType.StoredProcedure);
            }
            return data;
        }

        /// <summary>
        /// 更新代理商通知字段
        /// </summary>
        /// <param name="code"></param>
        /// <param name="userid"></param>
        public void UpdateAgentOpCode(string code, long userid)
        {
            // An empty code does nothing here.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            // This overload connects through DALConfig.CoreConnString rather than the "ccglobal"
            // string that the lookups use.
            DbHelper db = DbHelper.Create(DBType.MySql, DALConfig.CoreConnString);
            UpdateAgentOpCode(code, userid, db);
        }

        /// <summary>
        /// 更新代理商通知字段
        /// </summary>
        /// <param name="code"></param>
        /// <param name="userid"></param>
        /// <param name="db"></param>
        private void UpdateAgentOpCode(string code, long userid, DbHelper db)
        {
            string upsql = @"UPDATE global_agent_op SET validate_code=@code WHERE userid=@userid ";
            db.ExecuteNonQuery(upsql, CALMENO.Public.HashObject.CreateWith("code", code).With("userid", userid), System.Data.CommandType.Text);
        }
    }
}
