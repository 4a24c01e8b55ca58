/*
 * Boolean choice coded No 1, Yes 2. Unlike YesOrNo, 0 is undefined here.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum NoOrYes
    {
        [Description("否")]
        No = 1,
        [Description("是")]
        Yes = 2
    }
}
