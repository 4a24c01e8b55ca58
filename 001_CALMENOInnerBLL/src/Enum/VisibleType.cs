/*
 * Visibility scope: ALL is 0, LK 1, Agent 2, and Customer is set explicitly to 4, leaving 3
 * unnamed.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum VisibleType
    {
        [Description("全部信息可见")]
        ALL,
        [Description("蓝岳可见")]
        LK,
        [Description("代理商可见")]
        Agent,
        [Description("客户可见")]
        Customer = 4,
        /// <summary>
        /// ForDetail and SELFBUY alias ALL (0) and Customer (4) and reuse their labels.
        /// </summary>
        [Description("全部信息可见")]
        ForDetail = ALL,
        [Description("客户可见")]
        SELFBUY = Customer
    }
}
