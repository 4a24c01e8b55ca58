/*
 * Visibility scopes with implicit values from 0 All to 5 UnVisible. LKAndAgent (4) is its own
 * value and is not a combination of LK (1) and Agent (3) as bit flags.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum PowerVisibleType
    {
        [Description("所有可见")]
        All,
        [Description("蓝岳可见")]
        LK,
        [Description("分公司可见")]
        Filiale,
        [Description("代理商可见")]
        Agent,
        [Description("蓝岳和代理商可见")]
        LKAndAgent,
        [Description("不可见")]
        UnVisible
    }
}
