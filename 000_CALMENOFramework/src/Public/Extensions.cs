/*
 * Extension helpers for JSON conversion, lenient number parsing, format shorthand and copying
 * name-value collections. JSON text is parsed into Json.NET tokens, and FromToken walks them
 * recursively. Objects become HashObject, arrays of objects become HashObjectList, and scalars
 * become plain values. Callers therefore get the same case-insensitive row type used for database
 * results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CALMENO.Public
{
    /// <summary>
    /// 字符串、对象、枚举的扩展方法
    /// </summary>
    public static class Extensions
    {
        #region JSON
        public static string ToJsonString(this object obj)
        {
            // Dates are written as yyyy-MM-dd HH:mm:ss, and a reference loop is skipped instead of
            // throwing.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        /// <summary>
        /// JSON 文本转为 HashObject（嵌套对象为 HashObject，对象数组为 HashObjectList）
        /// </summary>
        public static HashObject ToDictionary(this string json, bool throwOnError = true)
        {
            try
            {
                // JObject.Parse needs an object at the root, so an array or scalar is a parse
                // error.
                return (HashObject)FromToken(JObject.Parse(json));
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }
                // With throwOnError false, null, invalid or non-object text yields an empty
                // HashObject.
                return new HashObject();
            }
        }

        public static HashObject ToHashObject(this string json)
        {
            return json.ToDictionary();
        }

        public static HashObjectList ToHashObjectList(this string json)
        {
            // asList forces a HashObjectList even for scalar elements, and OfType then drops every
            // element that is not an object.
            return (HashObjectList)FromToken(JArray.Parse(json), true);
        }

        public static T JsonToObject<T>(this string json)
        {
            // Row types go through FromToken to get case-insensitive keys; any other type uses
            // plain Json.NET deserialization.
            if (typeof(T) == typeof(HashObject) || typeof(T) == typeof(HashObjectList))
            {
                return (T)FromToken(JToken.Parse(json), typeof(T) == typeof(HashObjectList));
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        private static object FromToken(JToken token, bool asList = false)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    HashObject h = new HashObject();
                    foreach (JProperty p in ((JObject)token).Properties())
                    {
                        h[p.Name] = FromToken(p.Value);
                    }
                    return h;
                case JTokenType.Array:
                    List<object> items = token.Select(t => FromToken(t)).ToList();
                    // A HashObjectList results when asked for or when every element is an object,
                    // which includes an empty array. [{…},{…}] gives a HashObjectList, while [1,2]
                    // stays a List<object>.
                    if (asList || items.All(i => i is HashObject))
                    {
                        return new HashObjectList(items.OfType<HashObject>());
                    }
                    return items;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Strings, numbers, booleans and dates return the token's underlying value;
                    // Json.NET holds integers as long.
                    return ((JValue)token).Value;
            }
        }
        #endregion

        #region 转换
        public static int ToInt(this string s)
        {
            int i;
            // Null, blank, non-numeric or out-of-range text yields 0.
            return int.TryParse(s, out i) ? i : 0;
        }

        public static int _Int(this System.Enum e)
        {
            return Convert.ToInt32(e);
        }

        /// <summary>
        /// string.Format 的简写
        /// </summary>
        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static HashObject ToOriginHashObject(this NameValueCollection collection)
        {
            return collection.ToHashObject();
        }

        public static HashObject ToHashObject(this NameValueCollection collection)
        {
            HashObject h = new HashObject();
            // Entries without a name are skipped. A repeated name arrives as one comma-joined
            // string.
            foreach (string key in collection.AllKeys.Where(k => k != null))
            {
                h[key] = collection[key];
            }
            return h;
        }
        #endregion
    }
}
