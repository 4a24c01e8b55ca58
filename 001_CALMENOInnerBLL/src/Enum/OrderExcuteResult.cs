/*
 * Order execution result: 0 normal, 1 abnormal. Exception is an alias name for 1.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum OrderExcuteResult
    {
        [Description("正常")]
        Normal = 0,
        [Description("异常")]
        Anomaly = 1,
        [Description("异常")]
        Exception = Anomaly
    }
}
