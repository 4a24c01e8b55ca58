/*
 * Account movement kinds coded 1 to 5: top-up, consumption, rebate, withdrawal and commission.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PaymentType
    {
        [Description("充值")]
        Recharge = 1,
        [Description("消费")]
        Consume = 2,
        [Description("返点")]
        Rebate = 3,
        [Description("提现")]
        WithdrawCash = 4,
        [Description("提成")]
        Percentage = 5
    }
}
