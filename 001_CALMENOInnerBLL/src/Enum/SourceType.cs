/*
 * Lead source with implicit values: 0 marketing, 1 offline promotion, 2 undetermined.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum SourceType
    {
        [Description("市场推广")]
        Online,
        [Description("线下推广")]
        Offline,
        [Description("无法界定")]
        Unknow
    }
}
