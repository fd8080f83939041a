/*
 * Lets the user pick a target matter and a folder within it, and set a new description and
 * keep-date/open-document options, with all matter and folder data fetched through
 * NAVServiceRepository.NAVService. Typed matter text is searched on Enter, on Tab or when
 * Focusable changes, and the results fill NewMatterIdCb as "MatterId: MatterName
 * (ClientNo-ClientName)" strings. Choosing one fires SelectionChanged, which cuts the matter
 * number back out of that string and loads FolderCb. GetJobNr is the one parser of that format,
 * and it also records each number it parses in GetMatterNo for callers to read. Callers can also
 * drive the control directly: ResetFields clears it, PreselectNewMatter and PreselectFolder fill
 * it from known values, and the two setters set the check boxes.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Properties;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    public partial class MoveDoc : UserControl
    {
        /// <summary>
        /// Localized placeholder put into the matter box at start-up and put back by
        /// NewMatterIdCb_FocusableChanged whenever the box is empty; it is then searched like any
        /// typed text.
        /// </summary>
        internal string DEFAULTJOBNOTEXT = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_DefaultJobNotext;
        public MoveDoc()
        {
            this.InitializeComponent();
            NewMatterIdCb.Text = DEFAULTJOBNOTEXT;
        }

        /// <summary>
        /// Runs a matter search on the current box text, replaces the box items with the outcome
        /// and selects item 0 so that SelectionChanged can load folders. The length checks are
        /// separate ifs, not an else chain, so empty text clears the items and still shows the
        /// too-short message, since 0 is also &lt;= 2.
        /// </summary>
        private void SearchMatter()
        {
            if (NewMatterIdCb.Text.Length == 0)
            {
                NewMatterIdCb.Items.Clear();
            }

            if (NewMatterIdCb.Text.Length <= 2)
            {
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1, "Message ID:066 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }

            if (NewMatterIdCb.Text.Length >= 3)
            {
                // Searches the upper-cased text; the bool and the two setup contact types are
                // passed through to the service unchanged.
                var matters = NAVServiceRepository.NAVService.SearchMatter(NewMatterIdCb.Text.ToUpper(), true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                
                // Exactly one match is shown on its own and selected, which raises
                // NewMatterIdCb_SelectionChanged and loads its folders straight away.
                if (matters.Count() == 1)
                {
                    NewMatterIdCb.Items.Clear();
                    NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                    NewMatterIdCb.SelectedIndex = 0;
                }
                else if (matters.Count() > 1)
                {
                    NewMatterIdCb.Items.Clear();
                    // With several matches, item 0 is a prompt built from the typed text and the
                    // matters follow it, so the user still has to pick one.
                    NewMatterIdCb.Items.Add(NewMatterIdCb.Text + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                    foreach (SearchResult matter in matters)
                    {
                        // Blocked matters are left out, so the list may hold only the prompt when
                        // every match is blocked.
                        if (!matter.Blocked) //no view of BLOCKED matter cards
                        {
                            NewMatterIdCb.Items.Add(matter.MatterId + ": " + matter.MatterName + " (" + matter.ClientNo + "-" + matter.ClientName + ")");                            
                        }
                    }
                    NewMatterIdCb.SelectedIndex = 0;
                }
                else
                {
                    // No match on the raw text, so this retries with the part before the first ':'
                    // from GetJobNr; text like "M1001: Name (C1-Client)" left from an earlier pick
                    // is searched as "M1001". This call also overwrites GetMatterNo.
                    matters = NAVServiceRepository.NAVService.SearchMatter(GetJobNr(NewMatterIdCb.Text.ToUpper()), true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                    if (matters.Count() == 1)
                    {
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                    else if (matters.Count() > 1)
                    {
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(NewMatterIdCb.Text + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                        foreach (SearchResult matter in matters)
                        {
                            if (!matter.Blocked) //no view of BLOCKED matter cards
                            {
                                NewMatterIdCb.Items.Add(matter.MatterId + ": " + matter.MatterName + " (" + matter.ClientNo + "-" + matter.ClientName + ")");     
                            }
                        }
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                    else
                    {
                        // Both searches came up empty, so a single not-found entry is shown and
                        // selected.
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                        NewMatterIdCb.SelectedIndex = 0;
                    }
                }
            }

            // Checked again after the items were replaced, because setting SelectedIndex on the
            // editable box can change its Text.
            if (NewMatterIdCb.Text.Length == 0)
            {
                NewMatterIdCb.Items.Clear();
            }
        }

        /// <summary>
        /// Enter with non-empty text runs the full SearchMatter, including the GetJobNr retry; any
        /// exception is logged and shown as message 067.
        /// </summary>
        private void NewMatterIdCb_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                //if enter key up search be done
                if ((e.Key == Key.Return) & (!string.IsNullOrEmpty(this.NewMatterIdCb.Text)))
                {
                    SearchMatter();
                }

                // Clears the item list whenever the released key equals the event's
                // DeadCharProcessedKey value.
                if (e.Key == e.DeadCharProcessedKey)
                {
                    NewMatterIdCb.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, "Message ID:067 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Fills the folder list for the chosen matter; any error is logged and the folder list
        /// stays empty.
        /// </summary>
        private void NewMatterIdCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            try
            {
                // Clearing the items, as ResetFields and the search paths do, can leave no
                // selection; nothing is loaded then.
                if (cb.SelectedValue == null)
                    return;

                // SelectedValue is the display string "MatterId: MatterName (...)"; GetJobNr below
                // cuts it back to the matter number and stores that number in GetMatterNo.
                string SelectedValue = cb.SelectedValue.ToString();
                // Cleared before the service calls, so if they fail the list is left empty rather
                // than showing the previous matter's folders.
                FolderCb.Items.Clear();
                var entries = NAVServiceRepository.NAVService.GetContactEntries(this.GetJobNr(SelectedValue));
                List<ContactEntry> rootFolders = new List<ContactEntry>();

                if (NAVServiceRepository.NAVService.GetShowSubFolders())
                {
                    // With subfolders on, only entries whose Indentation equals their number of
                    // '/' are kept; for example "Letters/Inbox" with Indentation 1 stays, but with
                    // Indentation 0 it is dropped.
                    rootFolders = entries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();
                    // Appending '/' makes a parent key such as "Letters/" a prefix of its
                    // children's keys such as "Letters/Inbox/", so parents sort before their
                    // children.
                    rootFolders = rootFolders.OrderBy(x => x.FolderName + "/").ToList();
                }
                else
                {
                    // Without subfolders only top-level entries (Indentation 0) are used.
                    rootFolders = entries.Where(x => x.Indentation == 0).ToList();
                }

                // These entries become a fallback folder list, used only when GetContactFolder
                // returns nothing.
                ContactFolder[] subFolders = new ContactFolder[rootFolders.Count];
                if (rootFolders.Count > 0)
                {
                    int i = 0;
                    foreach (ContactEntry entry in rootFolders)
                    {
                        ContactFolder folder = new ContactFolder();
                        folder.Name = entry.FolderName;
                        folder.ContactNo = entry.ContactNo;
                        subFolders[i] = folder;
                        i += 1;
                    }
                }

                ContactFolder[] folders = NAVServiceRepository.NAVService.GetContactFolder(this.GetJobNr(SelectedValue));

                // The service list is used when it has items, otherwise the fallback if that has
                // any. If the service returns null and the fallback is empty, FolderCb stays
                // cleared; an empty non-null list still gets the placeholder item.
                if ((folders == null || folders.Count() == 0) && subFolders.Count() > 0)
                {
                    folders = subFolders;
                }
                else if (folders != null)
                {
                    // Service folders are sorted with the same parent-first key as the fallback.
                    folders = folders.OrderBy(x => x.Name + "/").ToArray();
                }

                if (folders != null)
                {
                    if (NAVServiceRepository.NAVService.GetShowSubFolders())
                    {
                        FolderCb.Items.Clear();
                        FolderCb.IsEnabled = true;
                        // Items are FolderCbItem objects: the box shows the indented
                        // FolderDescription, and its SelectedValue is the full path in
                        // FolderNameAndPath.
                        FolderCb.DisplayMemberPath = "FolderDescription";
                        FolderCb.SelectedValuePath = "FolderNameAndPath";
                        // Index 0 is a placeholder, selected below, so no folder counts as chosen
                        // until the user picks one.
                        FolderCb.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);
                        foreach (var folder in folders)
                        {
                            // The indent is three spaces per '/': "Letters/Archive/Inbox" has two
                            // slashes, so level is 6 and the shown text is "Inbox" preceded by six
                            // spaces; Level keeps this count as a string.
                            var level = folder.Name.Count(f => f == '/') * 3;
                            var folderName = folder.Name.Split('/').Last();
                            folderName = folderName.PadLeft(level + folderName.Length, ' ');
                            FolderCb.Items.Add(new FolderCbItem() { FolderNameAndPath = folder.Name, FolderDescription = folderName, Level = level.ToString() });
                        }
                    }
                    else
                    {
                        FolderCb.Items.Clear();
                        FolderCb.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);
                        foreach (var folder in folders)
                        {
                            // Without subfolders, plain name strings are added.
                            FolderCb.Items.Add(folder.Name);
                        }
                    }
                    FolderCb.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message + ex.StackTrace);

            }
        }

        /// <summary>
        /// Returns the text before the first ':', or the whole text when there is none, so "M1001:
        /// Name (C1-Client)" gives "M1001". Every call also stores the result in GetMatterNo, so
        /// that property holds whatever was parsed last, whether from a search retry or a
        /// selection.
        /// </summary>
        private string GetJobNr(string SelectedValue)
        {
            string result;
            if (SelectedValue.IndexOf(':') != -1)
            {
                result = SelectedValue.Substring(0, SelectedValue.IndexOf(':'));
            }
            else
            {
                result = SelectedValue;
            }

            GetMatterNo = result;
            return result;
        }

        /// <summary>
        /// Last matter number parsed by GetJobNr; ResetFields sets it to an empty string.
        /// </summary>
        public string GetMatterNo { get; set; }

        /// <summary>
        /// Returns the control to its blank state: no matter number, no matter or folder items, an
        /// empty description, keep-date checked and open-document unchecked.
        /// </summary>
        public void ResetFields()
        {
            GetMatterNo = "";
            NewMatterIdCb.Items.Clear();
            FolderCb.Items.Clear();
            NewDescriptionTxt.Text = "";
            KeepDateChk.IsChecked = true;
            OpenDocChk.IsChecked = false;
        }

        /// <summary>
        /// Runs when the Focusable property changes, not on focus itself; an empty box gets the
        /// placeholder back and the text is searched at once, which can show the too-short message.
        /// </summary>
        private void NewMatterIdCb_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ComboBox tb = (ComboBox)sender;
            if (tb.Text == "")
            {
                tb.Text = DEFAULTJOBNOTEXT;
            }
            SearchMatter();
        }

        /// <summary>
        /// Tab with non-empty text runs a search like SearchMatter but without the GetJobNr retry,
        /// so text that does not match exactly as typed ends in the not-found entry.
        /// </summary>
        private void NewMatterIdCb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                //if tab key down search be done
                if ((e.KeyboardDevice.IsKeyDown(Key.Tab)) & (!string.IsNullOrEmpty(this.NewMatterIdCb.Text)))
                {
                    // After the cast to object this is a reference comparison: it returns early,
                    // skipping the search, only when Text is the same string object as the
                    // selected item.
                    if ((object)NewMatterIdCb.Text == NewMatterIdCb.SelectedItem)
                        return;

                    // Under three characters only message 068 is shown, and the item list is left
                    // as it was.
                    if (NewMatterIdCb.Text.Length < 3)
                    {
                        System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1,"Message ID:068 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, 
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                    
                    if (NewMatterIdCb.Text.Length >= 3)
                    {
                        var matters = NAVServiceRepository.NAVService.SearchMatter(NewMatterIdCb.Text.ToUpper(), true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);

                        if (matters.Count() == 1)
                        {
                            NewMatterIdCb.Items.Clear();
                            NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                            NewMatterIdCb.SelectedIndex = 0;
                        }
                        else if (matters.Count() > 1)
                        {
                            NewMatterIdCb.Items.Clear();
                            NewMatterIdCb.Items.Add(NewMatterIdCb.Text + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                            foreach (SearchResult matter in matters)
                            {
                                if (!matter.Blocked) //no view of BLOCKED matter cards
                                {
                                    NewMatterIdCb.Items.Add(matter.MatterId + ": " + matter.MatterName + " (" + matter.ClientNo + "-" + matter.ClientName + ")");
                                }
                            }
                            NewMatterIdCb.SelectedIndex = 0;
                        }
                        else
                        {
                            NewMatterIdCb.Items.Clear();
                            NewMatterIdCb.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                            NewMatterIdCb.SelectedIndex = 0;
                        }
                    }

                    // Checked after the items were replaced, for the same reason as the final
                    // check in SearchMatter.
                    if (NewMatterIdCb.Text.Length == 0)
                    {
                        NewMatterIdCb.Items.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, "Message ID:069 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage,
                    System.Windows.Forms.MessageBoxButtons.OK,
                     System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Searches the given matter number as passed, without upper-casing, and fills the box only
        /// on exactly one match. Selecting that match raises SelectionChanged, which loads the
        /// folders and sets GetMatterNo. Zero or several matches leave the box unchanged.
        /// </summary>
        public void PreselectNewMatter(string matterNo)
        {
            try
            {
                //if matter number is not empty do search for matter
                if (!string.IsNullOrEmpty(matterNo))
                {
                    var matters = NAVServiceRepository.NAVService.SearchMatter(matterNo, true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                    if (matters.Count() == 1)
                    {
                        NewMatterIdCb.Items.Clear();
                        NewMatterIdCb.Items.Add(matters[0].MatterId + ": " + matters[0].MatterName + " (" + matters[0].ClientNo + "-" + matters[0].ClientName + ")");
                        NewMatterIdCb.SelectedIndex = 0;
                    }                   
                }
            }
            catch(Exception ex)
            {
                Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, "Message ID:0691 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Rebuilds FolderCb for matterNo and selects the entry whose full name equals folderName;
        /// it does nothing when folderName is null or empty. Unlike SelectionChanged, it neither
        /// calls GetJobNr nor adds the placeholder item.
        /// </summary>
        public void PreselectFolder(string matterNo, string folderName)
        {
            //if folder name is not empty do preselect folders
            if (!string.IsNullOrEmpty(folderName))
            {
                try
                {
                    var entries = NAVServiceRepository.NAVService.GetContactEntries(matterNo);
                    List<ContactEntry> rootFolders = new List<ContactEntry>();

                    if (NAVServiceRepository.NAVService.GetShowSubFolders())
                    {
                        rootFolders = entries.Where(x => x.Indentation == x.FolderName.Count(f => f == '/')).ToList();
                        rootFolders = rootFolders.OrderBy(x => x.FolderName + "/").ToList();
                    }
                    else
                    {
                        rootFolders = entries.Where(x => x.Indentation == 0).ToList();
                    }


                    ContactFolder[] subFolders = new ContactFolder[rootFolders.Count];
                    if (rootFolders.Count > 0)
                    {
                        int i = 0;
                        foreach (ContactEntry entry in rootFolders)
                        {
                            ContactFolder folder = new ContactFolder();
                            folder.Name = entry.FolderName;
                            folder.ContactNo = entry.ContactNo;
                            subFolders[i] = folder;
                            i += 1;
                        }
                    }

                    ContactFolder[] folders = NAVServiceRepository.NAVService.GetContactFolder(matterNo);
                    try
                    {
                        // OrderBy throws ArgumentNullException on a null list, so the empty catch
                        // lets a null list pass on to the fallback check below.
                        folders = folders.OrderBy(c => c.Name + "/").ToArray();
                    }
                    catch
                    {
                        
                    }

                    // Fallback entries are used only when the service list is null or empty and
                    // the fallback has items.
                    if ((folders == null || folders.Count() == 0) && subFolders.Count() > 0)
                    {
                        folders = subFolders;
                    }

                    if (folders != null)
                    {
                        // There is no placeholder item, so item index equals folder index. If no
                        // name matches, index 0 (the first folder) is selected, and with duplicate
                        // names the last match wins.
                        int preselectedIndex = 0;
                        this.FolderCb.Items.Clear();
                        int count = 0;

                        if (NAVServiceRepository.NAVService.GetShowSubFolders())
                        {
                            FolderCb.IsEnabled = true;
                            FolderCb.DisplayMemberPath = "FolderDescription";
                            FolderCb.SelectedValuePath = "FolderNameAndPath";
                        }

                        foreach (var folder in folders)
                        {
                            if (NAVServiceRepository.NAVService.GetShowSubFolders())
                            {
                                var level = folder.Name.Count(f => f == '/') * 3;
                                var folderDescription = folder.Name.Split('/').Last();
                                folderDescription = folderDescription.PadLeft(level + folderDescription.Length, ' ');
                                FolderCb.Items.Add(new FolderCbItem() { FolderNameAndPath = folder.Name, FolderDescription = folderDescription, Level = level.ToString() });
                            }
                            else
                            {
                                FolderCb.Items.Add(folder.Name);
                            }

                            // Matches on the full path string, for example "Letters/Inbox", not on
                            // the indented display text.
                            if (folderName == folder.Name)
                                preselectedIndex = count;
                            count += 1;
                        }
                        FolderCb.SelectedIndex = preselectedIndex;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged, so the folder list may be left partly filled.
                    Logging.Error(ex.Message + ex.StackTrace);

                }
            }
        }

        /// <summary>
        /// These setters let callers override the check-box defaults that ResetFields applies.
        /// </summary>
        public void SetCheckBoxKeepDateChk(bool value)
        {
            KeepDateChk.IsChecked = value;
        }
        public void SetCheckBoxOpenDoc(bool value)
        {           
            OpenDocChk.IsChecked = value;
        }
    }
}
