/*
 * Cause of customer loss: 0 training, 1 service, 2 product.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum WastageType
    {
        [Description("培训问题")]
        ForUse = 0,
        [Description("服务问题")]
        ForService = 1,
        [Description("产品问题")]
        ForProduct = 2
    }
}
