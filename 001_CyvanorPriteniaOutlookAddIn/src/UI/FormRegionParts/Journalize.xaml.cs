/*
 * Shows the mails, attachments and files to be journalized in a data grid bound to a BindingList,
 * and lets the user include or exclude each row and choose where it is filed. A folder can be
 * chosen per row, or one shared folder can be chosen for all rows. RefreshGridView is the central
 * step. It gives untouched mail rows their standard text and folder, copies the shared folder to
 * the rows, redraws the grid and raises JournalizePanelStatus. SetFolder builds the shared folder
 * list from matterNo, which only RefreshGridView(string) sets, so a matter number must be passed
 * there before shared mode can list that matter's folders. The useSharedFolder flag mirrors the
 * shared-folder checkbox and switches between the two modes.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts
{
    /// <summary>
    /// Interaction logic for Journalize.xaml
    /// </summary>
    public partial class Journalize : UserControl
    {
        /// <summary>
        /// Backing list for the grid's ItemsSource; handlers find a row's entry here by ItemGuid
        /// rather than using the grid item directly.
        /// </summary>
        internal BindingList<JournalizationItem> _journalizationItemList;
        /// <summary>
        /// Set only by RefreshGridView(string) when it gets a non-empty number; SetFolder uses it
        /// to fetch that matter's contact folders.
        /// </summary>
        private string matterNo;
        /// <summary>
        /// Kept in step with cbUseSharedFolder; when false, SetFolder, SetSharedSelectedFolder and
        /// the shared combo handler do nothing, and ResetJournalizeAs resets the row's folder.
        /// </summary>
        private bool useSharedFolder;

        /// <summary>
        /// Raised at the end of every RefreshGridView with the result of JournalizeItems.
        /// </summary>
        public event JournalizePanelStatusHandler JournalizePanelStatus;

        public delegate void JournalizePanelStatusHandler(bool status);

        public Journalize()
        {
            InitializeComponent();
            SetInitValues();

            // The Folder column is found by comparing each header's text with the localized
            // Language.Folder string, so the XAML header must carry exactly that text.
            var folderField = dgJournalizeMails.Columns.FirstOrDefault(c => c.Header.ToString() == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Folder);
            var folderFieldIndex = dgJournalizeMails.Columns.IndexOf(folderField);
            dgJournalizeMails.Columns[folderFieldIndex].Visibility = Visibility.Visible;

            _journalizationItemList = new BindingList<JournalizationItem>();

            // The list is assigned only if the XAML did not already bind a source.
            if (dgJournalizeMails.ItemsSource == null)
                dgJournalizeMails.ItemsSource = _journalizationItemList;

            dgJournalizeMails.Items.Refresh();
        }

        public void SetInitValues()
        {
            useSharedFolder = false;
            cbUseSharedFolder.IsChecked = false;
            cbIncludeAll.IsChecked = false;
        }

        public bool AllControlValidated()
        {
            // Valid when nothing is included, or when rows are included and none counts as empty.
            // Example: three rows, two included, one of those with a null folder: the empty count
            // is 1, so the result is false. With zero rows included the result is true even if
            // some folders are empty.
            if ((CountItemsToJournalize() > 0 && CountItemsWithEmptyFolder() == 0)
                || CountItemsToJournalize() == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool JournalizeItems()
        {
            // Unlike AllControlValidated, this returns false when nothing is included, so the
            // status event reports true only when at least one row can actually be journalized.
            if (CountItemsToJournalize() > 0 && CountItemsWithEmptyFolder() == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void CheckedStateChanged(object sender, RoutedEventArgs e)
        {
            var include = ((CheckBox)sender).IsChecked.Value;
            // The item is taken from the clicked checkbox's row and looked up again by ItemGuid in
            // the backing list.
            var selectedJournalizationItem = (JournalizationItem)((CheckBox)sender).DataContext;
            _journalizationItemList.First(x => x.ItemGuid == selectedJournalizationItem.ItemGuid).Include = include;

            // Unchecking any row clears "include all"; checking rows never sets it again, even if
            // every row ends up included.
            if (!include)
            {
                cbIncludeAll.IsChecked = false;
            }
            RefreshGridView();
        }

        /// <summary>
        /// Restores the row's text from OriginalTxt. In per-row mode it also picks the default
        /// folder again, matching on either path or description. Attachments and files that are not
        /// mail files get DefaultFolderForAttachments when that is configured, and
        /// DefaultEmailfolder otherwise. Mail rows get DefaultEmailfolder. If no entry matches, the
        /// folder becomes null, and an included row then makes the panel invalid.
        /// </summary>
        private void ResetJournalizeAs(object sender, RoutedEventArgs e)
        {
            // Works on the grid's selected row, so a row must be selected when this runs.
            var selectedJournalizationItem = (JournalizationItem)dgJournalizeMails.SelectedItem;
            JournalizationItem journalizationItem = _journalizationItemList.First(x => x.ItemGuid == selectedJournalizationItem.ItemGuid);
            journalizationItem.Description = journalizationItem.OriginalTxt;

            // In shared mode the folder is left alone, because the RefreshGridView call below
            // copies the shared choice onto the row.
            if (!useSharedFolder) //not using shared folder
            {
                if (journalizationItem.Type.ToString() != "Mail" && !journalizationItem.IsMailFile)
                {
                    if (!string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments))
                    {
                        journalizationItem.CbFolderFR = journalizationItem.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
                    }
                    else
                    {
                        journalizationItem.CbFolderFR = journalizationItem.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
                    }
                }
                else
                {
                    journalizationItem.CbFolderFR = journalizationItem.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                          || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
                }
            }

            RefreshGridView();
        }

        private int CountItemsToJournalize()
        {
            return _journalizationItemList.Count(x => x.Include == true);
        }

        private int CountItemsWithEmptyFolder()
        {
            int cntItemsWithEmptyFolder = 0;
            foreach (var item in _journalizationItemList)
            {
                try
                {
                    // A null selection counts as empty for included rows; a selected entry whose
                    // path is empty always counts. Any exception while reading the item also counts as
                    // empty, which keeps the panel invalid.
                    if (item.CbFolderFR == null ? item.Include : string.IsNullOrEmpty(item.CbFolderFR.FolderNameAndPath))
                        cntItemsWithEmptyFolder++;
                }
                catch
                {
                    cntItemsWithEmptyFolder++;
                }
            }
            return cntItemsWithEmptyFolder;
        }

        /// <summary>
        /// With refreshAll, every row's folder list is reloaded for the new matter. Otherwise only
        /// rows whose selected folder has an empty path are reloaded; rows with a null selection
        /// are skipped. The second argument is true for rows that are neither of type Mail nor mail
        /// files. A null or empty matter number skips the reload and leaves matterNo unchanged.
        /// </summary>
        internal void RefreshGridView(string newMatterNo, bool refreshAll = true)
        {
            if (!string.IsNullOrEmpty(newMatterNo))
            {
                foreach (JournalizationItem item in _journalizationItemList)
                {
                    //if (refreshAll == true set folders if combobox folder is empty)
                    if (refreshAll || (item.CbFolderFR != null && string.IsNullOrEmpty(item.CbFolderFR.FolderNameAndPath)))
                        item.SetItemFolders(newMatterNo, item.Type.ToString() != "Mail" && !item.IsMailFile);
                }
                matterNo = newMatterNo;
            }
            RefreshGridView();
        }

        internal void RefreshGridView()
        {
            try
            {
                foreach (JournalizationItem item in _journalizationItemList)
                {
                    if (item.Type.ToString() == "Mail")
                    {
                        // Runs once for each untouched mail row. Description becomes the localized
                        // mail text and OriginalTxt becomes "", so on later refreshes OriginalTxt
                        // is not null and no longer equals Description. A user-edited description
                        // therefore survives refreshes.
                        if (item.OriginalTxt == null || item.OriginalTxt == item.Description)
                        {
                            item.Description = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_MAILSDTXT;
                            item.OriginalTxt = "";
                            item.CbFolderFR = item.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
                        }
                    }
                }
                // Assigning the list again and calling Items.Refresh makes the grid show the
                // changed item values.
                dgJournalizeMails.ItemsSource = _journalizationItemList;
                SetSharedSelectedFolder();
                dgJournalizeMails.Items.Refresh();
            }
            catch { }
            if (JournalizePanelStatus != null) { JournalizePanelStatus(JournalizeItems()); }
        }

        private void cbUseSharedFolder_Checked(object sender, RoutedEventArgs e)
        {
            useSharedFolder = true;
            // Shared mode hides the per-row Folder column, shows the shared folder controls and
            // then builds the shared list, which also applies its preselection to the rows.
            var folderField = dgJournalizeMails.Columns.FirstOrDefault(c => c.Header.ToString() == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Folder);
            var headerIndex = dgJournalizeMails.Columns.IndexOf(folderField);
            dgJournalizeMails.Columns[headerIndex].Visibility = Visibility.Collapsed;
            lblFolderTextContainer.Visibility = Visibility.Visible;
            SetFolder();
        }

        private void cbUseSharedFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            useSharedFolder = false;
            var folderField = dgJournalizeMails.Columns.FirstOrDefault(c => c.Header.ToString() == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Folder);
            var headerIndex = dgJournalizeMails.Columns.IndexOf(folderField);
            // Per-row defaults are restored before the Folder column becomes visible again.
            SetDefaultFolder();
            lblFolderTextContainer.Visibility = Visibility.Collapsed;
            dgJournalizeMails.Columns[headerIndex].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Does nothing outside shared mode. A new NAVService fetches the contact folders and
        /// entries for matterNo. When sub-folders are shown, it keeps entries whose Indentation
        /// equals the number of '/' in FolderName; otherwise it keeps only top-level entries
        /// (Indentation 0).
        /// </summary>
        public void SetFolder()
        {
            if (useSharedFolder == false)
                return;

            ObservableCollection<FolderCbItemFR> folderCbListItems = new ObservableCollection<FolderCbItemFR>();
            NAVService navService = new NAVService();
            var (contactFolders, contactEntries) = navService.GetContactFolderAndEntries(matterNo);

            List<ContactEntry> foldersList = new List<ContactEntry>();
            if (NAVServiceRepository.NAVService.GetShowSubFolders()) // check for pritenia setup option
            {
                foldersList = contactEntries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();
                foldersList = foldersList.OrderBy(x => x.FolderName + "/").ToList();
            }
            else
            {
                foldersList = contactEntries.Where(x => x.Indentation == 0).ToList();
            }

            if (foldersList.Count > 0)
            {
                // The list is ordered by folder name with "/" appended.
                foldersList = foldersList.OrderBy(i => i.FolderName + "/").ToList();
                foreach (ContactEntry item in foldersList)
                {
                    if (NAVServiceRepository.NAVService.GetShowSubFolders())
                    {
                        // Indents three spaces per '/' and shows only the last path segment.
                        // Example: "Corr/Inbound" has one slash, so level is 3, the description is
                        // "   Inbound" and Level is "3". The full path stays in FolderNameAndPath
                        // for matching.
                        var level = item.FolderName.Count(f => f == '/') * 3;
                        var folderPrefix = item.FolderName.Split('/').Last();
                        folderPrefix = folderPrefix.PadLeft(level + folderPrefix.Length, ' ');

                        folderCbListItems.Add(new FolderCbItemFR() { FolderNameAndPath = item.FolderName, FolderDescription = folderPrefix, Level = level.ToString() });
                    }
                    else
                    {
                        folderCbListItems.Add(new FolderCbItemFR() { FolderNameAndPath = item.FolderName, FolderDescription = item.FolderName, Level = "0" });
                    }
                }
            }

            // DefaultEmailfolder is appended when no entry matches it by path or description, so
            // the combo always offers it and it can be preselected below.
            if (folderCbListItems.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                        || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder) == null)
            {
                folderCbListItems.Add(new FolderCbItemFR() { FolderNameAndPath = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, FolderDescription = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, Level = "0" });
            }


            try
            {
                cbFolderShared.ItemsSource = folderCbListItems;
                cbFolderShared.SelectedItem = folderCbListItems.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
            }
            catch { }

            // Copies the preselected shared folder onto every row.
            SetSharedSelectedFolder();
        }

        //use cbFolderFR - not shared
        public void SetDefaultFolder()
        {
            foreach (JournalizationItem item in _journalizationItemList)
            {
                item.CbFolderFR = item.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);

                if (item.Type == JournalizationItem.ItemType.MailAttachment || item.Type == JournalizationItem.ItemType.File)
                {
                    if (item.IsMailFile == false && !string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments))
                    {
                        item.CbFolderFR = item.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing outside shared mode. Otherwise it puts the shared combo's choice on each
        /// row by matching its path against the row's own folder list; a row whose list lacks that
        /// path gets null.
        /// </summary>
        public void SetSharedSelectedFolder()
        {
            if (useSharedFolder == false)
                return;

            var selectedSharedFolderItem = (FolderCbItemFR)cbFolderShared.SelectedItem;

            foreach (JournalizationItem item in _journalizationItemList)
            {
                // With nothing chosen in the shared combo box every row's folder is cleared, which
                // CountItemsWithEmptyFolder counts as empty for included rows.
                if (selectedSharedFolderItem == null)
                {
                    item.CbFolderFR = null;
                }
                else
                {
                    // Makes sure each row's list contains DefaultEmailfolder, so the shared
                    // default can always be matched.
                    if (item.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder
                                                                                            || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder) == null)
                    {
                        item.cbFoldersFR.Add(new FolderCbItem() { FolderNameAndPath = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, FolderDescription = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, Level = "0" });
                    }
                    // Rows are matched to the shared choice by its path, so folders sharing a leaf
                    // name at the same depth are told apart.
                    item.CbFolderFR = item.cbFoldersFR.FirstOrDefault(i => i.FolderNameAndPath == selectedSharedFolderItem.FolderNameAndPath);
                }
            }
        }

        private void cbIncludeAll_Click(object sender, RoutedEventArgs e)
        {
            // Applies the header checkbox state to every row, then refreshes to raise the status
            // event.
            var include = ((CheckBox)sender).IsChecked.Value;

            foreach (var item in _journalizationItemList)
                item.Include = include;

            RefreshGridView();
        }

        private void cbFolderShared_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes made while the shared combo is not in use.
            if (useSharedFolder == false)
                return;
            SetSharedSelectedFolder();
        }
    }
}
