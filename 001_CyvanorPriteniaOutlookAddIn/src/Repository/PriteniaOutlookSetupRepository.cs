/*
 * Serves the Outlook setup from MemoryCache.Default under a fixed key. On a miss it fetches the
 * setup through NAVService.Instance and caches it for five minutes from that moment, so changes on
 * the service side show up within that window. UserSetup just forwards to UserSetupRepository.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using System;
using System.Runtime.Caching;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    public class PriteniaOutlookSetupRepository
    {
        /// <summary>
        /// The single MemoryCache.Default key under which the setup is stored.
        /// </summary>
        private const string cacheKey = "priteniaOutlookSetup";

        /// <summary>
        /// The user's own settings, which the compose form region reads beside the company setup.
        /// </summary>
        public static Cyvanor.Pritenia.Shared.Data.Model.OutlookUserSetup UserSetup
        {
            get { return UserSetupRepository.UserSetup; }
        }

        public static PriteniaOutlookSetup PriteniaOutlookSetup
        {
            get
            {
                var cache = MemoryCache.Default[cacheKey] as PriteniaOutlookSetup;

                if (cache == null)
                {
                    cache = NAVService.Instance.GetPriteniaOutlookSetup();

                    var cacheItem = new CacheItem(cacheKey, cache);
                    // A null result is not cached, so the next access asks the service again.
                    if (cache != null)
                        MemoryCache.Default.Add(cacheItem, new CacheItemPolicy()
                        {
                            AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(5)
                        });
                }

                return cache;
            }
        }
    }
}
