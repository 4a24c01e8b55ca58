/*
 * Customer activity categories with fixed codes 1, 2, 9 and 10, so values 3 through 8 are unnamed.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ActiveType
    {
        [Description("活跃客户")]
        F1 = 1,
        [Description("即将流失")]
        F2 = 2,
        [Description("流失客户")]
        F9 = 9,
        [Description("标记流失")]
        F10 = 10
    }
}
