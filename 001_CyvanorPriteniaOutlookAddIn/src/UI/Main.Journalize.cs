using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using MessageBox = System.Windows.MessageBox;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// Filing ("journalizing") from the pane: Outlook items and dropped files go into the filing
    /// list (JournalizePanel), and its buttons file them on the open contact.
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// Drop-area colour while something that can be filed is dragged over it.
        /// </summary>
        private static readonly Brush DropHighlightBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF));

        #region Into the filing list

        /// <summary>
        /// Puts the selected Outlook items (the active explorer's selection when none is passed)
        /// into the filing list with the open matter's folders. With deleteAfterJournalizing the
        /// mails keep their entry id, so "OK and move" can move them afterwards.
        /// </summary>
        public void HandleOutlookItems(Selection selection, bool deleteAfterJournalizing)
        {
            SelectedItemsJournalizing(deleteAfterJournalizing, selection);
            RefreshJournalizationFolders();
        }

        /// <summary>
        /// As HandleOutlookItems, but only the attachments of the selected mails go into the list.
        /// </summary>
        public void HandleOutlookItemsOnlyAttachments(Selection selection)
        {
            SelectedItemsJournalizing(selection);
            RefreshJournalizationFolders();
        }

        /// <summary>
        /// Adds one mail (or only its attachments) to the filing list and shows the list. A mail
        /// that is too big gives no items (EmailToJournalizationItemList has said so).
        /// </summary>
        private void AddMailToJournalizationList(MailItem mailItem, bool onlyAttachments, bool deleteAfterJournalizing = false)
        {
            List<JournalizationItem> items = new JournalizationItemHandler().EmailToJournalizationItemList(mailItem, onlyAttachments, deleteAfterJournalizing);
            if (items == null)
            {
                return;
            }

            JournalizationRepository.AddListJournalizationItemList(items);
            JournalizePanel.RefreshGridView();
            SetJournalizeStackPanelVisible();
            JournalizeMailItemsExpander.IsExpanded = true;
        }

        /// <summary>
        /// Gives the items in the filing list the open matter's folders (and the shared folder
        /// when that is in use).
        /// </summary>
        private void RefreshJournalizationFolders()
        {
            JournalizePanel.SetFolder(ContactNo);
            JournalizePanel.RefreshFolders(ContactNo);
        }

        /// <summary>
        /// Shows the filing list inside the tasks panel.
        /// </summary>
        private void SetJournalizeStackPanelVisible()
        {
            JournalizeStackPanel.Visibility = Visibility.Visible;
            TasksExpander.IsExpanded = true;
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// Files dragged from disk (folders are expanded, .msg/.eml open as mails) or Outlook items
        /// dragged from the explorer go into the filing list.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            JournalizeButton.pDragDrop.Fill = Brushes.Transparent;
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    List<JournalizationItem> items = JournalizationRepository.JournalizationItemHandler.FilesToJournalizationItemList(files);
                    JournalizationRepository.AddListJournalizationItemList(items);
                    RefreshJournalizationFolders();
                    SetJournalizeStackPanelVisible();
                    JournalizeMailItemsExpander.IsExpanded = true;
                    CollapsContactInfoExpander();
                    // The drop came from another program; Outlook is brought back to the front.
                    BringAppToFront();
                }
                else
                {
                    // Outlook drags its explorer selection; older versions need the view nudged
                    // before the selection can be read.
                    new OutlookUtilies().FixDragAndDropBug();
                    HandleOutlookItems(null, true);
                }
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 610", ex.Message);
                Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message,
                    "Message ID:610 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Files and Outlook items can be dropped (copied); the drop area lights up for them.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            bool canDrop = e.Data.GetDataPresent(DataFormats.FileDrop) ||
                           e.Data.GetDataPresent("FileGroupDescriptor") ||
                           e.Data.GetDataPresent("FileGroupDescriptorW") ||
                           e.Data.GetDataPresent("RenPrivateMessages");

            e.Effects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
            JournalizeButton.pDragDrop.Fill = canDrop ? DropHighlightBrush : Brushes.Transparent;
            e.Handled = true;
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            JournalizeButton.pDragDrop.Fill = Brushes.Transparent;
            e.Handled = true;
        }

        #endregion

        #region Filing list buttons

        /// <summary>
        /// OK: files the included items on the open contact.
        /// </summary>
        private void btnJournalize_Click(object sender, RoutedEventArgs e)
        {
            JournalizeItems(false);
        }

        /// <summary>
        /// OK and move: files the included items, then moves the filed mails out of the inbox.
        /// </summary>
        private void btnJournalizeAndMove(object sender, RoutedEventArgs e)
        {
            JournalizeItems(true);
        }

        /// <summary>
        /// Cancel: empties the filing list and closes it.
        /// </summary>
        private void btnCancelJournalize_Click(object sender, RoutedEventArgs e)
        {
            JournalizationRepository.ClearJournalizationList();
            CloseJournalizationList();
        }

        /// <summary>
        /// Alt+G files the list, as OK does.
        /// </summary>
        private void JournalizePanel_KeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.G && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                JournalizeItems(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks the list (ValidateGridView) and files the included items
        /// (JournalizeSelectedJournalizationItems); with moveMails the filed mails are then moved
        /// (JournalizationRepository.DeleteMailItems). Refused while the upload queue is loading.
        /// </summary>
        private void JournalizeItems(bool moveMails)
        {
            if (!ThisAddIn.QueueLoaded)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.QueueIsLoading, "Message ID:611",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // A description still being edited is committed before the list is read.
                JournalizePanel.dgJournalizeMails.CommitEdit(DataGridEditingUnit.Row, true);

                var handler = JournalizationRepository.JournalizationItemHandler;
                if (!handler.ValidateGridView())
                {
                    return;
                }

                handler.JournalizeSelectedJournalizationItems();

                if (moveMails)
                {
                    JournalizationRepository.DeleteMailItems();
                }

                JournalizationRepository.ClearJournalizationList();
                CloseJournalizationList();
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 612", ex.Message);
                Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message,
                    "Message ID:612 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.JournalizationHasFailed,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Hides the (emptied) filing list and shows the contact again.
        /// </summary>
        private void CloseJournalizationList()
        {
            JournalizePanel.SetInitValues();
            JournalizePanel.RefreshGridView();
            JournalizeStackPanel.Visibility = Visibility.Collapsed;
            ExpandContactInfoExpander();
        }

        #endregion
    }
}
