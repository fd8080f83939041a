/*
 * Holds process-wide static state for the UI: the single Main object, the fixed list of
 * time-registration search modes and a flag that marks the add-in as disabled. Main is created on
 * first read and can be replaced through its setter. Setting it to null makes the next read create
 * a fresh Main. Other classes, such as Mail, read the current contact from this shared Main.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Model;
using Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Collections.Generic;
using Cyvanor.Pritenia.Outlook.AddIn.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    class MainObjectHub
    {
        private static Cyvanor.Pritenia.Outlook.AddIn.UI.Main _main = null;
        public static Cyvanor.Pritenia.Outlook.AddIn.UI.Main Main
        {
            get
            {
                if (_main == null)
                {
                    _main = new Cyvanor.Pritenia.Outlook.AddIn.UI.Main();
                }
                return _main;
            }
            set
            {
                _main = value;
            }
        }

        /// <summary>
        /// Built once on first access with three entries numbered 0, 1 and 2. Their descriptions
        /// are read from Language at that moment and are not refreshed afterwards.
        /// </summary>
        private static List<TimeRegistrationSearchType> _timeRegistrationSearchType = null;
        public static List<TimeRegistrationSearchType> TimeRegistrationSearchType
        {
            get
            {
                if (_timeRegistrationSearchType == null)
                {
                    _timeRegistrationSearchType = new List<TimeRegistrationSearchType>()
                    {
                        new TimeRegistrationSearchType()
                        {
                            No = 0,
                            Description = Language.Language.TimeRegistrationSearchType_Search
                        },
                        new TimeRegistrationSearchType()
                        {
                            No = 1,
                            Description = Language.Language.TimeRegistrationSearchType_Favorite
                        },
                        new TimeRegistrationSearchType()
                        {
                            No = 2,
                            Description = Language.Language.TimeRegistrationSearchType_Latest
                        }
                    };
                }
                return _timeRegistrationSearchType;
            }
        }

        /// <summary>
        /// A plain static flag that starts out false; nothing here sets it.
        /// </summary>
        public static bool AddInDisabled { get; set; }
    }
}
