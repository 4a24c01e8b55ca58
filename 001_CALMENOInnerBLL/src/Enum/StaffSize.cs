/*
 * Company headcount bands coded 1 to 6, from 1 to 5 staff up to more than 500. 0 is undefined.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum StaffSize
    {
        [Description("1~5名")]
        SizeA = 1,
        [Description("6~10名")]
        SizeB = 2,
        [Description("11~50名")]
        SizeC = 3,
        [Description("51~100名")]
        SizeD = 4,
        [Description("101~500名")]
        SizeE = 5,
        [Description(">500名")]
        SizeF = 6
    }
}
