/*
 * Role category with implicit values: 0 presales, 1 after-sales, 2 key-account presales.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PercentType
    {
        [Description("售前")]
        Saler,
        [Description("售后")]
        Servicer,
        [Description("大客户售前")]
        KaSaler
    }
}
