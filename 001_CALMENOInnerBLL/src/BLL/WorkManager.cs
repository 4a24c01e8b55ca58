using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALMENO.Public;
using CALMENO.DataAccess.Extend;
using CALMENO.DataAccess;
using CALMENO.InnerBLL.Enum;
using System.Data.SqlClient;

namespace CALMENO.InnerBLL.BLL
{
    /// <summary>
    /// 需求管理业务管理
    /// </summary>
    public class WorkManager
    {
        #region 读取需求反馈
        /// <summary>
        /// 读取需求反馈
        /// </summary>
        /// <param name="companyID">客户ID</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageIndex">页码</param>
        /// <returns></returns>
        public static HashObject GetWorkProcessList(long companyID, int pageSize, int pageIndex)
        {
            // Every failure path, including a thrown exception, returns a HashObject with success
            // false and a message. Callers never see an exception.
            HashObject hres = new HashObject();
            bool success = false;
            string message = "";
            var db = new SingleDALBaseMysql("ccglobal", "work");
            try
            {
                // pageIndex is 1-based. A zero or negative value in any argument is rejected
                // before any query runs.
                if (companyID <= 0 || pageSize <= 0 || pageIndex <= 0)
                {
                    hres["success"] = success;
                    hres["message"] = "参数错误";
                }
                else
                {
                    HashObject param = new HashObject();
                    param["companyid"] = companyID;
                    // The offset is (pageIndex - 1) * pageSize. For example, page 3 with size 20
                    // gives " limit 40,20".
                    param["#limit"] = string.Format(" limit {0},{1}", (pageIndex - 1) * pageSize, pageSize);
                    DateTime releaseTime = DateTime.Now;
                    // A missing or unparsable work_feedback_release_time falls back to the current
                    // time. The parsed time is passed on as the addtime filter.
                    if (!DateTime.TryParse(Tools.LoadInnerCfg("work_feedback_release_time"), out releaseTime))
                    {
                        releaseTime = DateTime.Now;
                    }
                    param["addtime"] = releaseTime;
                    HashObjectList alist = db.GetDataList(param, "get_work_list", SqlType.MySql);
                    // The total comes from a separate count query that is built from the same
                    // parameter set as the page query.
                    HashObject rowresult = db.GetData(param, "get_work_list_count", SqlType.MySql);
                    // This is a deferred query over alist. Count() and string.Join each enumerate
                    // it again.
                    IEnumerable<long> ids = alist.Select(a => a.GetLong("workid"));
                    // When the page has no rows, the status and date formatting below is skipped
                    // and the empty list is returned.
                    if (ids.Count() > 0)
                    {
                        HashObject param1 = new HashObject();
                        // The ids are passed as one comma-separated list, for example "12,15,18".
                        param1["#workid"] = string.Join(",", ids);
                        // Only logs for the ProductTest role id are loaded.
                        param1["roleid"] = Enum.FindRole.FindRoleidByRole(RoleEnum.ProductTest);
                        HashObjectList allLogs = db.GetDataList(param1, "get_work_log_list", SqlType.MySql);
                        foreach (var log in allLogs)
                        {
                            // Status 7 is shown as blank. Any other value is shown as the
                            // Description of its WorkStatus member, or as blank when there is
                            // none.
                            log["deal_status"] = log.GetInt("deal_status") == 7 ? "" : ShowEnumName.GetEnumName<WorkStatus>(log.GetInt("deal_status"));
                            //结果时间是文本格式，时间转换问题
                            log["deal_time"] = string.IsNullOrWhiteSpace(log.GetString("deal_time")) ? "" : log.GetDateTime("deal_time").ToString("yyyy-MM-dd HH:mm:ss");
                            // An empty read_time stays empty instead of being parsed as a date.
                            log["read_time"] = string.IsNullOrWhiteSpace(log.GetString("read_time")) ? "" : log.GetDateTime("read_time").ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        foreach (HashObject row in alist)
                        {
                            row["work_status"] = ShowEnumName.GetEnumName<WorkStatus>(row.GetInt("work_status"));
                            // predict_date is shown as a date only. The other date fields keep
                            // their time of day.
                            row["predict_date"] = string.IsNullOrWhiteSpace(row.GetString("predict_date")) ? "" : row.GetDateTime("predict_date").ToString("yyyy-MM-dd");
                            row["reality_date"] = string.IsNullOrWhiteSpace(row.GetString("reality_date")) ? "" : row.GetDateTime("reality_date").ToString("yyyy-MM-dd HH:mm:ss");
                            row["judge_time"] = string.IsNullOrWhiteSpace(row.GetString("judge_time")) ? "" : row.GetDateTime("judge_time").ToString("yyyy-MM-dd HH:mm:ss");
                            // Each row gets only the logs whose workid matches its own. The whole
                            // log list is scanned once per row.
                            row["logs"] = allLogs.Where(a => a.GetLong("workid") == row.GetLong("workid")).ToList<HashObject>();
                        }
                    }
                    hres["success"] = true;
                    hres["message"] = message;
                    hres["worklist"] = alist;
                    // totalcount covers every matching row, not just this page.
                    hres["totalcount"] = rowresult.GetInt("rowcount");
                }
                return hres;
            }
            catch (Exception e)
            {
                hres["success"] = false;
                hres["message"] = e.Message;
                return hres;
            }
        }
        #endregion
        #region 是否上次已读
        /// <summary>
        /// 是否上次已读
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static HashObject IsExistReadStatus(long companyID)
        {
            HashObject hres = new HashObject();
            // The default false is kept on the parameter-error path and when no rows exist.
            hres["isexist"] = false;
            bool success = false;
            string message = "";
            var db = new SingleDALBaseMysql("ccglobal", "work");
            try
            {
                if (companyID <= 0)
                {
                    hres["success"] = success;
                    hres["message"] = "参数错误";
                }
                else
                {
                    HashObject param = new HashObject();
                    param["companyid"] = companyID;
                    // An empty limit loads every row since the release time, with no paging.
                    param["#limit"] = "";
                    DateTime releaseTime = DateTime.Now;
                    if (!DateTime.TryParse(Tools.LoadInnerCfg("work_feedback_release_time"), out releaseTime))
                    {
                        releaseTime = DateTime.Now;
                    }
                    param["addtime"] = releaseTime;
                    HashObjectList alist = db.GetDataList(param, "get_work_list", SqlType.MySql);
                    IEnumerable<long> ids = alist.Select(a => a.GetLong("workid"));
                    if (ids.Count() > 0)
                    {
                        HashObject param1 = new HashObject();
                        param1["#workid"] = string.Join(",", ids);
                        param1["roleid"] = Enum.FindRole.FindRoleidByRole(RoleEnum.ProductTest);
                        HashObjectList allLogs = db.GetDataList(param1, "get_work_log_list", SqlType.MySql);
                        foreach (var log in allLogs)
                        {
                            // One log with read_status 0 is enough to report true, so the scan
                            // stops there.
                            if (log.GetInt("read_status") == 0)
                            {
                                hres["isexist"] = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        hres["isexist"] = false;
                    }
                    hres["success"] = true;
                    hres["message"] = message;
                }
                return hres;
            }
            catch (Exception e)
            {
                hres["success"] = false;
                hres["message"] = e.Message;
                return hres;
            }
        }
        #endregion
        #region 服内服务判Good
        /// <summary>
        /// 服内服务判GOOD
        /// </summary>
        /// <param name="judge"></param>
        /// <returns></returns>
        public static HashObject SaveWorkJudge(HashObject judge)
        {
            HashObject hres = new HashObject();
            bool success = false;
            string message = "";
            var db = new SingleDALBaseMysql("ccglobal", "work");
            try
            {
                if (judge == null)
                {
                    hres["success"] = success;
                    hres["message"] = "参数错误";
                    return hres;
                }
                else
                {
                    var ret = 0;
                    // The whole judge object is passed as parameters, so its keys must match the
                    // ones update_work_judge uses.
                    ret = db.ExecuteNonQuery(judge, "update_work_judge", SqlType.MySql);
                    // When zero rows are affected, this is reported as a failure with "保存失败", even
                    // though no exception occurred.
                    hres["success"] = ret > 0;
                    message = (ret > 0) ? "" : "保存失败";
                    hres["message"] = message;
                }
                return hres;
            }
            catch (Exception e)
            {
                hres["success"] = false;
                hres["message"] = e.Message;
                return hres;
            }
        }
        #endregion

        #region 标记已读
        /// <summary>
        /// 标记已读
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static HashObject SetWorkLogRead(long[] ids)
        {
            HashObject hres = new HashObject();
            bool success = false;
            string message = "";
            var db = new SingleDALBaseMysql("ccglobal", "work");
            try
            {
                // An empty array is rejected without touching the database.
                if (ids.Length == 0)
                {
                    hres["success"] = success;
                    hres["message"] = "参数错误";
                    return hres;
                }
                else
                {
                    HashObject param = new HashObject();
                    // For example, ids {4, 9} become "4,9".
                    param["#logid"] = string.Join(",", ids);
                    var ret = 0;
                    ret = db.ExecuteNonQuery(param, "update_work_log_read", SqlType.MySql);
                    hres["success"] = ret > 0;
                    message = (ret > 0) ? "" : "保存失败";
                    hres["message"] = message;
                }
                return hres;
            }
            catch (Exception e)
            {
                hres["success"] = false;
                hres["message"] = e.Message;
                return hres;
            }
        }
        #endregion
    }
}
