/*
 * Notice audience with implicit values: 0 everyone, 1 branch companies, 2 agents.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum NoticeVisibleType
    {
        [Description("全部可见")]
        All,
        [Description("分公司可见")]
        Filiale,
        [Description("代理商可见")]
        Agent
    }
}
