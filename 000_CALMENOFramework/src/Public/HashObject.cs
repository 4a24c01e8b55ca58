/*
 * Provides the dictionary type used for database rows, JSON objects and SQL parameter sets, a list
 * of such rows, and the converter behind their typed reads. Keys compare ignoring case, and the
 * indexer returns null for a missing key. The Get methods return a default when a value is
 * missing, DBNull or cannot be converted, going through GetValue into ValueConvert.TryConvert.
 * With returns the same instance, so parameter sets are built by chaining from CreateWith.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CALMENO.Public
{
    /// <summary>
    /// 键不区分大小写的数据行（列名大小写不定）
    /// </summary>
    [Serializable]
    public class HashObject : Dictionary<string, object>
    {
        public HashObject() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// The copy always uses the ignore-case comparer. Source keys that differ only in case make
        /// this constructor throw.
        /// </summary>
        public HashObject(IDictionary<string, object> data) : base(data, StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// Needed for binary deserialization of this [Serializable] dictionary subclass.
        /// </summary>
        protected HashObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #region 索引
        /// <summary>
        /// 读：不存在的键为 null；写：设置或添加
        /// </summary>
        public new object this[string key]
        {
            // Hides the base indexer, so a missing key reads as null. Code holding the object as
            // Dictionary<string, object> still gets the throwing base indexer.
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        /// <summary>
        /// 与单参数索引相同（旧调用方式）
        /// </summary>
        public object this[string key, bool ignoreMissing]
        {
            get { return this[key]; }
            set { base[key] = value; }
        }
        #endregion

        #region 创建与设置
        public static HashObject CreateWith(string key, object value)
        {
            return new HashObject().With(key, value);
        }

        public HashObject With(string key, object value)
        {
            // Overwrites an existing key instead of throwing as Add would.
            base[key] = value;
            return this;
        }

        public void SetValue(string key, object value)
        {
            base[key] = value;
        }

        public HashObject Copy()
        {
            // Shallow: nested HashObject values are shared with the original.
            return new HashObject(this);
        }
        #endregion

        #region 读取
        public string GetString(string key, string defaultValue = "")
        {
            object v = this[key];
            // DBNull from database rows counts the same as a missing key.
            if (v == null || v is DBNull)
            {
                return defaultValue;
            }
            // Dates use a fixed pattern, matching the JSON output format.
            if (v is DateTime)
            {
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return v.ToString();
        }

        /// <summary>
        /// 读取字符串，maxLength 大于 0 时截断并加上 suffix
        /// </summary>
        public string GetString(string key, string defaultValue, int maxLength, int startIndex, string suffix)
        {
            string s = GetString(key, defaultValue);
            if (startIndex > 0)
            {
                // startIndex is applied before maxLength: "abcdefgh" with startIndex 2, maxLength
                // 3 and suffix "..." gives "cde...".
                s = startIndex < s.Length ? s.Substring(startIndex) : "";
            }
            if (maxLength > 0 && s.Length > maxLength)
            {
                s = s.Substring(0, maxLength) + suffix;
            }
            return s;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return GetValue<int>(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            return GetValue<long>(key, defaultValue);
        }

        public decimal GetDecimal(string key, decimal defaultValue = 0m)
        {
            return GetValue<decimal>(key, defaultValue);
        }

        /// <summary>
        /// 读取数值，保留 decimals 位小数
        /// </summary>
        public decimal GetDecimal(string key, decimal defaultValue, int decimals)
        {
            // Math.Round on decimal rounds halves to even, so 2.345 to two places gives 2.34.
            return Math.Round(GetDecimal(key, defaultValue), decimals);
        }

        /// <summary>
        /// 读取时间，缺失或无效时为 1970-01-01
        /// </summary>
        public DateTime GetDateTime(string key)
        {
            return GetValue<DateTime>(key, CCDate.MinValue);
        }

        public DateTime GetDateTime(string key, DateTime defaultValue)
        {
            return GetValue<DateTime>(key, defaultValue);
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            object v = this[key];
            if (v == null || v is DBNull)
            {
                return defaultValue;
            }
            T ret;
            // A value that cannot be converted falls back to the default instead of throwing.
            return ValueConvert.TryConvert(v, out ret) ? ret : defaultValue;
        }

        public T GetValue<T>(string key)
        {
            return GetValue(key, default(T));
        }

        public string GetValue(string key)
        {
            return GetString(key);
        }
        #endregion

        public override string ToString()
        {
            return this.ToJsonString();
        }
    }

    /// <summary>
    /// 数据行列表
    /// </summary>
    [Serializable]
    public class HashObjectList : List<HashObject>
    {
        public HashObjectList() { }

        public HashObjectList(IEnumerable<HashObject> items) : base(items) { }

        /// <summary>
        /// 查找各键值都相等的第一行
        /// </summary>
        public HashObject SearchOne(string[] keys, string[] values)
        {
            // Keys and values pair by position and compare as text through GetString, so value "5"
            // matches a stored 5. With no keys, the first row is returned.
            return this.FirstOrDefault(h => keys.Select((k, i) => h.GetString(k) == values[i]).All(b => b));
        }
    }

    /// <summary>
    /// 值的类型转换
    /// </summary>
    internal static class ValueConvert
    {
        public static bool TryConvert<T>(object v, out T ret)
        {
            ret = default(T);
            // A value that is already a T, or derives from it, is returned as it is.
            if (v is T)
            {
                ret = (T)v;
                return true;
            }
            // A nullable target converts to its underlying type, so int? can read a stored int.
            Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (v is JToken)
                {
                    ret = ((JToken)v).ToObject<T>();
                    return true;
                }
                if (t == typeof(HashObject) || t == typeof(HashObjectList))
                {
                    ret = JsonConvert.SerializeObject(v).JsonToObject<T>();
                    return true;
                }
                if (t.IsEnum)
                {
                    // Enum names parse from text ignoring case; other values go through Int64, so
                    // 2 or 2.0 maps to member value 2.
                    ret = (T)System.Enum.ToObject(t, v is string ? System.Enum.Parse(t, (string)v, true) : Convert.ToInt64(v));
                    return true;
                }
                if (t == typeof(bool))
                {
                    string s = v.ToString();
                    // Only "1" and "0" are handled here; other text such as "true" falls through
                    // to Convert.ChangeType.
                    if (s == "1" || s == "0")
                    {
                        ret = (T)(object)(s == "1");
                        return true;
                    }
                }
                // Blank text converts only to string, so "" read as int gives the default instead
                // of an exception.
                if (v is string && ((string)v).Trim() == "" && t != typeof(string))
                {
                    return false;
                }
                // Convert.ChangeType parses with the current culture. Any failure is caught below
                // and reported as false.
                ret = (T)Convert.ChangeType(v, t);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
