/*
 * Three ERP editions (single-user, professional and flagship), each numerically equal to its ERP
 * value in BaseServiceFlag.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System.ComponentModel;

    public enum ProductVersionType
    {
        [Description("单机版")]
        Single = BaseServiceFlag.ERP_Sigle,
        [Description("专业版")]
        Profession = BaseServiceFlag.ERP_Prof,
        [Description("旗舰版")]
        Ultimate = BaseServiceFlag.ERP_Ult
    }
}
