/*
 * Drives the Outlook pane for a selected contact or matter: it initializes the control, searches
 * matters through NAVService, loads a chosen contact into the info, document and timer panes, and
 * resets input and search state. InitVars runs a chain of setup steps, and any failing step
 * disables the add-in and records its message. LoadPanes sets ContactNo, ContactType and CompanyNo
 * first, because LoadContactInfo, the timer methods and the header read those fields afterwards.
 * The running timer's entry number is passed between calls through the add-in memory cache key
 * "timerEntryNo", where 0 means no timer. Many UI methods re-post themselves to their control's
 * Dispatcher when called off the UI thread, so background work can call them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Microsoft.Office.Tools;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;
using ContactItem = Cyvanor.Pritenia.Outlook.Service.Factory.ContactItem;
using Exception = System.Exception;
using NAVService = Cyvanor.Pritenia.Outlook.Service.NAVService;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    using Language = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;

    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// Resets the new-interaction form for the current contact. It reloads the contact's
        /// document entries, can jump to the time registration tab with the given default hours and
        /// minutes, and returns each selector to its default.
        /// </summary>
        private void ResetNewInteractionInput(bool showTimeReg, string defaultTimeHour, string defaultTimeMin)
        {
            Documents.GetContactEntries(ContactNo, "");

            if (showTimeReg)
            {
                ShowTimeRegTab(defaultTimeHour, defaultTimeMin, new object());
            }

            NewInteraction.txtInteractionSubject.Text = string.Empty;

            var navService = new NAVService();
            // The signer defaults to the current Outlook user id, and 0 is selected if the box
            // ends up with no selected value. The folder box below uses the same fallback with the
            // configured default creation folder.
            NewInteraction.cbDocSigner.SelectedValue = navService.OutlookUserId;

            if (NewInteraction.cbDocSigner.SelectedValue == null)
                NewInteraction.cbDocSigner.SelectedValue = 0;

            NewInteraction.cbFolder.SelectedValue =
                PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultDocCreationFolder;

            if (NewInteraction.cbFolder.SelectedValue == null)
                NewInteraction.cbFolder.SelectedValue = 0;

            NewInteraction.cbInteractionType.SelectedValue = -1;

            // The foreach casts every item in lbRecipients to CheckBox, so the list must hold only
            // CheckBoxes. Each checked recipient is unchecked so no recipients carry over to the
            // next interaction.
            foreach (CheckBox c in NewInteraction.lbRecipients.Items)
                if (c.IsChecked == true)
                    c.IsChecked = false;
        }

        #region DebugTxt

        /// <summary>
        /// Appends the text and a trailing newline to a fixed debug file. Any exception, such as a
        /// missing folder, is caught and ignored, so a debug call never interrupts the caller.
        /// </summary>
        public void DoDebug(string debugValue)
        {
            try
            {
                System.IO.File.AppendAllText("C:\\temp\\DebugFile.txt", debugValue + " \n");
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        /// <summary>
        /// Initializes the control in a fixed order: NAV URL check, background workers, expander
        /// visibility, tab handlers, search reset, a setup read, then matters and the company name.
        /// Each guarded step that throws tracks an event, logs, and sets
        /// MainObjectHub.AddInDisabled and AddInLoadErrorMsg, then returns early. AddInLoadSucces
        /// is set to true only when every step completes.
        /// </summary>
        public void InitVars()
        {
            var navService = new NAVService();

            try
            {
                // Without a NAV URL nothing later can reach the service, so the add-in is disabled
                // before any workers or UI setup are created.
                if (String.IsNullOrEmpty(navService.CompleteNAVUrl))
                {
                    MainObjectHub.AddInDisabled = true;
                    var errMsg = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage16;
                    Utilities.Logging.Error(errMsg);
                    Main.AddInLoadErrorMsg = errMsg;
                    return;
                }
            }
            catch (Exception exception)
            {
                DataHelpers.TrackEvent("Error 517", exception.Message);
                MainObjectHub.AddInDisabled = true;
                Utilities.Logging.Error(exception.Message);
                Main.AddInLoadErrorMsg = exception.Message;
                return;
            }


            // Both workers are created before ResetSearch and any later search. bgwLoadPanes is
            // the worker DoSearch starts when a search yields a single hit.
            bgw = new BackgroundWorker();
            bgwLoadPanes = new BackgroundWorker();

            try
            {
                SetExpanders();
            }
            catch (Exception exception)
            {
                DataHelpers.TrackEvent("Error 219", exception.Message);
                var errMsg = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage22 + Environment.NewLine + exception.Message;
                Utilities.Logging.Error(errMsg);
                MainObjectHub.AddInDisabled = true;
                Main.AddInLoadErrorMsg = errMsg;
                return;
            }

            try
            {
                SetupTabEventHandlers();
            }
            catch (Exception exception)
            {
                DataHelpers.TrackEvent("Error 520", exception.Message);
                var errMsg = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage24 + Environment.NewLine + exception.Message;
                Utilities.Logging.Error(errMsg);
                MainObjectHub.AddInDisabled = true;
                Main.AddInLoadErrorMsg = errMsg;
                return;
            }

            try
            {
                ResetSearch();
            }
            catch (Exception exception)
            {
                DataHelpers.TrackEvent("Error 521", exception.Message);
                var errMsg = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage27 + Environment.NewLine + exception.Message;
                Utilities.Logging.Error(errMsg);
                MainObjectHub.AddInDisabled = true;
                Main.AddInLoadErrorMsg = errMsg;
                return;
            }

            try
            {
                // The setup property is read on the UI thread. If the read throws, the add-in is
                // disabled with a message naming that property.
                this.Dispatcher.Invoke(() =>
                {
                    var useAsynchJournalization = PriteniaOutlookSetupRepository.PriteniaOutlookSetup
                        .UseAsynchJournalization;
                });
            }
            catch (Exception exception)
            {
                DataHelpers.TrackEvent("Error 522", exception.Message);
                var errMsg =
                    "Cannot load property UseAsynchJournalization from PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseAsynchJournalization" +
                    Environment.NewLine + exception.Message;
                Utilities.Logging.Error(errMsg);
                MainObjectHub.AddInDisabled = true;
                Main.AddInLoadErrorMsg = errMsg;
                return;
            }

            // GetMatters and the company name lookup are outside any try block. An exception from
            // either propagates to the caller, and AddInLoadSucces is not set.
            GetMatters();

            // Fetches the display name for the BC company id from the user setup and writes it to
            // the text field on the UI thread.
            this.Dispatcher.Invoke((() => CompanyNameTextField.Text = navService.GetCompanyDisplayname(new UserSetupHandler().GetBCCompanyID())));

            AddInLoadSucces = true;
        }

        /// <summary>
        /// An indeterminate (null) check state counts as unchecked. The template list is then
        /// reloaded with the new flag.
        /// </summary>
        private void cbAllTemplates_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (cbAllTemplates.IsChecked == true)
            {
                showAllTemplates = true;
            }
            else
            {
                showAllTemplates = false;
            }

            GetInteractionTemplate();
        }

        /// <summary>
        /// Finds a top-level window by class name and, if one exists, restores it with ShowWindow
        /// command 9 (SW_RESTORE) and brings it to the foreground. If no window is found, nothing
        /// happens.
        /// </summary>
        private void BringAppToFront()
        {
            var windowHandle = FindWindow("rctrl_renwnd32", null);
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }

            ShowWindow(windowHandle, 9);
            SetForegroundWindow(windowHandle);
        }

        #region LoadPanes

        /// <summary>
        /// Loads all panes for a newly selected contact, in an order that matters. The contact
        /// fields are stored first, and the previous matter's timer is stopped before a new one can
        /// overwrite the cached entry number. Contact info is loaded before the matter is touched
        /// for this user and the journalize folder is fetched, and only "SAG" contacts start a
        /// timer.
        /// </summary>
        internal async Task LoadPanes(string contactNo, string contactType, string companyNo)
        {
            var navService = new NAVService();

            ContactNo = contactNo;
            ContactType = contactType;
            CompanyNo = companyNo;

            // With startOnOpenCard, the previous matter's timer is stopped through the service.
            // Otherwise only the cached entry number is reset to 0 and the icon stopped, without
            // calling the service.
            if (UserSetupRepository.UserSetup.startOnOpenCard)
                StopTimerForPrevMatter();
            else
            {
                MemoryCacheForAddin.Instance.Set("timerEntryNo", 0, DataHelpers.GetExpireTime(ExpireTime.FiveMinutes));
                StopTimerIcon();
            }

            await LoadContactInfo();
            await navService.TouchMatterAsync(ContactNo, navService.ShortUserId);
            await GetJournalizeContactFolder();
            if(ContactType == "SAG")
                await StartTimerForMatter();

            // Subscribers to panesLoaded are notified only after contact info, folder and timer
            // work have finished.
            if(panesLoaded != null)
                panesLoaded(true, new EventArgs());

            try
            {
                // Any exception while clearing the document tree is ignored, so the header and tab
                // selection below still run.
                Documents.tvDocumentEntries.Items.Clear();
            }
            catch { }

            SetContactInfoExpanderHeader(ContactNo, new object());
            SelectContactInfoTab();
        }

        /// <summary>
        /// Starts or reflects a timer for ContactNo. With startOnOpenCard or a manual start, it
        /// reuses the last of today's timer lines, except on an automatic start when MultipleTimers
        /// is on. If no line was found it creates one, then calls StartTimer on that entry.
        /// Example: today's lines returned as 5, 8 with MultipleTimers off give 8; with
        /// MultipleTimers on and no manual start, a new line is created. In all other cases no
        /// timer is started and only an already active line is shown.
        /// </summary>
        public async Task StartTimerForMatter(bool manualStart = false)
        {
            int timerEntryNo = 0;
            if (UserSetupRepository.UserSetup.startOnOpenCard || manualStart)
            {
                NAVService navService = new NAVService();
                if (!UserSetupRepository.UserSetup.MultipleTimers || manualStart)
                {
                    var timerLines = navService.GetTimerLines(ContactNo, DateTime.Today.ToString("yyyy-MM-dd"));
                    if (timerLines.Count() > 0)
                        timerEntryNo = timerLines.Last().EntryNo;
                }
                // Entry 0 means no reusable line was found. If creation also returns null, the
                // StartTimer call below receives "0".
                if (timerEntryNo == 0)
                {
                    var timerLine = navService.CreateTimerLineForMatter(ContactNo);
                    if (timerLine != null)
                        timerEntryNo = timerLine.EntryNo;
                }
                var result = navService.TimerLinesBoundActions("StartTimer", timerEntryNo.ToString());
                // On success the entry is cached so StopTimerForPrevMatter can stop it later. On
                // failure the cache is reset to 0 and the first service message is shown.
                if (result.Succes)
                { 
                    StartTimerIcon();
                    MemoryCacheForAddin.Instance.Set("timerEntryNo", timerEntryNo, DataHelpers.GetExpireTime(ExpireTime.FiveMinutes));
                }
                else
                {
                    MemoryCacheForAddin.Instance.Set("timerEntryNo", 0, DataHelpers.GetExpireTime(ExpireTime.FiveMinutes));
                    MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.AnErrorOccured + "\n" + result.MessageList.First(), "Message ID:228 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.TimerNotStarted, MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            else
            {
                // Without auto-start, the icon only reflects a timer already active today, and the
                // last active line wins. Active entries 3 and 7 give 7; with none, the icon and
                // cache are left untouched.
                var timerLines = new NAVService().GetTimerLines(ContactNo, DateTime.Today.ToString("yyyy-MM-dd"));
                if (timerLines.Where(i => i.Active == true).Count() > 0)
                    timerEntryNo = timerLines.Where(i => i.Active == true).Last().EntryNo;
                if (timerEntryNo != 0)
                {
                    StartTimerIcon();
                    MemoryCacheForAddin.Instance.Set("timerEntryNo", timerEntryNo, DataHelpers.GetExpireTime(ExpireTime.FiveMinutes));
                }
            }
        }

        /// <summary>
        /// Stops the timer cached from the previous matter, if there is one. The cache is cleared
        /// to 0 and the icon stopped whatever StopTimer returns, so a failed stop is not retried.
        /// </summary>
        private void StopTimerForPrevMatter()
        {
            var timerEntryNo = MemoryCacheForAddin.Instance.Get<int>("timerEntryNo");
            if (timerEntryNo == 0)
                return;

            NAVService navService = new NAVService();
            var result = navService.TimerLinesBoundActions("StopTimer", timerEntryNo.ToString());
            MemoryCacheForAddin.Instance.Set("timerEntryNo", 0, DataHelpers.GetExpireTime(ExpireTime.FiveMinutes));
            StopTimerIcon();
        }

        /// <summary>
        /// Each Select*Tab method re-posts itself with BeginInvoke when called off the UI thread
        /// and returns at once. The tab change then happens later, asynchronously to the caller.
        /// </summary>
        private void SelectContactInfoTab()
        {
            if (!Tabs.Dispatcher.CheckAccess())
            {
                Tabs.Dispatcher.BeginInvoke(new SimpleDelegate(SelectContactInfoTab));
                return;
            }

            Tabs.SelectedItem = ContactInfoTab;
        }

        private void SelectTimeRegTab()
        {
            if (!Tabs.Dispatcher.CheckAccess())
            {
                Tabs.Dispatcher.BeginInvoke(new SimpleDelegate(SelectTimeRegTab));
                return;
            }

            Tabs.SelectedItem = AddAppointment;
        }

        private void SelectDocumentTab()
        {
            if (!Tabs.Dispatcher.CheckAccess())
            {
                Tabs.Dispatcher.BeginInvoke(new SimpleDelegate(SelectDocumentTab));
                return;
            }

            Tabs.SelectedItem = Document;
        }

        /// <summary>
        /// Selects the time registration tab and fills its hour and minute boxes. Off the UI thread
        /// it re-posts itself with the same arguments through ShowTimeRegDelegate, so the values
        /// appear after the caller has moved on.
        /// </summary>
        private void ShowTimeRegTab(string hour, string min, object dummy)
        {
            if (!Tabs.Dispatcher.CheckAccess())
            {
                Tabs.Dispatcher.BeginInvoke(new ShowTimeRegDelegate(ShowTimeRegTab), hour, min, dummy);
                return;
            }

            Tabs.SelectedItem = AddAppointment;
            TimeRegistration.txtHours.Text = hour;
            TimeRegistration.txtMinutes.Text = min;
        }

        /// <summary>
        /// Fetches the contact item for ContactNo and ContactType and fills the contact info panel.
        /// It then sets the icons and visibility of the notes, timer, client info and favorite
        /// buttons from the contact type and item data.
        /// </summary>
        private async Task LoadContactInfo()
        {
            var navService = new NAVService();
            var picHelper = new PictureHelper();

            // Off the UI thread the method reruns itself on the dispatcher. InvokeAsync returns an
            // operation whose result is the inner Task, so the double await waits until the whole
            // load, service calls included, has finished.
            if (!ContactInfoPanel.Dispatcher.CheckAccess())
            {
                await await ContactInfoPanel.Dispatcher.InvokeAsync(new Func<Task>(LoadContactInfo));
                return;
            }

            // Stored in _contactItem, replacing the previous contact's item.
            _contactItem = await navService.GetContactItem(ContactNo, ContactType, PriteniaSetupRepository.PriteniaSetup.JobContactType);

            ContactInfoPanel.lblName.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_matter_desc + " " + _contactItem.Name;

            // The type strings "Klienter" and "Sag" get localized labels; any other type is shown
            // as given.
            switch (_contactItem.Type)
            {
                case ("Klienter"):
                    ContactInfoPanel.lblContactType.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Client;
                    break;
                case ("Sag"):
                    ContactInfoPanel.lblContactType.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Matter;
                    break;
                default:
                    ContactInfoPanel.lblContactType.Content = _contactItem.Type;
                    break;
            }

            ContactInfoPanel.ClientName = _contactItem.ClientName;
            ContactInfoPanel.MatterRegarding = _contactItem.Name;
            ContactInfoPanel.lblAddress.Text = _contactItem.Address;
            ContactInfoPanel.lblCity.Text = _contactItem.PostCode + " " + _contactItem.City;
            ContactInfoPanel.lblClientNoAndName.Text = _contactItem.CompanyNo + " : " + _contactItem.ClientName;
            ContactInfoPanel.lblTrademarkJobNo.Text = _contactItem.TrademarkJobNo;
            ContactInfoPanel.lblMobile.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_mobile + " " + _contactItem.Mobile;
            ContactInfoPanel.lblPhone.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_telephone + " " + _contactItem.Phone;
            ContactInfoPanel.lblNetChargeLCY.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_balance + " " + _contactItem.NetChangeLCY;
            ContactInfoPanel.lblClientNetChargeLCY.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_client_balance + " " + _contactItem.ClientNetChangeLCY;
            ContactInfoPanel.lblInvoicedQty.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_invoice_qty + " " + _contactItem.InvoiceQty;
            ContactInfoPanel.lblInvoiceableQty.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.contact_info_invoicable_qty + " " + _contactItem.InvoiceableQty;
            ContactInfoPanel.lblInvoice.Text = "";
            ContactInfoPanel.lblNotInvoice.Text = "";
            ContactInfoPanel.ClientCardUrl = _contactItem.ClientCardUrl;
            ContactInfoPanel.ContactType = ContactType;
            ContactInfoPanel.JobContactType = PriteniaSetupRepository.PriteniaSetup.JobContactType;
            ContactInfoPanel.Email = _contactItem.Email;

            // Notes are parsed as a JSON list, and unparsable JSON is ignored, leaving the empty
            // list. That case gets the gray icon just like empty notes; only a non-empty list
            // shows the colored icon.
            if (!String.IsNullOrEmpty(_contactItem.Notes))
            {
                List<NotesObject> notesList = new List<NotesObject>();
                try
                {
                    notesList = JsonConvert.DeserializeObject<List<NotesObject>>(_contactItem.Notes);
                }
                catch { }
                if (notesList.Count > 0)
                    ContactInfoPanel.btnNotes.Source = picHelper.LoadBitmapFromResource("Notes.png");
                else
                    ContactInfoPanel.btnNotes.Source = picHelper.LoadBitmapFromResource("Notes-Gray.png");
            }
            else
                ContactInfoPanel.btnNotes.Source = picHelper.LoadBitmapFromResource("Notes-Gray.png");

            ContactInfoPanel.btnNotes.Visibility = Visibility.Visible;

            // The timer button shows only for ContactType "SAG", the same check LoadPanes uses to
            // start a timer.
            if (ContactType == "SAG")
                btnTimer.Visibility = Visibility.Visible;
            else
                btnTimer.Visibility = Visibility.Hidden;

            // Client info is offered for job and client contact types, and the colored icon marks
            // that client info exists.
            if (ContactType == PriteniaSetupRepository.PriteniaSetup.JobContactType ||
                ContactType == PriteniaSetupRepository.PriteniaSetup.ClientContactType)
            {
                ContactInfoPanel.btnClientInfo.Visibility = Visibility.Visible;
                if (_contactItem.ClientInfoExist)
                {
                    ContactInfoPanel.btnClientInfo.Source = picHelper.LoadBitmapFromResource("Info.png");
                }
                else
                {
                    ContactInfoPanel.btnClientInfo.Source = picHelper.LoadBitmapFromResource("Info_Gray.png");
                }
            }
            else
            {
                ContactInfoPanel.btnClientInfo.Visibility = Visibility.Hidden;
            }

            // Only job contacts can be favorites, so only they trigger the extra service call for
            // the user's matter list.
            if (ContactType == PriteniaSetupRepository.PriteniaSetup.JobContactType)
            {
                ContactInfoPanel.btnFavorite.Visibility = Visibility.Visible;
                var favorite = await navService.IsMatterOnMyMatterListAsync(ContactNo, navService.ShortUserId);
                if (favorite)
                    ContactInfoPanel.btnFavorite.Source = picHelper.LoadBitmapFromResource("Favorite.png");
                else
                    ContactInfoPanel.btnFavorite.Source = picHelper.LoadBitmapFromResource("Favorite_Gray.png");
            }
            else
            {
                ContactInfoPanel.btnFavorite.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the contact info expander header from MatterId and ContactType. The language
        /// culture is set from the current culture, without user overrides, before the dispatcher
        /// check, so the calling thread sets it too. A non-empty id opens and enables the contact
        /// expander and collapses search and matter; an empty id collapses and disables it.
        /// </summary>
        private void SetContactInfoExpanderHeader(string MatterId, object dummy)
        {
            var culture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag, false);
            Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Culture = culture;

            if (!ContactInfoExpander.Dispatcher.CheckAccess())
            {
                ContactInfoExpander.Dispatcher.BeginInvoke(new SetContactInfoExpanderDelegate(SetContactInfoExpanderHeader), MatterId, dummy);
                return;
            }
            if (MatterId != String.Empty)
            {
                string headerSuffix = "";
                // Example: a job contact with MatterId "1234" gives the base header, a space, the
                // matter-number label, a space and "1234". An unrecognized type gives the base
                // header followed by a single space.
                if (ContactType == PriteniaSetupRepository.PriteniaSetup.JobContactType)
                {
                    headerSuffix = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_MatterNo + " " + MatterId;
                }
                else if (ContactType == PriteniaSetupRepository.PriteniaSetup.ClientContactType)
                {
                    headerSuffix = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ClientNo + " " + MatterId;
                }
                else if (ContactType == PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType)
                {
                    headerSuffix = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ArchiveNo + " " + MatterId;
                }
                else
                {
                    headerSuffix = "";
                }

                ContactInfoExpanderHeader.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ContactInfoExpanderHeader + " " + headerSuffix;
                ContactInfoExpander.IsExpanded = true;
                ContactInfoExpander.IsEnabled = true;
                SearchExpander.IsExpanded = false;
                MatterExpander.IsExpanded = false;
            }
            else
            {
                ContactInfoExpanderHeader.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ContactInfoExpanderHeader;
                ContactInfoExpander.IsExpanded = false;
                ContactInfoExpander.IsEnabled = false;
            }
        }

        /// <summary>
        /// Either shows all three load spinners at 0.7 opacity or hides them. Hiding leaves the
        /// opacity as it was, and the next show sets it again.
        /// </summary>
        private void SetSearchResultUI(bool showSpinner)
        {
            if (!SearchResult.Dispatcher.CheckAccess())
            {
                SearchResult.Dispatcher.BeginInvoke(new System.Action(() => { SetSearchResultUI(showSpinner); }));
                return;
            }

            if (showSpinner)
            {
                SearchResultLoadSpinner.Visibility = Visibility.Visible;
                SearchResultLoadSpinner.Opacity = 0.7;
                MyMattersLoadSpinner.Visibility = Visibility.Visible;
                MyMattersLoadSpinner.Opacity = 0.7;
                LastMattersLoadSpinner.Visibility = Visibility.Visible;
                LastMattersLoadSpinner.Opacity = 0.7;
            }
            else
            {
                SearchResultLoadSpinner.Visibility = Visibility.Hidden;
                MyMattersLoadSpinner.Visibility = Visibility.Hidden;
                LastMattersLoadSpinner.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Searches matters for matterNo across job and archived job contact types, running the
        /// search call on the calling thread. Results fill the search grid, and exactly one hit
        /// becomes the current selection and starts bgwLoadPanes, which throws if that worker is
        /// still busy. No hits shows an information box.
        /// </summary>
        internal void DoSearch(string matterNo)
        {
            SearchSpinner(true, new object());

            var searchResult = new NAVService().SearchMatter(matterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
            if (searchResult.Count() > 0)
            {
                UpdateSearchResult(searchResult, new object());
                if (searchResult.Count() == 1)
                {
                    _currentSelectedSearchItem = searchResult[0];
                    bgwLoadPanes.RunWorkerAsync();
                }
            }
            else
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage28, "Message ID:034 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            SearchSpinner(false, new object());
        }

        /// <summary>
        /// Same flow as DoSearch(string), but using the search box text. Reading txtSearch.Text
        /// requires the UI thread, so this overload must be called there.
        /// </summary>
        private void DoSearch()
        {
            SearchSpinner(true, new object());

            SearchResult[] searchResult = new NAVService().SearchMatter(txtSearch.Text, false,
                PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
            if (searchResult.Count() > 0)
            {
                UpdateSearchResult(searchResult, new object());
                if (searchResult.Count() == 1)
                {
                    _currentSelectedSearchItem = searchResult[0];
                    bgwLoadPanes.RunWorkerAsync();
                }
            }
            else
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage28,"Message ID:034 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound,  MessageBoxButton.OK, MessageBoxImage.Information);
            }

            SearchSpinner(false, new object());
        }

        /// <summary>
        /// Fills and opens the search grid with the results, fixing its height and disabling row
        /// add, row delete, column reorder and drop. An empty array collapses and disables the
        /// expander instead. Off the UI thread the method re-posts itself.
        /// </summary>
        private void UpdateSearchResult(SearchResult[] res, object dummy)
        {
            if (!SearchExpander.Dispatcher.CheckAccess())
            {
                SearchExpander.Dispatcher.BeginInvoke(new UpdateSearchResultDelegate(UpdateSearchResult), res, dummy);
                return;
            }

            if (res.Count() > 0)
            {
                SearchExpander.IsEnabled = true;
                SearchExpander.IsExpanded = true;
                SearchResult.Height = 230;
                SearchResult.AllowDrop = false;
                SearchResult.CanUserAddRows = false;
                SearchResult.CanUserDeleteRows = false;
                SearchResult.CanUserReorderColumns = false;
                SearchResult.ItemsSource = res;
            }
            else
            {
                SearchExpander.IsExpanded = false;
                SearchExpander.IsEnabled = false;
            }
        }

        /// <summary>
        /// Swaps the search button for its spinner while a search runs and back afterwards.
        /// Collapsed is used rather than Hidden, so whichever one is not shown takes no layout
        /// space.
        /// </summary>
        private void SearchSpinner(bool show, object dummy)
        {
            if (!SearchBtnSpinner.Dispatcher.CheckAccess())
            {
                SearchBtnSpinner.Dispatcher.BeginInvoke(new UpdateSearchSpinner(SearchSpinner), show, dummy);
                return;
            }

            if (show)
            {
                SearchBtnSpinner.Visibility = Visibility.Visible;
                btnSearch.Visibility = Visibility.Collapsed;
            }
            else
            {
                SearchBtnSpinner.Visibility = Visibility.Collapsed;
                btnSearch.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears the current contact and the search results. The method re-posts itself only when
        /// none of the three controls' dispatchers grants access.
        /// </summary>
        internal void ResetSearch()
        {
            if (!SearchResult.Dispatcher.CheckAccess() && !SearchExpander.Dispatcher.CheckAccess() && !ContactInfoExpander.Dispatcher.CheckAccess())
            {
                SearchResult.Dispatcher.BeginInvoke(new SimpleDelegate(ResetSearch));
                return;
            }

            ContactNo = string.Empty;
            ContactType = string.Empty;
            CompanyNo = string.Empty;
            // Passing an empty id collapses and disables the contact expander through
            // SetContactInfoExpanderHeader; the lines below also close and disable the search
            // expander.
            SetContactInfoExpanderHeader("", new object());
            SearchResult.ItemsSource = null;
            SearchExpander.IsExpanded = false;
            SearchExpander.IsEnabled = false;
            ContactInfoExpander.IsExpanded = false;
            ContactInfoExpander.IsEnabled = false;
        }

        /// <summary>
        /// Shows or collapses the matter and tasks panels from _showMatterExpander and
        /// _showTasksExpander, re-posting itself off the UI thread. InitVars calls this method, and
        /// an exception here disables the add-in.
        /// </summary>
        private void SetExpanders()
        {
            if (!MatterPanel.Dispatcher.CheckAccess() && !TasksPanel.Dispatcher.CheckAccess())
            {
                MatterPanel.Dispatcher.BeginInvoke(new SimpleDelegate(SetExpanders));
                return;
            }

            if (_showMatterExpander)
                MatterPanel.Visibility = Visibility.Visible;
            else
                MatterPanel.Visibility = Visibility.Collapsed;
            
            if (_showTasksExpander)
                TasksPanel.Visibility = Visibility.Visible;
            else
                TasksPanel.Visibility = Visibility.Collapsed;

        }

        #endregion
    }
}
