/*
 * Staff categories with implicit values 0 to 5, from Saler to ProductTest. Other is set to 99, so
 * values 6 to 98 are undefined.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ServicerType
    {
        [Description("售前")]
        Saler,
        [Description("售后")]
        Servicer,
        [Description("技术支持")]
        Support,
        [Description("渠道")]
        Channel,
        [Description("KA")]
        Ka,
        [Description("产品测试")]
        ProductTest,
        [Description("其他")]
        Other = 99
    }
}
