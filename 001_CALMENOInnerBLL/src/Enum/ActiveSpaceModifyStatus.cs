/*
 * States of a modification request, with implicit values, so Scope_Modify is 0, UnAduit 1, Passed
 * 2, No_Passed 3 and Canceled 4.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ActiveSpaceModifyStatus
    {
        [Description("权限范围内修改")]
        Scope_Modify,
        [Description("待审核")]
        UnAduit,
        [Description("审核通过")]
        Passed,
        [Description("审核不通过")]
        No_Passed,
        [Description("自动取消")]
        Canceled
    }
}
