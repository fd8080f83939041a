/*
 * Fetches the setup once through a new NAVService and keeps it in a static field for the life of
 * the process. If the fetch returns null, the next access tries again.
 */
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    class PriteniaSetupRepository
    {
        private static PriteniaSetup _priteniaSetup = null;
        public static PriteniaSetup PriteniaSetup
        {
            get
            {
                if (_priteniaSetup == null)
                {
                    _priteniaSetup = new NAVService().GetPriteniaSetup();
                }
                return _priteniaSetup;
            }
        }
    }
}
