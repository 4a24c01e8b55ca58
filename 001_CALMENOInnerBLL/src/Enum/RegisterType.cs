/*
 * Registration source channel coded 0 to 9, with Unknow at 0 as the default.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum RegisterType
    {
        [Description("未知")]
        Unknow = 0,
        [Description("官网")]
        WebPc = 1,
        [Description("官网.手机")]
        WebMobile = 2,
        [Description("微信")]
        Weixin = 3,
        [Description("Android")]
        Android = 4,
        [Description("IOS")]
        IOS = 5,
        /// <summary>
        /// Other (6) is labelled third-party platform, and Agent (7) is labelled
        /// customer-management system, so the name and the label differ.
        /// </summary>
        [Description("第三方平台")]
        Other = 6,
        [Description("客户管理系统")]
        Agent = 7,
        [Description("ERP")]
        ERP = 8,
        [Description("公司客户")]
        Company = 9
    }
}
