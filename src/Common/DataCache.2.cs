/*
 * A smaller twin of CacheHelper, wrapping HttpRuntime.Cache for get and set by key. Entries are
 * shared across the whole application domain, and a missing or expired key reads back as null.
 */
namespace AlleRel.Common
{
    /// <summary>
    ///缓存
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// 得到值
        /// </summary>
        public static object GetCache(string CacheKey)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            return objCache[CacheKey];
        }

        /// <summary>
        /// 缓存的基本方法
        /// </summary>
        public static void SetCache(string CacheKey,object objObject)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            // This entry has no expiry and overwrites any existing one.
            objCache.Insert(CacheKey, objObject);
        }


        /// <summary>
        /// 超时缓存方法
        /// </summary>
        public static void SetCache(string CacheKey, object objObject,
        System.DateTime absoluteExpiration,System.TimeSpan slidingExpiration)
        {
            System.Web.Caching.Cache objCache = System.Web.HttpRuntime.Cache;
            // Only one of the two limits may be real: pass Cache.NoAbsoluteExpiration or
            // Cache.NoSlidingExpiration for the other, or the cache rejects the call.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }
    }
}
