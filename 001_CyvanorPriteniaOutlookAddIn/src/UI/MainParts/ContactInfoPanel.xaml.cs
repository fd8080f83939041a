/*
 * A WPF panel for one contact offers two actions: opening the client card link, and starting a new
 * Outlook mail to the contact's address. Callers fill the write-only properties before a button is
 * clicked. The card action uses the contact types and the URL. The mail action uses the email and
 * the shared `MainObjectHub.Main` contact number, which it copies into `MailMatterNo` while the
 * mail is being built.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Label = System.Windows.Controls.Label;
using Microsoft.Office.Tools.Outlook;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using System.Linq;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for ContactInfoPanel.xaml
    /// </summary>
    public partial class ContactInfoPanel : UserControl
    {
        public string JobContactType { set => _jobContactType = value; }
        private string _jobContactType;
       
        public string ClientCardUrl { set => _clientCardUrl = value; }
        /// <summary>
        /// "BLANK" is the sentinel for "no card URL supplied", and `OpenContactCardClick` tests for
        /// it.
        /// </summary>
        private string _clientCardUrl = "BLANK";
        
        public string ContactType { set => _contactType = value; }
        private string _contactType;

        public string Email { set => _email = value; }
        private string _email;

        public string ClientName { get; set; }

        public string MatterRegarding { get; set; }

        public ContactInfoPanel()
        {
            InitializeComponent();
        }

        private void OpenContactCardClick(object sender, RoutedEventArgs e)
        {
            // When the contact type equals the job contact type, the click does nothing at all.
            if (_contactType != _jobContactType)
            {
                if (_clientCardUrl != "BLANK")
                {
                    using (var navArchiveOpen = new Process())
                    {
                        // The URL is given as the file name, so the system's registered handler
                        // opens it.
                        navArchiveOpen.StartInfo.FileName = _clientCardUrl;
                        navArchiveOpen.Start();
                    }
                }
                else
                {
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ContactInfoPanel_ErrorMessage1, "Message ID:065 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);
                }

            }


        }

        private void CreateEmailClick(object sender, RoutedEventArgs e)
        {
           // `MailMatterNo` holds the contact number only while this handler runs, and is cleared
           // at its end.
           MainObjectHub.Main.MailMatterNo = MainObjectHub.Main.ContactNo;

            Microsoft.Office.Interop.Outlook.MailItem mailItem = (Microsoft.Office.Interop.Outlook.MailItem)Globals.ThisAddIn.Application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            // The mail window is shown before the subject and recipient are filled in, then shown
            // again at the end.
            mailItem.Display();

              Mail mail = new Mail();

            try
            {

                // Stays empty when no relation matches the email, and the subject is then built
                // without a reference.
                string contactReference = "";

                var relation = new Shared.Data.Model.ContactRelations();
                // The match compares the stored address and _email both lowercased; a null stored
                // address throws and the subject falls through to the catch, which leaves it empty.
                relation =                
                    NAVServiceRepository.NAVService.GetRelationsFromContact(MainObjectHub.Main.ContactNo)
                .Where(c => c.ContactEmail.ToLower() == _email?.ToLower())
                .FirstOrDefault();

                if (relation != null)
                {
                    contactReference = relation.Reference;
                }

                mailItem.Subject = mail.GetMailSubject(contactReference);
              
            }
            catch (System.Exception)
            { }

            OutlookUtilies outlookUtilies = new OutlookUtilies();

            // This runs after the try, so the recipient is added even when the subject lookup
            // failed.
            outlookUtilies.AddRecepient(_email, mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo );
            mailItem.Display();

            MainObjectHub.Main.MailMatterNo = string.Empty;
            

        }


   
    }
}
