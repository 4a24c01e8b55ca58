/*
 * Question input kind with implicit values: 0 radio, 1 dropdown, 2 checkbox, 3 free text.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum QuestionType
    {
        [Description("单选")]
        Radio,
        [Description("下拉列表")]
        Dropdown,
        [Description("多选")]
        Checkbox,
        [Description("文本")]
        Text
    }
}
