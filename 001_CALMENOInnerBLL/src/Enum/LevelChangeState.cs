/*
 * Direction of a level change: 1 down, 2 unchanged, 3 up, 4 CD.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum LevelChangeState
    {
        [Description("降级")]
        LevelDown = 1,
        [Description("未变动")]
        NoChange = 2,
        [Description("升级")]
        LevelUp = 3,
        [Description("CD")]
        CD = 4
    }
}
