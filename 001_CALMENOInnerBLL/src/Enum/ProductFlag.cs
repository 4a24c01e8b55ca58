/*
 * Two product flags, B2B and B2C basic editions, that take BaseServiceFlag values.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System.ComponentModel;

    public enum ProductFlag
    {
        [Description("B2B基础版")]
        Googo2012 = BaseServiceFlag.B2B_Base,
        [Description("B2C基础版")]
        Googo2013 = BaseServiceFlag.B2C_Base
    }
}
