/*
 * Editions with implicit values 0 to 6 for Base through Linkage, followed by alias names that
 * reuse those values.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum LkVersion
    {
        [Description("进销存免费版")]
        Base,
        [Description("进销存精简版")]
        Simplify,
        [Description("进销存标准版")]
        Standard,
        [Description("进销存增强版")]
        Strengthen,
        [Description("一体化标准版")]
        Integration_Standard,
        [Description("一体化增强版")]
        Integration_Strengthen,
        [Description("经销加盟版")]
        Linkage,
        /// <summary>
        /// These four aliases map to Simplify (1), Standard (2), Strengthen (3) and Linkage (6) and
        /// copy their labels, so parsing an alias gives the base value.
        /// </summary>
        [Description("进销存精简版")]
        lk800Lite_Service_Lkservice_No_Installment = Simplify,
        [Description("进销存标准版")]
        lk800 = Standard,
        [Description("进销存增强版")]
        lk800L = Strengthen,
        [Description("经销加盟版")]
        Franchiser = Linkage
    }
}
