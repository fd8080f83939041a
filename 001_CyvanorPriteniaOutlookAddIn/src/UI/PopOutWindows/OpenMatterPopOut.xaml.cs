/*
 * Lets the user choose or search for a matter, then acts on it in one of three modes. The mode is
 * fixed by which constructor built the window: load the matter into the main panes, file the
 * selected Outlook item (or only its attachments) on it, or write the checked matter number into
 * SearchBoxText for timers. Every constructor sets the mode flags and fills the combo box with a
 * default text entry followed by matters suggested from the selected mail's sender and subject.
 * Pressing Enter with at least three characters runs a background search that replaces the combo
 * box items. The selection button or Ctrl+Enter takes the matter number from the combo box text,
 * dispatches on the flags, and closes the window.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using System.ComponentModel;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for OpenMatterPopOut.xaml
    /// </summary>
    public partial class OpenMatterPopOut : Window
    {
        /// <summary>
        /// This is true only when the window is built by the single-bool constructor; it makes the
        /// selection button file the current Outlook item instead of opening the matter.
        /// </summary>
        private bool _journalize = false;
        /// <summary>
        /// This is read only when _journalize is true, and it chooses attachments-only filing.
        /// </summary>
        private bool _journAttachments = false;
        /// <summary>
        /// This is set only by the two-argument constructor and sends the selection button to
        /// Returnmatter.
        /// </summary>
        private bool _timers = false;

        /// <summary>
        /// This is added as item 0 in every constructor, so SelectedIndex 0 shows this text until a
        /// search or a user choice replaces it.
        /// </summary>
        string DEFAULTJOBNOTEXT = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_DefaultJobNotext;

        #region STANDARD METHODS

        public OpenMatterPopOut()
        {
            this.Title = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MenuItemGetMatter;

            InitializeComponent();
            MatterComboBox.Items.Add(this.DEFAULTJOBNOTEXT);

            foreach (var item in this.GetMatterList())
            {
                MatterComboBox.Items.Add(item);
            }
            MatterComboBox.SelectedIndex = 0;
        }
        
        #endregion

        #region EMAIL JOURNALIZE - MATTER POPOUT
        /// <summary>
        /// This is the filing-mode constructor. The flags must be set here, because
        /// MatterSelectionButton_Click reads them later to choose between full filing and
        /// attachments-only filing.
        /// </summary>
        public OpenMatterPopOut(bool onlyAttachments)
        {
            if(onlyAttachments)
                this.Title = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MenuItemJournalizeOnMatterOnlyAttachments;
            else
                this.Title = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MenuItemJournalizeOnMatter;
            _journalize = true;
            _journAttachments = onlyAttachments;

            InitializeComponent();

            MatterComboBox.Items.Add(this.DEFAULTJOBNOTEXT);

            foreach (var item in this.GetMatterList())
            {
                MatterComboBox.Items.Add(item);
            }
            MatterComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Looks up the company number and contact type for the chosen matter and, when both come
        /// back non-empty, loads the main panes for it. A failed lookup shows the first service
        /// message. An empty company number or contact type then also shows the not-found message
        /// and loads nothing.
        /// </summary>
        private async void OpenMatter()
        {
            string MatterNo = this.GetMatterNo();

            OperationResult result;
            string companyNo;

            string contactType;

            NAVService _navService = new NAVService();
            Tuple<OperationResult, string, string> contactInfo = await _navService.GetContactCompanyNoAndTypeAsync(MatterNo);
            result = contactInfo.Item1;
            companyNo = contactInfo.Item2;
            contactType = contactInfo.Item3;
            
            if (!result.Succes)
            {
                MessageBox.Show(result.MessageList.First(), "Message ID:47 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
            if (string.IsNullOrEmpty(contactType) || string.IsNullOrEmpty(companyNo))
            {
                System.Windows.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Sagsnr + MatterNo + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RibbonControl_ErrorMessage3, "Message ID:48 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {                    
                    // Dispatcher.Invoke runs LoadPanes on the UI thread and returns its result,
                    // which is then awaited. Because this is async void, the caller has already
                    // moved on, and the window may have closed by then.
                    await Application.Current.Dispatcher.Invoke(() =>
                    {
                        return Repository.MainObjectHub.Main.LoadPanes(MatterNo, contactType, companyNo);
                    });
            }
        }

        /// <summary>
        /// This is the synchronous timer-mode check, which fills companyNo and contactType through
        /// ref parameters. SearchBoxText ends up holding the matter number only when both values
        /// were found, and is cleared otherwise.
        /// </summary>
        private void Returnmatter()
        {
            string MatterNo = this.GetMatterNo();
            NAVService _navService = new NAVService();

            string contactType = "";
            string companyNo = "";

            //check if matter exits
            OperationResult getCompanTypeResult = _navService.GetContactCompanyNoAndType(MatterNo, ref companyNo, ref contactType);

            if (!getCompanTypeResult.Succes)
            {
                MessageBox.Show(getCompanTypeResult.MessageList.First(), "Message ID:47 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }

            if (string.IsNullOrEmpty(companyNo) || string.IsNullOrEmpty(contactType))
            {
                System.Windows.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Sagsnr + MatterNo + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RibbonControl_ErrorMessage3, "Message ID:48 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                SearchBoxText.Text = "";
            }
            else
            {
                SearchBoxText.Text = MatterNo;
            }
        }

        /// <summary>
        /// Files the current Outlook item on the chosen matter. An empty matter number returns
        /// without filing. When the matter is already MainObjectHub.Main.ContactNo, the lookup and
        /// pane reload are skipped and filing starts at once. When the lookup finds no company
        /// number or contact type, it returns before filing.
        /// </summary>
        private async void JournalizeOnMatter()
        {
            NAVService _navService = new NAVService();

            string matterNo = this.GetMatterNo();
            string companyNo = string.Empty;
            string contactType = string.Empty;

            if(string.IsNullOrEmpty(matterNo))
            {
                return;
            }
            // For example, if the panes already show matter 1234 and the user picks 1234, no
            // service call is made.
            if (MainObjectHub.Main.ContactNo != matterNo)
            {
                OperationResult result;

                Tuple<OperationResult, string, string> contactInfo = await _navService.GetContactCompanyNoAndTypeAsync(matterNo);
                result = contactInfo.Item1;
                companyNo = contactInfo.Item2;
                contactType = contactInfo.Item3;

                if (!result.Succes)
                {
                    MessageBox.Show(result.MessageList.First(), "Message ID:147 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                }
                if (string.IsNullOrEmpty(contactType) || string.IsNullOrEmpty(companyNo))
                {
                    System.Windows.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Sagsnr + matterNo + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RibbonControl_ErrorMessage3, "Message ID:148 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else
                {
                    await Application.Current.Dispatcher.Invoke(() =>
                    {
                        return Repository.MainObjectHub.Main.LoadPanes(matterNo, contactType, companyNo);
                    });
                }
            }
            // Filing runs only when the matter lookup above succeeded or the matter was already
            // loaded.
            Application.Current.Dispatcher.Invoke(() => Repository.MainObjectHub.Main.HandleOutlookItems(null, true));
            // This runs after filing, as a separate dispatcher call.
            Application.Current.Dispatcher.Invoke(() => Repository.MainObjectHub.Main.SwitchContactInfoExpander());
        }

        /// <summary>
        /// Follows the same flow as JournalizeOnMatter, including the early returns and the skipped
        /// lookup for an already-loaded matter, but finishes with attachments-only handling.
        /// </summary>
        private async void JournalizeOnlyAttachments()
        {
            NAVService _navService = new NAVService();

            string matterNo = this.GetMatterNo();
            string companyNo = string.Empty;
            string contactType = string.Empty;

            if (string.IsNullOrEmpty(matterNo))
            {
                return;
            }
            if (MainObjectHub.Main.ContactNo != matterNo)
            {
                OperationResult result;

                Tuple<OperationResult, string, string> contactInfo = await _navService.GetContactCompanyNoAndTypeAsync(matterNo);
                result = contactInfo.Item1;
                companyNo = contactInfo.Item2;
                contactType = contactInfo.Item3;

                if (!result.Succes)
                {
                    MessageBox.Show(result.MessageList.First(), "Message ID:147 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                }
                if (string.IsNullOrEmpty(contactType) || string.IsNullOrEmpty(companyNo))
                {
                    System.Windows.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Sagsnr + matterNo + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RibbonControl_ErrorMessage3, "Message ID:148 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else
                {
                    await Application.Current.Dispatcher.Invoke(() =>
                    {
                        return Repository.MainObjectHub.Main.LoadPanes(matterNo, contactType, companyNo);
                    });
                }
            }
            // This passes null, as the full-filing path does with HandleOutlookItems.
            Application.Current.Dispatcher.Invoke(() => Repository.MainObjectHub.Main.HandleOutlookItemsOnlyAttachments(null));
            Application.Current.Dispatcher.Invoke(() => Repository.MainObjectHub.Main.SwitchContactInfoExpander());
        }

        /// <summary>
        /// Chooses the action from the flags: open the matter, return it for timers, or file the
        /// item fully or attachments only. The async void helpers return at their first await, so
        /// Close below runs before their lookups and pane loading finish.
        /// </summary>
        private void MatterSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_journalize)
            {
                if(!_timers)
                {
                    this.OpenMatter();
                }
                else
                {
                    Returnmatter();
                    // Setting DialogResult works only when the window was shown with ShowDialog,
                    // and it tells the caller that a matter was chosen.
                    this.DialogResult = true;
                }
            }
            else
            {
                if(_journAttachments)
                    this.JournalizeOnlyAttachments();
                else
                    this.JournalizeOnMatter();
            }

            this.Close();
        }
        #endregion

        /// <summary>
        /// Takes the text before the first colon, which matches the search result format "MatterId:
        /// MatterName (...)". For example, "1234: Lease (C7-Acme)" gives "1234". Text without a
        /// colon is returned unchanged.
        /// </summary>
        public string GetMatterNo()
        {
            string matterNo;            

            if (MatterComboBox.Text.IndexOf(':') != -1)
            {
                matterNo = MatterComboBox.Text.Substring(0, MatterComboBox.Text.IndexOf(':'));
            }
            else
            {
                matterNo = MatterComboBox.Text;
            }
            return matterNo;
        }

        /// <summary>
        /// This is the timer-mode constructor. Unlike the other constructors, it does not set a
        /// title.
        /// </summary>
        public OpenMatterPopOut(bool onlyAttachments, bool timer)
        {
            _journalize = false;
            _journAttachments = false;
            _timers = true;

            InitializeComponent();

            MatterComboBox.Items.Add(this.DEFAULTJOBNOTEXT);

            foreach (var item in this.GetMatterList())
            {
                MatterComboBox.Items.Add(item);
            }
            MatterComboBox.SelectedIndex = 0;
        }
        /// <summary>
        /// Suggests matters for the first selected Outlook item from its sender address and
        /// subject. If that item is not a MailItem, or any step throws, the result is an empty
        /// list, and the combo box holds only the default entry.
        /// </summary>
        private List<string> GetMatterList()
        {
            List<string> matterList = new List<string>();

            try
            {
                Microsoft.Office.Interop.Outlook.Selection olSel = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
                Microsoft.Office.Interop.Outlook.MailItem olMailItem = null;

                matterList = new List<string>();

                Service.NAVService navService = new Service.NAVService();
                // Outlook collections start at index 1, so this reads the first selected item.
                // With nothing selected, the indexer throws and the catch below returns the empty
                // list.
                olMailItem = olSel[1] as Microsoft.Office.Interop.Outlook.MailItem;

                if (olMailItem != null)
                {
                    Utilities.OutlookUtilies _outlookUtilies = new Utilities.OutlookUtilies();

                    string _sender = _outlookUtilies.GetSenderEmailAddress(olMailItem);
                    string _subject = olMailItem.Subject;
                    matterList = navService.GetMatterListFromEmail(_sender, _subject);
                }
            }
            catch
            {
            }

            return matterList;
        }

        /// <summary>
        /// Key handling runs on key release. Delete empties the item list. Enter with non-empty
        /// text starts a search.
        /// </summary>
        private void MatterComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                MatterComboBox.Items.Clear();
            }

            if (e.Key == Key.Return & !string.IsNullOrEmpty(MatterComboBox.Text))
            {
                SearchMatter();
            }

            // Moving focus away from the combo box closes its edit state after Enter is released.
            if (e.Key == Key.Return)
                SearchBoxText.Focus();

        }

        /// <summary>
        /// Rejects texts of two characters or fewer with a message. For example, "ab" shows the
        /// message and does not search, while "abc" starts a search.
        /// </summary>
        private void SearchMatter()
        {
            if (MatterComboBox.Text.Length == 0)
            {
                MatterComboBox.Items.Clear();
            }
            if (MatterComboBox.Text.Length <= 2)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1, "Message ID:009 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);

            }
            if (MatterComboBox.Text.Length >= 3)
            {
                string searchText = this.GetMatterNo();

                SearchResult[] results = null;

                // DoWork runs on a background thread. RunWorkerCompleted is raised back on the
                // thread that started the worker, here the UI thread, which is where the combo box
                // is changed.
                BackgroundWorker _worker = new BackgroundWorker();
                _worker.DoWork += (doWorkSender, doWorkArgs) =>
                {
                    try
                    {
                        // results is captured by both handlers. If the search throws, it stays
                        // null and the completed handler leaves the items untouched.
                        results = Repository.NAVServiceRepository.NAVService.SearchMatter(searchText, true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                    }
                    catch (Exception ex)
                    {
                        DataHelpers.TrackEvent("Error 010", ex.Message);
                        Logging.Error(ex.Message + ex.StackTrace);
                        MessageBox.Show(ex.Message, "Message ID:010 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                };
                _worker.RunWorkerCompleted += (runWorkerCompletedSender, runWorkerCompletedArgs) =>
                {
                    if (results == null)
                    {
                        return;
                    }
                    // A single hit replaces the list and is preselected in the same "MatterId:
                    // Name (ClientNo-ClientName)" format that GetMatterNo later cuts at the colon.
                    if (results.Length == 1)
                    {
                        MatterComboBox.Items.Clear();
                        MatterComboBox.Items.Add(results[0].MatterId + ": " + results[0].MatterName + " (" + results[0].ClientNo + "-" + results[0].ClientName + ")");
                        MatterComboBox.SelectedIndex = 0;
                    }
                    else if (results.Length > 1)
                    {
                        // For several hits, entry 0 is the typed text plus a prompt, followed only
                        // by unblocked matters. If every hit is blocked, only the prompt entry
                        // remains.
                        MatterComboBox.Items.Clear();

                        MatterComboBox.Items.Add(MatterComboBox.Text + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);

                        foreach (var item in results)
                        {
                            if (!item.Blocked)
                                MatterComboBox.Items.Add(item.MatterId + ": " + item.MatterName + " (" + item.ClientNo + "-" + item.ClientName + ")");
                        }

                        MatterComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        // With zero hits, the list shows just the nothing-found text, and that
                        // text is what GetMatterNo would return if it has no colon.
                        MatterComboBox.Items.Clear();
                        MatterComboBox.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                        MatterComboBox.SelectedIndex = 0;
                    }
                };
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Ctrl+Enter confirms straight from the key-down event. A plain Enter is left to
        /// MatterComboBox_KeyUp, which starts a search.
        /// </summary>
        private void MatterComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            //CTRL + Enter is Keywork for OK
            if (e.Key == Key.Return && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // KeyEventArgs derives from RoutedEventArgs, so the key event is passed straight
                // to the click handler.
                this.MatterSelectionButton_Click(sender, e);
            }
        }

    }
}
