/*
 * Outcome of a follow-up call: 0 normal, 1 busy, 2 no answer, 3 service suspended, 4 number not in
 * service.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum FollowResult
    {
        [Description("正常")]
        Normal = 0,
        [Description("通话中")]
        InCall = 1,
        [Description("无人接听")]
        NoUnswer = 2,
        [Description("停机")]
        Stop = 3,
        [Description("空号")]
        DeadNumber = 4
    }
}
