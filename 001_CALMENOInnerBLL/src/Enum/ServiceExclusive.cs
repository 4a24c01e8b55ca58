/*
 * Service ownership: 0 default, 1 after-sales only, 2 key-account only, 3 agent support.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ServiceExclusive
    {
        [Description("默认")]
        Default = 0,
        [Description("售后专属")]
        ForService = 1,
        [Description("大客户专属")]
        ForKa = 2,
        [Description("代理商扶持")]
        ForAgent = 3
    }
}
