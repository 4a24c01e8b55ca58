/*
 * Reasons for a reminder on a requirement or bug, coded 1 to 10.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum RemindReason
    {
        [Description("提交新需求")]
        AddRequirement = 1,
        [Description("提交新BUG")]
        AddBug = 2,
        [Description("处理后提醒")]
        AfterDeal = 3,
        [Description("调整需求类型")]
        ChangeWorkType = 4,
        [Description("变更版本")]
        ChangeVersion = 5,
        [Description("变更上线时间")]
        ChangeOnlineTime = 6,
        /// <summary>
        /// Codes 7 to 10 follow the release steps: progress check before release, release,
        /// confirmation that the issue is solved, and return for rework.
        /// </summary>
        [Description("上线前进度确认")]
        BeforePublishSure = 7,
        [Description("上线")]
        Publish = 8,
        [Description("确认是否解决")]
        IsSolve = 9,
        [Description("返回修改")]
        BackForUpdate = 10
    }
}
