/*
 * Handles requests keyed by mobile number. CheckMobile rejects a number already tied to a company
 * or to an earlier request, and SaveKaInfo stores a new request through the add_ka procedure. Both
 * share one static data-access object on ccglobal.public_sql.
 */
using System;
using System.Text;
using CALMENO.Public;
using CALMENO.DataAccess.Extend;

namespace CALMENO.InnerBLL.BLL.Customer
{
    /// <summary>
    /// 意向客户业务
    /// </summary>
    public class PotentialManager
    {
        static SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "public_sql");

        public static void CheckMobile(string mobile)
        {
            HashObject data = dal.GetData(HashObject.CreateWith("cellphone", mobile), "is_company_exist", SqlType.StoredProcedure);
            // The company check runs first, so a number matching both checks gets the
            // already-registered message; a number matching neither returns normally.
            if (data.GetInt("counts", 0) > 0)
            {
                throw new CCException("您已经注册过Fabrikam产品，如需定制方案请联系您的专属客服！", null, "error", null);
            }
            data = dal.GetData(HashObject.CreateWith("cellphone", mobile), "is_ka_exist", SqlType.StoredProcedure);
            if (data.GetInt("counts", 0) > 0)
            {
                throw new CCException("您已经申请过方案定制，请直接联系您的专属客服！", null, "error", null);
            }
        }

        public static bool SaveKaInfo(HashObject data)
        {
            HashObject param = new HashObject();
            // The first four fields are trimmed; the tracking fields below are stored as given.
            param.Add("cellphone", data.GetString("cellphone", "", 0, 0, "...").Trim());
            param.Add("contactor", data.GetString("contactor", "", 0, 0, "...").Trim());
            param.Add("companyname", data.GetString("companyname", "", 0, 0, "...").Trim());
            param.Add("requirement", data.GetString("requirement", "", 0, 0, "...").Trim());
            param.Add("clientip", data.GetString("clientip", "", 0, 0, "..."));
            param.Add("fromhost", data.GetString("fromhost", "", 0, 0, "..."));
            param.Add("fromhostkeywords", data.GetString("fromhostkeywords", "", 0, 0, "..."));
            param.Add("fromhostsearchwords", data.GetString("fromhostsearchwords", "", 0, 0, "..."));
            param.Add("fromurl", data.GetString("fromurl", "", 0, 0, "..."));
            param.Add("sourceflag", data.GetString("sourceflag", "", 0, 0, "..."));
            param.Add("is_ka", 1);// 1则为客户，2则为公海，3则为意向客户   对应的领取状态为:0则为不能领取,1则为可领取,2则为已领取
            // The first follow-up is scheduled for the moment of saving.
            param.Add("nextfollowtime", DateTime.Now);
            param.Add("potentiallevel", 10);// 10为A,20为B,30为C,40为D,50为E
            param.Add("agentid", 0);
            param.Add("addtime", DateTime.Now);
            // Country, province and city come from an address lookup on the same clientip value
            // passed in.
            HashObject obj = Tools.GetAddressByIp(data.GetString("clientip", "", 0, 0, "..."));
            param.Add("country", obj.GetString("country", "", 0, 0, "..."));
            param.Add("province", obj.GetString("province", "", 0, 0, "..."));
            param.Add("city", obj.GetString("city", "", 0, 0, "..."));
            int rows = dal.ExecuteNonQuery(param, "add_ka", SqlType.StoredProcedure);

            // Returns true only when the procedure reports at least one affected row.
            if (rows <= 0)
            {
                return false;
            }
            return true;

        }
    }
}
