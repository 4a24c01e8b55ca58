/*
 * Reports a company's remaining balance: productflag 1 returns the SMS balance and 2 the voice
 * balance read through User, cast to int, while any other flag returns 0.
 */
using CALMENO.Public;
using CALMENO.Framework;
using CALMENO.InnerBLL.BLL.Product.Interface;

namespace CALMENO.InnerBLL.BLL.Product.CallBack
{
    public class YuntongxunBalance:IBalanceManager
    {
        public int LoadProductBalance(HashObject data)
        {
            int companyid = data.GetInt("companyid");
            int productflag = data.GetInt("productflag");

            //短息
            if (productflag == 1)
            {
                return (int)User.GetSmsBalance(companyid);
            }
            //语音通知
            else if (productflag == 2)
            {
                return (int)User.GetVoiceBalance(companyid);
            }

            return 0;
        }
    }
}
