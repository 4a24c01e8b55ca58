/*
 * Contract with one method that runs a callback for a HashObject and returns a bool.
 */
namespace CALMENO.InnerBLL.BLL.Product.Interface
{
    using CALMENO.InnerBLL.BLL.Customer;
    using CALMENO.Public;
    using log4net;
    using System.Runtime.CompilerServices;

    public interface ICallBackManager
    {
        bool ExcuteCallBack(HashObject data);
    }
}
