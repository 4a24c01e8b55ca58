/*
 * Names one business type, the retail mall, with Business.Retail's number.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System.ComponentModel;

    public enum EsonBusiness
    {
        [Description("零售商城")]
        B2C_Shop = Business.Retail
    }
}
