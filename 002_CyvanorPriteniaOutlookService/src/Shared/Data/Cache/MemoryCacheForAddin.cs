using System;
using System.Runtime.Caching;

namespace Cyvanor.Pritenia.Shared.Data.Cache
{
    /// <summary>
    /// One in-memory cache for the whole add-in, in front of the Business Central reads.
    /// </summary>
    public class MemoryCacheForAddin
    {
        private static readonly MemoryCacheForAddin _instance = new MemoryCacheForAddin();
        private MemoryCache cache = new MemoryCache("PriteniaOutlookAddIn");

        public static MemoryCacheForAddin Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns the cached value, or the default of T when the key is missing, has expired or
        /// holds another type.
        /// </summary>
        public T Get<T>(string key)
        {
            object value = cache.Get(key);
            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// Stores the value until the given time. A null value removes the key, since the
        /// underlying cache does not hold nulls.
        /// </summary>
        public void Set(string key, object value, DateTime expireTime)
        {
            if (value == null)
            {
                cache.Remove(key);
                return;
            }
            cache.Set(key, value, new DateTimeOffset(expireTime));
        }

        public void Clear()
        {
            MemoryCache old = cache;
            cache = new MemoryCache("PriteniaOutlookAddIn");
            old.Dispose();
        }
    }
}
