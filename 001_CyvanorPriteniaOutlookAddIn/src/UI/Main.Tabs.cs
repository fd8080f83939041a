using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data.Model;
using MessageBox = System.Windows.MessageBox;
using NAVService = Cyvanor.Pritenia.Outlook.Service.NAVService;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// The contact tabs: each tab header reloads its tab for the open contact, plus the loads the
    /// tabs need (usage categories, customer ledger entries) and the pane-wide key and size
    /// handlers.
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// True while Ctrl is held together with another key, so releasing Ctrl then does not
        /// switch the folders.
        /// </summary>
        private bool _ctrlCombination;

        #region Tab headers

        private void Users_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReloadUsers();
        }

        private void Document_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReloadDocuments();
        }

        private void NewInteraction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReloadNewInteraction();
        }

        private void TimeRegistration_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReloadTimeReg();
        }

        private void MyTasks_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReloadMyTasks();
        }

        private void Stats_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReloadStats();
        }

        /// <summary>
        /// A tab change, by click or by code, brings the timer icon in line with the timer in
        /// Business Central (it may have been stopped elsewhere). Selection changes of the lists
        /// inside the tabs bubble up here too and are left alone.
        /// </summary>
        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != Tabs)
            {
                return;
            }

            UpdateTimerIcon();
        }

        /// <summary>
        /// Reloads the document tree of the open contact with the filter text in force.
        /// </summary>
        private async void ReloadDocuments()
        {
            Documents.ContactNo = ContactNo;
            await Documents.GetContactEntries(ContactNo, Documents.txtSearch_Documents.Text);
        }

        /// <summary>
        /// Reloads templates, folders, signers and recipients of the new-interaction tab, with the
        /// tab hidden until all have come.
        /// </summary>
        private async void ReloadNewInteraction()
        {
            NewInteraction.Visibility = Visibility.Hidden;
            await GetInteractionTemplate();
            await GetInteractionContactFolderAsync();
            await GetDocSigner();
            // The recipients are the contact's relations, read as the relations tab reads them.
            if (ContactType != PriteniaSetupRepository.PriteniaSetup.JobContactType)
                await GetRelationContent(ContactNo, ContactNo, ContactType);
            else
                await GetRelationContent(ContactNo, CompanyNo, ContactType);
            NewInteraction.Visibility = Visibility.Visible;
        }

        #endregion

        #region Time registration

        private void btnTimeRegOK_Click(object sender, RoutedEventArgs e)
        {
            TimeRegOK();
        }

        /// <summary>
        /// Fills the usage categories (page usageCategories) behind a "choose" entry, selects the
        /// setup's default category and work type, and fills the dimension values.
        /// </summary>
        private async Task GetUsageType()
        {
            var navService = new NAVService();

            if (!TimeRegistration.cbUsageTypeCategory.Dispatcher.CheckAccess())
                await await TimeRegistration.cbUsageTypeCategory.Dispatcher.InvokeAsync(new Func<Task>(GetUsageType));
            else
            {
                try
                {
                    var usageCategories = new List<UsageCategories>();
                    usageCategories.Add(new UsageCategories { DmDescription = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ChooseWithDots, VmUsageCategoryCode = "" });
                    usageCategories.AddRange(await navService.GetUsageCategoryAsync() ?? new UsageCategories[0]);

                    TimeRegistration.cbUsageTypeCategory.DisplayMemberPath = "DmDescription";
                    TimeRegistration.cbUsageTypeCategory.SelectedValuePath = "VmUsageCategoryCode";
                    TimeRegistration.cbUsageTypeCategory.ItemsSource = usageCategories;

                    // Selecting a category rebuilds the work types (cbUsageTypeCategory_SelectionChanged).
                    if (string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultUsageCategoryCode))
                    {
                        TimeRegistration.cbUsageTypeCategory.SelectedIndex = 0;
                    }
                    else
                    {
                        TimeRegistration.cbUsageTypeCategory.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultUsageCategoryCode;
                        if (TimeRegistration.cbUsageTypeCategory.SelectedValue == null)
                        {
                            TimeRegistration.cbUsageTypeCategory.SelectedIndex = 0;
                        }
                        else if (!string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultWorkTypeCode))
                        {
                            TimeRegistration.cbWorkTypeCategory.SelectedValue = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultWorkTypeCode;
                            if (TimeRegistration.cbWorkTypeCategory.SelectedValue == null)
                            {
                                TimeRegistration.cbWorkTypeCategory.SelectedIndex = 0;
                            }
                        }
                    }

                    GetDimensionValue();
                }
                catch (Exception ex)
                {
                    DataHelpers.TrackEvent("Error 630", ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:630 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
                }
            }
        }

        #endregion

        #region Customer ledger entries

        /// <summary>
        /// Reads the customer ledger entries of the open matter or client (page
        /// customerLedgerEntries) into the Stats tab.
        /// </summary>
        private async Task GetCustLedgerEntries(string contactNo, string companyNo)
        {
            try
            {
                var entries = await new NAVService().GetCustLedgerEntriesAsync(contactNo, companyNo, ContactType,
                    PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                UpdateLedgerEntriesUI(entries ?? new CustomerLedgerEntries[0], new object());
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 631", ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:631 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption);
            }
        }

        private void UpdateLedgerEntriesUI(CustomerLedgerEntries[] entries, object dummy)
        {
            if (!CustLedgerEntries.Dispatcher.CheckAccess())
            {
                CustLedgerEntries.Dispatcher.BeginInvoke(new UpdateLedgerEntriesUIDelegate(UpdateLedgerEntriesUI), new object[] { entries, dummy });
                return;
            }

            CustLedgerEntries.dgCustLedgerEntries.ItemsSource = entries;
            Logging.Info("UpdateLedgerEntriesUI");
        }

        #endregion

        #region Pane

        /// <summary>
        /// Tests the connection to Business Central (NAVService.TestConnection) and shows the
        /// outcome.
        /// </summary>
        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            bool connected = new NAVService().TestConnection(DataHelpers.IsConnected());
            Logging.Info("Test connection: " + (connected ? "connected" : "not connected"));
            if (connected)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.OK,
                    "Message ID:632 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.OutlookNavInteractionErrorMessage3,
                    "Message ID:633 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Ctrl pressed and released on its own switches the document tree between folders and a
        /// flat list while the documents tab is open (see the search box prompt).
        /// </summary>
        private void GlobalKeyUpEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                if (!_ctrlCombination && Keyboard.Modifiers == ModifierKeys.None && Tabs.SelectedItem == Document)
                {
                    Documents.cbHideFolders.IsChecked = Documents.cbHideFolders.IsChecked != true;
                }

                _ctrlCombination = false;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                _ctrlCombination = true;
            }
        }

        /// <summary>
        /// Keeps the company name beside the timer icon: the name gets what the header leaves and
        /// ends in an ellipsis when that is too little.
        /// </summary>
        private void gridChanged(object sender, SizeChangedEventArgs e)
        {
            CompanyNameTextField.TextTrimming = TextTrimming.CharacterEllipsis;
            CompanyNameTextField.MaxWidth = Math.Max(0, e.NewSize.Width - btnTimer.ActualWidth);
        }

        #endregion
    }
}
