/*
 * Execution outcome: 0 not run, 1 succeeded, 2 failed.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum BackFlag
    {
        [Description("未执行")]
        UnDeal,
        [Description("执行成功")]
        Successed,
        [Description("执行失败")]
        Failed,
        /// <summary>
        /// Success and Error alias 1 and 2, so either name parses to the same stored value.
        /// </summary>
        [Description("执行成功")]
        Success = Successed,
        [Description("执行失败")]
        Error = Failed
    }
}
