/*
 * Customer grades whose tens digit matches a CustomerLevelParent group: A1 to A3 are 11 to 13
 * under A=10, B1 to B4 are 21 to 24 under B=20, C1 to C6 are 31 to 36 under C=30, and D0 and D1
 * are 40 and 41 under D=40.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum CustomerLevel
    {
        [Description("A1（待回款）")]
        A1 = 11,
        [Description("A2（高意向）")]
        A2 = 12,
        [Description("A3（产品适合）")]
        A3 = 13,
        [Description("B1（需求不明）")]
        B1 = 21,
        [Description("B2（难沟通）")]
        B2 = 22,
        [Description("B3（等）")]
        B3 = 23,
        [Description("B4（沟通无效）")]
        B4 = 24,
        [Description("C1（已买竞品）")]
        C1 = 31,
        [Description("C2（价格太贵）")]
        C2 = 32,
        [Description("C3（功能不满足）")]
        C3 = 33,
        [Description("C4（行业不满足）")]
        C4 = 34,
        [Description("C5（无需求）")]
        C5 = 35,
        [Description("C6（无需求）")]
        C6 = 36,
        [Description("D0（免费版）")]
        D0 = 40,
        [Description("D1（无效客户）")]
        D1 = 41,
        /// <summary>
        /// N0 and N1 use 0 and 1, outside every parent group, and N0 is the enum's default value.
        /// </summary>
        [Description("N0（新客户）")]
        N0 = 0,
        [Description("N1（登录转）")]
        N1 = 1,
        [Description("Q（代理商）")]
        Q = 50,
        [Description("Z（正式客户）")]
        Z = 60
    }
}
