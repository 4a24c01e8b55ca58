/*
 * One value-add deal type, balance, that shares DealType.Balance's number.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System.ComponentModel;

    public enum ValueAddDealType
    {
        [Description("余额")]
        AddOrMinus = DealType.Balance
    }
}
