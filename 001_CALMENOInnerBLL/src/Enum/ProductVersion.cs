/*
 * One product version, flagship with CRM and OA, equal to ProductVersionType.Ultimate.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System.ComponentModel;

    public enum ProductVersion
    {
        [Description("旗舰版（含CRM/OA）")]
        OAWUYE = ProductVersionType.Ultimate
    }
}
