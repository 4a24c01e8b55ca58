/*
 * Work-log entry kind: 0 default, 1 service reply, 2 super-admin remark, 3 reminder task.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum WorkLogType
    {
        [Description("默认")]
        Default = 0,
        [Description("客服回复")]
        ServiceReply = 1,
        [Description("超管回复")]
        SupperAdminRemark = 2,
        [Description("提醒任务")]
        RemindTarget = 3
    }
}
