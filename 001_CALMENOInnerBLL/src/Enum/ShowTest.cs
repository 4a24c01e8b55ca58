/*
 * Test-data filter: 0 excludes tests, 1 shows tests only, 2 shows everything.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ShowTest
    {
        [Description("非测试")]
        NotTest = 0,
        [Description("仅测试")]
        OnlyTest = 1,
        [Description("全部")]
        All = 2
    }
}
