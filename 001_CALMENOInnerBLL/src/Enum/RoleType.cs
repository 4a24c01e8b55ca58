/*
 * Role scope with implicit values: 0 general, 1 LK, 2 agent.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum RoleType
    {
        [Description("通用")]
        All,
        [Description("蓝岳")]
        LK,
        [Description("代理商")]
        Agent
    }
}
