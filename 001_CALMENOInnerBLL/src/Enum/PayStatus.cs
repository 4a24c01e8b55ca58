/*
 * Payment state: 0 unpaid, 1 failed, 2 paid, 9 cancelled. Codes 3 to 8 are unused.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PayStatus
    {
        [Description("待付款")]
        UnPay = 0,
        [Description("支付失败")]
        Failed = 1,
        [Description("已付款")]
        Successed = 2,
        [Description("已取消")]
        Cancel = 9
    }
}
