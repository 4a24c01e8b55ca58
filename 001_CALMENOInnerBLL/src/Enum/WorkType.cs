/*
 * Work item kind with implicit values: 0 requirement, 1 bug.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum WorkType
    {
        [Description("需求")]
        Work,
        [Description("BUG")]
        BUG
    }
}
