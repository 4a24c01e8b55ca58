/*
 * ERP-side operation names, implicit from 0; each Description holds a call string, and that string
 * does not always match the member name.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ErpInterface
    {
        [Description("init_profile")]
        Init_Profile,
        [Description("init_profile_revert")]
        init_profile_revert,
        /// <summary>
        /// Here the Description, not the member name, carries the call string: change_version_judge
        /// maps to can_change_version.
        /// </summary>
        [Description("can_change_version")]
        change_version_judge,
        [Description("change_version_config")]
        change_version,
        [Description("change_version_config_revert")]
        change_version_revert,
        [Description("clear_cache")]
        clear_cache,
        [Description("getsysset_industry_properties")]
        get_sysset_industry_properties,
        [Description("get_salegoods_rank")]
        get_salegoods_rank,
        /// <summary>
        /// Alias of Init_Profile (0) with the same description, so converting 0 back to a name may
        /// give either one.
        /// </summary>
        [Description("init_profile")]
        grant_modify_auth_request = Init_Profile
    }
}
