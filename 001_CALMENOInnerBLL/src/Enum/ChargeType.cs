/*
 * Payment stage of a charge: 1 for signing, 2 for the remaining balance.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ChargeType
    {
        [Description("签约")]
        Sign = 1,
        [Description("尾款")]
        RestPayment = 2
    }
}
