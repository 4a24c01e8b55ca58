/*
 * Agent contract kind: 1 trial agent, 2 signed agent.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum SignType
    {
        [Description("试用代理")]
        Try = 1,
        [Description("签约代理")]
        Pay = 2
    }
}
