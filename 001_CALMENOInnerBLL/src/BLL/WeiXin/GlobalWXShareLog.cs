/*
 * Writes a share-log row to the "ccglobal" database and returns the new row id. The id comes back
 * from the same command that runs the insert.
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
    public class GlobalWXShareLog
    {
        /// <summary>
        /// 添加分享日志
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public long AddLog(HashObject data)
        {
            long id = 0;
            long userid = data.GetLong("userid", 0);
            int fromtype = data.GetInt("fromtype", 0);
            long fromid = data.GetLong("fromid", 0);
            int optype = data.GetInt("optype", 0);

            // All four of userid, fromtype, fromid and optype must be positive; otherwise nothing
            // is written and 0 is returned.
            if (userid > 0 && fromtype > 0 && fromid > 0 && optype > 0)
            {
                try
                {
                    // The timestamp is written into the caller's HashObject, which is then passed
                    // whole as the parameter set.
                    data["createtime", true] = DateTime.Now;
                    DbHelper db = DbHelper.Create(DBType.MySql, ConfigurationManager.ConnectionStrings["ccglobal"].ToString());
                    string sql = string.Format("insert into {0}(userid,fromtype,fromid,optype,createtime) values(@userid,@fromtype,@fromid,@optype,@createtime);SELECT LAST_INSERT_ID();"
                        , "global_wx_sharelog");
                    // LAST_INSERT_ID() runs in the same command, so ExecuteScalar returns the new
                    // row's id.
                    object idobj = db.ExecuteScalar(sql, data, CommandType.Text);
                    if (idobj != null)
                    {
                        id = Convert.ToInt64(idobj);
                    }
                }
                catch (CCException)
                {
                    // Only a CCException is caught, and it is replaced by a new one with a generic
                    // message; other exceptions propagate unchanged.
                    throw new CCException("添加分享日志失败", (HashObject)null, "error", null);
                }
            }
            return id;
        }
    }
}
