/*
 * Reads enum display text and checks customer-level codes. GetEnumName<T> uses reflection to find
 * the Description text of the enum member with a given integer value, and IsRelatedCustomerLevel
 * tests whether a numeric level lies in the fixed range of a CustomerLevelParent.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace CALMENO.InnerBLL.Enum
{
    public class ShowEnumName
    {
        /// <summary>
        /// 根据来源和对应的枚举，获取枚举的数据
        /// </summary>
        /// <typeparam name="T">枚举类</typeparam>
        /// <param name="value">枚举的值</param>
        /// <returns></returns>
        public static string GetEnumName<T>(int value) where T : new()
        {
            // T must be an enum type at run time; Type.GetEnumName throws ArgumentException for
            // any other type, although the constraint only asks for a parameterless constructor.
            Type myEnums = typeof(T);
            //获取类型列表
            foreach (MemberInfo memberInfo in myEnums.GetMembers())
            {
                // A value with no member makes GetEnumName return null, so no member matches and
                // the method returns an empty string.
                if (memberInfo.Name == myEnums.GetEnumName(value))
                {
                    //获取属性中包含的自定义属性。
                    foreach (Attribute attribute in Attribute.GetCustomAttributes(memberInfo))
                    {
                        // The exact type test means a subclass of DescriptionAttribute is not
                        // recognised; the first DescriptionAttribute found on the member is
                        // returned.
                        if (attribute.GetType() == typeof(DescriptionAttribute))
                        {
                            return ((DescriptionAttribute)attribute).Description;
                        }
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// 判断枚举下是否包含整数值
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="customerlevel"></param>
        /// <returns></returns>
        public static bool IsRelatedCustomerLevel(CustomerLevelParent parent, int customerlevel)
        {
            bool flag = false;
            // Ranges per parent, bounds included: A 11–13, B 21–24, C 31–36, D 40–41; for example
            // (B, 24) is true, (B, 25) and (C, 24) are false, and any other parent value gives
            // false.
            switch (parent)
            {
                case CustomerLevelParent.A:
                    if (customerlevel >= 11 && customerlevel <= 13)
                    {
                        flag = true;
                    }
                    break;
                case CustomerLevelParent.B:
                    if (customerlevel >= 21 && customerlevel <= 24)
                    {
                        flag = true;
                    }
                    break;
                case CustomerLevelParent.C:
                    if (customerlevel >= 31 && customerlevel <= 36)
                    {
                        flag = true;
                    }
                    break;
                case CustomerLevelParent.D:
                    if (customerlevel >= 40 && customerlevel <= 41)
                    {
                        flag = true;
                    }
                    break;
            }
            return flag;
        }
    }
}
