/*
 * Loads the user's Outlook setup once through a lazily created UserSetupHandler and keeps both for
 * the life of the process.
 */
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using System.Runtime.Caching;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    public static class UserSetupRepository
    {
        private static OutlookUserSetup _userSetup = null;
        private static UserSetupHandler _userSetupHandler = null;

        public static UserSetupHandler UserSetupHandler
        {
            get
            {
                if (_userSetupHandler == null)
                {
                    _userSetupHandler = new UserSetupHandler();
                }
                return _userSetupHandler;
            }
        }

        public static OutlookUserSetup UserSetup
        {
            get
            {
                if (_userSetup == null)
                {
                    // A null result is not kept, so the next access asks the handler again.
                    _userSetup = UserSetupHandler.GetUserSetup();
                }
                return _userSetup;
            }
        }
    }
}
