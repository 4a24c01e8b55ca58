/*
 * Recommended mall model: 1 no need, then B2C 2, B2B 3 and B2B2C 4.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum RecommendMall
    {
        [Description("无需求")]
        NoDemand = 1,
        [Description("B2C")]
        B2C = 2,
        [Description("B2B")]
        B2B = 3,
        [Description("B2B2C")]
        B2B2C = 4
    }
}
