/*
 * Follow-up timeliness flag: 1 overdue, 2 on time.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum FollowMoreTime
    {
        [Description("超期")]
        MoreTime = 1,
        [Description("正常")]
        Normal = 2
    }
}
