/*
 * Credits a purchased quantity through User.ModifyYuntongxunBalance: productflag 1 adds scale to
 * the SMS balance and 2 adds it to the voice balance. Other flags change nothing, but the method
 * still returns true.
 */
using CALMENO.Public;
using CALMENO.Framework;
using CALMENO.InnerBLL.BLL.Product.Interface;

namespace CALMENO.InnerBLL.BLL.Product.CallBack
{
    public class YuntongxunCharge : ICallBackManager
    {
        public bool ExcuteCallBack(HashObject data)
        {
            int companyid = data.GetInt("companyid");
            int productflag = data.GetInt("productflag");
            int scale = data.GetInt("scale");

            //短息
            if (productflag == 1)
            {
                User.ModifyYuntongxunBalance(User.BalanceType.Sms, scale, 0, companyid);
            }
            //语音通知
            else if (productflag == 2)
            {
                User.ModifyYuntongxunBalance(User.BalanceType.Voice, 0, scale, companyid);
            }

            return true;
        }
    }
}
