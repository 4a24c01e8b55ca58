/*
 * Permission scopes with labels and Sort positions. Members are listed in Sort order 0 to 15,
 * while their codes jump around within 0 to 15.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;

    public enum PowerType
    {
        [Description("所有"), Sort(0)]
        AllPower = 0,
        [Description("代理商"), Sort(1)]
        AgentSelf = 1,
        [Description("售前"), Sort(2)]
        Saler = 2,
        /// <summary>
        /// The supervisor and manager labels repeat across groups: GroupPower (5), ServiceGroup (4)
        /// and SupporterManager (15) all read supervisor, so only the code identifies the scope.
        /// </summary>
        [Description("主管"), Sort(3)]
        GroupPower = 5,
        [Description("经理"), Sort(4)]
        SalerManager = 6,
        [Description("售后"), Sort(5)]
        Service = 3,
        [Description("主管"), Sort(6)]
        ServiceGroup = 4,
        [Description("经理"), Sort(7)]
        ServiceManager = 7,
        [Description("技术支持"), Sort(8)]
        Supporter = 14,
        [Description("主管"), Sort(9)]
        SupporterManager = 15,
        [Description("渠道主管"), Sort(10)]
        AgentDirector = 10,
        [Description("经理"), Sort(11)]
        AgentManager = 8,
        [Description("KA售前"), Sort(12)]
        KaSlaer = 12,
        [Description("KA经理"), Sort(13)]
        KaManager = 11,
        [Description("推广员"), Sort(14)]
        Promoter = 9,
        [Description("自己"), Sort(15)]
        Self = 13
    }
}
