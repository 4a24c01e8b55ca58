/*
 * Business-module codes, each with a label and a Sort position. The codes run 1 to 13, plus 99 for
 * other, and are declared out of numeric order.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum ManageBusiness
    {
        /// <summary>
        /// Sort and code order differ: KCGL is code 2 with Sort 1, YDBG is code 1 with Sort 7, and
        /// HYGL is code 8 with Sort 5.
        /// </summary>
        [Description("库存"), Sort(1)]
        KCGL = 2,
        [Description("销售"), Sort(2)]
        XSGL = 3,
        [Description("采购"), Sort(3)]
        CGGL = 4,
        [Description("财务"), Sort(4)]
        CWGL = 5,
        [Description("会员"), Sort(5)]
        HYGL = 8,
        [Description("往来账"), Sort(6)]
        WLDZ = 6,
        [Description("全流程移动支持"), Sort(7)]
        YDBG = 1,
        [Description("外勤人员监管"), Sort(8)]
        XSWQ = 7,
        [Description("多门店、多仓库、异地多点协同管理"), Sort(9)]
        DMD = 9,
        [Description("零售商城"), Sort(10)]
        LSSC = 10,
        [Description("订货商城[经销商订货]"), Sort(11)]
        PFSC = 11,
        [Description("下级库存统计"), Sort(12)]
        JXSKCGL = 12,
        [Description("终端销量查询"), Sort(13)]
        JXSXSGL = 13,
        [Description("其他"), Sort(14)]
        QT = 99,
        /// <summary>
        /// A second set of names aliases the uppercase members with the same labels but no Sort
        /// attribute. Sc maps to PFSC (11), while Sc2c maps to LSSC (10), and converting a shared
        /// value back to a name may give either name.
        /// </summary>
        [Description("库存")]
        Kc = KCGL,
        [Description("销售")]
        Xs = XSGL,
        [Description("采购")]
        Cg = CGGL,
        [Description("财务")]
        Cw = CWGL,
        [Description("会员")]
        Hy = HYGL,
        [Description("往来账")]
        Wlz = WLDZ,
        [Description("全流程移动支持")]
        Ydbg = YDBG,
        [Description("外勤人员监管")]
        Xswq = XSWQ,
        [Description("多门店、多仓库、异地多点协同管理")]
        Dmd = DMD,
        [Description("订货商城[经销商订货]")]
        Sc = PFSC,
        [Description("零售商城")]
        Sc2c = LSSC,
        [Description("下级库存统计")]
        JxsKc = JXSKCGL,
        [Description("终端销量查询")]
        JxsXs = JXSXSGL
    }
}
