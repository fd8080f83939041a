/*
 * A WPF panel for picking a target matter and folder and setting a new description plus two check
 * box options. Text typed into NewMatterIdCb is searched through NAVService on Return or Tab and
 * the results are listed as "id: name (clientNo-clientName)". Selecting an entry fires
 * NewMatterIdCb_SelectionChanged, which loads that matter's folders into FolderCb. GetJobNr cuts
 * the matter id from such a display string and records it in GetMatterNo, which callers read as
 * the chosen matter. PreselectNewMatter and PreselectFolder fill the same two boxes from known
 * values, and ResetFields clears everything between uses.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using static Cyvanor.Pritenia.Outlook.AddIn.Repository.NAVServiceRepository;
using static Cyvanor.Pritenia.Outlook.AddIn.Repository.PriteniaSetupRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvanor.Pritenia.Shared.Data.Model;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for copydoc.xaml
    /// </summary>
    public partial class CopyDoc : UserControl
    {
        #region "properties"

        /// <summary>
        /// Holds the matter id last extracted by GetJobNr, so it changes whenever a search fallback
        /// or a matter selection runs. ResetFields sets it to an empty string.
        /// </summary>
        public string GetMatterNo { get; set; }

        /// <summary>
        /// Localized placeholder text placed in the matter box when the control is built, and put
        /// back when the box is found empty.
        /// </summary>
        internal string DEFAULTJOBNOTEXT = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_DefaultJobNotext;

        #endregion "properties"

        #region "construct"

        /// <summary>
        /// Initializes a new instance of the copydoc class.
        /// </summary>
        public CopyDoc()
        {
            // XAML-named fields such as NewMatterIdCb are only assigned inside
            // InitializeComponent, so it must run before the next line.
            InitializeComponent();

            NewMatterIdCb.Text = DEFAULTJOBNOTEXT;
        }

        #endregion "construct"

        #region "methods"

        /// <summary>
        /// search matters after search string
        /// </summary>
        private void SearchMatter()
        {
            // With an empty box any earlier results are dropped. The length checks below then
            // decide whether a search runs at all.
            if (NewMatterIdCb.Text.Length == 0)
            {
                NewMatterIdCb.Items.Clear();
            }

            // Text of one or two characters only shows a message; nothing is searched and the list
            // stays as it was.
            if (NewMatterIdCb.Text.Length <= 2) System.Windows.Forms.MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1, "Message ID:066 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

            if (NewMatterIdCb.Text.Length >= 3)
            {
                // The search term is upper-cased first, so the lookup sees the same term whatever
                // case the user typed.
                var matters = NAVService.SearchMatter(NewMatterIdCb.Text.ToUpper(), true, PriteniaSetup.JobContactType, PriteniaSetup.ArchivedJobContactType);

                // A single hit is listed and selected straight away. Setting SelectedIndex raises
                // SelectionChanged, which loads that matter's folders without further input.
                if (matters.Count() == 1)
                {
                    NewMatterIdCb.Items.Clear();
                    NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                    NewMatterIdCb.SelectedIndex = 0;
                }
                else if (matters.Count() > 1)
                {
                    // Several hits give a prompt item first, built from the typed text, followed
                    // by the hits. Index 0 selects the prompt rather than a matter.
                    NewMatterIdCb.Items.Clear();
                    NewMatterIdCb.Items.Add(NewMatterIdCb.Text + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                    foreach (SearchResult res in matters)
                    {
                        // Blocked matters are left out of the multi-hit list. The single-hit
                        // branch above adds its result without this check.
                        if (res.Blocked == false)
                            NewMatterIdCb.Items.Add(res.MatterId + ": " + res.MatterName + " (" + res.ClientNo + "-" + res.ClientName + ")");
                    }
                    NewMatterIdCb.SelectedIndex = 0;
                }
                else
                {
                    // With no hits, the search is retried on the text before the first colon. For
                    // example, "M100: Smith (C7-Acme)" is retried as "M100". As a side effect,
                    // GetJobNr stores that id in GetMatterNo.
                    matters = NAVService.SearchMatter(GetJobNr(NewMatterIdCb.Text.ToUpper()), true, PriteniaSetup.JobContactType, PriteniaSetup.ArchivedJobContactType);

                    if (matters.Count() == 1)
                    {
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                    else if (matters.Count() > 1)
                    {
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(NewMatterIdCb.Text + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                        foreach (SearchResult res in matters)
                        {
                            if (res.Blocked == false)
                                NewMatterIdCb.Items.Add(res.MatterId + ": " + res.MatterName + " (" + res.ClientNo + "-" + res.ClientName + ")");
                        }
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                    else
                    {
                        // When the retry also finds nothing, a single localized "nothing found"
                        // item is listed and selected so the user sees the outcome.
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                }
            }

            if (NewMatterIdCb.Text.Length == 0)
            {
                NewMatterIdCb.Items.Clear();
            }
        }

        /// <summary>
        /// find matters after pressing key up
        /// </summary>
        private void NewMatterIdCb_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Return with non-empty text starts the search; other keys only fall through to
                // the check below.
                if (e.Key == Key.Return & !string.IsNullOrEmpty(NewMatterIdCb.Text))
                {
                    SearchMatter();
                }

                // When the pressed key matches the event's DeadCharProcessedKey, the result list
                // is emptied.
                if (e.Key == e.DeadCharProcessedKey)
                {
                    NewMatterIdCb.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and then shown with message id 067, so
                // a failed search does not reach the caller.
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, "Message ID:067 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void NewMatterIdCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            // Clearing Items also raises this handler, with no selection, so the method stops here
            // instead of dereferencing null.
            if (cb.SelectedValue == null)
            {
                return;
            }
            try
            {
                /* load contact persons and contact folders */
                String selectedMatterNo = cb.SelectedValue.ToString();
                // Without SelectedValuePath the selected value is the display string itself.
                // GetJobNr reduces it to the matter id and stores that id in GetMatterNo.
                var allContactEntries = NAVService.GetContactEntries(GetJobNr(selectedMatterNo));
                List<ContactEntry> entries = new List<ContactEntry>();
                /* display sub folders */
                if (NAVService.GetShowSubFolders() == true)
                {
                    // In sub-folder mode, an entry is kept only when its Indentation equals the
                    // number of '/' in its folder name. For example, "A/B" is kept only with
                    // Indentation 1. Sorting on name plus "/" makes a parent's key a prefix of its
                    // children's keys, so the parent lands ahead of them.
                    entries = allContactEntries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();
                    entries = entries.OrderBy(x => x.FolderName + "/").ToList();
                }
                /* display folders only */
                else
                {
                    // Folder-only mode keeps just the top-level entries, those with Indentation 0.
                    entries = allContactEntries.Where(x => x.Indentation == 0).ToList();
                }

                // The contact entries are mapped one-to-one into ContactFolder objects. This gives
                // them the same shape as GetContactFolder's result, so they can stand in for it
                // below.
                ContactFolder[] entryFolders = new ContactFolder[entries.Count];
                if (entries.Count > 0)
                {
                    int i = 0;
                    foreach (var item in entries)
                    {
                        var contactFolder = new ContactFolder();
                        contactFolder.Name = item.FolderName;
                        contactFolder.ContactNo = item.ContactNo;
                        entryFolders[i] = contactFolder;
                        i++;
                    }
                }

                var folders = NAVService.GetContactFolder(GetJobNr(selectedMatterNo));
                // The folders built from contact entries are used only when the service returns no
                // folders at all; otherwise the service list is sorted with the same
                // name-plus-slash key.
                if (folders.Count() == 0 && entryFolders.Count() > 0)
                {
                    folders = entryFolders;
                }
                else
                {
                    folders = folders.OrderBy(x => x.Name + "/").ToArray();
                }

                if (folders != null)
                {
                    if (NAVService.GetShowSubFolders() == true)
                    {
                        FolderCb.Items.Clear();
                        FolderCb.IsEnabled = true;
                        // Items here are FolderCbItem objects, so the box displays the indented
                        // description while SelectedValue yields the full folder path.
                        FolderCb.DisplayMemberPath = "FolderDescription";
                        FolderCb.SelectedValuePath = "FolderNameAndPath";
                        // The localized prompt comes first, so each folder's index in FolderCb is
                        // one higher than its index in folders.
                        FolderCb.Items.Add(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);
                        foreach (var item in folders)
                        {
                            // Indentation is three spaces per '/' and only the last path segment
                            // is shown. For example, "A/B/C" has 2 slashes, giving counter 6 and
                            // the description "      C" (six spaces, then C).
                            int counter = (item.Name.Count(f => f == '/')) * 3;
                            String parsedFolderDescription = item.Name.Split('/').Last();
                            parsedFolderDescription = parsedFolderDescription.PadLeft(counter + parsedFolderDescription.Length, ' ');
                            FolderCb.Items.Add(new FolderCbItem { FolderNameAndPath = item.Name, FolderDescription = parsedFolderDescription, Level = counter.ToString() });
                        }
                    }
                    else
                    {
                        FolderCb.Items.Clear();
                        FolderCb.Items.Add(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);
                        foreach (var item in folders)
                        {
                            FolderCb.Items.Add(item.Name);
                        }
                    }
                    // Index 0 is always the prompt item, so no folder is preselected after a
                    // matter change.
                    FolderCb.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }

        //get the jobnr form a selected value (selected value: jobnr + matters.descriptiom)
        private string GetJobNr(string SelectedValue)
        {
            // The text before the first ':' is taken as the id. "M100: Smith (C7-Acme)" gives
            // "M100", while text with no colon is returned whole.
            String jobNr;
            if (SelectedValue.IndexOf(':') != -1)
            {
                jobNr = SelectedValue.Substring(0, SelectedValue.IndexOf(':'));
            }
            else
            {
                jobNr = SelectedValue;
            }
            // Every call overwrites GetMatterNo, including calls made only to retry a search.
            GetMatterNo = jobNr;
            return jobNr;
        }

        /// <summary>
        /// reset all fields on this form
        /// </summary>
        public void ResetFields()
        {
            GetMatterNo = "";
            NewMatterIdCb.Items.Clear();
            FolderCb.Items.Clear();
            NewDescriptionTxt.Text = "";
            // These are the defaults restored on reset: KeepDateChk checked and OpenDocChk
            // unchecked.
            KeepDateChk.IsChecked = true;
            OpenDocChk.IsChecked = false;
        }

        /// <summary>
        /// reset DEFAULTJOBNOTEXT if focus is set
        /// </summary>
        private void NewMatterIdCb_FocusableChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Raised when the combo box's Focusable property changes. Empty text is replaced by
            // the placeholder before the search runs.
            var cb = (ComboBox)sender;
            if ((cb).Text == "") (cb).Text = DEFAULTJOBNOTEXT;

            SearchMatter();
        }

        /// <summary>
        /// search matters when tab is pressed
        /// </summary>
        private void NewMatterIdCb_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // IsKeyDown asks the keyboard device whether Tab is currently held, and together
                // with non-empty text this starts a search.
                if (e.KeyboardDevice.IsKeyDown(Key.Tab) & !string.IsNullOrEmpty(NewMatterIdCb.Text))
                {
                    //exclude matters selected via clicking on the arrow button
                    if ((object)NewMatterIdCb.Text == NewMatterIdCb.SelectedItem)
                    {
                        return;
                    }

                    // The steps below repeat SearchMatter's first search, with message id 068. The
                    // difference is that zero hits go straight to "nothing found", with no retry
                    // on the text before the colon.
                    if (NewMatterIdCb.Text.Length <= 2) System.Windows.Forms.MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1, "Message ID:068 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                    if (NewMatterIdCb.Text.Length >= 3)
                    {
                        var matters = NAVService.SearchMatter(NewMatterIdCb.Text.ToUpper(), true, PriteniaSetup.JobContactType, PriteniaSetup.ArchivedJobContactType);

                        if (matters.Count() == 1)
                        {
                            NewMatterIdCb.Items.Clear();
                            NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                            NewMatterIdCb.SelectedIndex = 0;
                        }
                        else if (matters.Count() > 1)
                        {
                            NewMatterIdCb.Items.Clear();
                            NewMatterIdCb.Items.Add(NewMatterIdCb.Text + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                            foreach (SearchResult res in matters)
                            {
                                if (res.Blocked == false)
                                    NewMatterIdCb.Items.Add(res.MatterId + ": " + res.MatterName + " (" + res.ClientNo + "-" + res.ClientName + ")");
                            }
                            NewMatterIdCb.SelectedIndex = 0;
                        }
                        else
                        {
                            NewMatterIdCb.Items.Clear();
                            NewMatterIdCb.Items.Add(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                            NewMatterIdCb.SelectedIndex = 0;
                        }
                    }

                    // Text stays non-empty inside this block, so this check cannot clear the list
                    // here.
                    if (NewMatterIdCb.Text.Length == 0)
                    {
                        NewMatterIdCb.Items.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown with message id 069 instead of propagating out of
                // the key handler.
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, "Message ID:069 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// preselect dropdown new matter with the job from the selected document
        /// </summary>
        public void PreselectNewMatter(string matterNo)
        {
            try
            {
                // An empty or null number leaves the matter box untouched.
                if (!string.IsNullOrEmpty(matterNo))
                {
                    // The number is searched as given, without upper-casing. Only an exact single
                    // hit fills and selects the box, and that selection raises SelectionChanged,
                    // which loads the folders. Zero or several hits change nothing.
                    var matters = NAVService.SearchMatter(matterNo, true, PriteniaSetup.JobContactType, PriteniaSetup.ArchivedJobContactType);
                    if (matters.Count() == 1)
                    {
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                // Errors here use message id 0691 and otherwise match the other search handlers.
                System.Windows.Forms.MessageBox.Show(global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, "Message ID:0691 " + global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// preselect dropdown new folder with the folder from the selected document
        /// </summary>
        public void PreselectFolder(string matterNo, string folderName)
        {
            // Without a folder name nothing is loaded, and FolderCb keeps its current items.
            if (!string.IsNullOrEmpty(folderName))
            {
                try
                {

                    // The given matterNo is used directly; this method does not call GetJobNr and
                    // leaves GetMatterNo unchanged.
                    var allContactEntries = NAVService.GetContactEntries(matterNo);
                    List<ContactEntry> entries = new List<ContactEntry>();
                    /* display sub folders */
                    if (NAVService.GetShowSubFolders() == true)
                    {
                        // The entry filtering and sorting repeat NewMatterIdCb_SelectionChanged,
                        // so both methods build the same folder list for a matter.
                        entries = allContactEntries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();
                        entries = entries.OrderBy(x => x.FolderName + "/").ToList();
                    }
                    /* display folders only */
                    else
                    {
                        entries = allContactEntries.Where(x => x.Indentation == 0).ToList();
                    }
                    ContactFolder[] entryFolders = new ContactFolder[entries.Count];
                    if (entries.Count > 0)
                    {
                        int i = 0;
                        foreach (var item in entries)
                        {
                            var contactFolder = new ContactFolder();
                            contactFolder.Name = item.FolderName;
                            contactFolder.ContactNo = item.ContactNo;
                            entryFolders[i] = contactFolder;
                            i++;
                        }
                    }

                    var folders = NAVService.GetContactFolder(matterNo);

                    try
                    {
                        // A failure during sorting is ignored, and the service folders are then
                        // kept in their original order.
                        folders = folders.OrderBy(c => c.Name + "/").ToArray();
                    }
                    catch (Exception)
                    {
                    }

                    // The fallback to entry folders runs after sorting, so those folders keep the
                    // order produced by the filter above.
                    if (folders.Count() == 0 && entryFolders.Count() > 0)
                    {
                        folders = entryFolders;
                    }

                    if (folders != null)
                    {
                        int selectedIndex = 0;
                        // No prompt item is added here, so list positions match folders and
                        // counter equals the FolderCb index.
                        FolderCb.Items.Clear();
                        int counter = 0;
                        if (NAVService.GetShowSubFolders() == true)
                        {
                            FolderCb.IsEnabled = true;
                            FolderCb.DisplayMemberPath = "FolderDescription";
                            FolderCb.SelectedValuePath = "FolderNameAndPath";
                        }
                        foreach (var item in folders)
                        {
                            if (NAVService.GetShowSubFolders() == true)
                            {
                                int counterIndentation = (item.Name.Count(f => f == '/')) * 3;
                                String parsedFolderDescription = item.Name.Split('/').Last();
                                parsedFolderDescription = parsedFolderDescription.PadLeft(counterIndentation + parsedFolderDescription.Length, ' ');
                                FolderCb.Items.Add(new FolderCbItem { FolderNameAndPath = item.Name, FolderDescription = parsedFolderDescription, Level = counterIndentation.ToString() });
                            }
                            else
                            {
                                FolderCb.Items.Add(item.Name);
                            }

                            // Folder names are compared exactly. When several match, the last one
                            // wins; when none match, index 0 (the first folder) is selected.
                            if (folderName == item.Name)
                            {
                                selectedIndex = counter;
                            }
                            counter++;
                        }
                        // Setting the index raises FolderCb's selection change. Because there is
                        // no prompt item, a folder is always selected whenever the list has any
                        // items.
                        FolderCb.SelectedIndex = selectedIndex;
                    }
                }
                catch
                {
                }
            }
        }

        #endregion "methods"
    }
}
