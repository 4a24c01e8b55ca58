/*
 * URL category with implicit values: 0 internal, 1 external, 2 for fetching information.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum UrlType
    {
        [Description("内部地址")]
        InnerUrl,
        [Description("外部地址")]
        OutUrl,
        [Description("获取信息地址")]
        LoadUrl
    }
}
