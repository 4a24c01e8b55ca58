/*
 * Order states: codes 1 to 5 cover payment and audit, codes 6 to 8 are unused, and cancelled,
 * finished and auto-cancelled take 9, 10 and 11.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum OrderStatus
    {
        [Description("待付款")]
        UnPay = 1,
        [Description("支付待确认")]
        UnSure = 2,
        [Description("待审核")]
        UnAduit = 3,
        [Description("折扣待审")]
        UnDiscountAduit = 4,
        [Description("折扣不通过")]
        CancelDiscountAduit = 5,
        [Description("已取消")]
        Canceled = 9,
        [Description("已完成")]
        Finished = 10,
        [Description("自动取消")]
        AutoCanceled = 11,
        /// <summary>
        /// Placed aliases UnPay, so a newly placed order and an unpaid one share code 1.
        /// </summary>
        [Description("待付款")]
        Placed = UnPay
    }
}
