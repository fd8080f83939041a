/*
 * Creates one JournalizationItemHandler on first access and keeps it. It is a separate instance
 * from the handler held by JournalizationRepository.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    static class OutlookToNavRepository
    {
        private static JournalizationItemHandler _journalizationItemHandler = null;
        public static JournalizationItemHandler journalizationItemHandler
        {
            get
            {
                if (_journalizationItemHandler == null)
                {
                    _journalizationItemHandler = new JournalizationItemHandler();
                }
                return _journalizationItemHandler;
            }
        }
    }
}
