/*
 * Prospect kind: Potential is 0 and therefore the default, although KA (1) is listed first.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PotentialCustomerType
    {
        [Description("KA客户")]
        KA = 1,
        [Description("潜在客户")]
        Potential = 0
    }
}
