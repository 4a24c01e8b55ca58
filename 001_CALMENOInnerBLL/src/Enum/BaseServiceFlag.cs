/*
 * Edition codes grouped by product line in tens: ERP editions use 0 to 3, B2B editions 10 to 12,
 * and B2C editions 20 to 23.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum BaseServiceFlag
    {
        [Description("免费版")]
        ERP_Base = 0,
        [Description("精简版")]
        ERP_Sigle = 1,
        [Description("标准版")]
        ERP_Prof = 2,
        [Description("增强版")]
        ERP_Ult = 3,
        /// <summary>
        /// Labels repeat across product lines, with "standard" used three times, so only the
        /// numeric value identifies the edition.
        /// </summary>
        [Description("基础版")]
        B2B_Base = 10,
        [Description("标准版")]
        B2B_Prof = 11,
        [Description("高级版")]
        B2B_Senior = 12,
        [Description("基础版")]
        B2C_Base = 20,
        [Description("标准版")]
        B2C_Prof = 21,
        [Description("高级版")]
        B2C_Senior = 22,
        [Description("旗舰版")]
        B2C_Ult = 23
    }
}
