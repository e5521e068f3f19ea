/*
 * Thin static wrappers over the ASP.NET process-wide cache, HttpRuntime.Cache, for reading,
 * storing, expiring and removing entries by string key. No state is kept here, so every entry
 * written is visible to all code in the same application domain. A key that is missing or has
 * expired reads back as null.
 */
using System.Collections;

namespace AlleRel.Common
{
    /// <summary>
    /// Cache缓存辅助类。
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// 获得Cache实例(List类型)
        /// </summary>
        public static object GetCache(string CacheKey)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            return objCache[CacheKey];
        }

        /// <summary>
        /// 设置Cache实例
        /// </summary>
        public static void SetCache(string CacheKey, object objObject)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            // Insert overwrites any existing entry under the same key, and this entry has no
            // expiry, so it stays until removed or until the cache evicts it.
            objCache.Insert(CacheKey, objObject);
        }

        /// <summary>
        /// 设置Cache实例，带缓存时间
        /// </summary>
        public static void SetCache(string CacheKey, object objObject, System.TimeSpan Timeout)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            // The absolute time is MaxValue, so only the sliding Timeout expires the entry, for
            // example 10 minutes after its last read. NotRemovable keeps the entry from being
            // evicted under memory pressure.
            objCache.Insert(CacheKey, objObject, null, System.DateTime.MaxValue, Timeout, System.Web.Caching.CacheItemPriority.NotRemovable, null);
        }

        /// <summary>
        /// 设置Cache实例，滑动时间
        /// 参数1  超时时间
        /// 参数2  项目优先级，枚举类型  一定程度上会把低优先级从cache中删除（内存不够用时）
        /// 参数3  更改后时间，每次访问都有效
        /// </summary>
        public static void SetCache(string CacheKey, object objObject, System.DateTime absoluteExpiration, System.TimeSpan slidingExpiration)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            // The ASP.NET cache rejects a real absolute time combined with a non-zero sliding
            // span. Pass Cache.NoAbsoluteExpiration or Cache.NoSlidingExpiration for the unused
            // one.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }

        /// <summary>
        /// 删除Cache实例
        /// </summary>
        public static void RemoveAllCache(string CacheKey)
        {
            System.Web.Caching.Cache _cache = System.Web.HttpRuntime.Cache;
            // This overload removes only the one given key, despite its name.
            _cache.Remove(CacheKey);
        }

        /// <summary>
        /// 删除所有Cache实例
        /// </summary>
        public static void RemoveAllCache()
        {
            System.Web.Caching.Cache _cache = System.Web.HttpRuntime.Cache;

            IDictionaryEnumerator cacheEnum = _cache.GetEnumerator();

            while (cacheEnum.MoveNext())
            {
                // Removes each key the enumerator yields, emptying the whole application cache and
                // not only entries written through this class.
                _cache.Remove(cacheEnum.Key.ToString());
            }

        }
    }
}
