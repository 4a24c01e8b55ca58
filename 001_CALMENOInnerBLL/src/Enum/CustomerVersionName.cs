/*
 * Maps implicit values 0 and 1 to the old and new version labels given in Description.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum CustomerVersionName
    {
        [Description("V3.6")]
        OldVersion,
        [Description("V4.0")]
        NewVersion
    }
}
