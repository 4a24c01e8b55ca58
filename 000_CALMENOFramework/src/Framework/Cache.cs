/*
 * Keeps values for the life of the process, for the current web request, or until a chosen time.
 * CacheManager's request cache uses HttpContext.Items and falls back to a per-thread Hashtable
 * outside requests. WebCache stores each value with an expiry that is checked when the value is
 * read.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;

namespace CALMENO.Framework
{
    /// <summary>
    /// 全局缓存的键
    /// </summary>
    public enum GlobalCacheKey
    {
        GlobalInnerCfg
    }

    /// <summary>
    /// 请求缓存的键
    /// </summary>
    public enum RequestCacheKey
    {
        /// <summary>
        /// OrderExcuteFail below has this same value, so both names map to the same request cache
        /// entry.
        /// </summary>
        ErpData,
        HasRegisterSuccess,
        /// <summary>
        /// 订单执行失败时回滚用的 ERP 应答：即 ErpBuy 存下的 ErpData
        /// </summary>
        OrderExcuteFail = ErpData
    }

    /// <summary>
    /// 全局缓存（进程内）与请求缓存（当前 Web 请求；不在请求中时为当前线程）
    /// </summary>
    public static class CacheManager
    {
        private static readonly ConcurrentDictionary<string, object> global = new ConcurrentDictionary<string, object>();

        [ThreadStatic]
        private static Hashtable threadItems;

        public static object GetGlobalCache(GlobalCacheKey key, Func<object> loader)
        {
            // The loader runs only when the key is missing, though concurrent first calls may each
            // run it before a single result is kept.
            return global.GetOrAdd(key.ToString(), k => loader());
        }

        private static IDictionary RequestItems
        {
            get
            {
                if (HttpContext.Current != null)
                {
                    return HttpContext.Current.Items;
                }
                // The per-thread table is never cleared, so values stay on the thread after the
                // work that set them.
                return threadItems ?? (threadItems = new Hashtable());
            }
        }

        public static void SetRequestCache(RequestCacheKey key, object value, long id = 0)
        {
            // Key example: HasRegisterSuccess with id 5 gives CALMENO_HasRegisterSuccess_5; the id
            // separates entries of the same kind.
            RequestItems["CALMENO_" + key + "_" + id] = value;
        }

        public static object GetRequestCache(RequestCacheKey key, long id = 0)
        {
            // A missing key reads as null.
            return RequestItems["CALMENO_" + key + "_" + id];
        }
    }
}

namespace CALMENO.Caching
{
    /// <summary>
    /// 进程内的键值缓存（可设过期时间）
    /// </summary>
    public static class WebCache
    {
        private static readonly ConcurrentDictionary<string, Tuple<object, DateTime>> items = new ConcurrentDictionary<string, Tuple<object, DateTime>>();

        public static object GetCache(string key)
        {
            Tuple<object, DateTime> item;
            if (items.TryGetValue(key, out item))
            {
                // Expired entries stay stored until a read finds them.
                if (item.Item2 > DateTime.Now)
                {
                    return item.Item1;
                }
                //只删除这个过期的值（其间写入的新值保留）
                ((ICollection<KeyValuePair<string, Tuple<object, DateTime>>>)items).Remove(new KeyValuePair<string, Tuple<object, DateTime>>(key, item));
            }
            return null;
        }

        public static void SetCache(string key, object value)
        {
            // DateTime.MaxValue means the entry never expires.
            SetCache(key, value, DateTime.MaxValue);
        }

        public static void SetCache(string key, object value, DateTime expire)
        {
            items[key] = Tuple.Create(value, expire);
        }
    }
}
