/*
 * Business modes coded 1 to 4: retail, wholesale, both, and production. 0 is the enum's default
 * value but is not a named member.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum Business
    {
        [Description("零售")]
        Retail = 1,
        [Description("批发")]
        Wholesale = 2,
        [Description("批零兼做")]
        WholesaleAndRetail = 3,
        [Description("生产")]
        Produce = 4
    }
}
