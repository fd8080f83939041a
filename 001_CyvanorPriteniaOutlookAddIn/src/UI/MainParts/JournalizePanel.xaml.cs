/*
 * Drives a WPF panel whose data grid shows the items in
 * JournalizationRepository.JournalizationItemList, where the user marks items to include and picks
 * a folder for each before journalizing. The panel has two modes, switched by cbUseSharedFolder.
 * In the default mode each row has its own folder column. In shared mode one combo box, filled by
 * SetFolder from the contact's NAVService folder entries, is pushed into every item's CbFolder by
 * SetSharedSelectedFolder. The useSharedFolder field gates the shared-folder methods. Most
 * handlers end in RefreshGridView, which rebinds the grid, reapplies the shared folder and returns
 * focus to the grid container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;

using Microsoft.Office.Interop.Outlook;

using Outlook = Microsoft.Office.Interop.Outlook;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Linq;
using System.Collections.ObjectModel;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Outlook.AddIn.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    using Model = Cyvanor.Pritenia.Shared.Data.Model;

    public partial class JournalizePanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True only while shared mode is active; SetFolder, SetSharedSelectedFolder and
        /// cbFolderShared_SelectionChanged return at once when it is false.
        /// </summary>
        private bool useSharedFolder = false;

        public JournalizePanel()
        {
            InitializeComponent();

            // The grid binds straight to the repository list, so grid edits and the methods below
            // change the repository's own item objects.
            dgJournalizeMails.ItemsSource = JournalizationRepository.JournalizationItemList;
            SetInitValues();

            // efter indlæsning/genindlæsning - vis mappekolonne som standard
            DataGridColumn column = dgJournalizeMails.Columns.FirstOrDefault(c => c.Header.ToString() == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Folder);
            // The folder column is found by its localized header text, so its header must equal
            // Language.Folder for the index lookup to succeed.
            int index = dgJournalizeMails.Columns.IndexOf(column);
            dgJournalizeMails.Columns[index].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns to per-row mode; the field is cleared as well as the checkbox, so the
        /// shared-folder methods stop acting before any further events.
        /// </summary>
        public void SetInitValues()
        {
            this.useSharedFolder = false;
            this.cbUseSharedFolder.IsChecked = false;
            this.cbIncludeAll.IsChecked = false;
        }

        /// <summary>
        /// Sæt mappestrukturen her
        /// </summary>
        /// <param name="ContactNo"></param>
        public void SetFolder(string ContactNo)
        {
            // The shared folder list is only built in shared mode; in per-row mode each item's own
            // cbFolders list is used.
            if (!useSharedFolder) return;

            ObservableCollection<FolderCbItem> folderStructure = new ObservableCollection<FolderCbItem>();

            NAVService navService = new NAVService();
            // Item1 holds the contact folders and Item2 the flat list of folder entries; only the
            // entries are used below.
            var contactFolderAndEntries = navService.GetContactFolderAndEntries(ContactNo);

            Model.ContactFolder[] contactFolders = contactFolderAndEntries.Item1;
            List<Model.ContactEntry> contactEntries = contactFolderAndEntries.Item2;

            //Indrykning betyder rekursiv i mappestrukturen, vis ikke undermapperne
            List<Model.ContactEntry> contactEntriesTmp = new List<Model.ContactEntry>();

            // With subfolders shown, an entry is kept only when its Indentation equals the number
            // of '/' in its name. For example, "A/B" with Indentation 1 is kept, but with
            // Indentation 0 it is dropped. Without subfolders, only top-level entries with
            // Indentation 0 are kept.
            if (NAVServiceRepository.NAVService.GetShowSubFolders())
            {
                //Find mapper, tel antal /
                contactEntriesTmp = contactEntries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();

                //For at sortere korrekt
                contactEntriesTmp = contactEntriesTmp.OrderBy(x => x.FolderName + "/").ToList();
            }
            else
            {
                //Find mapper - indrykning 0
                contactEntriesTmp = contactEntries.Where(x => x.Indentation == 0).ToList();
            }

            if (contactEntriesTmp.Count > 0)
            {
                //For at sortere korrekt
                contactEntriesTmp = contactEntriesTmp.OrderBy(i => i.FolderName + "/").ToList();

                foreach (Model.ContactEntry ce in contactEntriesTmp)
                {
                    if (NAVServiceRepository.NAVService.GetShowSubFolders())
                    {
                        // Depth is shown as three spaces per '/'. For example, "Sag/Breve/Ind"
                        // gives indentation 6 and the description "Ind" padded to nine characters.
                        // Level stores that space count, not the depth.
                        int indentation = ce.FolderName.Count(f => f == '/') * 3;
                        string folderDescription = ce.FolderName.Split(new char[] { '/' }).Last();
                        folderDescription = folderDescription.PadLeft(indentation + folderDescription.Length, ' ');

                        folderStructure.Add(new FolderCbItem() { FolderNameAndPath = ce.FolderName, FolderDescription = folderDescription, Level = indentation.ToString() });
                    }
                    else
                    {
                        // Without subfolders, the full path is shown unindented as both value and
                        // text.
                        folderStructure.Add(new FolderCbItem() { FolderNameAndPath = ce.FolderName, FolderDescription = ce.FolderName, Level = "0" });
                    }
                }

            }

            //Hvis valgte mappe ikke allerede  finde i struktur, tilføj manuelt som niveau 0
            if (folderStructure.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder) == null)
            {
                // When no entry matches the default email folder by path or description, it is
                // appended unsorted at level 0, so the selection below always has an item to find.
                folderStructure.Add(new FolderCbItem() { FolderNameAndPath = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, FolderDescription = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, Level = "0" });
            }

            try //To override default value
            {

                // Any exception from binding or selecting is swallowed so that the default
                // selection step cannot stop the method.
                cbFolderShared.ItemsSource = folderStructure;
                cbFolderShared.SelectedItem = folderStructure.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
            }
            catch { }

            // Pushes the selected shared folder into every item's CbFolder.
            SetSharedSelectedFolder();

        }
        
        /// <summary>
        /// A null or empty matter number leaves every item and the grid untouched.
        /// </summary>
        internal void RefreshFolders(string matterNo)
        {
            if (String.IsNullOrEmpty(matterNo))
                return;

            // Juster pr. systemmappe
            JournalizationRepository.JournalizationItemList.ToList().ForEach(jItem =>
            {
                // Each item rebuilds its folder list for the matter. The flag is true only for
                // attachments and files that are not mail files, which is the same split
                // SetDefaultFolder uses for the attachment default.
                jItem.RefreshItemFolders(matterNo, (jItem.Type == JournalizationItem.ItemType.MailAttachment || jItem.Type == JournalizationItem.ItemType.File) && ! jItem.IsMailFile);
            });
            RefreshGridView();
        }


        /// <summary>
        /// Shared by most handlers to bring the grid in line with item changes made in code, then
        /// to reapply shared mode and focus.
        /// </summary>
        internal void RefreshGridView()
        {

            try
            {
                dgJournalizeMails.ItemsSource = JournalizationRepository.JournalizationItemList;
                // Any exception is swallowed, such as the one WPF raises when Items.Refresh runs
                // during a pending cell edit.
                dgJournalizeMails.Items.Refresh();
            }
            catch { }

            // In shared mode this overwrites each item's folder with the shared selection; in
            // per-row mode it does nothing.
            SetSharedSelectedFolder();
            setFocus();
        }

        /// <summary>
        /// Nulstil dgJournalizeMails til start
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetJournalizeAs(object sender, RoutedEventArgs e)
        {
            // Cancelling the pending cell edit first keeps an uncommitted edit from later
            // overwriting the restored description.
            dgJournalizeMails.CancelEdit();

            JournalizationItem selectedItem = (JournalizationItem)dgJournalizeMails.SelectedItem;

            // A row must be selected. The repository item matching both its OriginalTxt and
            // ItemGuid is the one reset, and First throws if none matches.
            JournalizationItem journalizeItem = JournalizationRepository.JournalizationItemList.First(x => x.OriginalTxt == selectedItem.OriginalTxt && x.ItemGuid == selectedItem.ItemGuid);

            journalizeItem.Description = journalizeItem.OriginalTxt;

            // The folder is reset only in per-row mode; in shared mode RefreshGridView below
            // reapplies the shared folder anyway.
            if (!useSharedFolder)
            {

                // Non-mail items that are not mail files get the attachment folder, or the email
                // folder when no attachment folder is configured. Mail items and mail files always
                // get the email folder.
                if (journalizeItem.Type.ToString() != "Mail" && (!journalizeItem.IsMailFile)  )
                {
                    if (!String.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments))
                        journalizeItem.CbFolder = journalizeItem.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
                    else //hvis attachment mappen ikke er sat
                        journalizeItem.CbFolder = journalizeItem.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);
                }
                else //mail items
                    journalizeItem.CbFolder = journalizeItem.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);


            }


            RefreshGridView();
        }

        /// <summary>
        /// Ved selection af journalmail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbInclude_Click(object sender, RoutedEventArgs e)
        {
            // The cell checkbox binds one way, so the value is copied to the item here; the item
            // is taken from the clicked checkbox's row.
            bool includeMail = ((CheckBox)sender).IsChecked.Value;
            ((JournalizationItem)((CheckBox)sender).DataContext).Include = includeMail;

            //if including all is not set, reset entire journalizeAll 
            if (!includeMail)
            {
                // Unchecking any row clears select-all; checking a row never sets it, even when
                // every row is then included.
                cbIncludeAll.IsChecked = false;
            }

      

            RefreshGridView();
        }

        /// <summary>
        /// Vælg alle til journalisering
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbIncludeAll_Click(object sender, RoutedEventArgs e)
        {

            // The new state of the select-all box is copied to every item, overriding per-row
            // choices.
            bool includeAll = ((CheckBox)sender).IsChecked.Value;
            
            foreach (JournalizationItem ji in JournalizationRepository.JournalizationItemList.ToList())
                ji.Include = includeAll;

            RefreshGridView();
        }

        /// <summary>
        /// Opdatere dropdown hvis valgt mappe skifter (Indsætter i alle iteams)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbFolderShared_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored in per-row mode, so items keep their own folders.
            if (!useSharedFolder) return;

            SetSharedSelectedFolder();
            setFocus();

        }

        /// <summary>
        /// Each item takes the entry in its own cbFolders list whose path equals the shared
        /// selection. An item with no such path gets a null folder, and a null selection clears
        /// every item's folder.
        /// </summary>
        public void SetSharedSelectedFolder()
        {
            if (!useSharedFolder) return;
            FolderCbItem fcbi = (FolderCbItem)cbFolderShared.SelectedItem;

            foreach (JournalizationItem ji in JournalizationRepository.JournalizationItemList.ToList())
            {
                if (fcbi == null)  //"Ingen anden mappe!"
                {
                    ji.CbFolder = null;
                }
                else
                {

                        //Might happen that default folder is missing, cpx /Englisk mappe har standard oprettelsen herunder for at undgå fejl
                        if (ji.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder) == null)
                        {
                            // This mirrors SetFolder, which may add the default email folder to
                            // the shared list, so choosing it there always has a matching entry in
                            // each item.
                            ji.cbFolders.Add(new FolderCbItem() { FolderNameAndPath = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, FolderDescription = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder, Level = "0" });
                        }


                        // Matching uses the shared item's path, so folders sharing a leaf name at
                        // the same depth are told apart.
                        ji.CbFolder = ji.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == fcbi.FolderNameAndPath );
                    
                }
            }

            setFocus();
        }

        private void cbUseSharedFolder_Checked(object sender, RoutedEventArgs e)
        {
            // The flag must be set before SetFolder, which otherwise returns without building the
            // list.
            this.useSharedFolder = true;
            // Skjul mappekolonne
            DataGridColumn column = dgJournalizeMails.Columns.FirstOrDefault(c => c.Header.ToString() == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Folder);
            int index = dgJournalizeMails.Columns.IndexOf(column);
            // Hidden keeps the column's layout space while the shared combo box takes over folder
            // choice.
            dgJournalizeMails.Columns[index].Visibility = Visibility.Hidden;
            lblFolderTextContainer.Visibility = Visibility.Visible;
            // The shared list is built for the contact currently held by MainObjectHub.Main.
            SetFolder(MainObjectHub.Main.ContactNo);
            setFocus();
        }

        private void cbUseSharedFolder_Unchecked(object sender, RoutedEventArgs e)
        {
            // The flag is cleared first so the shared-folder methods stop overwriting items.
            this.useSharedFolder = false;
            // Vis mappekolonne
            DataGridColumn column = dgJournalizeMails.Columns.FirstOrDefault(c => c.Header.ToString() == Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Folder);
            int index = dgJournalizeMails.Columns.IndexOf(column);

            // Discards the shared choice and gives each item its default folder again before the
            // column reappears.
            SetDefaultFolder();
            lblFolderTextContainer.Visibility = Visibility.Hidden;

            dgJournalizeMails.Columns[index].Visibility = Visibility.Visible;

            setFocus();
        }

        private void TheGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            setFocus();
        }

        public void setFocus()
        {
            // Focus goes to the grid container after each action, taking it away from the checkbox
            // or combo box just used.
            JournalizePanelGrid.Focus();
        }

        public void SetDefaultFolder()
        {
            foreach (JournalizationItem ji in JournalizationRepository.JournalizationItemList.ToList())
            {
                // Every item first gets the default email folder. Attachments and files that are
                // not mail files are then switched to the attachment folder when one is
                // configured.
                ji.CbFolder = ji.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder); 


                if (ji.Type == JournalizationItem.ItemType.MailAttachment || ji.Type == JournalizationItem.ItemType.File)
                {
                    if (!ji.IsMailFile)
                    { 
                        if (!String.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments))
                            ji.CbFolder = ji.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
                    }
                }
                

            }

        }

    }
}
