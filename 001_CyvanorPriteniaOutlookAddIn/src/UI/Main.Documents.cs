using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data;
using MessageBox = System.Windows.MessageBox;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// The documents tab: its menu (open, mail, copy, move and rename, delete), its keys and the
    /// copy and move panels. Copy, move and rename are carried out by DocumentTransfer.
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// The documents the open copy or move panel works on, taken when the panel opened.
        /// </summary>
        private List<AbaTreeViewItem> _transferItems = new List<AbaTreeViewItem>();

        #region Menu

        /// <summary>
        /// Opens every selected document in its program (Documents.OpenFile).
        /// </summary>
        private void OpenDocumentWrapper()
        {
            if (Documents.SelectedItems.Count == 0)
            {
                ShowNothingSelected("640");
                return;
            }

            foreach (AbaTreeViewItem item in Documents.SelectedItems.ToList())
            {
                Documents.OpenFile(item);
            }
        }

        /// <summary>
        /// Attaches the selected documents to the mail being put together.
        /// </summary>
        private void cmiDocumentsAddToMail_Click(object sender, RoutedEventArgs e)
        {
            AddDocumentsToMail(AddAttachmentToCreateMailList, "641");
        }

        /// <summary>
        /// Zips the selected documents and attaches the zip to the mail being put together.
        /// </summary>
        private void cmiDocumentsZipAndAddToMail_Click(object sender, RoutedEventArgs e)
        {
            AddDocumentsToMail(AddZipToCreateMailList, "642");
        }

        /// <summary>
        /// Runs one of the attach methods and shows what it could not do.
        /// </summary>
        private void AddDocumentsToMail(Func<string> addToMail, string messageId)
        {
            string message;
            try
            {
                message = addToMail();
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error " + messageId, ex.Message);
                message = ex.Message;
            }

            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, "Message ID:" + messageId + " " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void cmiDocumentsFileLocation_Click(object sender, RoutedEventArgs e)
        {
            OpenFileLocationWrapper();
        }

        private void cmiDeleteDocument_Click(object sender, RoutedEventArgs e)
        {
            DeleteDocumentWrapper();
        }

        /// <summary>
        /// Opens the copy panel for the selected documents.
        /// </summary>
        private void cmiCreateCopy_Click(object sender, RoutedEventArgs e)
        {
            SetCopyDocVisibility(Documents.SelectedItems.ToList());
        }

        /// <summary>
        /// Opens the move and rename panel for the selected documents.
        /// </summary>
        private void cmiMoveRename_Click(object sender, RoutedEventArgs e)
        {
            SetMoveDocVisibility(Documents.SelectedItems.ToList());
        }

        /// <summary>
        /// Tells that no document is ticked in the tree.
        /// </summary>
        private static void ShowNothingSelected(string messageId)
        {
            MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_NothingSelected,
                "Message ID:" + messageId + " " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region Keys and filters

        /// <summary>
        /// Keys on the document tree: F2 renames the selected document, Ctrl+M moves the selected
        /// documents to another folder of the matter, Ctrl+Delete deletes them.
        /// </summary>
        private void tvDocuments_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2 && Keyboard.Modifiers == ModifierKeys.None)
            {
                SetRenameDocVisibility(Documents.SelectedItems.ToList());
            }

            if (e.Key == Key.M && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ShowMoveToFolderPanel();
            }

            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                DeleteDocumentWrapper();
            }
        }

        /// <summary>
        /// Escape closes the open create-folder, rename or move-to-folder panel of the documents
        /// tab without changing anything.
        /// </summary>
        private void Documents_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }

            if (Documents.panCreateFolder.Visibility == Visibility.Visible)
            {
                btnCreateFolderCancel_Click(sender, e);
            }

            if (Documents.panRenameFile.Visibility == Visibility.Visible)
            {
                btnRenameFileCancel_Click(sender, e);
            }

            if (Documents.panMoveSelectedFilesToFolder.Visibility == Visibility.Visible)
            {
                btnDoMoveCancel_Click(sender, e);
            }
        }

        /// <summary>
        /// Return in the filter area applies the filter to the document tree.
        /// </summary>
        private void PanMoreFilters_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && e.OriginalSource is DependencyObject source && Documents.panMoreFilters.IsAncestorOf(source))
            {
                Documents.RefreshDocuments();
            }
        }

        /// <summary>
        /// The filter area opened: the filter text gets the focus; it closed: the tree does.
        /// </summary>
        private void Documents_MoreFilterVisibilityChanged(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                Documents.txtSearch_Documents.Focus();
            }
            else
            {
                Documents.tvDocumentEntries.Focus();
            }
        }

        #endregion

        #region Copy and move panels

        /// <summary>
        /// Shows the copy panel in place of the tree for the selected documents.
        /// </summary>
        private void SetCopyDocVisibility(List<AbaTreeViewItem> selectedItems)
        {
            if (!CopyDoc.Dispatcher.CheckAccess())
            {
                CopyDoc.Dispatcher.BeginInvoke(new SetCopyDocVisibilityDelegate(SetCopyDocVisibility), selectedItems);
                return;
            }

            CopyDoc.ResetFields();
            ShowTransferPanel(CopyDoc, selectedItems, CopyDoc.OldDescriptionTxt, CopyDoc.NewDescriptionTxt,
                CopyDoc.PreselectNewMatter, CopyDoc.PreselectFolder);
        }

        /// <summary>
        /// Shows the move and rename panel in place of the tree for the selected documents.
        /// </summary>
        private void SetMoveDocVisibility(List<AbaTreeViewItem> selectedItems)
        {
            if (!MoveDoc.Dispatcher.CheckAccess())
            {
                MoveDoc.Dispatcher.BeginInvoke(new SetMoveDocVisibilityDelegate(SetMoveDocVisibility), selectedItems);
                return;
            }

            MoveDoc.ResetFields();
            ShowTransferPanel(MoveDoc, selectedItems, MoveDoc.OldDescriptionTxt, MoveDoc.NewDescriptionTxt,
                MoveDoc.PreselectNewMatter, MoveDoc.PreselectFolder);
        }

        /// <summary>
        /// Opens a copy or move panel preset to the open matter and the first document's folder.
        /// A new name can only be given to a single document.
        /// </summary>
        private void ShowTransferPanel(UserControl panel, List<AbaTreeViewItem> selectedItems, TextBox oldDescription,
            TextBox newDescription, Action<string> preselectMatter, Action<string, string> preselectFolder)
        {
            if (selectedItems.Count == 0)
            {
                ShowNothingSelected("643");
                return;
            }

            _transferItems = selectedItems;
            oldDescription.Text = string.Join("; ", selectedItems.Select(i => i.ShortSafeFileName));
            newDescription.Text = selectedItems.Count == 1 ? selectedItems[0].ShortSafeFileName : string.Empty;
            newDescription.IsEnabled = selectedItems.Count == 1;
            preselectMatter(ContactNo);
            preselectFolder(ContactNo, selectedItems[0].FolderFullPathAndName);

            Documents.Visibility = Visibility.Collapsed;
            panel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Files a copy of each document on the chosen matter and folder.
        /// </summary>
        private void btnCopyDocOK_Click(object sender, RoutedEventArgs e)
        {
            if (TransferToPanelChoice(CopyDoc.GetMatterNo, CopyDoc.FolderCb, CopyDoc.NewDescriptionTxt.Text,
                    CopyDoc.KeepDateChk.IsChecked == true, CopyDoc.OpenDocChk.IsChecked == true, false))
            {
                CloseTransferPanel(CopyDoc, CopyDoc.ResetFields);
            }
        }

        private void btnCopyDocCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseTransferPanel(CopyDoc, CopyDoc.ResetFields);
        }

        /// <summary>
        /// Moves each document to the chosen matter and folder, under the new name when one is
        /// given.
        /// </summary>
        private void btnMoveDocOK_Click(object sender, RoutedEventArgs e)
        {
            if (TransferToPanelChoice(MoveDoc.GetMatterNo, MoveDoc.FolderCb, MoveDoc.NewDescriptionTxt.Text,
                    MoveDoc.KeepDateChk.IsChecked == true, MoveDoc.OpenDocChk.IsChecked == true, true))
            {
                CloseTransferPanel(MoveDoc, MoveDoc.ResetFields);
            }
        }

        private void btnMoveDocCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseTransferPanel(MoveDoc, MoveDoc.ResetFields);
        }

        /// <summary>
        /// Copies or moves the panel's documents to the matter and folder chosen in it; false,
        /// with a message, when either is missing.
        /// </summary>
        private bool TransferToPanelChoice(string matterNo, ComboBox folderBox, string newFileName, bool keepDate, bool openDocument, bool move)
        {
            var folder = SelectedFolder(folderBox);
            if (string.IsNullOrEmpty(matterNo) || string.IsNullOrEmpty(folder))
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_file_copy_choose_destination,
                    "Message ID:644 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            TransferDocuments(_transferItems, matterNo, folder, newFileName, keepDate, openDocument, move);
            return true;
        }

        /// <summary>
        /// Clears and hides a copy or move panel and shows the (reloaded) tree again.
        /// </summary>
        private void CloseTransferPanel(UserControl panel, Action resetFields)
        {
            resetFields();
            panel.Visibility = Visibility.Collapsed;
            Documents.Visibility = Visibility.Visible;
            _transferItems = new List<AbaTreeViewItem>();
            Documents.RefreshDocuments();
        }

        #endregion

        #region Rename and move to folder (documents tab panels)

        /// <summary>
        /// Opens the documents tab's rename panel with the name of the selected document
        /// (btnRenameFile_Click renames exactly one).
        /// </summary>
        private void SetRenameDocVisibility(List<AbaTreeViewItem> selectedItems)
        {
            if (!Documents.Dispatcher.CheckAccess())
            {
                Documents.Dispatcher.BeginInvoke(new SetRenameDocVisibilityDelegate(SetRenameDocVisibility), selectedItems);
                return;
            }

            if (selectedItems.Count == 0)
            {
                ShowNothingSelected("647");
                return;
            }

            Documents.txtNewFilename.Text = selectedItems[0].ShortSafeFileName;
            Documents.panRenameFile.Visibility = Visibility.Visible;
            Documents.txtNewFilename.Focus();
        }

        /// <summary>
        /// Opens the documents tab's move-to-folder panel with the open matter's folders
        /// (MoveItemsToFolder moves the selected documents).
        /// </summary>
        private void ShowMoveToFolderPanel()
        {
            if (Documents.SelectedItems.Count == 0)
            {
                ShowNothingSelected("648");
                return;
            }

            var entries = NAVServiceRepository.NAVService.GetContactEntries(ContactNo);
            // The folders are the header entries, as the tree reads them.
            var folders = NAVServiceRepository.NAVService.GetShowSubFolders()
                ? entries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/'))
                : entries.Where(x => x.Indentation == 0);

            Documents.cbMoveToFolderName.Items.Clear();
            Documents.cbMoveToFolderName.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);
            foreach (var folder in folders.Select(x => x.FolderName).Distinct().OrderBy(x => x + "/"))
            {
                Documents.cbMoveToFolderName.Items.Add(folder);
            }

            Documents.cbMoveToFolderName.SelectedIndex = 0;
            Documents.panMoveSelectedFilesToFolder.Visibility = Visibility.Visible;
            Documents.cbMoveToFolderName.Focus();
        }

        /// <summary>
        /// Renames the document in its folder (called by RenameFile).
        /// </summary>
        private void RenameDocument(AbaTreeViewItem item, string newFileName)
        {
            try
            {
                var result = new DocumentTransfer().Rename(ToTransferDocument(item), newFileName);
                if (!result.Succes)
                {
                    MessageBox.Show(string.Join(Environment.NewLine, result.MessageList),
                        "Message ID:649 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 649", ex.Message);
                MessageBox.Show(ex.Message, "Message ID:649 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Moves the selected documents to another folder of the open matter, keeping name and
        /// date (called by MoveItemsToFolder).
        /// </summary>
        private void MoveSelectedDocumentsToFolder(string folderName)
        {
            TransferDocuments(Documents.SelectedItems.ToList(), ContactNo, folderName, string.Empty, true, false, true);
        }

        #endregion

        #region Transfer

        /// <summary>
        /// Copies or moves the documents one by one to the matter and folder, under newFileName
        /// when a single document is given one; with openDocument each filed document is opened.
        /// Failures are gathered and shown together.
        /// </summary>
        private void TransferDocuments(List<AbaTreeViewItem> items, string matterNo, string folder, string newFileName,
            bool keepDate, bool openDocument, bool move)
        {
            var transfer = new DocumentTransfer();
            var errors = new List<string>();

            foreach (var item in items)
            {
                var document = ToTransferDocument(item);
                var name = items.Count == 1 ? newFileName : string.Empty;
                try
                {
                    OperationResult result = move
                        ? transfer.Move(document, matterNo, folder, name, keepDate)
                        : transfer.Copy(document, matterNo, folder, name, keepDate);

                    if (!result.Succes)
                    {
                        errors.Add(document.FileName + ": " + string.Join(" ", result.MessageList));
                        continue;
                    }

                    Logging.Info((move ? "Moved " : "Copied ") + document.FileName + " to " + matterNo + "/" + folder);

                    if (openDocument)
                    {
                        var filed = transfer.FindDocument(matterNo, folder, result.MessageList.First());
                        if (filed != null)
                        {
                            Documents.OpenFile(filed.Url);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataHelpers.TrackEvent("Error 650", ex.Message);
                    errors.Add(document.FileName + ": " + ex.Message);
                }
            }

            if (errors.Count > 0)
            {
                MessageBox.Show(string.Join(Environment.NewLine, errors),
                    "Message ID:650 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The tree item as DocumentTransfer takes it; the tree holds the open contact's documents.
        /// </summary>
        private DocumentTransfer.Document ToTransferDocument(AbaTreeViewItem item)
        {
            return new DocumentTransfer.Document
            {
                ContactNo = ContactNo,
                FolderName = item.FolderFullPathAndName,
                FileName = item.ShortSafeFileName,
                Url = item.Tag == null ? string.Empty : item.Tag.ToString(),
                ExternalDocumentId = item.ExternalDocumentId,
                CreationTime = item.Date ?? DateTime.Now
            };
        }

        /// <summary>
        /// The folder chosen in a panel's folder box: the full path of a folder entry, or the
        /// text of a plain entry; empty for the "choose" entry or no choice.
        /// </summary>
        private static string SelectedFolder(ComboBox folderBox)
        {
            var selected = folderBox.SelectedItem;
            string folder = selected is Shared.Data.Model.FolderCbItem folderItem ? folderItem.FolderNameAndPath : selected as string;
            if (folder == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots)
            {
                return string.Empty;
            }

            return folder ?? string.Empty;
        }

        #endregion
    }
}
