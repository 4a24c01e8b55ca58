namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// NotRenew is 1 and Renew is 2; 0 is undefined.
    /// </summary>
    public enum Renew
    {
        [Description("不续费")]
        NotRenew = 1,
        [Description("续费")]
        Renew = 2
    }
}
