/*
 * Agent grades: Q0 to Q2 take 50 to 52, signed Z takes 60 and invalid X takes 70, matching
 * CustomerLevel's Q=50 and Z=60.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum AgentLevel
    {
        [Description("Q0(新代理)")]
        Q0 = 50,
        [Description("Q1(高度意向)")]
        Q1 = 51,
        [Description("Q2(一般意向)")]
        Q2 = 52,
        [Description("Z(签约代理)")]
        Z = 60,
        [Description("X(无效代理)")]
        X = 70
    }
}
