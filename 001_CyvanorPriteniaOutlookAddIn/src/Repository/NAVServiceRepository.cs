/*
 * Caches a NAVService instance and the data fetched through it, namely work types and available
 * languages. The instance is created on first use and reused by both lists. GetWorkTypes filters
 * the cached work types by usage category.
 */
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Collections.Generic;
using System.Linq;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    public static class NAVServiceRepository
    {
        private static NAVService _navService;
        public static NAVService NAVService
        {
            get
            {
                return _navService ?? (_navService = new NAVService());
            }
        }

        private static WorkTypes[] _workTypes = null;
        public static IList<WorkTypes> WorkTypes
        {
            get
            {
                // Fetches again whenever the cache is null or empty, so an empty result from the
                // service is requested anew on every access.
                if (_workTypes == null || _workTypes.Length == 0)
                {
                    _workTypes = NAVService.GetWorkTypes("");
                }

                return _workTypes;
            }
        }

        /// <summary>
        /// Returns a new list of the work types whose UsageCategoryCode equals the argument
        /// exactly. A null category gives null, and a category with no matches gives an empty list.
        /// </summary>
        public static IList<WorkTypes> GetWorkTypes(string usageCategory)
        {
            if (usageCategory != null)
            {
                IEnumerable<WorkTypes> IEWorkTypes = WorkTypes.Where(wt => wt.UsageCategoryCode == usageCategory);
                List<WorkTypes> workTypes = new List<WorkTypes>();
                workTypes.AddRange(IEWorkTypes);

                return workTypes;
            }
            return null;
        }

        private static List<OutlookAvailableLanguages> _availableLanguages = null;
        public static List<OutlookAvailableLanguages> AvailableLanguages
        {
            get
            {
                // Only null triggers a fetch, so an empty list from the service stays cached.
                if (_availableLanguages == null)
                {
                    _availableLanguages = NAVService.GetAvailableLanguages();
                }
                return _availableLanguages;
            }
        }
    }
}
