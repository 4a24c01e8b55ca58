/*
 * Support ticket state: 0 pending, 1 unfinished, 2 finished, 3 returned to after-sales.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum SupportStatus
    {
        [Description("待处理")]
        UnDeal = 0,
        [Description("未完成")]
        UnFinish = 1,
        [Description("已完成")]
        Finished = 2,
        [Description("返回售后")]
        BackToService = 3
    }
}
