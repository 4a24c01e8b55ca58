/*
 * Boolean choice coded No 0, Yes 1, whereas NoOrYes uses 1 and 2.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum YesOrNo
    {
        [Description("否")]
        No = 0,
        [Description("是")]
        Yes = 1
    }
}
