/*
 * Lets the user find a matter by typing part of its number into an editable combo box and pressing
 * Enter, then lists that matter's folders in a second combo box. The key handler searches and
 * replaces the first box's items, then selects index 0. That selection runs the selection handler,
 * which extracts the matter number into GetMatterNo, fetches the folders and rebuilds FolderCb.
 * Focus handlers swap a localized placeholder in and out of the empty box, and ResetFields clears
 * every input.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for RenameFolder.xaml
    /// </summary>
    public partial class RenameFolder
    {
        /// <summary>
        /// Written by GetJobNr whenever a non-null selection is handled and blanked by ResetFields;
        /// it holds only the part before any colon.
        /// </summary>
        public string GetMatterNo { get; set; }
        /// <summary>
        /// Placeholder compared by value in the focus handlers to tell it apart from user input.
        /// </summary>
        internal string DEFAULTJOBNOTEXT = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_DefaultJobNotext;

        public RenameFolder()
        {
            InitializeComponent();
            this.NewMatterIdCb.Text = DEFAULTJOBNOTEXT;
        }

        /// <summary>
        /// Acts only on Enter with non-empty text. Texts shorter than three characters get an error
        /// message; longer ones are uppercased and searched, e.g. "m10" becomes "M10". Every result
        /// branch ends by selecting index 0, which hands the new first item to
        /// NewMatterIdCb_SelectionChanged.
        /// </summary>
        private void NewMatterIdCb_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return & !string.IsNullOrEmpty(this.NewMatterIdCb.Text))
                {
                    if (this.NewMatterIdCb.Text.Length <= 2)
                    {
                        System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1, @"Message ID:082 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, System.Windows.Forms.MessageBoxButtons.OK,
                                        System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    if (this.NewMatterIdCb.Text.Length >= 3)
                    {
                        var results = NAVServiceRepository.NAVService.SearchMatter(NewMatterIdCb.Text.ToUpper(), true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                        // One match: only its MatterId is listed, so GetJobNr receives a value
                        // without a colon and keeps it whole.
                        if (results.Count() == 1)
                        {
                            this.NewMatterIdCb.Items.Clear();
                            this.NewMatterIdCb.Items.Add(results[0].MatterId);
                            this.NewMatterIdCb.SelectedIndex = 0;

                        }
                        else if (results.Count() > 1)
                        {
                            NewMatterIdCb.Items.Clear();
                            // A prompt from the typed text takes index 0 and is what gets
                            // selected. Blocked matters are skipped here, but they were already
                            // counted when this branch was chosen.
                            this.NewMatterIdCb.Items.Add(NewMatterIdCb.Text + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                            foreach (var item in results)
                            {
                                if (item.Blocked == false)
                                {
                                    // Listed as "MatterId: MatterName (ClientNo-ClientName)";
                                    // GetJobNr keeps the text before the first colon, e.g. "M200:
                                    // Lease (C7-Client)" gives "M200".
                                    this.NewMatterIdCb.Items.Add(item.MatterId + ": " + item.MatterName + " (" + item.ClientNo + "-" + item.ClientName + ")");
                                }
                            }
                            this.NewMatterIdCb.SelectedIndex = 0;
                        }
                        else
                        {
                            // No matches: the not-found text is selected and passed to the
                            // selection handler as a value.
                            this.NewMatterIdCb.Items.Clear();
                            this.NewMatterIdCb.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                            this.NewMatterIdCb.SelectedIndex = 0;
                        }
                    }
                    if (this.NewMatterIdCb.Text.Length == 0)
                    {
                        this.NewMatterIdCb.Items.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the search or list rebuild is tracked, logged and shown, and is
                // not rethrown.
                Shared.Data.Helpers.Helpers.TrackEvent("Error 083", ex.Message);
                Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage2 + ex.Message, @"Message ID:083 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }



        /// <summary>
        /// Turns the selected entry into a matter number and fills FolderCb with that matter's
        /// folders, using top-level contact entries as a fallback when the folder lookup returns
        /// none.
        /// </summary>
        private void NewMatterIdCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (System.Windows.Controls.ComboBox)sender;
            // Clearing Items also raises this event with no selection; FolderCb is left as it was.
            if (comboBox.SelectedValue == null)
            {
                return;
            }
            try
            {
                string SelectedValue = comboBox.SelectedValue.ToString();
                //Hent de kontakter, der er tilknyttet folderen - kun de første 

                var contactList = NAVServiceRepository.NAVService.GetContactEntries(GetJobNr(SelectedValue)).Where(x => x.Indentation == 0).ToList();

                // Holds one folder per contact entry with Indentation 0; when there are none the
                // array is empty and never replaces the lookup result.
                Shared.Data.Model.ContactFolder[] folderList = new Shared.Data.Model.ContactFolder[contactList.Count];
                Shared.Data.Model.ContactFolder[] cFolders;
                if (contactList.Count > 0)
                {
                    int i = 0;
                    foreach (var item in contactList)
                    {
                        Shared.Data.Model.ContactFolder f = new Shared.Data.Model.ContactFolder();
                        f.Name = item.FolderName;
                        f.ContactNo = item.ContactNo;
                        folderList[i] = f;
                        i++;
                    }
                }
                // GetJobNr runs again here and stores the same number in GetMatterNo; this lookup
                // wins whenever it returns at least one folder.
                cFolders = NAVServiceRepository.NAVService.GetContactFolder(GetJobNr(SelectedValue));

                // Count() on a null result throws before the null check below is reached; that
                // ends in the catch below, which empties FolderCb.
                if (cFolders.Count() == 0 && folderList.Count() > 0)
                {
                    cFolders = folderList;
                }

                if (cFolders != null)
                {

                    // The folder list is rebuilt with a prompt at index 0, then each folder name,
                    // and the prompt is selected.
                    this.FolderCb.Items.Clear();
                    this.FolderCb.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots);
                    foreach (var item in cFolders)
                    {
                        this.FolderCb.Items.Add(item.Name);
                    }
                    this.FolderCb.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // FolderCb is emptied so folders from an earlier selection do not stay listed
                // after a failed load.
                this.FolderCb.Items.Clear();
                Logging.Error(ex.Message + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(ex.Message, Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Cuts the value at its first colon, or keeps all of it when there is none, stores the
        /// result in GetMatterNo and returns it. "M200: Lease" gives "M200".
        /// </summary>
        private string GetJobNr(string SelectedValue)
        {
            string jobNr;
            if (SelectedValue.IndexOf(':') != -1)
            {
                jobNr = SelectedValue.Substring(0, SelectedValue.IndexOf(':'));
            }
            else
            {
                jobNr = SelectedValue;
            }
            this.GetMatterNo = jobNr;
            return jobNr;
        }

        /// <summary>
        /// FolderCb is cleared explicitly because clearing the matter items triggers a selection
        /// event that returns before it touches FolderCb. The placeholder text is not restored
        /// here.
        /// </summary>
        public void ResetFields()
        {
            GetMatterNo = "";
            this.NewMatterIdCb.Items.Clear();
            this.FolderCb.Items.Clear();
            this.NewDescriptionTxt.Text = "";
            this.KeepDateChk.IsChecked = false;
            this.OpenDocChk.IsChecked = false;
        }

        /// <summary>
        /// Removes the placeholder on focus so typed text does not get appended to it.
        /// </summary>
        private void NewMatterIdCb_GotFocus(object sender, RoutedEventArgs e)
        {
            var comboBox = (System.Windows.Controls.ComboBox)sender;
            if (comboBox.Text == DEFAULTJOBNOTEXT)
            {
                comboBox.Text = "";
            }
        }

        /// <summary>
        /// Restores the placeholder only when the user leaves the box empty.
        /// </summary>
        private void NewMatterIdCb_LostFocus(object sender, RoutedEventArgs e)
        {
            var comboBox = (System.Windows.Controls.ComboBox)sender;
            if (comboBox.Text == "")
            {
                comboBox.Text = DEFAULTJOBNOTEXT;
            }
        }
    }
}
