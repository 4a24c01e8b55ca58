/*
 * Industry codes grouped by tens. Each code has a display label and a Sort position.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum Industry
    {
        [Description("手机通讯"), Sort(0)]
        SJTX = 10,
        [Description("家电数码"), Sort(1)]
        JDSM = 11,
        [Description("珠宝钟表"), Sort(2)]
        ZBZB = 12,
        [Description("服装鞋帽"), Sort(3)]
        FZXM = 20,
        [Description("母婴用品"), Sort(4)]
        MYYP = 21,
        [Description("食品快消品"), Sort(5)]
        SPKX = 30,
        [Description("医药制品"), Sort(6)]
        YYZP = 31,
        [Description("化妆用品"), Sort(7)]
        HZYP = 32,
        [Description("生鲜农贸"), Sort(8)]
        SXNM = 33,
        /// <summary>
        /// TYHY has code 40 but Sort 12, the highest, while the later codes 41 to 43 take Sort 9 to
        /// 11, so Sort order and numeric order differ.
        /// </summary>
        [Description("通用行业"), Sort(12)]
        TYHY = 40,
        [Description("五金建材"), Sort(9)]
        WJJC = 41,
        [Description("机械机电"), Sort(10)]
        JXJD = 42,
        [Description("汽修汽配"), Sort(11)]
        QXQP = 43
    }
}
