using System;
using System.Linq;

/// <summary>
/// 枚举类型排序
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class SortAttribute : Attribute
{
    /// <summary>
    /// The sort number is stored as given. No range is checked.
    /// </summary>
    public SortAttribute(Int32 sortNum)
    {
        SortNum = sortNum;
    }

    /// <summary>
    /// 排序码
    /// </summary>
    public Int32 SortNum { get; set; }
}
