/*
 * Handling mode with implicit values: 0 no handling, 1 balance, 2 shipment, 3 validity period.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;

    public enum DealType
    {
        [Description("不处理")]
        UnDeal,
        [Description("余额")]
        Balance,
        [Description("发货")]
        Send,
        [Description("有效期")]
        Time
    }
}
