/*
 * Connects the add-in's document tree, relations grid, task grid and new-mail list. Document
 * actions (open location, delete, create folder, attach, zip) read Documents.SelectedItems and
 * pass the work to the Documents control. Items whose Tag starts with "http" are first downloaded
 * through NAVService into a timestamped temp folder by getFileFromSharePoint. Recipients come from
 * the selected rows of MyRelations.dgRelations and go through AddItemIntoGrid after a duplicate
 * check. GetRelationContent and GetTodoContent fetch data asynchronously and hand it to update
 * methods, and CreateTreeViewItem builds the tree nodes whose header layout the click and key
 * handlers depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using System.Windows.Documents;
using System.Threading.Tasks;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using System.Windows.Controls;

using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers;

using Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Outlook.Service;



using Microsoft.Office.Tools.Outlook;

using Office = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using System.IO.Compression;
using System.Collections;
using Newtonsoft.Json;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    public partial class Main
    {
        /// <summary>
        /// Method to open the file location of select treeview item
        /// </summary>
        private void OpenFileLocationWrapper()
        {
            // With nothing selected it shows an error and stops; otherwise each selected item is
            // passed to Documents.OpenFilePath in selection order.
            if (Documents.SelectedItems.Count == 0)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage30, "Message ID:049 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            foreach (AbaTreeViewItem item in Documents.SelectedItems)
            {
                Documents.OpenFilePath(item);
            }
        }

        /// <summary>
		/// Method to delete the selected Document from the folder
		/// </summary>
		private void DeleteDocumentWrapper()
        {
            if (Documents.SelectedItems.Count == 0)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage30, "Message ID:449 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The prompt is built as prefix + count + suffix, so three selected items put "3"
            // between the two localized texts.
            MessageBoxResult messageBoxResult = MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.DeleteFilesConfirmation1 + Documents.SelectedItems.Count + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.DeleteFilesConfirmation2, "Message ID:450", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

            // Only OK or Yes continues; Cancel or closing the box returns before anything is
            // deleted.
            if (messageBoxResult != MessageBoxResult.Yes && messageBoxResult != MessageBoxResult.OK)
            {
                return;
            }

            // Passed by ref so each DeleteDocument call can update the running total, which feeds
            // both the summary message and the refresh decision.
            int deleteCounter = 0;

            foreach (AbaTreeViewItem item in Documents.SelectedItems)
            {
                Documents.DeleteDocument(item, ref deleteCounter);
            }

            MessageBox.Show(deleteCounter + " " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.FilesWereDeleted, "Message ID:451", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // The summary is always shown, even for 0, but the tree is reloaded only when at least
            // one deletion was counted.
            if (deleteCounter > 0)
            {
                Documents.RefreshDocuments();
            }
        }

        /// <summary>
        /// Method for create new folder in selected folder
        /// </summary>
        private void CreateFolderWrapper()
        {
            // Clears the previous name and hides the document tree so the create-folder panel
            // takes its place.
            Documents.txtFolderName.Text = "";
            Documents.tvDocumentEntries.Visibility = Visibility.Collapsed;

            #region Subfolders

            // The parent-folder combo box is filled and shown only when the service reports that
            // subfolders are enabled; otherwise both the box and its label are collapsed.
            if (NAVServiceRepository.NAVService.GetShowSubFolders())
            {
                Documents.cbFolderPath.Visibility = Visibility.Visible;
                Documents.txbFolderPath.Visibility = Visibility.Visible;

                var contactEntries = NAVServiceRepository.NAVService.GetContactEntries(ContactNo);
                // Keeps entries whose Indentation equals the number of '/' in FolderName, so "A/B"
                // with Indentation 1 is kept and with Indentation 0 is dropped. Sorting on
                // FolderName + "/" makes a parent such as "A/" a prefix of its children "A/B/", so
                // children follow their parent.
                List<Shared.Data.Model.ContactEntry> folderPaths = contactEntries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList().OrderBy(x => x.FolderName + "/").ToList();

                Documents.cbFolderPath.Items.Clear();
                Documents.cbFolderPath.IsEnabled = true;
                Documents.cbFolderPath.DisplayMemberPath = "FolderDescription";
                Documents.cbFolderPath.SelectedValuePath = "FolderNameAndPath";

                // Index 0 is a plain localized placeholder string, not a FolderCbItem, so it has
                // no FolderNameAndPath value to select.
                Documents.cbFolderPath.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);

                foreach (var item in folderPaths)
                {
                    // Three spaces per '/' in the path, e.g. "A/B/C" has 2 slashes, giving 6
                    // spaces before the last segment "C".
                    var indentation = item.FolderName.Count(f => f == '/') * 3;
                    string fldName = item.FolderName.Split('/').Last();

                    // PadLeft to a total width of indentation + name length adds exactly
                    // indentation spaces, so "C" becomes six spaces then "C".
                    fldName = fldName.PadLeft(indentation + fldName.Length, ' ');

                    // The full path is the selected value, the indented last segment is the
                    // display text, and Level stores the space count as a string.
                    Documents.cbFolderPath.Items.Add(new Shared.Data.Model.FolderCbItem() { FolderNameAndPath = item.FolderName, FolderDescription = fldName, Level = indentation.ToString() });
                }
            }
            else
            {
                Documents.cbFolderPath.Visibility = Visibility.Collapsed;
                Documents.txbFolderPath.Visibility = Visibility.Collapsed;
            }

            #endregion

            // The panel is shown only after the combo box is ready, and focus goes to the name box
            // so typing can start at once.
            Documents.panCreateFolder.Visibility = Visibility.Visible;
            Documents.txtFolderName.Focus();
        }

        #region Create new mail

        /// <summary>
        /// Method for add Recipients (To, CC, BCC)
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        private OperationResult AddMailItemToCreateMailList(Utilities.Utilities.MailDestination destination)
        {
            // The result starts out as a new OperationResult; Succes is set false only on the
            // error paths below, and the messages collect one entry per failing row.
            OperationResult result = new OperationResult();

            if (MyRelations.dgRelations.SelectedItems.Count == 0)
            {
                result.Succes = false;
                result.AddMessage(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage30);
                return result;
            }

            // The prefix is the localized destination label plus ":", e.g. "To:" followed by the
            // address, and the whole string is what the grid and the duplicate check see.
            string destinationPrefix = string.Empty;

            switch (destination)
            {
                case Utilities.Utilities.MailDestination.To:
                    destinationPrefix = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.To + ":";
                    break;
                case Utilities.Utilities.MailDestination.CC:
                    destinationPrefix = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Cc + ":";
                    break;
                case Utilities.Utilities.MailDestination.BCC:
                    destinationPrefix = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Bcc + ":";
                    break;
            }

            foreach (var relation in MyRelations.dgRelations.SelectedItems)
            {
                var email = ((Shared.Data.Model.ContactRelations)relation).ContactEmail;
                // "BLANK" marks a relation without an email. Such rows add an error message but
                // the loop goes on, so a mixed selection adds the valid rows and still returns
                // Succes false.
                if (email != "BLANK")
                {
                    // The check uses the prefixed string, so the same address can be on the To and
                    // CC lists but cannot appear twice on the same list.
                    if (!Mail_HasDuplicateOnList(destinationPrefix + email))
                    {
                        AddItemIntoGrid(destinationPrefix + email, null, destination, false, false);
                        // The first added recipient reveals the create-mail panel and expands it;
                        // later additions leave it as it is.
                        if (CreateMail.Visibility == Visibility.Collapsed)
                        {
                            CreateMail.Visibility = Visibility.Visible;
                            CreateMailExpander.IsExpanded = true;
                        }
                    }
                }
                else
                {
                    result.Succes = false;
                    result.AddMessage(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_email_missing);
                }
            }

            return result;
        }

        /// <summary>
        /// Method for add Attachments
        /// </summary>
        /// <returns></returns>
        private string AddAttachmentToCreateMailList()
        {
            // Returns an empty string on success and a localized error text otherwise.
            if (Documents.SelectedItems.Count == 0)
            {
                return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage30;
            }

            var showAttachment = false;

            foreach (AbaTreeViewItem item in Documents.SelectedItems)
            {
                // Tag holds the item's path or URL; items with a null or empty Tag are skipped
                // without a message.
                if (item.Tag != null)
                {
                    var filePath = item.Tag.ToString();
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        #region Get File from SharePoint

                        // filePath is replaced by the download result; getFileFromSharePoint
                        // returns an empty string for any Tag not starting with "http", which
                        // leads to the error return below.
                        filePath = getFileFromSharePoint(item, ContactNo);
                        if (string.IsNullOrEmpty(filePath))
                        {
                            // Returns at the first failing item; attachments added for earlier
                            // items stay in the grid.
                            return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_file_not_found_on_path;
                        }

                        #endregion

                        FileInfo file = new FileInfo(filePath);
                        if (!file.Exists)
                        {
                            return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_file_not_found_on_path;
                        }

                        if (!Att_HasDuplicateOnList(filePath))
                        {
                            // The fourth argument is true only for .docx, .doc, .xls and .xlsx,
                            // compared case-sensitively, so ".DOCX" gives false; the display name
                            // is ShortSafeFileName, the path the resolved temp file.
                            AddItemIntoGrid(item.ShortSafeFileName, filePath, Utilities.Utilities.MailDestination.Attachment, (file.Extension == ".docx" || file.Extension == ".doc" || file.Extension == ".xls" || file.Extension == ".xlsx"), true);
                            showAttachment = true;
                        }
                    }
                }
            }

            // The non-short-circuit & evaluates both bools with the same result as &&. The panel
            // opens only if something was added, and the tree is then set to 350 high to make
            // room.
            if (CreateMail.Visibility == Visibility.Collapsed & showAttachment)
            {
                CreateMail.Visibility = Visibility.Visible;
                CreateMailExpander.IsExpanded = true;
                Documents.tvDocumentEntries.Height = 350;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds "&lt;temp root&gt;&lt;yyyyMMddHHmmss&gt;\&lt;first item name without
        /// extension&gt;.zip", e.g. a first item "Report.pdf" gives
        /// "...\&lt;timestamp&gt;\Report.zip"; returns an empty string when nothing is selected.
        /// </summary>
        private string GetZipFileName()
        {
            if (Documents.SelectedItems.Count == 0)
            {
                return string.Empty;
            }

            AbaTreeViewItem firstItem = Documents.SelectedItems.First();

            Utilities.Utilities u = new Utilities.Utilities();

            var tempPath = string.Format("{0}{1}", u.GetTempPriteniaDirectory(), DateTime.Now.ToString("yyyyMMddHHmmss"));

            // File.Exists is false for a directory path, so CreateDirectory runs every time; it
            // does nothing when the folder already exists.
            if (!File.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            return string.Format("{0}\\{1}.{2}", tempPath, Path.GetFileNameWithoutExtension(firstItem.ShortSafeFileName), "zip");
        }

        /// <summary>
        /// Method for Add zip file to attachment
        /// </summary>
        /// <returns></returns>
        private string AddZipToCreateMailList()
        {
            // Same return contract as AddAttachmentToCreateMailList: an empty string on success, a
            // localized error otherwise.
            if (Documents.SelectedItems.Count == 0)
            {
                return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage30;
            }

            var showZipAttachment = false;
            var zipFileName = GetZipFileName();
            // The archive file is created in Create mode before the loop, and entries are added as
            // each selected file is resolved.
            var zip = ZipFile.Open(zipFileName, ZipArchiveMode.Create);
            foreach (AbaTreeViewItem item in Documents.SelectedItems)
            {
                if (item.Tag != null)
                {
                    var filePath = item.Tag.ToString();
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        #region Get File from SharePoint

                        filePath = getFileFromSharePoint(item, ContactNo);
                        if (string.IsNullOrEmpty(filePath))
                        {
                            return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_file_not_found_on_path;
                        }

                        #endregion

                        if (!new FileInfo(filePath).Exists)
                        {
                            return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_file_not_found_on_path;
                        }

                        // The entry name is the file name only, so every file sits at the archive
                        // root whatever folder it came from.
                        zip.CreateEntryFromFile(filePath, Path.GetFileName(filePath), CompressionLevel.Optimal);
                        showZipAttachment = true;
                    }
                }
            }

            // The grid entry for the zip is added before Dispose, and Dispose then finishes
            // writing the archive to zipFileName.
            AddItemIntoGrid(Path.GetFileName(zipFileName), zipFileName, Utilities.Utilities.MailDestination.Attachment, false, true);
            zip.Dispose();

            // The panel and tree height are changed only when at least one file went into the
            // archive.
            if (CreateMail.Visibility == Visibility.Collapsed & showZipAttachment)
            {
                CreateMail.Visibility = Visibility.Visible;
                CreateMailExpander.IsExpanded = true;
                Documents.tvDocumentEntries.Height = 350;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string unless the item has a ShortSafeFileName and a Tag starting with
        /// "http". Otherwise it downloads the file through a new NAVService, decodes it and writes
        /// it to a timestamped temp folder, returning the written path.
        /// </summary>
        internal static string getFileFromSharePoint(AbaTreeViewItem item, string contactNo)
        {
            if (item == null || string.IsNullOrEmpty(item.ShortSafeFileName) || item.Tag == null || string.IsNullOrEmpty(item.Tag.ToString()) || !item.Tag.ToString().StartsWith("http"))
            {
                return string.Empty;
            }

            Utilities.Utilities u = new Utilities.Utilities();
            // The folder name has second precision, so calls within the same second share one
            // folder, and a file with the same name there is overwritten by File.WriteAllBytes.
            var tempPath = string.Format("{0}{1}", u.GetTempPriteniaDirectory(), DateTime.Now.ToString("yyyyMMddHHmmss"));
            var filePath = string.Format("{0}\\{1}", tempPath, Path.GetFileName(item.ShortSafeFileName));

            NAVService navService = new NAVService();
            var response = navService.GetSharePointFile(item.Tag.ToString());

            // The temp folder is created before the service result is checked, so it exists even
            // when the download fails.
            if (!File.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // TrimFilePathAndName may change filePath through ref; the adjusted path is the one
            // written to and returned.
            u.TrimFilePathAndName(ref filePath);
            if (!response.Succes)
            {
                return string.Empty;
            }

            // The first message of a successful response is read as the Base64 file content,
            // decoded and written in one call.
            File.WriteAllBytes(filePath, Convert.FromBase64String(response.MessageList.First()));

            return filePath;
        }

        #endregion

        #region Tasks

        /// <summary>
		/// Method for update list of task an NAV
		/// </summary>
		private async void CloseTasks()
        {
            bool isChanged = false;
            Shared.Data.Model.ToDo todo = null;

            for (int i = 0; i < myselectedIndex.Count; i++)
            {
                int index = myselectedIndex.ElementAt(i);
                todo = (Shared.Data.Model.ToDo)MyTasks.dgTasks.Items.GetItemAt(index);
                try
                {
                    if (NAVServiceRepository.NAVService.CloseTodo(todo.No))
                    {
                        isChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    Shared.Data.Helpers.Helpers.TrackEvent("Error 054", ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:054 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                }
            }

            // The task list is reloaded only if at least one CloseTodo call returned true.
            if (isChanged)
            {
                await GetTodoContent(ContactNo);
            }
        }

        #endregion


        #region UI Updates

        /// <summary>
        /// Runs only when Helpers.IsConnected is true. The service returns a pair: Item1 fills the
        /// relations grid, Item2 fills the recipient list for new interactions.
        /// </summary>
        internal async Task GetRelationContent(string matterNo, string companyNo, string contactType)
        {
            if (Shared.Data.Helpers.Helpers.IsConnected())
            {
                PictureHelper picHelp = new PictureHelper();

                NAVService navService = new NAVService();
                try
                {
                    var relationsWithRecipients = await navService.GetRelationWithContactsAsync(matterNo, companyNo, ContactNo, contactType, Repository.PriteniaSetupRepository.PriteniaSetup.JobContactType);

                    var relations = relationsWithRecipients.Item1;
                    IList<Shared.Data.Model.ContactRelations> recipients = relationsWithRecipients.Item2;

                    var contactList = new List<RelationItemSmall>();

                    foreach (var contact in relations)
                    {
                        // Each relation is copied field by field into a RelationItemSmall so an
                        // icon can be attached for the grid.
                        RelationItemSmall item = new RelationItemSmall
                        {
                            Contact1 = contact.Contact1,
                            Contact2 = contact.Contact2,
                            Contact2companyName = contact.Contact2companyName,
                            Contact2name = contact.Contact2name,
                            ContactEmail = contact.ContactEmail,
                            ContactType = contact.ContactType,
                            DmDescription = contact.DmDescription,
                            Relation = contact.Relation,
                            RelationDescription = contact.RelationDescription,
                            VmCaseId = contact.VmCaseId,
                            Attention = contact.Attention,
                            AttentionNo = contact.AttentionNo,
                            RelationNo = contact.RelationNo,
                        };

                        BitmapImage image;
                        // "BLANK" rows get the no-mail icon, all others the message icon.
                        if (item.ContactEmail == "BLANK")
                        {
                            image = picHelp.LoadBitmapFromResource("No_Mail.png");
                        }
                        else
                        {
                            image = picHelp.LoadBitmapFromResource("Message.png");
                        }
                        // A frozen BitmapImage is read-only and can be used from other threads, so
                        // the grid can show it even if this code did not run on the UI thread.
                        image.Freeze();
                        item.Image = image;

                        contactList.Add(item);
                    }

                    Logging.Info("GetRelationContent loaded");
                    // The extra object argument only fills the dummy parameter that both update
                    // delegates take.
                    UpdateRelationUI(contactList.ToArray(), new object());

                    UpdateRecipientListViewUI(recipients, new object());
                }
                catch (Exception ex)
                {
                    Shared.Data.Helpers.Helpers.TrackEvent("Error 055", ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:055 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                }
            }
        }

        private void UpdateRelationUI(RelationItemSmall[] contactRelations, object dummy)
        {
            // If called off the grid's dispatcher thread, it posts itself back with the same
            // arguments through BeginInvoke and returns; ItemsSource is only set on the UI thread.
            if (!MyRelations.dgRelations.Dispatcher.CheckAccess())
            {
                MyRelations.dgRelations.Dispatcher.BeginInvoke(
                    new UpdateRelationUIDelegate(UpdateRelationUI), new object[] { contactRelations, dummy });
                return;
            }
            MyRelations.dgRelations.ItemsSource = contactRelations;

            Logging.Info("UpdateRelationUI");
        }

        private void UpdateRecipientListViewUI(IList<Shared.Data.Model.ContactRelations> contacts, object dummy)
        {
            if (!NewInteraction.lbRecipients.Dispatcher.CheckAccess())
            {
                NewInteraction.lbRecipients.Dispatcher.BeginInvoke(
                    new UpdateRecipientListViewUIDelegate(UpdateRecipientListViewUI), new object[] { contacts, dummy });
                return;
            }

            // The list is enabled, cleared and filled again on every call, so earlier recipients
            // never stay on it.
            NewInteraction.lbRecipients.IsEnabled = true;

            NewInteraction.lbRecipients.Items.Clear();

            foreach (var item in contacts)
            {
                // RelationNo becomes the checkbox Tag as a string, together with the attention
                // number and the relation type.
                RelationCheckBoxItem checkItem = CreateCheckBox(item.DmDescription, item.RelationNo.ToString(), item.AttentionNo, item.Relation);

                NewInteraction.lbRecipients.Items.Add(checkItem);

                // Logged once for each added recipient.
                Logging.Info("UpdateRecipientListViewUI");
            }
        }

        private RelationCheckBoxItem CreateCheckBox(string content, string tag, string attentionNo, string relationType)
        {
            // Two leading spaces are added to the content so the label stands clear of the
            // checkbox.
            return new RelationCheckBoxItem() { Tag = tag, AttentionNo = attentionNo, RelationType = relationType, Content = "  " + content, VerticalAlignment = VerticalAlignment.Center, Padding = new Thickness(2) };
        }

        /// <summary>
        /// When iconFile is non-null, the header is a horizontal StackPanel holding an optional
        /// checkbox (file nodes), an optional text, the icon and the header text. Control names
        /// come from DateTime.Now.Ticks with "c", "cb" and "tb" prefixes.
        /// </summary>
        internal AbaTreeViewItem CreateTreeViewItem(string header, string iconFile, string name, string tag, string dataSourceFile = "",
            DateTime? theDate = null, bool isFileNode = true,
            string txtBeforeImg = "", string folderFullPathAndName = "", string externalDocumentId = "")
        {
            PictureHelper hpr = new PictureHelper();

            AbaTreeViewItem item = new AbaTreeViewItem();
            StackPanel sp = new StackPanel();
            var unixTimestamp = DateTime.Now.Ticks.ToString();

            if (iconFile != null)
            {
                sp.Orientation = Orientation.Horizontal;

                if (isFileNode)
                {
                    // For file nodes the checkbox is the first child, and makeTreeViewItemSelected
                    // and toggleTreeViewItem read it from Children[0].
                    CheckBox cb = new CheckBox
                    {
                        Name = "cb" + unixTimestamp,
                        VerticalAlignment = VerticalAlignment.Center,
                        Focusable = false
                    };

                    cb.Click += new RoutedEventHandler(cb_Click);

                    sp.Children.Add(cb);
                }

                BitmapImage bmpImage = hpr.LoadBitmapFromResource(iconFile);

                Image img = new Image
                {
                    Height = 14,
                    Source = bmpImage,
                    Margin = new Thickness(4, 0, 0, 0)
                };

                if (!string.IsNullOrEmpty(txtBeforeImg))
                {
                    // Setting Text replaces the Run passed to the constructor, so this block shows
                    // txtBeforeImg, not the header.
                    TextBlock tb = new TextBlock(new Run("  " + header))
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(4, 0, 0, 0),
                        Text = txtBeforeImg
                    };
                    sp.Children.Add(tb);
                }

                sp.Children.Add(img);
            }
            // The header text is added whether or not an icon was given, so a node without an icon
            // shows only its text.
            TextBlock headerTextBlock = new TextBlock(new Run("  " + header)) { Name = "tb" + unixTimestamp, VerticalAlignment = VerticalAlignment.Center };
            sp.Children.Add(headerTextBlock);

            // Mouse and key handlers are wired to every node; each handler checks IsSelectableNode
            // before acting.
            item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(child_PreviewMouseLeftButtonDown);
            item.PreviewMouseRightButtonDown += new MouseButtonEventHandler(child_PreviewMouseRightButtonDown);
            item.PreviewKeyDown += new KeyEventHandler(child_PreviewKeyDown);
            item.PreviewMouseDoubleClick += new MouseButtonEventHandler(child_PreviewMouseDoubleClick);

            item.Header = sp;
            // Tag and FullPathAndName both get tag, which is the path or URL that the attach, zip
            // and open actions later read.
            item.Tag = tag;
            item.DataSourceFile = dataSourceFile;
            item.FullPathAndName = tag;
            item.DisplayName = header;
            item.Date = theDate;
            item.ShortSafeFileName = name;
            item.FolderFullPathAndName = folderFullPathAndName;
            item.ExternalDocumentId = externalDocumentId;
            item.Name = "c" + unixTimestamp;
            item.IsSelectableNode = isFileNode;

            return item;
        }

        /// <summary>
        /// Builds a disabled tree item showing a bordered box with one line per entry: the name in
        /// bold followed by ": " and then the value, which is left out when null.
        /// </summary>
        internal TreeViewItem CreateSubTVIInfoItem(List<AbaDictionaryItem> infoItem)
        {
            TreeViewItem tvItem = new TreeViewItem();
            Border border = new Border();

            SolidColorBrush borderColor = new SolidColorBrush(Colors.DarkSlateGray);
            SolidColorBrush backgroundColor = new SolidColorBrush(Colors.WhiteSmoke);

            border.BorderThickness = new Thickness(1);
            border.CornerRadius = new CornerRadius(2, 2, 2, 2);
            border.BorderBrush = borderColor;
            border.Background = backgroundColor;

            StackPanel sp = new StackPanel();
            sp.Margin = new Thickness(10, 10, 10, 10);
            sp.Orientation = Orientation.Vertical;

            foreach (AbaDictionaryItem item in infoItem)
            {
                StackPanel subSp = new StackPanel();
                subSp.Orientation = Orientation.Horizontal;

                // Each name comes from the current tick count, so controls made in quick
                // succession can share a name.
                var unixTimestamp = DateTime.Now.Ticks.ToString();
                TextBlock tb_name = new TextBlock(new Run(item.Name + ": "));
                tb_name.Name = "tb" + unixTimestamp;
                tb_name.VerticalAlignment = VerticalAlignment.Center;
                tb_name.FontWeight = FontWeights.Bold;
                subSp.Children.Add(tb_name);

                unixTimestamp = DateTime.Now.Ticks.ToString();
                if (item.Value != null)
                {
                    TextBlock tb_value = new TextBlock(new Run(" " + item.Value.ToString()));
                    tb_value.Name = "tb" + unixTimestamp;
                    tb_value.VerticalAlignment = VerticalAlignment.Center;
                    tb_value.FontStyle = FontStyles.Normal;
                    subSp.Children.Add(tb_value);
                }

                sp.Children.Add(subSp);
            }

            border.Child = sp;

            // Disabled, so the info box cannot be selected or clicked like a document node.
            tvItem.IsEnabled = false;
            tvItem.Header = border;

            return tvItem;
        }

        //---------------------------Events-------------------------------------

        /// <summary>
		/// Check if user made double click
		/// </summary>
		/// <param name="sender">TreeViewItem from double click</param>
		/// <param name="e"></param>
        private void child_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens the file only for selectable nodes.
            AbaTreeViewItem item = (AbaTreeViewItem)sender;
            if (item.IsSelectableNode)
            {
                Documents.OpenFile(item);
            }
        }

        /// <summary>
        /// Clicking the box also fires the item's PreviewMouseLeftButtonDown, which toggles it; the
        /// checkbox's own toggle happens before Click, so inverting it here leaves a net single
        /// toggle.
        /// </summary>
        private void cb_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            checkBox.IsChecked = !checkBox.IsChecked;
        }

        /// <summary>
        /// Check if user made left click
        /// </summary>
        /// <param name="sender">TreeViewItem from left click</param>
        /// <param name="e"></param>
        private void child_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left press anywhere on a selectable node flips its checkbox.
            AbaTreeViewItem item = (AbaTreeViewItem)sender;
            if (item.IsSelectableNode)
            {
                toggleTreeViewItem(item);
            }
        }

        /// <summary>
        /// check if user made a rigth click
        /// </summary>
        /// <param name="sender">TreeViewItem from rigth click</param>
        /// <param name="e"></param>
        private void child_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press only ever checks the box and never clears it, so the node being acted
            // on is always marked.
            AbaTreeViewItem item = (AbaTreeViewItem)sender;
            if (item.IsSelectableNode)
            {
                makeTreeViewItemSelected(item);
            }
        }

        /// <summary>
        /// chekc if user uses spacebar on the TreeViewItem
        /// </summary>
        /// <param name="sender">TreeViewItem that user is using the spacebar on</param>
        /// <param name="e"></param>
        private void child_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space flips the checkbox and Return opens the file; both apply only to selectable
            // nodes.
            AbaTreeViewItem item = (AbaTreeViewItem)sender;
            if ((e.Key == Key.Space) && item.IsSelectableNode)
            {
                toggleTreeViewItem(item);
            }

            if ((e.Key == Key.Return) && item.IsSelectableNode)
            {
                Documents.OpenFile(item);
            }
        }

        /// <summary>
        ///Check checkBox on selected item
        /// </summary>
        /// <param name="item">TreeViewItem to select</param>
        private void makeTreeViewItemSelected(AbaTreeViewItem item)
        {
            // The header's first child is cast to CheckBox, which holds for selectable nodes built
            // by CreateTreeViewItem with a non-null iconFile.
            CheckBox cb_mark = (CheckBox)((StackPanel)item.Header).Children[0];
            cb_mark.IsChecked = true;
        }

        /// <summary>
        /// Change checkBox status on selected item
        /// </summary>
        /// <param name="item">TreeViewItem to change</param>
        private void toggleTreeViewItem(AbaTreeViewItem item)
        {
            CheckBox cb_mark = (CheckBox)((StackPanel)item.Header).Children[0];
            cb_mark.IsChecked = !cb_mark.IsChecked;
        }

        #endregion

        #region ToDos

        public async Task GetTodoContent(string contactNo)
        {
            NAVService navService = new NAVService();
            try
            {
                // Loads the to-dos for the given contact and passes them to UpdateTodoUI; any
                // exception is tracked and shown with ID 056.
                Shared.Data.Model.ToDo[] todos = await navService.GetTodosAsync(contactNo);

                UpdateTodoUI(todos, new object());
            }
            catch (Exception ex)
            {
                Shared.Data.Helpers.Helpers.TrackEvent("Error 056", ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:056 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
        }

        #endregion
    }
}
