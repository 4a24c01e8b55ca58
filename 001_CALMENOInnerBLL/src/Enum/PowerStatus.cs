/*
 * Permission entry kind with implicit values: 0 menu, 1 page, 2 permission point.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PowerStatus
    {
        [Description("菜单")]
        Menu,
        [Description("页面")]
        View,
        [Description("权限点")]
        Point
    }
}
