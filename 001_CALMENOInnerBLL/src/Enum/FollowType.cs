/*
 * Follow-up reasons in code ranges by prefix: the SQ members use 1, 11 and 12, the SH members use
 * 20 to 30, and QD_Normal uses 31.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum FollowType
    {
        [Description("新客户首次跟进")]
        SQ_First_Time = 1,
        /// <summary>
        /// SQ_Normal (11) and SH_Normal (27) carry the same daily follow-up label, so only the
        /// numeric value tells them apart.
        /// </summary>
        [Description("日常跟进")]
        SQ_Normal = 11,
        [Description("无需求客户登录")]
        SQ_Noneed_Login = 12,
        [Description("新客户")]
        SH_First_Time = 20,
        [Description("售前划转")]
        SH_From_SQ = 21,
        [Description("付费客户首次跟进")]
        SH_Formal_First_Time = 22,
        [Description("流失挽回")]
        SH_Lost_Retrieve = 23,
        [Description("经理挽回")]
        SH_Director_Retrieve = 24,
        [Description("标记流失客户登录")]
        SH_Retrieve_Login = 25,
        [Description("正式客户登录过期")]
        SH_Pay_Login_Expire = 26,
        [Description("日常跟进")]
        SH_Normal = 27,
        [Description("10天未上手")]
        SH_Unused = 28,
        [Description("预约跟进")]
        SH_Bespoke = 29,
        [Description("未接通")]
        SH_Not_Answer = 30,
        [Description("【渠道】日常跟进")]
        QD_Normal = 31
    }
}
