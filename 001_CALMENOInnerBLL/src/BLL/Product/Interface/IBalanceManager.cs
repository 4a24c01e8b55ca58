/*
 * Contract for loading a product balance from a HashObject, returning an int.
 */
namespace CALMENO.InnerBLL.BLL.Product.Interface
{
    using CALMENO.Public;
    using System.Runtime.CompilerServices;

    public interface IBalanceManager
    {
        int LoadProductBalance(HashObject data);
    }
}
