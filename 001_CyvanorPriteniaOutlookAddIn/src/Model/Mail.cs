/*
 * Builds the subject line for outgoing mail from the cached Outlook setup and the contact shown in
 * the shared Main object.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;

namespace Cyvanor.Pritenia.Outlook.AddIn.Model
{
    public class Mail
    {
        public Mail() { }

        public string GetMailSubject(string reference = "")
        {
            string mailSubject = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.EmailSubject;

            // A template fills its placeholders: %1 takes the contact number and %2 takes the
            // reference, or the contact name when no reference is given. For example, "Case %1:
            // %2" with number 123, no reference and name Smith becomes "Case 123: Smith".
            if (!string.IsNullOrEmpty(mailSubject))
            {
                mailSubject = mailSubject.Replace("%1", MainObjectHub.Main.ContactNo);

                if (string.IsNullOrEmpty(reference))
                {
                    mailSubject = mailSubject.Replace("%2", MainObjectHub.Main.CurrentContactInfo.Name);
                }
                else
                {
                    mailSubject = mailSubject.Replace("%2", reference);
                }
            }
            else
            {
                // With no template, the subject is built as prefix, space, contact number, " - ",
                // contact name.
                mailSubject = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.MatterPrefixText + " " + MainObjectHub.Main.ContactNo + " - " + MainObjectHub.Main.CurrentContactInfo.Name;
            }

            return mailSubject;
        }
    }
}
