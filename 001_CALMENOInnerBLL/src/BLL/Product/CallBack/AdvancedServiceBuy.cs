/*
 * Hands the purchase callback and balance lookup straight to two User methods, passing the
 * incoming data through unchanged and returning their results as they are.
 */
using CALMENO.Framework;
using CALMENO.InnerBLL.BLL.Product.Interface;
using CALMENO.Public;

namespace CALMENO.InnerBLL.BLL.Product.CallBack
{
    /// <summary>
    /// 【加盟商ERP版本购买回调】
    /// </summary>
    public class AdvancedServiceBuy : ICallBackManager, IBalanceManager
    {
        public bool ExcuteCallBack(HashObject data)
        {
            return User.ERPASBuy(data);
        }

        public int LoadProductBalance(HashObject data)
        {
            return User.ERPASBalance(data);
        }
    }
}
