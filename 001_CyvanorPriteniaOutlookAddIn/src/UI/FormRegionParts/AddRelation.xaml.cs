/*
 * Loads the relations of one contact from the service and shows them in a grid, with To, Cc and
 * Bcc checkboxes preset from the current mail's recipients. On confirm, it adds or removes each
 * valid relation email on that mail. The constructor stores the contact number and panel, then
 * GetRelationContent builds the items and passes them to UpdateRelationUI, which moves the grid
 * binding onto the grid's dispatcher thread. Checkbox changes are written into the matching
 * _relationList entries and the grid is rebound. The add button passes every row to the panel's
 * Add_RemoveMailRecepient and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Windows.Controls.Primitives;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts
{
    /// <summary>
    /// Interaction logic for AddRelation.xaml
    /// </summary>
    public partial class AddRelation : Window
    {
        #region Global Variables + Constructor

        /// <summary>
        /// Contact number whose relations are fetched; it is set once in the constructor.
        /// </summary>
        private string _contactNo;
        /// <summary>
        /// The grid's backing list; CheckedStateChanged edits its items in place and
        /// RefreshGridView rebinds this same instance.
        /// </summary>
        private List<RelationItem> _relationList;

        //Create to mails BCC and CC string list to manipulate on and also for speed 
        private FormRegion _currentMailPanel;
        /// <summary>
        /// Running lists that are passed into and replaced by each Add_RemoveMailRecepient call
        /// during one add click; they are cleared afterwards so a later click starts from empty
        /// lists.
        /// </summary>
        private List<string> toMails = new List<string>();
        private List<string> ccMails = new List<string>();
        private List<string> bccMails = new List<string>();

        /// <summary>
        /// Matches UpdateRelationUI so the method can queue itself through BeginInvoke; the second
        /// argument is not read by the method body.
        /// </summary>
        internal delegate void UpdateRelationUIDelegate(List<RelationItem> relationList, object dummy);

        public AddRelation(string contactNo, object currentPanel)
        {
            InitializeComponent();
                        
            _contactNo = contactNo;
            
            // The panel is needed both to read which addresses are already recipients and to
            // change them; the cast requires a FormRegion.
            _currentMailPanel = (FormRegion)currentPanel;

            _relationList = new List<RelationItem>();

            // Runs inside the constructor, so the grid is filled before the window is shown;
            // failures are caught and reported inside the method rather than escaping
            // construction.
            GetRelationContent();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Get contact relations  
        /// </summary>
        private void GetRelationContent() 
        {
            try
            {
                ContactRelations[] relations = NAVServiceRepository.NAVService.GetRelationsFromContact(_contactNo);

                _relationList.Clear();

                foreach (ContactRelations relation in relations)
                {
                    // A "BLANK" email is shown as empty text, but ContactEmail keeps the raw value
                    // for the recipient checks and validation below.
                    string displayEmail = "";

                    if (relation.ContactEmail != "BLANK")
                    {
                        displayEmail = relation.ContactEmail;
                    }

                    // Each checkbox starts from whether the address is already on the mail in that
                    // slot, so the grid opens showing the mail's current recipients; IsEmailValid
                    // later decides whether the row is acted on at all.
                    RelationItem item = new RelationItem { RelationNo=relation.RelationNo,
                                                           Contact2=relation.Contact2, 
                                                           Contact2name=relation.Contact2name, 
                                                           RelationDescription=relation.RelationDescription, 
                                                           To = _currentMailPanel.MailAddressExist(relation.ContactEmail, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo),
                                                           Cc = _currentMailPanel.MailAddressExist(relation.ContactEmail, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC),
                                                           Bcc = _currentMailPanel.MailAddressExist(relation.ContactEmail, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC),
                                                           ContactEmail=relation.ContactEmail,
                                                           DisplayEmail=displayEmail,
                                                           IsEmailValid = RegexValidator.EmailIsValid(relation.ContactEmail)
                    };

                    _relationList.Add(item);
                }

                // A fresh object fills the unused second parameter required by the delegate
                // signature.
                UpdateRelationUI(_relationList, new object());
            }
            catch (Exception err)
            {
                DataHelpers.TrackEvent("Error 008", err.Message);
                Logging.Error(err.Message + err.StackTrace);
                System.Windows.Forms.MessageBox.Show(err.Message, "Message ID:008 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
        }

        internal void UpdateRelationUI(List<RelationItem> relationList, object dummy)
        {
            // When called off the UI thread, the call is re-queued asynchronously on the grid's
            // dispatcher and returns at once; the binding below therefore always runs on the UI
            // thread.
            if (!this.dgRelations.Dispatcher.CheckAccess())
            {
                this.dgRelations.Dispatcher.BeginInvoke(
                                                        new UpdateRelationUIDelegate(UpdateRelationUI),
                                                        new object[] { relationList, dummy }
                                                        );
                return;
            }

            dgRelations.ItemsSource = relationList;
        }

        #endregion

        #region Events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        

        /// <summary>
        /// Adding contact to mail recipient and closing the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddRecipient_Click(object sender, RoutedEventArgs e)
        {
            // Rows with an invalid email are skipped. For valid rows, each destination passes
            // false when its box is checked and true when it is unchecked, so every destination
            // gets one call per valid row.
            foreach (RelationItem item in dgRelations.Items)
            {
                if (item.IsEmailValid)
                {
                    if (item.To)
                        toMails = _currentMailPanel.Add_RemoveMailRecepient(item.ContactEmail, Utilities.Utilities.MailDestination.To, false,toMails);
                    else
                        toMails = _currentMailPanel.Add_RemoveMailRecepient(item.ContactEmail, Utilities.Utilities.MailDestination.To, true,toMails);

                    if (item.Cc)
                        ccMails= _currentMailPanel.Add_RemoveMailRecepient(item.ContactEmail, Utilities.Utilities.MailDestination.CC, false,ccMails);
                    else
                        ccMails = _currentMailPanel.Add_RemoveMailRecepient(item.ContactEmail, Utilities.Utilities.MailDestination.CC, true,ccMails);

                    if (item.Bcc)
                        bccMails=_currentMailPanel.Add_RemoveMailRecepient(item.ContactEmail, Utilities.Utilities.MailDestination.BCC, false,bccMails);
                    else
                        bccMails = _currentMailPanel.Add_RemoveMailRecepient(item.ContactEmail, Utilities.Utilities.MailDestination.BCC, true,bccMails);
                }
            }

            //Clear all strings
            toMails.Clear();
            ccMails.Clear();
            bccMails.Clear();

            // Marks the routed click as handled before the window closes.
            e.Handled = true;

            this.Close();
        }

        private void CheckedStateChanged(object sender, RoutedEventArgs e)
        {
            // The grid's selected row is taken as the row whose checkbox changed.
            RelationItem item = ((RelationItem)dgRelations.SelectedItem);

            CheckBox targetedChkBox = (CheckBox)sender;
            // IsChecked is a nullable bool, so this cast expects the checkbox to be in a checked
            // or unchecked state, not an indeterminate one.
            bool isChecked = (bool)targetedChkBox.IsChecked;

            // The entry is located by contact, email and name; Find returns the first match, so
            // rows sharing all three values resolve to the same entry.
            RelationItem updatedItem = _relationList.Find(x => x.Contact2 == item.Contact2 &&
                                                               x.ContactEmail == item.ContactEmail &&
                                                               x.Contact2name == item.Contact2name);

            // The checkbox names from the XAML decide which slot is updated; any other name
            // changes nothing but still refreshes the grid.
            switch (targetedChkBox.Name)
            {
                case "cbTo":
                    updatedItem.To = isChecked;
                    break;

                case "cbCc":
                    updatedItem.Cc = isChecked;
                    break;

                case "cbBcc":
                    updatedItem.Bcc = isChecked;
                    break;

                default:
                    break;
            }

            RefreshGridView();
        }

        /// <summary>
        /// Refresh current grid view
        /// </summary>
        internal void RefreshGridView()
        {
            // Assigning the same list instance does not re-read the items, so Items.Refresh forces
            // the rows to redraw from the edited items.
            dgRelations.ItemsSource = _relationList;

            dgRelations.Items.Refresh();
        }

        #endregion    
    }
}
