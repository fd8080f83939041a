/*
 * Asks the NAV service for a client-language warning on a matter and shows the result in a WPF
 * message box. An information box appears when the call succeeds with a non-empty first message,
 * and an error box with the first message appears when it fails.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using System.Linq;
using System.Windows;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Timeregistration
{
    class TimeRegistrationUtil
    {
        internal void CheckClientLanguage(string matterNo)
        {
            NAVService nav = new NAVService();

            OperationResult result = nav.GetClientLanguageWarning(matterNo);
            if (result.Succes)
            {
                // A successful call whose first message is empty shows nothing. Both branches
                // expect MessageList to hold at least one entry, since First throws on an empty
                // list.
                if (!string.IsNullOrEmpty(result.MessageList.First()))
                {
                    MessageBox.Show(result.MessageList.First(), "Message ID:180 " + Language.Language.ClientLanguageWarningCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show(result.MessageList.First(), "Message ID:181 " + Language.Language.errorMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        } 
    }
}
