/*
 * Audit states with implicit values: Auditing is 0, Pass 1, NoPass 2, NoAudit 3 and Cancel 4.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum AuditStatus
    {
        [Description("待审核")]
        Auditing,
        [Description("审核通过")]
        Pass,
        [Description("审核不通过")]
        NoPass,
        [Description("无需审核")]
        NoAudit,
        [Description("已取消")]
        Cancel
    }
}
