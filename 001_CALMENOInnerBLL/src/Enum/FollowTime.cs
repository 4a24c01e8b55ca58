/*
 * Relative follow-up day: 1 today, 2 tomorrow, 3 the day after. 0 is undefined.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum FollowTime
    {
        [Description("今天")]
        Today = 1,
        [Description("明天")]
        Tomorrow = 2,
        [Description("后天")]
        DayAfterTomorrow = 3
    }
}
