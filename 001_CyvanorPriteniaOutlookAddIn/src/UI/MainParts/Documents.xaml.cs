/*
 * Shows a contact's documents in a WPF tree, either as folder nodes with documents under them or
 * as a flat list sorted newest first, and lets the user select, copy, open, locate and delete
 * them. GetContactEntries fetches the contact's entries from NAVServiceRepository.NAVService,
 * splits them by Indentation into folder headers and document rows, and passes both to
 * UpdateDocumentUI. UpdateDocumentUI moves to the UI thread and rebuilds tvDocumentEntries,
 * calling AddChildNodes recursively when subfolders are enabled. Each node's selection state is
 * the CheckBox that is the first child of its header StackPanel, which SelectedItems,
 * FileArrayFromDocumentTree and DeselectAllItems all read. A background thread waits on
 * ThisAddIn.ReloadDocumentList and reloads each time it is signalled, and the sync, filter and
 * reset buttons and cbHideFolders also trigger reloads.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for Documents.xaml
    /// </summary>
    public partial class Documents : UserControl
    {
        /// <summary>
        /// Holds btnSync's background brush as it was when the control was built. It is static, so
        /// each new Documents instance overwrites it.
        /// </summary>
        private static Brush NormalBrush;
        /// <summary>
        /// Buffer that the SelectedItems getter clears and refills on every read.
        /// CopyDocumentsToClipboard reads this field directly, so it stays null, and copying does
        /// nothing, until the getter has run at least once.
        /// </summary>
        private List<AbaTreeViewItem> selectedItems;

        public delegate void GetContactEntries2Delegate();
        /// <summary>
        /// Signature used to re-dispatch UpdateDocumentUI onto the tree's Dispatcher when it is
        /// called from a non-UI thread.
        /// </summary>
        private delegate void UpdateDocumentUIDelegate(IList<ContactEntry> headers, IList<ContactEntry> contents, TreeView tv, string searchString);

        public Documents()
        {
            InitializeComponent();
            // Captures the sync button's default background after InitializeComponent, since the
            // XAML-defined controls only exist after that call.
            NormalBrush = btnSync.Background;
            // Starts from an empty tree. Items appear only after GetContactEntries runs with a
            // non-empty ContactNo.
            tvDocumentEntries.Items.Clear();

            // Reload listener: it blocks on the add-in's wait handle and reloads the list each
            // time that handle is signalled, for the whole lifetime of the process.
            var thread = new Thread(() =>
            {
                // A background thread does not keep the process alive, so this endless loop ends
                // when the host shuts down.
                Thread.CurrentThread.IsBackground = true;
                while (true)
                {
                    // Blocks until ReloadDocumentList is signalled. Whether one signal wakes it
                    // once or repeatedly depends on the handle's reset mode, which is set where
                    // ThisAddIn creates it.
                    ThisAddIn.ReloadDocumentList.WaitOne();
                    // ClearDocuments touches controls, so it marshals to the UI thread itself.
                    // This background thread must not touch the controls directly.
                    ClearDocuments();
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Clears the search box and reloads the full list for the current ContactNo. It can be
        /// called from any thread.
        /// </summary>
        public void ClearDocuments()
        {
            // Dispatcher.Invoke blocks the caller until the UI thread has run the action.
            // GetContactEntries is not awaited, so the reload finishes asynchronously after Invoke
            // returns.
            this.Dispatcher.Invoke(new Action(() =>
            {
                txtSearch_Documents.Text = string.Empty;
                // An empty search string matches every document, so this shows all entries for the
                // contact.
                GetContactEntries(ContactNo, txtSearch_Documents.Text);
            }));
        }

        /// <summary>
        /// Reloads with the current search text kept, unlike ClearDocuments. It is used after a
        /// sync and when the folder view is toggled.
        /// </summary>
        public void RefreshDocuments()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                GetContactEntries(ContactNo, txtSearch_Documents.Text);
            }));
        }

        /// <summary>
        /// Raised by imgMore_MouseDown with the filter panel's new visibility, so a host can resize
        /// or re-lay out around it.
        /// </summary>
        public event Action<Visibility> MoreFilterVisibilityChanged;

        /// <summary>
        /// Contact whose documents are loaded. A null or empty value makes GetContactEntries return
        /// without changing the tree.
        /// </summary>
        public string ContactNo { get; set; }

        /// <summary>
        /// Builds the list of checked nodes on each read by walking the current tree. It returns
        /// the same list instance each time, so a caller holding an earlier result sees it change.
        /// </summary>
        public List<AbaTreeViewItem> SelectedItems
        {
            get
            {
                if (selectedItems == null)
                {
                    selectedItems = new List<AbaTreeViewItem>();
                }

                selectedItems.Clear();

                // When cbHideFolders is checked, the tree is flat and its root items are the
                // documents. Otherwise the roots are folders and only their descendants are
                // examined.
                if (tvDocumentEntries.Items.Count > 0)
                {
                    if (cbHideFolders.IsChecked == true)
                    {
                        // The foreach casts every root to AbaTreeViewItem, so the tree must
                        // contain only that item type.
                        foreach (AbaTreeViewItem tvitem in tvDocumentEntries.Items)
                        {
                            StackPanel panHead = (StackPanel)tvitem.Header;
                            var checkbox = new CheckBox();

                            // The selection checkbox is expected to be the first element of the
                            // header panel that CreateTreeViewItem builds. A header with no
                            // children would throw here.
                            UIElement firstChild = panHead.Children[0];
                            var compareTo = checkbox.GetType();
                            // Treats the first child as the selection box only when its type and
                            // CheckBox are related by inheritance in either direction. Folder
                            // headers whose first child is something else are skipped.
                            if ((firstChild.GetType()
                                .IsAssignableFrom(compareTo) || compareTo
                                     .IsAssignableFrom(firstChild.GetType())))
                            {
                                var isChecked = ((CheckBox) firstChild).IsChecked;
                                // Assumes a two-state box: reading .Value on a null IsChecked
                                // throws InvalidOperationException.
                                if (isChecked.Value)
                                {
                                    selectedItems.Add(tvitem);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (AbaTreeViewItem tvitem in tvDocumentEntries.Items)
                        {
                            // Folder mode: root folders themselves are not tested, only their
                            // descendants at any depth.
                            AddChildSelectedItems(tvitem);
                        }
                    }
                }

                return selectedItems;
            }
        }

        /// <summary>
        /// Depth-first walk that adds every checked descendant of parentItem to selectedItems. Each
        /// child is tested before its own children, so a checked folder is listed before checked
        /// items inside it.
        /// </summary>
        private void AddChildSelectedItems(TreeViewItem parentItem)
        {
            if (parentItem.Items.Count > 0)
            {
                foreach (AbaTreeViewItem tvitem in parentItem.Items)
                {
                    StackPanel panHead = (StackPanel)tvitem.Header;
                    var checkbox = new CheckBox();

                    UIElement firstChild = panHead.Children[0];
                    var compareTo = checkbox.GetType();
                    if ((firstChild.GetType()
                        .IsAssignableFrom(compareTo) || compareTo
                             .IsAssignableFrom(firstChild.GetType())))
                    {
                        if (((CheckBox)firstChild).IsChecked.Value)
                        {
                            selectedItems.Add(tvitem);
                        }
                    }

                    // Recurses into every child whether or not it is checked, so checked items
                    // inside unchecked subfolders are still found.
                    AddChildSelectedItems(tvitem);
                }
            }
        }

        /// <summary>
        /// Toggles the extra-filter panel and swaps its icon and tooltip between the show and hide
        /// variants, then notifies listeners.
        /// </summary>
        private void imgMore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var pictureHelper = new PictureHelper();

            if (panMoreFilters.Visibility == Visibility.Collapsed)
            {
                panMoreFilters.Visibility = Visibility.Visible;
                imgMoreFilter.Source = pictureHelper.LoadBitmapFromResource("Less.png");
                imgMoreFilter.ToolTip = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_ToolTipHideFilter;
            }
            else
            {
                panMoreFilters.Visibility = Visibility.Collapsed;
                imgMoreFilter.Source = pictureHelper.LoadBitmapFromResource("More.png");
                imgMoreFilter.ToolTip = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_ToolTipShowFilter;
            }

            // Raised after the toggle, so handlers receive the state now shown.
            MoreFilterVisibilityChanged(panMoreFilters.Visibility);
        }



        #region PUBLIC METHODS

        /// <summary>
        /// Puts local temp copies of the checked documents on the clipboard as a file-drop list, so
        /// they can be pasted in the shell or another application.
        /// </summary>
        public void CopyDocumentsToClipboard()
        {
            // selectedItems is the buffer from the last SelectedItems read, so the count checked
            // here reflects selection at that time. The files themselves are collected afresh from
            // the tree below.
            if (selectedItems !=null)
            {
                if (selectedItems.Count == 0)
                {
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_NothingSelected, $@"Message ID:072 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_ClipboardError}");
                    return;
                }

                // Only checked documents that exist on disk and copy successfully to the temp
                // folder end up in the list. If all of them fail, message 073 is shown and nothing
                // is placed on the clipboard.
                var fileDropList = FileArrayFromDocumentTree();
                if (fileDropList.Count == 0)
                {
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_DocNotFound, $@"Message ID:073 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.FailCopyToClipboard}");
                    return;
                }

                var fileDrop = new DataObject();
                fileDrop.SetFileDropList(fileDropList);

                // The four-byte value is written under the standard "Preferred DropEffect"
                // clipboard format, which tells the paste target which drop effect to use for
                // these files.
                using (MemoryStream dropEffect = new MemoryStream(4))
                {
                    Byte[] moveEffect = new Byte[] { 0x05, 0x00, 0x00, 0x00 };
                    dropEffect.Write(moveEffect, 0, moveEffect.Length);
                    fileDrop.SetData("Preferred DropEffect", dropEffect);
                }

                // Clipboard.SetDataObject must run on an STA thread, which the WPF UI thread that
                // handles these calls is.
                Clipboard.SetDataObject(fileDrop);
            }
        }

        #endregion

        /// <summary>
        /// Returns temp-folder paths of copies of every checked document anywhere in the tree. It
        /// re-reads the checkboxes rather than using selectedItems.
        /// </summary>
        private StringCollection FileArrayFromDocumentTree()
        {
            var fileDropList = new StringCollection();
            var utilities = new Utilities.Utilities();

            // ItemContainers yields the TreeView itself plus every node, and each one's direct
            // children are tested. Every node at any depth is therefore examined exactly once, as
            // a child of its parent.
            foreach (ItemsControl tvitem in ItemContainers(tvDocumentEntries))
            {
                if (tvitem.Items.Count > 0)
                {
                    foreach (AbaTreeViewItem item in tvitem.Items)
                    {
                        StackPanel panHead = (StackPanel)item.Header;
                        var checkbox = new CheckBox();

                        UIElement firstChild = panHead.Children[0];
                        var compareTo = checkbox.GetType();

                        if ((firstChild.GetType()
                            .IsAssignableFrom(compareTo) || compareTo
                                 .IsAssignableFrom(firstChild.GetType())))
                        {
                            var isChecked = ((CheckBox) firstChild).IsChecked;
                            if (isChecked.Value)
                            {
                                // FullPathAndName is the local path the item was created with.
                                // Items without a local file fail File.Exists and are skipped
                                // silently.
                                string storedFilePath = item.FullPathAndName;
                                if (File.Exists(storedFilePath))
                                {
                                    // The copy is named after DisplayName. On success, the first
                                    // message holds the path of the new copy.
                                    OperationResult copyOperation = utilities.CopyFileToTempFolder(storedFilePath, item.DisplayName);
                                    if (copyOperation.Succes)
                                    {
                                        fileDropList.Add(copyOperation.MessageList.First());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return fileDropList;
        }

        /// <summary>
        /// Lazy pre-order enumeration: the parent first, then each subtree in item order. Every
        /// child is cast to TreeViewItem.
        /// </summary>
        private IEnumerable<ItemsControl> ItemContainers(ItemsControl parent)
        {
            yield return parent;
            foreach (TreeViewItem child in parent.Items)
            {
                foreach (ItemsControl container in ItemContainers(child))
                {
                    yield return container;
                }
            }
        }

        /// <summary>
        /// Unchecks every selection checkbox in the tree at any depth, using the same traversal and
        /// type test as FileArrayFromDocumentTree.
        /// </summary>
        public void DeselectAllItems()
        {
            foreach (ItemsControl tvitem in ItemContainers(tvDocumentEntries))
            {
                if (tvitem.Items.Count > 0)
                {
                    foreach (AbaTreeViewItem item in tvitem.Items)
                    {
                        StackPanel panHead = (StackPanel)item.Header;
                        var checkbox = new CheckBox();

                        UIElement firstChild = panHead.Children[0];
                        var compareTo = checkbox.GetType();
                        if ((firstChild.GetType()
                            .IsAssignableFrom(compareTo) || compareTo
                                 .IsAssignableFrom(firstChild.GetType())))
                        {
                            // Setting IsChecked raises the box's Unchecked event, so any handler
                            // wired to it runs once per box cleared here.
                            CheckBox cb = (CheckBox)firstChild;
                            if (cb.IsChecked.Value)
                            {
                                cb.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads using the current search text. The returned Task is not awaited, and errors are
        /// handled inside GetContactEntries.
        /// </summary>
        private void btnFiltrer_Click(object sender, RoutedEventArgs e)
        {
            GetContactEntries(ContactNo, txtSearch_Documents.Text);
        }

        /// <summary>
        /// Clears the filter and reloads the unfiltered list for the same contact.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            txtSearch_Documents.Text = string.Empty;
            GetContactEntries(ContactNo, txtSearch_Documents.Text);
        }


        /// <summary>
        /// Passes an empty contact number, so GetContactEntries returns immediately without
        /// touching the tree.
        /// </summary>
        public void GetContactEntries2()
        {
            GetContactEntries("", "");
        }

        /// <summary>
        /// Loads the contact's entries and splits them into folder headers and documents one level
        /// deeper. UpdateDocumentUI then rebuilds the tree from them. Any failure is logged,
        /// tracked as "Error 074" and shown, not rethrown.
        /// </summary>
        public async Task GetContactEntries(string contactNo, string searchString = "")
        {
            // Returning here keeps the existing tree as it is.
            if (string.IsNullOrEmpty(contactNo)) { return; }

            try
            {
                // After this await the method may resume off the UI thread. UpdateDocumentUI
                // therefore checks thread access itself.
                List<ContactEntry> entries = await NAVServiceRepository.NAVService.GetContactEntriesAsync(contactNo);

                var contents = entries;
                var headers = new List<ContactEntry>();
                var contentsNext = new List<ContactEntry>();

                // With subfolders enabled, a header's depth follows its path. For example,
                // FolderName "A/B" has one '/', so a header for it has Indentation 1 and its
                // documents have Indentation 2. Without subfolders, only Indentation 0 headers and
                // Indentation 1 documents are used.
                if (NAVServiceRepository.NAVService.GetShowSubFolders())
                {
                    // FolderName must be non-null for every entry here, or Count throws and the
                    // catch below reports it.
                    headers = contents.Where(x => x.Indentation == x.FolderName.Count(c => c == '/')).ToList();
                    contentsNext = contents.Where(x => x.Indentation == x.FolderName.Count(c => c == '/') + 1).ToList();
                }
                else
                {
                    headers = contents.Where(x => x.Indentation == 0).ToList();
                    contentsNext = contents.Where(x => x.Indentation == 1).ToList();
                }

                // Only contentsNext is passed on. Entries at any other indentation are not shown.
                UpdateDocumentUI(headers, contentsNext, tvDocumentEntries, searchString);
            }
            catch (Exception ex)
            {
                Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 074", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(ex.Message, $@"Message ID:074 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption}");
            }
        }

        /// <summary>
        /// Rebuilds tv from scratch. In flat mode, contents become the items. In folder mode,
        /// headers become folders and contents are placed under the folder whose FolderName matches
        /// exactly.
        /// </summary>
        private void UpdateDocumentUI(IList<ContactEntry> headers, IList<ContactEntry> contents,
       TreeView tv, string searchString)
        {
            // Entered from GetContactEntries after an await. This re-posts the same call
            // asynchronously to the UI thread and returns at once.
            if (!tv.Dispatcher.CheckAccess())
            {
                // recursively call this method on the main thread, to ensure that controls
                // are always accessed on that thread
                tv.Dispatcher.BeginInvoke(new UpdateDocumentUIDelegate(UpdateDocumentUI),
                                          headers, contents, tv, searchString);
                return;
            }

            btnSync.Visibility = Visibility.Visible;
            tv.Visibility = Visibility.Visible;
            // All previous nodes are discarded, so checkbox selections do not survive a reload.
            tv.Items.Clear();
            int itemCounter = 0;

            // Flat mode: folders are ignored and every matching document becomes a root item.
            if (cbHideFolders.IsChecked == true)
            {
                // Case-insensitive substring match on Description. Documents with a null
                // Description are always excluded, even with an empty search.
                var records = contents.Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower())).OrderByDescending(c => c.CreationTime).ToList();

                if (records.Count > 0 || string.IsNullOrEmpty(searchString))
                {
                    foreach (var record in records)
                    {
                        string toolTip = "";
                        string url = "";
                        string iconFile = "";
                        string dataSourceTag = "";

                        DateTime? creationTime = null;
                        string fileExtension = string.Empty;

                        string safeFilename = "";

                        itemCounter++;

                        // With the timestamp-before-filename setting, the creation time goes into
                        // safeFilename for the item to show. Otherwise it is appended to the
                        // tooltip.
                        if (NAVServiceRepository.NAVService.GetTimestampBeforeFilename())
                        {
                            toolTip = record.Description;
                            // CreationTime is converted to local time before formatting, so the
                            // text depends on the machine's time zone.
                            safeFilename = $@"({record.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm")})";
                        }
                        else
                        {
                            toolTip = $@"{record.Description} ({record.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm")})";
                        }

                        creationTime = record.CreationTime;
                        url = record.Url;

                        if (!string.IsNullOrEmpty(record.Url))
                        {
                            // The extension is taken from the lower-cased Url only to choose an
                            // icon. An empty Url gives an empty extension, which still goes
                            // through the icon lookup.
                            fileExtension = Path.GetExtension(record.Url.ToLower());
                        }

                        if (!string.IsNullOrEmpty(record.DataSourceFile))
                        {
                            dataSourceTag = record.DataSourceFile;
                        }

                        iconFile = Utilities.Utilities.GetResourceFileNameForFileExtension(fileExtension);
                        // Item creation is delegated to the shared main view. The Tag/path and
                        // selection checkbox that the open and copy methods read later come from
                        // there.
                        var item = MainObjectHub.Main.CreateTreeViewItem(toolTip, iconFile, record.Description, url, dataSourceTag, creationTime,true, safeFilename, record.FolderName, record.ExternalDocumentId);

                        // itemCounter numbers the items in creation order, and the number becomes
                        // each item's TabIndex.
                        item.TabIndex = itemCounter;
                        item.ContactEntryNo = record.EntryNo;

                        tv.Items.Add(item);
                    }
                }
            }
            else
            {
                // Sorts headers by FolderName with a trailing '/' appended, so the folder order
                // depends on the full path string.
                var orderedHeaders = headers.OrderBy(header => $@"{header.FolderName}/");

                // Subfolder mode starts recursion only at root headers. AddChildNodes finds deeper
                // headers through their parent's FolderName.
                if (NAVServiceRepository.NAVService.GetShowSubFolders())
                {
                    // Every root call receives the same itemCounter value, because the counter is
                    // passed by value and increments inside AddChildNodes do not come back here.
                    foreach (ContactEntry record in orderedHeaders.Where(i => i.Indentation == 0))
                    {
                        AddChildNodes(record, headers, contents, tv, searchString, itemCounter);
                    }
                }
                else
                {
                    foreach (ContactEntry rec in orderedHeaders)
                    {
                        // A folder's documents are those whose FolderName equals the header's
                        // exactly and whose Description matches the search, in the order the
                        // service returned them.
                        var childs = contents.Where(c => c.FolderName == rec.FolderName).Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower())).ToList();

                        // With a search active, folders with no matching documents are left out.
                        // With an empty search, every folder appears, even an empty one.
                        if (childs.Count > 0 || string.IsNullOrEmpty(searchString))
                        {
                            itemCounter++;

                            // Folder label shows the match count, for example "Invoices (3)".
                            string tip = $@"{rec.Description} ({childs.Count})";
                            string tag = string.Empty;

                            string foldername = rec.FolderName;
                            if (!string.IsNullOrEmpty(rec.Description))
                            {
                                // The tag strips spaces and hyphens from the description, for
                                // example "Sales - Q1" becomes "SalesQ1".
                                tag = rec.Description.Replace(" ", string.Empty).Replace("-", string.Empty);
                            }
                            // Folder nodes get no URL. Their header's first child is expected to
                            // fail the CheckBox type test, which keeps folders out of selection
                            // and copying.
                            var folder = MainObjectHub.Main.CreateTreeViewItem(tip, "Blank Folder.png", tag, foldername);
                            folder.TabIndex = itemCounter;
                            tv.Items.Add(folder);

                            foreach (ContactEntry record in childs)
                            {
                                string toolTip = "";
                                string url = "";
                                string iconFile = "";
                                string dataSourceTag = "";

                                DateTime? creationTime = null;

                                string safeFilename = string.Empty;

                                string fileExtension = "";

                                itemCounter++;

                                if (NAVServiceRepository.NAVService.GetTimestampBeforeFilename())
                                {
                                    toolTip = record.Description;
                                    safeFilename = $@"({record.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm")})";
                                }
                                else
                                {
                                    toolTip = $@"{record.Description} ({record.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm")})";
                                }

                                creationTime = record.CreationTime;
                                url = record.Url;

                                if (!string.IsNullOrEmpty(record.Url))
                                {
                                    fileExtension = Path.GetExtension(record.Url.ToLower());
                                }

                                if (!string.IsNullOrEmpty(record.DataSourceFile))
                                {
                                    dataSourceTag = record.DataSourceFile;
                                }

                                iconFile = Utilities.Utilities.GetResourceFileNameForFileExtension(fileExtension);
                                var item = MainObjectHub.Main.CreateTreeViewItem(toolTip, iconFile, record.Description, url, dataSourceTag, creationTime, true, safeFilename, foldername, record.ExternalDocumentId);
                                item.TabIndex = itemCounter;
                                item.ContactEntryNo = record.EntryNo;

                                folder.Items.Add(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one folder node for record, either at the root or under parentItem, fills it with
        /// matching documents, and then recurses for each direct subfolder header.
        /// </summary>
        private void AddChildNodes(ContactEntry record, IList<ContactEntry> headers, IList<ContactEntry> contents, TreeView tv, string searchString, int itemCounter, TreeViewItem parentItem = null)
        {
            // childs are this folder's own matching documents, matched by exact FolderName.
            var childs = contents.Where(c => c.FolderName == record.FolderName).Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower())).ToList();
            // children feeds the count label. It matches by prefix, so the count includes
            // documents in nested folders, for example "A" also counts documents in "A/B".
            var children = contents.Where(c => c.FolderName.StartsWith(record.FolderName)).Where(c => c.Description != null && c.Description.ToLower().Contains(searchString.ToLower())).ToList();
            var count = children.Count;

            // A direct subfolder header has the path parent/Description and exactly one more
            // indentation level. For example, under "A" (Indentation 0), a header "B" with
            // FolderName "A/B" and Indentation 1 qualifies.
            var subHeaders = headers.Where(c => c.FolderName == $@"{record.FolderName}/{c.Description}" && c.Indentation == record.Indentation + 1).ToList();

            // A folder stays visible when it has subfolder headers, even if nothing inside them
            // matches the search.
            if (childs.Count > 0 || string.IsNullOrEmpty(searchString) || subHeaders.Count > 0)
            {
                itemCounter++;

                string tip = $@"{record.Description} ({count})";
                string tag = string.Empty;

                string foldername = record.FolderName;
                if (!string.IsNullOrEmpty(record.Description))
                {
                    tag = record.Description.Replace(" ", string.Empty).Replace("-", string.Empty);
                }

                var folder = MainObjectHub.Main.CreateTreeViewItem(tip, "Blank Folder.png", tag, foldername);
                folder.TabIndex = itemCounter;

                // A null parentItem marks a root-level call from UpdateDocumentUI.
                if (parentItem == null)
                {
                    tv.Items.Add(folder);
                }
                else
                {
                    parentItem.Items.Add(folder);
                }

                foreach (ContactEntry item in childs)
                {
                    string toolTip = "";
                    string url = "";
                    string iconFile = "";
                    string dataSourceTag = "";

                    DateTime? creationTime = null;

                    string safeFilename = string.Empty;

                    string fileExtension = "";

                    itemCounter++;

                    if (NAVServiceRepository.NAVService.GetTimestampBeforeFilename())
                    {
                        toolTip = item.Description;
                        safeFilename = $@"({item.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm")})";
                    }
                    else
                    {
                        toolTip = $@"{item.Description} ({item.CreationTime.ToLocalTime().ToString("dd-MM-yyy HH:mm")})";
                    }

                    creationTime = item.CreationTime;
                    url = item.Url;

                    if (!string.IsNullOrEmpty(item.Url))
                    {
                        fileExtension = Path.GetExtension(item.Url.ToLower());
                    }

                    if (!string.IsNullOrEmpty(item.DataSourceFile))
                    {
                        dataSourceTag = item.DataSourceFile;
                    }

                    iconFile = Utilities.Utilities.GetResourceFileNameForFileExtension(fileExtension);
                    var childItem = MainObjectHub.Main.CreateTreeViewItem(toolTip, iconFile, item.Description, url, dataSourceTag, creationTime, true, safeFilename, foldername, item.ExternalDocumentId);
                    childItem.TabIndex = itemCounter;
                    childItem.ContactEntryNo = item.EntryNo;

                    // Only this subfolder path applies the entry's own ToolTip, replacing the one
                    // built from description and time.
                    if (!string.IsNullOrEmpty(item.ToolTip))
                    {
                        childItem.ToolTip = item.ToolTip;
                    }

                    folder.Items.Add(childItem);
                }

                // Each subfolder is added after all of this folder's documents, so documents come
                // before subfolders at every level.
                foreach (ContactEntry childRecords in subHeaders)
                {
                    itemCounter++;
                    // itemCounter is a value copy, so sibling subfolders and their contents can
                    // get overlapping TabIndex values.
                    AddChildNodes(childRecords, headers, contents, tv, searchString, itemCounter, folder);
                }
            }
        }

        /// <summary>
        /// Pressing Enter in the search box runs the same filter as the filter button.
        /// </summary>
        private void txtSearch_Documents_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnFiltrer_Click(sender, e);
            }
        }

        /// <summary>
        /// Opens the folder that contains the item's file. The file name is removed from the Tag
        /// path, for example "C:\docs\a.pdf" becomes "C:\docs\", and the shell opens the result.
        /// Failures are tracked as "Error 075" and shown.
        /// </summary>
        public void OpenFilePath(AbaTreeViewItem item)
        {
            if (item.Tag == null)
            {
                return;
            }

            try
            {
                var file = item.Tag.ToString();
                // string.Replace removes every occurrence of the file name in the path, not only
                // the last segment.
                System.Diagnostics.Process.Start(file.Replace(Path.GetFileName(file), ""));
            }
            catch (Exception e)
            {
                Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 075", e.Message);
                MessageBox.Show(e.Message, $@"Message ID:075 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption}", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Asks the service to delete the item's external document and counts successes through the
        /// ref argument, so a caller can total a batch. Items without an ExternalDocumentId are
        /// skipped and not counted.
        /// </summary>
        public void DeleteDocument(AbaTreeViewItem item, ref int deletedDocuments)
        {
            if (string.IsNullOrEmpty(item.ExternalDocumentId)) { return; }

            if (NAVService.Instance.DeleteDocument(item.ExternalDocumentId))
            {
                deletedDocuments++;
            }
        }


        /// <summary>
        /// Opens a document by path, choosing the route from the lower-cased extension. Unlike
        /// OpenFile(AbaTreeViewItem), it catches nothing, so failures reach the caller.
        /// </summary>
        public void OpenFile(string storedFilePath)
        {
            var fileExtension = Path.GetExtension(storedFilePath).ToLower();

            switch (fileExtension)
            {
                case ".docx":
                case ".doc":
                    OfficeInteractionFacade.OpenWordFile(storedFilePath);
                    break;

                case ".xlsx":
                case ".xls":
                    OfficeInteractionFacade.OpenExcelFile(storedFilePath);
                    break;

                case ".pptx":
                case ".ppt":
                    OfficeInteractionFacade.OpenPowerPointFile(storedFilePath);
                    break;

                case ".msg":
                    // Mail files are downloaded under a new GUID name, so opening the same message
                    // twice does not overwrite a file that is still open.
                    OpenFileFromSharePoint(storedFilePath, $@"{new Utilities.Utilities().TempPriteniaMsgDirectory}\{Guid.NewGuid()}.msg");
                    break;

                case ".eml":
                    OpenFileFromSharePoint(storedFilePath, $@"{new Utilities.Utilities().TempPriteniaMsgDirectory}\{Guid.NewGuid()}.eml");
                    break;

                case ".pdf":
                    bool isUsingAdobe = false;

                    // Unless PDFs are set to open in a browser, the fixed local executable is
                    // tried first. If it cannot start, the file is downloaded and opened with the
                    // shell.
                    if (!PriteniaOutlookSetupRepository.PriteniaOutlookSetup.OpenPDFsInBrowser)
                    {
                        isUsingAdobe = OpenWithAdobe(storedFilePath);
                    }

                    // Process.Start succeeding is enough to count as handled. The download below
                    // is skipped.
                    if (isUsingAdobe) { return; }

                    var utilities = new Utilities.Utilities();
                    // For a path such as "a/b/Report.pdf", the last '/' segment "Report.pdf" is
                    // used, and ".pdf" is appended only when the name does not already end with
                    // it.
                    var pdfFilename = Path.GetFileName(storedFilePath.Contains("/") ? storedFilePath.Split('/').Last() : storedFilePath);

                    // The temp file name comes from the document name, so opening two PDFs with
                    // the same name writes to the same temp path.
                    var pdfTempFile = pdfFilename.EndsWith(".pdf") ? $@"{utilities.GetTempPriteniaDirectory()}{pdfFilename}" : $@"{utilities.GetTempPriteniaDirectory()}{pdfFilename}.pdf";
                    OpenFileFromSharePoint(storedFilePath, pdfTempFile);
                    break;

                case ".txt":
                default:
                    OpenFileFromTemplocation(storedFilePath);
                    break;
            }
        }

        /// <summary>
        /// Same extension routing as OpenFile(string), but the path comes from the item's Tag and
        /// the PDF temp name from ShortSafeFileName. Any exception is tracked as "Error 076" and
        /// shown instead of thrown.
        /// </summary>
        public void OpenFile(AbaTreeViewItem item)
        {
            if (item.Tag == null)
            {
                return;
            }

            try
            {
                var storedFilePath = item.Tag.ToString();
                var fileExtension = Path.GetExtension(storedFilePath).ToLower();

                switch (fileExtension)
                {
                    case ".docx":
                    case ".doc":
                        OfficeInteractionFacade.OpenWordFile(storedFilePath);
                        break;

                    case ".xlsx":
                    case ".xls":
                        OfficeInteractionFacade.OpenExcelFile(storedFilePath);
                        break;

                    case ".pptx":
                    case ".ppt":
                        OfficeInteractionFacade.OpenPowerPointFile(storedFilePath);
                        break;

                    case ".msg":
                        OpenFileFromSharePoint(storedFilePath, $@"{new Utilities.Utilities().TempPriteniaMsgDirectory}\{Guid.NewGuid()}.msg");
                        break;

                    case ".eml":
                        OpenFileFromSharePoint(storedFilePath, $@"{new Utilities.Utilities().TempPriteniaMsgDirectory}\{Guid.NewGuid()}.eml");
                        break;

                    case ".pdf":

                        bool isUsingAdobe  = false;

                        if (!PriteniaOutlookSetupRepository.PriteniaOutlookSetup.OpenPDFsInBrowser)
                        {
                            isUsingAdobe = OpenWithAdobe(storedFilePath);
                        }
                        
                        if (isUsingAdobe) { return; }

                        var utilities = new Utilities.Utilities();
                        // ShortSafeFileName must be non-null here. A null value throws and is
                        // reported by the catch below.
                        var shortFileName = Path.GetFileName(item.ShortSafeFileName.ToString());
                        var pdfFilename = shortFileName.EndsWith(".pdf") ? $@"{utilities.GetTempPriteniaDirectory()}{shortFileName}" : $@"{utilities.GetTempPriteniaDirectory()}{shortFileName}.pdf";
                        OpenFileFromSharePoint(storedFilePath, pdfFilename);
                        break;

                    case ".txt":
                    default:
                        OpenFileFromTemplocation(storedFilePath);
                        break;
                }
            }
            catch (Exception e)
            {
                Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 076", e.Message);
                MessageBox.Show(e.Message, $@"Message ID:076 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption}", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Tries to start the executable at a fixed install path with the file as its argument. It
        /// returns false on any start failure, such as the executable being absent.
        /// </summary>
        private bool OpenWithAdobe(string fileUrl)
        {
            try
            {
                System.Diagnostics.Process.Start($@"C:\Program Files\Adobe\Acrobat DC\Acrobat\Acrobat.exe", fileUrl);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads a file through NAVService.GetSharePointFile, writes it to tempFilePath and
        /// opens it with the shell. On failure, it shows the service's first message as message
        /// 078.
        /// </summary>
        public void OpenFileFromSharePoint(string storedFilePath, string tempFilePath)
        {
            var fullPath = storedFilePath;

            var sharepointService = new NAVService();

            var result = sharepointService.GetSharePointFile(fullPath);

            if (result.Succes)
            {
                // On success, the first message holds the file content as Base64. It is decoded to
                // bytes before being written.
                var decodedFile = Convert.FromBase64String(result.MessageList[0]);
                File.WriteAllBytes(tempFilePath, decodedFile);
                OpenFileFromTemplocation(tempFilePath);
            }
            else
            {
                MessageBox.Show(result.MessageList.First(), $@"Message ID:078 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption}");
            }
        }

        /// <summary>
        /// Hands a path to the shell, which opens it with its associated program.
        /// </summary>
        private void OpenFileFromTemplocation(string tempFilePath, bool isFile = false)
        {
            // The existence check applies only when isFile is true. With the default false, the
            // path goes straight to Process.Start, which throws if it cannot be opened.
            if (isFile && !File.Exists(tempFilePath))
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Documents_FileNotFound, $@"Message ID:079 {Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption}");
            }
            else
            {
                System.Diagnostics.Process.Start(tempFilePath);
            }
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            
        }

        public bool IsMouseDown;

        /// <summary>
        /// Marks that a press started on the sync button and changes its text while the sync runs.
        /// </summary>
        private void btnSync_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            btnSync.Content = "wait";
            IsMouseDown = true;
        }

        /// <summary>
        /// Runs only after a press recorded by PreviewMouseDown, so releasing the mouse over the
        /// button after pressing elsewhere does nothing.
        /// </summary>
        private void btnSync_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                btnSync.IsEnabled = false;
                // RefreshDMS runs synchronously on the UI thread, so the control does not respond
                // until it returns.
                NAVService.Instance.RefreshDMS(ContactNo);
                // Called from the UI thread, RefreshDocuments' Dispatcher.Invoke runs inline. The
                // reload it starts is not awaited, so the button is re-enabled before the new list
                // arrives.
                RefreshDocuments();
                btnSync.IsEnabled = true;
                btnSync.Content = "sync";
                IsMouseDown = false;
            }
        }

        /// <summary>
        /// Sets which context-menu entries are visible for the current checkbox selection just
        /// before the menu can open. The sender must be this Documents control.
        /// </summary>
        private void DockPanelMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Parent must be a FrameworkElement, or the null result makes reading Name throw.
            if ((((Documents)sender).Parent as FrameworkElement).Name == "GridAddDocumentsFormRegion")
            {
                // when this control is loaded inside "Add & edit documents" UI => disable region context menu
                cmDocumentsTV.Visibility = Visibility.Collapsed;
                return;
            }

            // Everything is shown first and then narrowed, so visibility left over from the
            // previous click never carries over.
            cmiDocumentsAddToMail.Visibility = Visibility.Visible;
            cmiDocumentsZipAndAddToMail.Visibility = Visibility.Visible;
            cmiOpenDocument.Visibility = Visibility.Visible;
            cmiCreateCopy.Visibility = Visibility.Visible;
            cmiMoveRename.Visibility = Visibility.Visible;
            cmiDocumentsFileLocation.Visibility = Visibility.Visible;
            cmiDeleteDocument.Visibility = Visibility.Visible;

            // Each SelectedItems read walks the whole tree again and refills the shared buffer.
            // That buffer is what CopyDocumentsToClipboard later checks.
            if (SelectedItems.Count == 0)
            {
                cmiDocumentsAddToMail.Visibility = Visibility.Collapsed;
                cmiDocumentsZipAndAddToMail.Visibility = Visibility.Collapsed;
                cmiOpenDocument.Visibility = Visibility.Collapsed;
                cmiCreateCopy.Visibility = Visibility.Collapsed;
                cmiMoveRename.Visibility = Visibility.Collapsed;
                cmiDocumentsFileLocation.Visibility = Visibility.Collapsed;
                cmiDeleteDocument.Visibility = Visibility.Collapsed;
            }
            else if (SelectedItems.Count > 1)
            {
                // Rename og flyt ikke muligt flere dokumenter af gangen
                cmiMoveRename.Visibility = Visibility.Collapsed;
            }
        }

        private void HandlerForCMO(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Switching to the flat view rebuilds the tree, because the two views contain different
        /// nodes. Checkbox selections are lost.
        /// </summary>
        private void cbHideFolders_Checked(object sender, RoutedEventArgs e)
        {
            if (cbHideFolders.IsChecked == true)
            {
                RefreshDocuments();
            }
        }

        /// <summary>
        /// Switching back to the folder view rebuilds the tree with folder nodes, keeping the
        /// current search text.
        /// </summary>
        private void cbHideFolders_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbHideFolders.IsChecked == false)
            {
                RefreshDocuments();
            }
        }
    }
}
