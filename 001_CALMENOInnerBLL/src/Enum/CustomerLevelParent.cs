/*
 * Parent customer groups coded in steps of ten, from 10 to 50; each CustomerLevel member falls
 * within one group's tens.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum CustomerLevelParent
    {
        [Description("A（可能购买）")]
        A = 10,
        [Description("B（不确定）")]
        B = 20,
        [Description("C（不可能购买）")]
        C = 30,
        [Description("D（免费.无效）")]
        D = 40,
        [Description("Q（代理意向）")]
        Q = 50
    }
}
