/*
 * Service kind with implicit values: 0 base, 1 value-added. SOFTSERVICE aliases BaseService (0).
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ServiceType
    {
        [Description("基础服务")]
        BaseService,
        [Description("增值服务")]
        ValueAddService,
        [Description("基础服务")]
        SOFTSERVICE = BaseService
    }
}
