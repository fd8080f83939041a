/*
 * Builds and shows the summary message box after a journalization attempt. It includes the matter
 * number, the time-registration and task outcomes and either the journalization success text or
 * the error texts with the supplied error message.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NLog;
using Cyvanor.Pritenia.Outlook.AddIn.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
    class JournalizationResult
    {
        /// <summary>
        /// matterNo, contactFolder and inErrorMessage may be null or empty; the three show flags
        /// and journalized choose which texts are appended.
        /// </summary>
        public void ShowResult(string matterNo, string contactFolder, bool showTimeRegMsg, bool showTodoCreationMsg, bool showJournalizeMsg, bool journalized, string inErrorMessage)
        {
            var message = new StringBuilder();
            if (!string.IsNullOrEmpty(matterNo))
            {
                // The matter line is followed by an extra blank line, which separates it from the
                // outcome texts.
                message.Append(Language.Language.Sagnr + matterNo + "\r\n");
                message.Append("\r\n");
            }

            // The time-registration and task flags each pick between an OK text and a not-sent
            // text, so both lines always appear whatever the flags are.
            if (showTimeRegMsg)
                message.Append(Language.Language.timeRegOK);
            else
                message.Append(Language.Language.timeRegNotSent);

            if (showTodoCreationMsg)
                message.Append(Language.Language.taskCreatedOk);
            else
                message.Append(Language.Language.taskCreatedNotSent);

            // Journalization text appears only when showJournalizeMsg is set; a non-empty
            // contactFolder switches to the "ok and moving" text ending with the folder name and a
            // period.
            if (showJournalizeMsg)
            {
                if (journalized)
                {
                    if (string.IsNullOrEmpty(contactFolder))
                    {
                        message.Append(Language.Language.JournalizingOk);
                    }
                    else
                    {
                        message.Append(Language.Language.JournalizingOkAndMoving + contactFolder + ".\r\n");
                    }
                }
                else
                {
                    message.Append(Language.Language.OutlookNavInteraction_ErrorMessage1 + Environment.NewLine);
                    message.Append(Language.Language.OutlookNavInteraction_ErrorMessage2 + Environment.NewLine + Environment.NewLine);

                    // inErrorMessage is appended only in this failure branch, after the two fixed
                    // error lines and a blank line.
                    if (!string.IsNullOrEmpty(inErrorMessage))
                        message.Append(inErrorMessage);
                }
            }

            // The box is shown when any flag is set or when there is no error message; for
            // example, all flags false with an error message shows nothing.
            if ((showTimeRegMsg || showTodoCreationMsg || showJournalizeMsg) || string.IsNullOrEmpty(inErrorMessage))
            {
                MessageBox.Show(message.ToString(), "Message ID:157 " + Language.Language.Pritenia, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
