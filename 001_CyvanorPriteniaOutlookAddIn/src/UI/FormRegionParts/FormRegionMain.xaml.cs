/*
 * Drives the main panel of an Outlook form region: the user picks a matter, and the panel then
 * enables time registration, journalizing and task entry for it. Matter searches run on a
 * BackgroundWorker, and the completion handler refills cbMatterNo with "id: name
 * (clientNo-clientName)" entries. CheckMatterNoSelected decides from cbMatterNo.Text whether a
 * real matter is chosen; on the first real choice after load it fills the static lookup lists. The
 * usage category and work type combos steer each other through the shared
 * curSelUsageCategoryValueFromWorkType and curSelWorkTypeValue fields. SetupEventHandlers must run
 * before any selection is made so these handlers and the panel glow handlers are attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts
{
    public partial class FormRegionMain
    {

        /// <summary>
        /// Parameterless delegate used to re-queue GetSalesPerson, GetResNo and GetUsageType onto
        /// the UI dispatcher.
        /// </summary>
        private delegate void SimpleDelegate();
        /// <summary>
        /// Holds whether documents are converted to PDF when journalized; reset from the user setup
        /// each time the add-document dialog opens, then updated by that dialog's event.
        /// </summary>
        private bool _convertDocumentsToPdfOnJournalize;
        /// <summary>
        /// Set to the same value that CheckMatterNoSelected uses to expand or collapse the three
        /// expanders.
        /// </summary>
        private bool _expandersEnabled;

        // Constants
        internal string DEFAULTJOBNOTEXT { get { return Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_DefaultJobNotext; } }

        // Variables
        private DropShadowEffect glowEffect;
        /// <summary>
        /// The Return and Tab key handlers only start a search while this is false; every search
        /// outcome and the Delete and reset handlers set it back to false.
        /// </summary>
        private bool matterSearchDone;
        /// <summary>
        /// Non-empty only between a work type pick that needs a different usage category and the
        /// category handler that this pick triggers; that handler clears it again.
        /// </summary>
        public string curSelUsageCategoryValueFromWorkType = "";
        /// <summary>
        /// Work type code to reselect after the work type list is rebuilt for a new category; empty
        /// means select the placeholder.
        /// </summary>
        public string curSelWorkTypeValue = "";
        /// <summary>
        /// Makes FillStaticData run only once per load; the Loaded handler resets it.
        /// </summary>
        private bool staticDataFilled = false;

        #region constructor

        /// <summary>
        /// Builds the single glow effect that the three panel status handlers attach to or remove
        /// from their borders.
        /// </summary>
        public FormRegionMain()
        {
            InitializeComponent();
            glowEffect = new DropShadowEffect();
            glowEffect.BlurRadius = 9;
            glowEffect.Color = System.Windows.Media.Colors.DeepSkyBlue;
            glowEffect.Opacity = 1;
            // Zero depth with a blur radius makes the shadow a glow on all sides instead of an
            // offset shadow.
            glowEffect.ShadowDepth = 0;
        }
        #endregion
        #region properties
        public bool ConvertDocumentsToPdfOnJournalize
        {
            get { return _convertDocumentsToPdfOnJournalize; }
            set { _convertDocumentsToPdfOnJournalize = value; }
        }
        public bool ExpandersEnabled
        {
            get { return _expandersEnabled; }
            set { _expandersEnabled = value; }
        }
        #endregion

        #region events

        /// <summary>
        /// Runs when the region is shown: attaches the handlers, sets today as the default date,
        /// preloads the matter number known for the mail, and lets CheckMatterNoSelected decide
        /// whether the panel opens.
        /// </summary>
        private void WpfFormRegionMain_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Must come before the matter is set, because CheckMatterNoSelected can fill the
            // category combo, and the category and work type handlers have to be attached to react
            // to that.
            SetupEventHandlers(); // Add event handlers

            // Setup default values
            MyTasks.dpDate.SelectedDate = DateTime.Today;
            MyTimeRegistration.dpPostingDate.SelectedDate = DateTime.Today;

            // SearchBoxText shows the default job text. CheckMatterNoSelected treats the same text
            // in cbMatterNo as "no matter".
            SearchBoxText.Text = DEFAULTJOBNOTEXT;

            // A matter number already known for the mail is put straight into the combo text, so a
            // real number enables the panel without a search.
            if (!string.IsNullOrEmpty(MainObjectHub.Main.MailMatterNo))
                cbMatterNo.Text = MainObjectHub.Main.MailMatterNo;
            else
                cbMatterNo.Text = string.Empty;

            // Clearing the flag makes the next enabling CheckMatterNoSelected call reload the
            // salesperson, resource, usage category and dimension lists.
            staticDataFilled = false;
            CheckMatterNoSelected(true);

        }

        /// <summary>
        /// Runs SearchMatter whenever the combo's Focusable property changes; SearchMatter applies
        /// its own length checks.
        /// </summary>
        private void cbMatterNo_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SearchMatter();
        }

        /// <summary>
        /// Delete empties the dropdown list and re-evaluates the current text. Return starts a
        /// search only if text is present and no search is flagged as done.
        /// </summary>
        private void cbMatterNo_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // Only the list items are cleared. The typed text stays, and CheckMatterNoSelected
                // judges it as it stands.
                cbMatterNo.Items.Clear();
                CheckMatterNoSelected(false);
                matterSearchDone = false;
            }
            if (e.Key == System.Windows.Input.Key.Return &
                !string.IsNullOrEmpty(cbMatterNo.Text) & !matterSearchDone)
            {
                SearchMatter();
            }


        }

        /// <summary>
        /// Moving off the reset button with Tab also starts a search when matter text is present
        /// and no search is flagged as done.
        /// </summary>
        void btnResetFormRegion_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab &
                !string.IsNullOrEmpty(cbMatterNo.Text) & !matterSearchDone)
            {
                SearchMatter();
            }

        }



        /// <summary>
        /// Searches matters by the typed text and refills cbMatterNo with the results. Text of up
        /// to two characters only shows a message, and empty text also clears the list and disables
        /// the panel first. From three characters on, the call runs on a BackgroundWorker while
        /// SearchSpinner locks the inputs.
        /// </summary>
        private void SearchMatter()
        {
            // With empty text both this branch and the short-text message below run.
            if (cbMatterNo.Text.Length == 0)
            {
                cbMatterNo.Items.Clear();
                CheckMatterNoSelected(false);
            }

            if (cbMatterNo.Text.Length <= 2)
            {
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage1,
                    "Message ID:009 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, 
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Hand);
            }

            // Search with bg worker

            if (cbMatterNo.Text.Length >= 3)
            {

                // Locks all inputs until RunWorkerCompleted turns the spinner off again.
                SearchSpinner(true, new object());

                // The search text is read on the UI thread before the worker starts, so DoWork
                // never touches the combo.
                var searchText = cbMatterNo.Text.ToUpper();
                // Shared by both lambdas: DoWork writes it and RunWorkerCompleted reads it. It
                // stays null if the service call throws.
                SearchResult[] results = null;

                BackgroundWorker bg = new BackgroundWorker();
                bg.DoWork += (doWorkSender, doWorkArgs) =>
                {
                    try
                    {
                        // The two setup contact types are passed along with the text; the boolean
                        // argument is always true here.
                        results = NAVServiceRepository.NAVService.SearchMatter(searchText, true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                    }
                    catch (Exception ex)
                    {
                        // A failed call is tracked, logged with its stack trace and shown to the
                        // user; results stays null, so the completion handler just stops.
                        Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 010",ex.Message);
                        Logging.Error(ex.Message + ex.StackTrace);
                        System.Windows.Forms.MessageBox.Show(ex.Message, 
                            "Message ID:010 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, 
                            System.Windows.Forms.MessageBoxButtons.OK, 
                            System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                };
                // Runs after DoWork; it turns the spinner off first so the inputs are usable again
                // on every path.
                bg.RunWorkerCompleted += (runWorkerCompletedSender, runWorkerCompletedArgs) =>
                {
                    SearchSpinner(false, new object());

                    if (results == null)
                    {
                        return;
                    }

                    // A single hit is listed and selected directly, whether or not it is blocked.
                    // For example, matter 1234 named Lease for client 10-Acme gives "1234: Lease
                    // (10-Acme)".
                    if (results.Count() == 1)
                    {
                        matterSearchDone = false;
                        cbMatterNo.Items.Clear();
                        // The "id: ..." format is what GetMatterNo relies on: it takes everything
                        // before the first colon as the matter number.
                        cbMatterNo.Items.Add(results[0].MatterId + ": " + results[0].MatterName + " (" + results[0].ClientNo + "-" + results[0].ClientName + ")");
                        cbMatterNo.SelectedIndex = 0;
                        CheckMatterNoSelected(true);
                        return;
                    }
                    // With several hits the first entry is the typed text plus the choose marker.
                    // Selecting it copies that text into the combo, and CheckMatterNoSelected
                    // keeps the panel disabled until a real matter is picked.
                    if (results.Count() > 1)
                    {
                        matterSearchDone = false;
                        cbMatterNo.Items.Clear();
                        cbMatterNo.Items.Add(cbMatterNo.Text + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash);
                        foreach (var sr in results)
                        {
                            // Blocked matters are left out of the choice list, so the list can
                            // hold only the marker entry.
                            if (!sr.Blocked)
                            {
                                cbMatterNo.Items.Add(sr.MatterId + ": " + sr.MatterName + " (" + sr.ClientNo + "-" + sr.ClientName + ")");
                            }
                        }
                        cbMatterNo.SelectedIndex = 0;
                        return;
                    }
                    // An empty result array lands here. The search is retried with only the part
                    // before the first colon, so "1234: Old name" is retried as "1234".
                    if (!string.IsNullOrEmpty(GetMatterNo()))
                    {
                        SearchByMatterNo();
                    }
                    return;
                };
                // Returns at once; the combo is updated later, on the completion handler.
                bg.RunWorkerAsync();
            }
        
	}

        /// <summary>
        /// Repeats the search using GetMatterNo(). With exactly one hit it selects that matter;
        /// otherwise it shows the nothing-found entry, once the worker has finished.
        /// </summary>
        private void SearchByMatterNo()
        {
            SearchSpinner(true, new object());

            // Uses only the text before the first colon, upper-cased like the first search.
            var searchText = GetMatterNo().ToUpper();
            SearchResult[] results = null;

            // Same worker pattern as SearchMatter: DoWork fills results, and the completion
            // handler updates the combo on the UI thread.
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += (doWorkSender, doWorkArgs) =>
            {
                try
                {
                    results = NAVServiceRepository.NAVService.SearchMatter(searchText, true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                }
                catch (Exception ex)
                {
                    Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 010", ex.Message);
                    Logging.Error(ex.Message + ex.StackTrace);
                    System.Windows.Forms.MessageBox.Show(ex.Message, 
                        "Message ID:010 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption, 
                        System.Windows.Forms.MessageBoxButtons.OK, 
                        System.Windows.Forms.MessageBoxIcon.Hand);
                }
            };
            bg.RunWorkerCompleted += (runWorkerCompletedSender, runWorkerCompletedArgs) =>
            {
                SearchSpinner(false, new object());

                // The null check covers a failed call, since the catch block leaves results null.
                if (results != null && results.Count() == 1)
                {
                    matterSearchDone = false;
                    cbMatterNo.Items.Clear();
                    cbMatterNo.Items.Add(results[0].MatterId + ": " + results[0].MatterName + " (" + results[0].ClientNo + "-" + results[0].ClientName + ")");
                    cbMatterNo.SelectedIndex = 0;
                    CheckMatterNoSelected(true);
                    return;
                }                
                // Several hits, none or a failed call all end up here. The nothing-found entry is
                // selected, and because it contains the nothingFound text, CheckMatterNoSelected
                // keeps the panel disabled.
                cbMatterNo.Items.Clear();
                cbMatterNo.Items.Add(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound);
                cbMatterNo.SelectedIndex = 0;
                CheckMatterNoSelected(false);
            };
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Copies the picked entry's display text into the combo text and re-evaluates it. Picking
        /// a real matter enables the panel, while the marker or nothing-found entry keeps it
        /// disabled.
        /// </summary>
        private void cbMatterNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cboX = (ComboBox)sender;
            
            // SelectedItem is null after the list is cleared, and the current text is then left
            // alone.
            if (cboX.SelectedItem != null)
            {
                cbMatterNo.Text = cboX.SelectedItem.ToString();
                CheckMatterNoSelected(true);
            }
        }

        /// <summary>
        /// Rebuilds the work type list after a usage category change. Every list starts with a
        /// placeholder whose code is empty, so index 0 means "nothing chosen". The else branch
        /// handles a category change made by cbWorkType_SelectionChanged: it keeps that work type
        /// selected and then clears the flag.
        /// </summary>
        private void cbUsageTypeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cboX = (ComboBox)sender;

            // Filter WorkCode
            if (string.IsNullOrEmpty(curSelUsageCategoryValueFromWorkType))
            {
                // From here on, the user changed the category directly. The work type is
                // remembered below only if a real one (index above 0) is selected.
                curSelWorkTypeValue = "";
                // No category or the placeholder: offer every work type and select the
                // placeholder.
                if (cboX.SelectedIndex == -1 | cboX.SelectedIndex == 0)
                {


                    MyTimeRegistration.cbWorkType.IsEnabled = true;
                    MyTimeRegistration.cbWorkType.DisplayMemberPath = "DmDescription";
                    MyTimeRegistration.cbWorkType.SelectedValuePath = "VmPhaseCode";
                    var workTypes = new List<WorkTypes>();
                    workTypes.Add(new WorkTypes() { DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = "" });
                    workTypes.AddRange(NAVServiceRepository.WorkTypes);
                    MyTimeRegistration.cbWorkType.ItemsSource = workTypes;

                    MyTimeRegistration.cbWorkType.SelectedIndex = 0;
                }
                else
                {
                    
                    // Remember the current work type so it can be reselected if the new category
                    // still contains it.
                    if (MyTimeRegistration.cbWorkType.SelectedIndex > 0)
                    {
                        curSelWorkTypeValue = MyTimeRegistration.cbWorkType.SelectedValue.ToString();
                    }
                    
                    MyTimeRegistration.cbWorkType.IsEnabled = true;
                    MyTimeRegistration.cbWorkType.DisplayMemberPath = "DmDescription";
                    MyTimeRegistration.cbWorkType.SelectedValuePath = "VmPhaseCode";
                    var workTypes = new List<WorkTypes>();
                    workTypes.Add(new WorkTypes() { DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = "" });
                    // A null category value gives the full list. An empty but non-null value adds
                    // nothing, so only the placeholder is offered.
                    if (MyTimeRegistration.cbUsageCategory.SelectedValue != null)
                    {
                        if (!string.IsNullOrEmpty(MyTimeRegistration.cbUsageCategory.SelectedValue.ToString()))
                        {
                            workTypes.AddRange(NAVServiceRepository.GetWorkTypes(MyTimeRegistration.cbUsageCategory.SelectedValue.ToString()));
                        }
                    }
                    else
                    {
                        workTypes.AddRange(NAVServiceRepository.WorkTypes);
                    }
                    MyTimeRegistration.cbWorkType.ItemsSource = workTypes;
                    if (string.IsNullOrEmpty(curSelWorkTypeValue))
                    {
                        MyTimeRegistration.cbWorkType.SelectedIndex = 0;
                    }
                    else
                    {
                        // If the remembered code is not in the filtered list, the selection
                        // becomes -1, and the next check falls back to the placeholder.
                        MyTimeRegistration.cbWorkType.SelectedValue = curSelWorkTypeValue;

                        if (MyTimeRegistration.cbWorkType.SelectedIndex == -1)
                        {
                            MyTimeRegistration.cbWorkType.SelectedIndex = 0;
                        }
                    }
                }
            }
            else
            {
                // Here the category was set from a work type's UsageCategoryCode. The list is
                // rebuilt for that category and the same work type is reselected.
                if (MyTimeRegistration.cbWorkType.SelectedIndex > 0)
                {
                    curSelWorkTypeValue = MyTimeRegistration.cbWorkType.SelectedValue.ToString();
                }
                
                MyTimeRegistration.cbWorkType.IsEnabled = true;
                MyTimeRegistration.cbWorkType.DisplayMemberPath = "DmDescription";
                MyTimeRegistration.cbWorkType.SelectedValuePath = "VmPhaseCode";
                var workTypes = new List<WorkTypes>();
                workTypes.Add(new WorkTypes() { DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = "" });
                // This check always passes, because the outer branch already requires the field to
                // be non-empty.
                if (!string.IsNullOrEmpty(curSelUsageCategoryValueFromWorkType))
                {
                    workTypes.AddRange(NAVServiceRepository.GetWorkTypes(curSelUsageCategoryValueFromWorkType));
                }
                MyTimeRegistration.cbWorkType.ItemsSource = workTypes;

                if (string.IsNullOrEmpty(curSelWorkTypeValue))
                {
                    MyTimeRegistration.cbWorkType.SelectedIndex = 0;
                }
                else
                {
                    MyTimeRegistration.cbWorkType.SelectedValue = curSelWorkTypeValue;
                }
                // Clearing the flag makes the next category change count as a direct user choice
                // again.
                curSelUsageCategoryValueFromWorkType = "";
            }
        }

        /// <summary>
        /// When a real work type is picked whose usage category differs from the selected one, it
        /// switches the category to match. This triggers cbUsageTypeCategory_SelectionChanged.
        /// </summary>
        private void cbWorkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cbo = (ComboBox)sender;
            // Index 0 is the placeholder and -1 is no selection; both leave the category alone.
            // This also covers the selection resets caused by replacing ItemsSource.
            if (cbo.SelectedValue != null && cbo.SelectedIndex > 0)
            {
                var selItem = (WorkTypes) (cbo.SelectedItem);
                curSelWorkTypeValue = cbo.SelectedValue.ToString();
                if (MyTimeRegistration.cbUsageCategory.SelectedValue.ToString() != selItem.UsageCategoryCode)
                {
                    // The flag must be set before the category value changes, because that
                    // assignment raises the category handler synchronously and the handler checks
                    // the flag. Example: work type X of category B picked while A is selected sets
                    // the flag to B. The handler then lists B's work types, reselects X and clears
                    // the flag.
                    curSelUsageCategoryValueFromWorkType = selItem.UsageCategoryCode;
                    MyTimeRegistration.cbUsageCategory.SelectedValue = selItem.UsageCategoryCode;
                }
            }
        }

        /// <summary>
        /// Opens the modal add-document dialog for the current matter, starting from the user's
        /// default for PDF conversion.
        /// </summary>
        private void btnOpenAddDocument_Click(object sender, RoutedEventArgs e)
        {
            ConvertDocumentsToPdfOnJournalize = PriteniaOutlookSetupRepository.UserSetup.CreateMailToPdfDefault;
            var ad = new AddDocument(GetMatterNo(), (FormRegion)WPFutil.FindForm(this), ConvertDocumentsToPdfOnJournalize);
            // The dialog reports its PDF choice through this event; the choice is kept in
            // ConvertDocumentsToPdfOnJournalize.
            ad.ConvertDocumentsToPdf += adWin_ConvertDocumentsToPdf;
            ad.ShowDialog();
        }

        void adWin_ConvertDocumentsToPdf(object sender, EventArgs e)
        {
            // The dialog passes the chosen boolean as the event sender rather than in the event
            // args.
            ConvertDocumentsToPdfOnJournalize = (bool)sender;
        }

        /// <summary>
        /// Opens the modal add-relation dialog for the current matter number and the form region
        /// that hosts this control.
        /// </summary>
        private void btnOpenAddRecipient_Click(object sender, RoutedEventArgs e)
        {
            var ad = new AddRelation(GetMatterNo(), (FormRegion)WPFutil.FindForm(this));
            ad.ShowDialog();
        }

        #endregion


        #region method

        /// <summary>
        /// Decides from the combo text whether a real matter is chosen, then shows or hides the
        /// function grid, expands or collapses the three sections, and enables or disables the two
        /// dialog buttons. With getContactfolder set, the journalize grid is refreshed once more
        /// inside a try block that tracks and shows errors.
        /// </summary>
        internal void CheckMatterNoSelected(bool getContactfolder)
        {

            // Empty text, the default job text, the choose marker entry and the nothing-found
            // entry all count as no matter. Any other text is accepted as it stands; GetMatterNo
            // cuts it at the first colon.
            var enable = !string.IsNullOrEmpty(cbMatterNo.Text)
                & !string.Equals(cbMatterNo.Text, DEFAULTJOBNOTEXT)
                & !(cbMatterNo.Text.Contains(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDash))
                & !(cbMatterNo.Text.Contains(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound));

            if (enable)
            {
                // The lookup lists are loaded only on the first real matter after load. Later
                // matter changes reuse them.
                if (!staticDataFilled)
                {
                    FillStaticData();
                    staticDataFilled = true;
                }

                PriteniaFuncGrid.Visibility = Visibility.Visible;
                // Both the journalize grid and the time registration panel receive only the matter
                // number, not the full display text.
                MyJournalize.RefreshGridView(GetMatterNo(), true);
                MyTimeRegistration.MatterNo = GetMatterNo();
            }
            else
                PriteniaFuncGrid.Visibility = Visibility.Hidden; 

            // The expanders open and close together with the enabled state, which also controls
            // which sections AllControlsAreValid checks.
            ExpandersEnabled = enable;
            expTimeReg.IsExpanded = enable;
            expJournalize.IsExpanded = enable;
            expTasks.IsExpanded = enable;
            btnOpenAddDocument.IsEnabled = enable;
            btnOpenAddRecipient.IsEnabled = enable;

            if (enable & getContactfolder)
            {
                try
                {
                    MyJournalize.RefreshGridView(GetMatterNo(), true);
                }
                catch (Exception ex)
                {
                    Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 515", ex.Message);
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the text before the first colon, or the whole text if it has no colon. "1234:
        /// Lease (10-Acme)" gives "1234", and empty text gives an empty string.
        /// </summary>
        public string GetMatterNo()
        {
            string returnMatterNo;
            if (cbMatterNo.Text.IndexOf(':') != -1)
                returnMatterNo = cbMatterNo.Text.Substring(0, cbMatterNo.Text.IndexOf(':'));
            else
                returnMatterNo = cbMatterNo.Text;
            return returnMatterNo;
        }

        /// <summary>
        /// Matches SearchSpinner's signature so the call can be re-queued on the dispatcher.
        /// </summary>
        public delegate void UpdateSearchSpinner(bool show, object dummy);
        /// <summary>
        /// Shows the wait spinner and disables the matter combo plus the inputs of all three
        /// panels, or hides it and enables them again. Calls from other threads are re-queued to
        /// the UI thread with BeginInvoke and run later.
        /// </summary>
        void SearchSpinner(bool show, object dummy)
        {
            if (!waitSpinner.Dispatcher.CheckAccess())
            {
                waitSpinner.Dispatcher.BeginInvoke(new UpdateSearchSpinner(SearchSpinner), new object[] { show, dummy });
                
                return;
            }

            
            if (show)
            {
                waitSpinner.Visibility = Visibility.Visible;

                // Disabling the matter combo stops a new search or another selection from starting
                // while a search is running.
                cbMatterNo.IsEnabled = false;

                MyTimeRegistration.cbResNo.IsEnabled = false;
                MyTimeRegistration.dpPostingDate.IsEnabled = false;
                MyTimeRegistration.cbUsageCategory.IsEnabled = false;
                MyTimeRegistration.cbWorkType.IsEnabled = false;
                MyTimeRegistration.txtMinutes.IsEnabled = false;
                MyTimeRegistration.txtHours.IsEnabled = false;
                MyTimeRegistration.txtDescription.IsEnabled = false;


                MyJournalize.chbConvertWordDocs.IsEnabled = false;
                MyJournalize.dgJournalizeMails.IsEnabled = false;


                MyTasks.cbSalesPerson.IsEnabled = false;
                MyTasks.dpDate.IsEnabled = false;
                MyTasks.txtDescription.IsEnabled = false;
            }
            else
            {
                // Re-enables cbWorkType without checking for a category, so the work type combo is
                // always usable once a search ends.
                waitSpinner.Visibility = Visibility.Hidden;
                cbMatterNo.IsEnabled = true;

                MyTimeRegistration.cbResNo.IsEnabled = true;
                MyTimeRegistration.dpPostingDate.IsEnabled = true;
                MyTimeRegistration.cbUsageCategory.IsEnabled = true;
                MyTimeRegistration.cbWorkType.IsEnabled = true;
                MyTimeRegistration.txtMinutes.IsEnabled = true;
                MyTimeRegistration.txtHours.IsEnabled = true;
                MyTimeRegistration.txtDescription.IsEnabled = true;


                MyJournalize.chbConvertWordDocs.IsEnabled = true;
                MyJournalize.dgJournalizeMails.IsEnabled = true;


                MyTasks.cbSalesPerson.IsEnabled = true;
                MyTasks.dpDate.IsEnabled = true;
                MyTasks.txtDescription.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checked before submitting. Only expanded sections are validated: time registration
        /// first, then tasks. The first failure shows its message and returns false. The journalize
        /// section is not checked here.
        /// </summary>
        internal bool AllControlsAreValid()
        {
            if (expTimeReg.IsExpanded && !MyTimeRegistration.AllControlsValidated())
            {
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_ErrorMessage3,
                    "Message ID:011 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, 
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                return false;
            }

            if (expTasks.IsExpanded && !MyTasks.AllControlsValidated())
            {
                System.Windows.Forms.MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRefionMain_ErrorMessage4, 
                    "Message ID:012 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.priteniaErrorMessage, 
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts three threads that load the lookup lists and waits for all of them. Each thread
        /// only finds it is off the UI thread, queues its method on the dispatcher and returns. The
        /// Joins therefore finish quickly, and the lists are filled later on the UI thread, after
        /// the current handler returns.
        /// </summary>
        private void FillStaticData()
        {

            Thread[] threads = new Thread[3];
            
            threads[0] = new Thread(() => GetSalesPerson());
            threads[1] = new Thread(() => GetResNo());
            threads[2] = new Thread(() => GetUsageType());

            for (var i = 0; i < threads.Length; i++)
            {
                threads[i].Start();
            }
            for (var i = 0; i < threads.Length; i++)
            {
                threads[i].Join();
            }

        }


        /// <summary>
        /// Fills the salesperson combo from a new NAVService instance and preselects the entry
        /// whose code matches the Outlook user id. If no entry matches, it falls back to the value
        /// 0.
        /// </summary>
        private void GetSalesPerson()
        {
            // Off the UI thread the method re-queues itself on the combo's dispatcher, so the body
            // below always runs on the UI thread.
            if (!MyTasks.cbSalesPerson.Dispatcher.CheckAccess())
            {
                MyTasks.cbSalesPerson.Dispatcher.BeginInvoke(
                    new SimpleDelegate(GetSalesPerson), new object[] { });
                return;
            }

            var navService = new NAVService();
            MyTasks.cbSalesPerson.DisplayMemberPath = "DmDescription";
            MyTasks.cbSalesPerson.SelectedValuePath = "VmCode";
            MyTasks.cbSalesPerson.ItemsSource = navService.GetSalespersons();
            MyTasks.cbSalesPerson.SelectedValue = NAVServiceRepository.NAVService.OutlookUserId;
            if (MyTasks.cbSalesPerson.SelectedValue == null)
            {
                MyTasks.cbSalesPerson.SelectedValue = 0;
            }
        }

        /// <summary>
        /// Fills the resource combo with employees the same way, shown as initials and full name
        /// with No as the value. It preselects the Outlook user id and falls back to the value 0 if
        /// that id is not found.
        /// </summary>
        private void GetResNo()
        {
            if (!MyTimeRegistration.cbResNo.Dispatcher.CheckAccess())
            {
                MyTimeRegistration.cbResNo.Dispatcher.BeginInvoke(
                    new SimpleDelegate(GetResNo), new object[] { });
                return;
            }

            var navService = new NAVService();
            MyTimeRegistration.cbResNo.DisplayMemberPath = "EmpInitialsAndFullName";
            MyTimeRegistration.cbResNo.SelectedValuePath = "No";
            MyTimeRegistration.cbResNo.ItemsSource = navService.GetEmployees();
            MyTimeRegistration.cbResNo.SelectedValue = NAVServiceRepository.NAVService.OutlookUserId;
            if (MyTimeRegistration.cbResNo.SelectedValue == null)
            {
                MyTimeRegistration.cbResNo.SelectedValue = 0;
            }
        }

        /// <summary>
        /// Fills the usage category combo, preselects the setup's default category and, when that
        /// category is found, also the default mail work type. It then builds the time dimension
        /// combo and moves the following rows depending on whether a dimension is shown.
        /// </summary>
        private void GetUsageType()
        {
            if (!MyTimeRegistration.cbUsageCategory.Dispatcher.CheckAccess())
            {
                MyTimeRegistration.cbUsageCategory.Dispatcher.BeginInvoke(
                    new SimpleDelegate(GetUsageType), new object[] { });
                return;
            }

            // Load UsageCategories
            var navService = new NAVService();
            var usageCategories = new List<UsageCategories>();
            // The placeholder with an empty code keeps index 0 meaning "no category", which the
            // category handler relies on.
            usageCategories.Add(new UsageCategories() { DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmUsageCategoryCode = "" });
            usageCategories.AddRange(navService.GetUsageCategory().ToList());
            MyTimeRegistration.cbUsageCategory.DisplayMemberPath = "DmDescription";
            MyTimeRegistration.cbUsageCategory.SelectedValuePath = "VmUsageCategoryCode";
            MyTimeRegistration.cbUsageCategory.ItemsSource = usageCategories;
            if(string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultUsageCategoryCode))
            {
                MyTimeRegistration.cbUsageCategory.SelectedIndex = 0;
            }
            else
            {
                // The category handler attached in SetupEventHandlers reacts to this assignment.
                // The list built below then replaces its work type list and selects the default
                // mail work type.
                MyTimeRegistration.cbUsageCategory.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultUsageCategoryCode;
                // A default code that is not in the list leaves SelectedValue null, and only the
                // value 0 is tried.
                if(MyTimeRegistration.cbUsageCategory.SelectedValue == null)
                {
                    MyTimeRegistration.cbUsageCategory.SelectedValue = 0;
                }
                else 
                {
                    var workTypes = new List<WorkTypes>();
                    workTypes.Add(new WorkTypes() { DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmPhaseCode = "" });
	                workTypes.AddRange(NAVServiceRepository.GetWorkTypes(MyTimeRegistration.cbUsageCategory.SelectedValue.ToString()));
	                MyTimeRegistration.cbWorkType.IsEnabled = true;
	                MyTimeRegistration.cbWorkType.DisplayMemberPath = "DmDescription";
	                MyTimeRegistration.cbWorkType.SelectedValuePath = "VmPhaseCode";
	                MyTimeRegistration.cbWorkType.ItemsSource = workTypes;
	                MyTimeRegistration.cbWorkType.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultWorkTypeMail;
	                
	                if(MyTimeRegistration.cbWorkType.SelectedValue == null)
	                {
	                    MyTimeRegistration.cbWorkType.SelectedValue = 0;
	                }
                }
            }

            var dimensionValues = new List<DimensionValues>();
            dimensionValues.Add(new DimensionValues() { Code = "", Name = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots });
            // Two sources are used here: the shared repository service supplies the dimension
            // values, and the local instance supplies the default.
            var timeDimensionValues = NAVServiceRepository.NAVService.TimeDimensionValue();
            MyTimeRegistration.cbDimensionValue.DisplayMemberPath = "Name";
            MyTimeRegistration.cbDimensionValue.SelectedValuePath = "Code";
            // Without a default dimension or without any values, the combo and its label are
            // hidden. The time and description rows then move up by one row (4 and 5 instead of 5
            // and 6).
            if (string.IsNullOrEmpty(navService.GetTimeDimensionDefault()) || timeDimensionValues.Count() < 1)
            {
                MyTimeRegistration.cbDimensionValue.IsEnabled = false;
                MyTimeRegistration.cbDimensionValue.Visibility = Visibility.Hidden;
                MyTimeRegistration.lDimVal.Visibility = Visibility.Hidden;

                Grid.SetRow(MyTimeRegistration.textTimes, 4);
                Grid.SetRow(MyTimeRegistration.ltextTimes, 4);
                Grid.SetRow(MyTimeRegistration.txtDescription, 5);
                Grid.SetRow(MyTimeRegistration.lDesc, 5);

                // Even when hidden, the combo gets the placeholder and selects it, so reading its
                // value later gives the empty code.
                MyTimeRegistration.cbDimensionValue.ItemsSource = dimensionValues;
                MyTimeRegistration.cbDimensionValue.SelectedIndex = 0;
            }
            else
            {
                MyTimeRegistration.cbDimensionValue.IsEnabled = true;
                MyTimeRegistration.cbDimensionValue.Visibility = Visibility.Visible;
                MyTimeRegistration.lDimVal.Visibility = Visibility.Visible;

                Grid.SetRow(MyTimeRegistration.textTimes, 5);
                Grid.SetRow(MyTimeRegistration.ltextTimes, 5);
                Grid.SetRow(MyTimeRegistration.txtDescription, 6);
                Grid.SetRow(MyTimeRegistration.lDesc, 6);

                // The placeholder stays first, so the real values start at index 1.
                dimensionValues.AddRange(timeDimensionValues);
                MyTimeRegistration.cbDimensionValue.ItemsSource = dimensionValues;

                var index = 0;
                var hasDefaultValue = false;

                // Walks the list until it finds the entry whose name equals the default. When the
                // walk ends at a match, index equals that entry's position.
                foreach (var dimensionValue in dimensionValues)
                {
                    // Names are compared before any prefix is added, so the default has to match
                    // the plain name. Example: with the placeholder, {A, Alpha} and {B, Beta} and
                    // default "Beta", Alpha becomes "A: Alpha", and the walk stops at index 2.
                    if (dimensionValue.Name == navService.GetTimeDimensionDefault())
                    {
                        hasDefaultValue = true;
                        break;
                    }
                    
                    // Index 0 is the placeholder and keeps its text. Only entries before the match
                    // get their "Code: " prefix, because the loop breaks at the match.
                    if (index > 0)
                    {
                        // The contains check stops the prefix from doubling when the same objects
                        // are walked again on a later fill.
                        if (!dimensionValue.Name.Contains(dimensionValue.Code + ": "))
                        {
                            dimensionValue.Name = dimensionValue.Code + ": " + dimensionValue.Name;
                        }
                    }

                    index++;
                }

                if (hasDefaultValue)
                {
                    MyTimeRegistration.cbDimensionValue.SelectedIndex = index;
                }
                else
                {
                    MyTimeRegistration.cbDimensionValue.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Attaches the panel status handlers that toggle each border's glow, plus the category and
        /// work type selection handlers that keep those two combos consistent. Called from the
        /// Loaded handler.
        /// </summary>
        private void SetupEventHandlers()
        {
            MyTimeRegistration.TimeRegPanelStatus += MyTimeRegistration_TimeRegPanelStatus;
            MyTimeRegistration.cbUsageCategory.SelectionChanged += cbUsageTypeCategory_SelectionChanged;
            MyTimeRegistration.cbWorkType.SelectionChanged += cbWorkType_SelectionChanged;

            MyJournalize.JournalizePanelStatus += MyJournalize_JournalizePanelStatus;

            MyTasks.TasksPanelStatus += MyTasks_TasksPanelStatus;
        }

        /// <summary>
        /// Adds the shared glow effect to the tasks border when the panel reports true and removes
        /// it when it reports false.
        /// </summary>
        private void MyTasks_TasksPanelStatus(System.Boolean status)
        {
            if (status == true)
            {
                TasksBorder.Effect = glowEffect;
            }
            else
            {
                TasksBorder.Effect = null;
            }
        }

        /// <summary>
        /// Adds or removes the shared glow on the journalize border according to the status that
        /// panel reports.
        /// </summary>
        private void MyJournalize_JournalizePanelStatus(System.Boolean status)
        {
            if (status == true)
            {
                JournalizeBorder.Effect = glowEffect;
            }
            else
            {
                JournalizeBorder.Effect = null;
            }
        }

        /// <summary>
        /// Adds or removes the shared glow on the time registration border according to the status
        /// that panel reports.
        /// </summary>
        private void MyTimeRegistration_TimeRegPanelStatus(System.Boolean status)
        {
            if (status == true)
            {
                TimeRegBorder.Effect = glowEffect;
            }
            else
            {
                TimeRegBorder.Effect = null;
            }
        }




        #endregion

        /// <summary>
        /// Clears the matter list and text and re-evaluates them. Empty text hides the function
        /// grid, collapses the sections and disables the dialog buttons.
        /// </summary>
        private void btnResetFormRegion_Click(object sender, RoutedEventArgs e)
        {
            cbMatterNo.Items.Clear();
            cbMatterNo.Text = string.Empty;
            matterSearchDone = false;
            // staticDataFilled is left as it is, so choosing a new matter after a reset reuses the
            // loaded lookup lists.
            CheckMatterNoSelected(false);
        }


    }





}
