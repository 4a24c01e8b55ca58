/*
 * Sort direction: -1 default, 0 ascending, 1 descending. Note that default(Sort) is ASC, not
 * Default.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;

    public enum Sort
    {
        [Description("默认")]
        Default = -1,
        [Description("降序")]
        DESC = 1,
        [Description("升序")]
        ASC = 0
    }
}
