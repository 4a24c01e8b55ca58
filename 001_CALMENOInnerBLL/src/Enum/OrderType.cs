/*
 * Order kinds coded 1 to 6, for the base product, a service, or both.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum OrderType
    {
        [Description("基础产品购买")]
        BuyBase = 1,
        [Description("基础产品续费")]
        BaseRenew = 2,
        [Description("基础产品升级")]
        Upgrade = 3,
        [Description("增值服务购买")]
        BuyService = 4,
        [Description("基础产品补录")]
        BaseAdditional = 5,
        [Description("基础/增值服务购买")]
        BuyBaseAndService = 6,
        /// <summary>
        /// NEWBUY and SOFTADDSERVICE alias BuyBase (1) and BuyService (4) and reuse their labels.
        /// </summary>
        [Description("基础产品新购")]
        NEWBUY = BuyBase,
        [Description("增值服务购买")]
        SOFTADDSERVICE = BuyService
    }
}
