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
        B1 = 0x15,
        [Description("B2（难沟通）")]
        B2 = 0x16,
        [Description("B3（等）")]
        B3 = 0x17,
        [Description("B4（沟通无效）")]
        B4 = 0x18,
        [Description("C1（已买竞品）")]
        C1 = 0x1f,
        [Description("C2（价格太贵）")]
        C2 = 0x20,
        [Description("C3（功能不满足）")]
        C3 = 0x21,
        [Description("C4（行业不满足）")]
        C4 = 0x22,
        [Description("C5（无需求）")]
        C5 = 0x23,
        [Description("C6（无需求）")]
        C6 = 0x24,
        [Description("D0（免费版）")]
        D0 = 40,
        [Description("D1（无效客户）")]
        D1 = 0x29,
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
