using System;
using System.Web;
using System.Web.Caching;

namespace AlleRel.Common
{
    /// <summary>
    /// Uses the same HttpRuntime.Cache as CacheHelper, so a key written through either class is
    /// read and overwritten through the other.
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// 得到cache。
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <returns></returns>
        public static object GetCache(string CacheKey)
        {
            Cache objCache = HttpRuntime.Cache;
            return objCache[CacheKey];
        }
        /// <summary>
        /// 写入cache
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <param name="objObject"></param>
        public static void SetCache(string CacheKey, object objObject)
        {
            Cache objCache = HttpRuntime.Cache;
            objCache.Insert(CacheKey, objObject);
        }
        /// <summary>
        /// 进行cache添加
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <param name="objObject"></param>
        /// <param name="absoluteExpiration"></param>
        /// <param name="slidingExpiration"></param>
        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            Cache objCache = HttpRuntime.Cache;
            // One of the two expirations must be the no-expiration value. Supplying both throws.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);

        }
    }
}
