/*
 * Shipping state: 0 shipping not needed, 1 not shipped, 2 shipped.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum SendFlag
    {
        [Description("无需发货")]
        UnNeed = 0,
        [Description("未发货")]
        UnSend = 1,
        [Description("已发货")]
        Sended = 2
    }
}
