/*
 * Records which signed-use type a company is marked with, along with the support and user ids, a
 * remark and the current time, through the sing_use_info stored procedure on global_company.
 */
using CALMENO.DataAccess.Extend;
using CALMENO.InnerBLL.Enum;
using CALMENO.Public;
using System;

namespace CALMENO.InnerBLL.BLL.Customer
{
    public class PayCustomerManager
    {
        /// <summary>
        /// One data-access object per manager instance, bound to ccglobal.global_company.
        /// </summary>
        private SingleDALBaseMysql dal = new SingleDALBaseMysql("ccglobal", "global_company");
        /// <summary>
        /// 标记企业签约使用类型
        /// </summary>
        /// <param name="companyid">企业ID</param>
        /// <param name="is_use">使用类型</param>
        /// <returns></returns>
        public bool SignUseInfo(long companyid, NoOrYes is_use, long supportid, long userid, string remark)
        {
            HashObject data = new HashObject();
            data.Add("companyid", companyid);
            data.Add("use_type", (int)is_use);
            data.Add("supportid", supportid);
            data.Add("userid", userid);
            data.Add("remark", remark);
            data.Add("modifytime", DateTime.Now);
            int rows = dal.ExecuteNonQuery(data, "sing_use_info", SqlType.StoredProcedure);


            // Success means the procedure reported at least one affected row; a zero or negative
            // count returns false.
            if (rows <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
