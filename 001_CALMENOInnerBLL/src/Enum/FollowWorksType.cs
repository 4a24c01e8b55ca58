/*
 * Follow-up task kind: 1 for the first call, 2 for a payment reminder call.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum FollowWorksType
    {
        [Description("首通电话")]
        FirstCall = 1,
        [Description("催款电话")]
        ForPay = 2
    }
}
