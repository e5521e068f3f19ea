/*
 * Static helpers over the process-wide HttpRuntime.Cache: read an entry by key, insert it with no
 * expiry, with a sliding expiry or with both expiry kinds, remove one key, or remove every entry.
 * Each call fetches HttpRuntime.Cache again, so all the methods share one store with any other
 * code in the process that uses it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.Caching;

namespace AlleRel.Common
{
    public class CacheHelper
    {

        #region 设置、获取缓存
        /// <summary>
        /// 获取缓存
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <returns></returns>
        public static object GetCache(string CacheKey)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // A missing or expired key yields null, so callers must test the result before casting
            // it.
            return objCache[CacheKey];
        }
        /// <summary>
        /// 设置Cache
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <param name="objObject"></param>
        public static void SetCache(string CacheKey, object objObject)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // Insert replaces any entry already stored under the same key instead of failing.
            objCache.Insert(CacheKey, objObject);
        }

        public static void SetCache(string CacheKey, object objObject, TimeSpan Timeout)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // DateTime.MaxValue means no absolute expiry, so the entry lives until it goes unused
            // for Timeout; NotRemovable stops the cache from evicting it under memory pressure,
            // but the timeout still applies.
            objCache.Insert(CacheKey, objObject, null, DateTime.MaxValue, Timeout, System.Web.Caching.CacheItemPriority.NotRemovable, null);//不会自动清空的属性,意想不到的程序异常的时候，缓存是否清空

        }

        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // The runtime cache rejects an absolute and a sliding expiry set together, so callers
            // pass Cache.NoAbsoluteExpiration or Cache.NoSlidingExpiration for one of them.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);

        }

        /// <summary>
        /// 清除指定的Cache
        /// </summary>
        /// <param name="CacheKey"></param>
        public static void RemoveAllCache(string CacheKey)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // Removes only the entry under the given key, and a key that is not present is
            // ignored.
            objCache.Remove(CacheKey);
        }

        /// <summary>
        /// 清除所有Cache
        /// </summary>
        public static void RemoveAllCache()
        {
            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            IDictionaryEnumerator CacheEnum = cache.GetEnumerator();
            // Walks the whole cache, so entries inserted by any other code are removed as well.
            while (CacheEnum.MoveNext())
            {
                cache.Remove(CacheEnum.Key.ToString());
            }
        }

        #endregion
    }
}
