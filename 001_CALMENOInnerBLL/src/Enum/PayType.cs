/*
 * Payment channel: 1 account balance, 2 online, 3 offline. 0 is not a member.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PayType
    {
        [Description("账户余额支付")]
        AccountBalance = 1,
        [Description("在线支付")]
        OnlinePay = 2,
        [Description("线下支付")]
        UnderLinePay = 3
    }
}
