/*
 * Handling states for requirements and bugs, each with a label and a Sort position.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum WorkStatus
    {
        [Description("待处理"), Sort(0)]
        UnDeal = 0,
        [Description("立即处理"), Sort(1)]
        DealNow = 1,
        [Description("近期处理"), Sort(2)]
        WillDeal = 2,
        [Description("后续版本"), Sort(3)]
        DealNext = 3,
        /// <summary>
        /// Codes and Sort differ: DealLater is 8 with Sort 4, NeedModify is 6 with Sort 5, NoDeal
        /// is 4 with Sort 7, and Published is 5 with Sort 8.
        /// </summary>
        [Description("后期处理"), Sort(4)]
        DealLater = 8,
        [Description("返回修改"), Sort(5)]
        NeedModify = 6,
        [Description("提醒"), Sort(6)]
        RemindService = 7,
        [Description("不处理"), Sort(7)]
        NoDeal = 4,
        [Description("处理完成"), Sort(8)]
        Published = 5
    }
}
