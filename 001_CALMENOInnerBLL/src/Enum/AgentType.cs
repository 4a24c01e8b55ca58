/*
 * Agent tiers from headquarters down to county, with implicit values from 0 for Headquarters to 3
 * for CountyAgent.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum AgentType
    {
        [Description("直销总部")]
        Headquarters,
        [Description("省级代理")]
        ProvinceAgent,
        [Description("市级代理")]
        CityAgent,
        [Description("县级代理")]
        CountyAgent
    }
}
