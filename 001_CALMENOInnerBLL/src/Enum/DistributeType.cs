/*
 * Assignment kinds with implicit values 0 to 2; ToRegist aliases ServicerNewCustomer, so both
 * names mean 2.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum DistributeType
    {
        [Description("售前")]
        Saler,
        [Description("售后")]
        Servicer,
        [Description("售后分配新客户")]
        ServicerNewCustomer,
        [Description("售后分配新客户")]
        ToRegist = ServicerNewCustomer
    }
}
