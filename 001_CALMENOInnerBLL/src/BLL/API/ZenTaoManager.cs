/*
 * Builds a work-item payload from the global_company_work record for a given workid and posts it
 * as JSON to the URL read from the inner config key zentao_interface_url. Insert calls
 * GetParameters first and sends the result. When the response's IsSuccess parses as true, Insert
 * writes the returned Zid back into that record's work_num column. It returns the response
 * dictionary with message and isSuccess keys added.
 */
using CALMENO.DataAccess.Extend;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace CALMENO.InnerBLL.BLL.API
{
    public class ZenTaoManager
    {
        /// <summary>
        /// 获取接口参数
        /// </summary>
        /// <param name="workid"></param>
        /// <returns></returns>
        public HashObject GetParameters(long workid)
        {
            // The result starts with workid and keeps it, so the payload Insert sends and its
            // later update both still carry the id.
            HashObject data = new HashObject();
            data.With("workid", workid);
            SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_company_work");
            HashObject para = dal.GetData(data, "getdata", SqlType.StoredProcedure);
            if (para != null && para.Count > 0)
            {
                data["Type", true] = para.GetInt("work_type", 0);
                data["AddTime", true] = para.GetDateTime("addtime");
                data["CutomerName", true] = para.GetString("customer_contactor", "", 0, 0, "...");
                data["AddName", true] = para.GetString("userrealname", "", 0, 0, "...");
                data["Content", true] = para.GetString("contents", "", 0, 0, "...");
                data["Remark", true] = para.GetString("remark", "", 0, 0, "...");
                data["Module", true] = para.GetString("module_name", "", 0, 0, "...");
                // Any nonzero isnewversion maps to 4.0; for example 0 gives "3.6", while 1 or 2
                // give "4.0".
                data["Version", true] = para.GetInt("isnewversion", 0) == 0 ? "3.6" : "4.0"; //版本:3.6或者4.0
                data["OperType", true] = ShowEnumName.GetEnumName<WorkStatus>(para.GetInt("work_status", 0));
                data["OperName", true] = para.GetString("handle_username", "");
                return data;
            }
            // No matching row returns null rather than an empty object, which Insert treats as
            // nothing to send.
            return null;
        }


        public HashObject Insert(HashObject param)
        {
            bool isTrue = false;
            string message = "插入失败！";
            HashObject ret = new HashObject();
            try
            {
                // Only workid is read from the caller's object; everything else is replaced by the
                // database record.
                param = GetParameters(param.GetLong("workid", 0));
                // When the record is not found, no request is made and the result carries the
                // failure message with isSuccess false.
                if (param != null && param.Count > 0)
                {
                    #region Http方式
                    HashObject parameters = param;
                    string url = Tools.LoadInnerCfg("zentao_interface_url");
                    WebClient wc = new WebClient { Encoding = Encoding.UTF8 };
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    string response = wc.UploadString(url, "POST", parameters.ToJsonString());
                    ret = response.ToDictionary();
                    // A missing or unparsable IsSuccess leaves isTrue false, so work_num is not
                    // updated.
                    bool.TryParse(ret.GetString("IsSuccess", ""), out isTrue);
                    #endregion
                    if (isTrue)
                    {
                        message = "插入成功！";
                        SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_company_work");
                        HashObject paras = new HashObject();
                        paras.With("work_num", ret.GetLong("Zid",0));
                        HashObject where = new HashObject();
                        where.With("workid", param.GetLong("workid", 0));
                        dal.UpdateByWhere(paras, where);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookup, the HTTP call, parsing or the update lands here; ret
                // keeps whatever the response had already filled in.
                isTrue = false;
                message = "调用禅道接口错误：" + ex.Message;
                log4net.ILog log = log4net.LogManager.GetLogger("ERP接口调用错误");
                log.Error(ex.StackTrace);

            }
            ret["message", true] = message;
            ret["isSuccess", true] = isTrue;
            return ret;
        }
    }
}
