/*
 * Trial or paying customer, coded 1 and 2; Payed is an alias of Pay.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum CustomerType
    {
        [Description("试用客户")]
        Try = 1,
        [Description("付费客户")]
        Pay = 2,
        [Description("付费客户")]
        Payed = Pay
    }
}
