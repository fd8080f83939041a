/*
 * Drives a grid of mail entries and builds an Outlook mail from them. Entries with no URL are
 * recipients, and entries with a URL are attachments. mailDataItems is the grid's only source:
 * each handler changes the list, then rebinds and refreshes the grid, because a plain List raises
 * no change events. The user can remove rows, reset a row's description, or mark Word and Excel
 * attachments for PDF. Emptying the list raises CreateMailGridIsEmpty. CreateMail reads the
 * finished list: it takes the subject from the contact relation when there is exactly one To
 * recipient, strips the localized prefix from each recipient's description to get the address, and
 * adds the attachments.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data.Model;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for CreateMailPanel.xaml
    /// </summary>
    public partial class CreateMailPanel : UserControl
    {

        /// <summary>
        /// Shared with outside code; each change made here is followed by a rebind and refresh of
        /// dgCreateMail.
        /// </summary>
        public List<MailDataItem> mailDataItems;
        /// <summary>
        /// Invoked without a null check by RemoveItemFromList and ClearCreateMailList, so a handler
        /// must be attached first. The sender is the list itself.
        /// </summary>
        public event EventHandler CreateMailGridIsEmpty;        
        public CreateMailPanel()
        {
            InitializeComponent();
            mailDataItems = new List<MailDataItem>();
        }

        /// <summary>
        /// The ToPdf flag may change only on an attachment whose URL is a Word or Excel file. For
        /// any other row, an error is shown and the flag stays unchanged.
        /// </summary>
        private void CheckedStateChanged(object sender, RoutedEventArgs e)
        {
            
            var isChecked = ((CheckBox)sender).IsChecked.Value;
            var selectedItem = (Cyvanor.Pritenia.Outlook.AddIn.Utilities.MailDataItem)this.dgCreateMail.SelectedItem;
            var util = new Utilities.Utilities();
            // && binds tighter than ||, so this reads: not an attachment, or neither Word nor
            // Excel.
            if (selectedItem.Destination != Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.MailDestination.Attachment || !util.IsWordDoc(selectedItem.URL) && !util.IsExcelDoc(selectedItem.URL))
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CreateMailPanel_ErrorMessage1, "Message ID:070 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
            else
            {
                // Rows are matched by URL, so if two rows share a URL, only the first gets the new
                // flag.
                var row = mailDataItems.Find(x => x.URL == selectedItem.URL);
                row.ToPdf = isChecked;
            }
            this.dgCreateMail.ItemsSource = mailDataItems;
            // Exceptions from the refresh are swallowed, so the selection is still cleared and the
            // event still marked handled.
            try
            {
                this.dgCreateMail.Items.Refresh();
            }
            catch (System.Exception)
            {
            }
            // Clearing the selection lets a later click on the same row count as a new selection.
            this.dgCreateMail.UnselectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Selecting a row toggles its ToPdf flag, using the same Word or Excel rule as the
        /// checkbox. The row comes from CurrentItem, and the method does nothing when there is
        /// none.
        /// </summary>
        private void dgCreateMail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentItem = (sender as DataGrid).CurrentItem as MailDataItem;
            if (currentItem == null)
            {
                return;
            }
            var util = new Utilities.Utilities();
            if (currentItem.Destination != Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.MailDestination.Attachment || !util.IsWordDoc(currentItem.URL) && !util.IsExcelDoc(currentItem.URL))
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CreateMailPanel_ErrorMessage1, "Message ID:071 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
            else
            {
                var row = mailDataItems.Find(x => x.URL == currentItem.URL);
                // Toggling means that selecting the same row twice returns the flag to its first
                // value.
                row.ToPdf = !row.ToPdf;
            }
            this.dgCreateMail.ItemsSource = mailDataItems;
            this.dgCreateMail.Items.Refresh();
            e.Handled = true;
        }

        private void cmiCDataGridRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveItemFromList();
            e.Handled = true;

        }

        /// <summary>
        /// Removes every selected row, refreshes the grid, then raises the empty event if no rows
        /// remain.
        /// </summary>
        private void RemoveItemFromList()
        {
            // Removal changes only the List. The grid refreshes after the loop, so SelectedItems
            // stays unchanged while it is being looped over.
            foreach (MailDataItem item in this.dgCreateMail.SelectedItems)
            {
                if (item != null)
                    mailDataItems.Remove(item);
            }
            RefreshGridView();
            if (mailDataItems.Count == 0)
                this.CreateMailGridIsEmpty(this.mailDataItems, EventArgs.Empty);

        }

        

        /// <summary>
        /// Delete removes the selected rows, unless the current cell holds a focused TextBox. In
        /// that case the key edits the text instead.
        /// </summary>
        private void dgCreateMail_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                var dataGrid = (DataGrid) sender;
                // Finds the cell under the current column for the selected row, then looks inside
                // it for a TextBox.
                var columnIndex = dataGrid.CurrentColumn.DisplayIndex;
                var content = dataGrid.Columns[columnIndex].GetCellContent(dataGrid.SelectedItem);
                var curCell = content.Parent as DataGridCell;
                var curTextBox = FindFirstElementInVisualTree<TextBox>(curCell);
                if (curTextBox != null && curTextBox.IsFocused)
                {
                    
                    return;
                }

                RemoveItemFromList();
            }
        }

        /// <summary>
        /// Searches depth first: a child's whole subtree is searched before the next sibling.
        /// Returns null for a leaf or when no match is found.
        /// </summary>
        private T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0)
                return null;

            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                var result = FindFirstElementInVisualTree<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Rebinds and refreshes because List&lt;T&gt; sends no change notifications to the grid.
        /// </summary>
        private void RefreshGridView()
        {
            this.dgCreateMail.ItemsSource = this.mailDataItems;
            // Called twice: the first call commits a pending cell edit and the second the row
            // edit. Items.Refresh throws if it runs during an edit.
            this.dgCreateMail.CommitEdit();
            this.dgCreateMail.CommitEdit();
            this.dgCreateMail.Items.Refresh();
        }

        /// <summary>
        /// Raises the empty event every time, even if the list was already empty.
        /// </summary>
        public void ClearCreateMailList()
        {
            mailDataItems.Clear();
            RefreshGridView();
            this.CreateMailGridIsEmpty(this.mailDataItems, EventArgs.Empty);
        }

        public void CreateMail()
        {
            var missing = Type.Missing;
            // The new mail is shown at once and filled in afterwards.
            MailItem mailItem = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);
            mailItem.Display(Type.Missing);
            Mail mailModel = new Mail();
            var subject = "";
            var contactRelations = new ContactRelations();
            // Any failure here leaves subject empty. Examples are no relation matching the
            // address, or a description shorter than the prefix.
            try
            {
                var toRecipientCount = mailDataItems.Where(i => i.Destination == Utilities.Utilities.MailDestination.To).Count();
                // The relation reference is used only when there is exactly one To recipient; with
                // zero or several, the subject text stays empty.
                if (toRecipientCount == 1)
                {
                    var contactRelationsForThisContact =
                        NAVServiceRepository.NAVService.GetRelationsFromContact(MainObjectHub.Main.ContactNo);
                    var referenceIndexTobeRemoved = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.To.Length + 1;

                    var mailAddress = mailDataItems.Where(i => i.Destination == Utilities.Utilities.MailDestination.To).First()
                        .Description.Remove(0, referenceIndexTobeRemoved);

                    // Addresses are compared in lower case; the first matching relation supplies
                    // the reference.
                    subject =
                        contactRelationsForThisContact.Where(
                            c => c.ContactEmail.ToLower() == mailAddress.ToLower()).First().Reference;
                }
            }
            catch
            {
            }

            mailItem.Subject = mailModel.GetMailSubject(subject);
            var outlookUtilies = new OutlookUtilies();
            foreach (var item in this.mailDataItems)
            {
                // An empty URL marks a recipient row. Only To, CC and BCC are handled; a row with
                // any other destination is skipped.
                if (String.IsNullOrEmpty(item.URL))
                {
                    switch (item.Destination)
                    {
                        case Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.MailDestination.To:
                            // Each prefix length comes from its own localized label, so the CC and
                            // BCC labels can differ in length from To.
                            var removeRecipientToStringIndex = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.To.Length + 1;
                            outlookUtilies.AddRecepient(item.Description.Remove(0, removeRecipientToStringIndex), mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo);
                            break;
                        case Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.MailDestination.CC:
                            var removeRecipientCCStringIndex = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Cc.Length + 1;
                            outlookUtilies.AddRecepient(item.Description.Remove(0, removeRecipientCCStringIndex), mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC);
                            break;
                        case Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities.MailDestination.BCC:
                            var removeRecipientBCCStringIndex = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Bcc.Length + 1;
                            outlookUtilies.AddRecepient(item.Description.Remove(0, removeRecipientBCCStringIndex), mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC);
                            break;
                    }
                }
                else
                {
                    var util = new Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities();
                    var fullPathAndFile = string.Empty;
                    var url = item.URL;
                    var Display = item.Description;
                    if (!String.IsNullOrEmpty(url))
                        if (item.ToPdf && (util.IsWordDoc(url) || util.IsExcelDoc(url)))
                        {
                            outlookUtilies.AddAttachmentToMail(mailItem, url, Display, true);
                        }
                        else
                        {
                            outlookUtilies.AddAttachmentToMail(mailItem, url, Display, false);
                        }
                }
            }
            mailItem.Display(missing);
        }

        
        /// <summary>
        /// Restores the selected row's description. The row is looked up by OrigDescription, so
        /// with duplicates the first match is reset.
        /// </summary>
        private void ResetJournalizeAs(object sender, RoutedEventArgs e)
        {
            var selectedItem = (Cyvanor.Pritenia.Outlook.AddIn.Utilities.MailDataItem)this.dgCreateMail.SelectedItem;
            MailDataItem row = this.mailDataItems.Find(x => x.OrigDescription == selectedItem.OrigDescription);
            row.Description = row.OrigDescription;
            this.RefreshGridView();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes the text to the bound source on each keystroke, since a TextBox's Text
            // binding updates on lost focus by default.
            var exp = ((TextBox) sender).GetBindingExpression(TextBox.TextProperty);
            exp.UpdateSource();
        }
    }
}
