/*
 * Prospect grades reuse parent codes A 10, B 20, D 40 and X 70; no member has 30.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;

    public enum PotentialLevel
    {
        [Description("A")]
        A = 10,
        [Description("B")]
        B = 20,
        [Description("D")]
        D = 40,
        [Description("X")]
        X = 70
    }
}
