/*
 * Static front end over one NLog logger that is fetched lazily. Each call writes only while the
 * current user setup has LogEnabled set, and that setting is checked afresh on every call.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
  public static  class Logging
    {
        private static NLog.Logger logger;

        /// <summary>
        /// Fetched on first use and cached in logger for later calls.
        /// </summary>
        private static NLog.Logger LoggerInstance
        {
            get
            {
                if (logger == null)
                {
                    logger = NLog.LogManager.GetLogger("f");
                }

                return logger;
            }
        
        
        }

        /// <summary>
        /// Error, Info and Warning map to NLog's Error, Info and Warn levels.
        /// </summary>
        public static void Error(string message)
        {

            if (Repository.UserSetupRepository.UserSetup.LogEnabled)
            {

                LoggerInstance.Error( message);
            }
        
        
        }


        public static void Info(string message)
        {

            if (Repository.UserSetupRepository.UserSetup.LogEnabled)
            {

                LoggerInstance.Info(message);
            }


        }


        public static void Warning(string message)
        {

            if (Repository.UserSetupRepository.UserSetup.LogEnabled)
            {

                LoggerInstance.Warn(message);
            }


        }
        
        
        
    }
}
