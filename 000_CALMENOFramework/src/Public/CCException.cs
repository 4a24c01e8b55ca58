/*
 * Defines the exception types whose messages are shown to users, and the date used when a stored
 * time is missing. CCAlarm is a CCException with Type alarm. The one-argument CCException
 * constructor leaves Data_ and Type null.
 */
using System;

namespace CALMENO.Public
{
    /// <summary>
    /// 业务异常：消息直接提示给用户
    /// </summary>
    public class CCException : Exception
    {
        public HashObject Data_ { get; private set; }

        public string Type { get; private set; }

        public CCException(string message) : base(message) { }

        public CCException(string message, HashObject data, string type = "error", Exception inner = null) : base(message, inner)
        {
            Data_ = data;
            Type = type;
        }
    }

    /// <summary>
    /// 提示类异常（输入有误等）
    /// </summary>
    public class CCAlarm : CCException
    {
        public CCAlarm(string message, HashObject data = null) : base(message, data, "alarm") { }
    }

    /// <summary>
    /// 日期常量：未设置的时间为 1970-01-01
    /// </summary>
    public static class CCDate
    {
        /// <summary>
        /// HashObject.GetDateTime returns this value for a missing or unconvertible key.
        /// </summary>
        public static readonly DateTime MinValue = new DateTime(1970, 1, 1);
    }
}
