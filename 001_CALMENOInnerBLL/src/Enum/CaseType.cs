/*
 * Case classification with explicit codes: 0 ordinary, 1 recommended, 2 typical. 0 is also the
 * default.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum CaseType
    {
        [Description("普通")]
        Popular = 0,
        [Description("推荐")]
        Recommend = 1,
        [Description("典型")]
        Typecial = 2
    }
}
