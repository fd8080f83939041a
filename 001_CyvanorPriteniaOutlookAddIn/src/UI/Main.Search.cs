using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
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
    /// Finding and opening a matter: the search box, the search result, My matters and Latest
    /// matters, the favourite star and the workers that search and open.
    /// </summary>
    public partial class Main : UserControl
    {
        #region Search box

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        /// <summary>
        /// Return in the search box searches, as the search button does.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                StartSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Searches the box's text on bgw (DoSearch(string)); a search already running is left to
        /// finish.
        /// </summary>
        private void StartSearch()
        {
            if (bgw.IsBusy)
            {
                return;
            }

            bgw.RunWorkerAsync(txtSearch.Text);
        }

        /// <summary>
        /// Typing filters My matters and Latest matters on number or description; the prompt is
        /// shown only while the box is empty.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchBoxText.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Hidden;
            ApplyMatterFilter();
        }

        private void ApplyMatterFilter()
        {
            var text = txtSearch.Text;

            if (MyMatters.ItemsSource != null)
            {
                CollectionViewSource.GetDefaultView(MyMatters.ItemsSource).Filter = item => MatterMatchesFilter(item, text);
            }

            if (LatestMatters.ItemsSource != null)
            {
                CollectionViewSource.GetDefaultView(LatestMatters.ItemsSource).Filter = item => MatterMatchesFilter(item, text);
            }
        }

        /// <summary>
        /// True when the text is empty or is part of the matter's number or description, without
        /// regard to case.
        /// </summary>
        private static bool MatterMatchesFilter(object item, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            TryGetMatter(item, out var matterNo, out var description);
            return (matterNo ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   (description ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Number and description of a My matters or Latest matters row; false for anything else.
        /// </summary>
        private static bool TryGetMatter(object item, out string matterNo, out string description)
        {
            if (item is MyMatter myMatter)
            {
                matterNo = myMatter.MatterNo;
                description = myMatter.Description;
                return true;
            }

            if (item is LastMatters lastMatter)
            {
                matterNo = lastMatter.MatterNo;
                description = lastMatter.Description;
                return true;
            }

            matterNo = string.Empty;
            description = string.Empty;
            return false;
        }

        #endregion

        #region Search worker

        /// <summary>
        /// Searches the text passed to RunWorkerAsync; a single hit is opened through bgwLoadPanes.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            DoSearch((string)e.Argument);
        }

        /// <summary>
        /// Shows a failed search and puts the search button back.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DataHelpers.TrackEvent("Error 601", e.Error.Message);
                Logging.Error(e.Error.Message + e.Error.StackTrace);
                MessageBox.Show(e.Error.Message,
                    "Message ID:601 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            SearchSpinner(false, new object());
        }

        private void bgw_Disposed(object sender, EventArgs e)
        {
            Logging.Info("Main: search worker disposed");
        }

        #endregion

        #region Open a matter

        /// <summary>
        /// Looks up the company number and contact type of _currentSelectedSearchItem and opens it
        /// with LoadPanes on the UI thread; the tabs of the previous contact are emptied first.
        /// </summary>
        private void bgwLoadPanes_DoWork(object sender, DoWorkEventArgs e)
        {
            var selected = _currentSelectedSearchItem;
            SetSearchResultUI(true);

            string companyNo = string.Empty;
            string contactType = string.Empty;
            var result = new NAVService().GetContactCompanyNoAndType(selected.MatterId, ref companyNo, ref contactType);
            if (!result.Succes)
            {
                throw new Exception(result.MessageList.First());
            }

            Dispatcher.Invoke(new Action(ResetTabs));
            Dispatcher.Invoke(() => LoadPanes(selected.MatterId, contactType, companyNo)).GetAwaiter().GetResult();
            Logging.Info("Main: opened " + selected.MatterId);
        }

        /// <summary>
        /// Selects the tab that _showTab asked for and reloads it, then refreshes My matters and
        /// Latest matters, as opening touched the matter.
        /// </summary>
        private void bgwLoadPanes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is sometimes started from bgw's thread (DoSearch), and then completes
            // there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => bgwLoadPanes_RunWorkerCompleted(sender, e)));
                return;
            }

            SetSearchResultUI(false);
            var showTab = _showTab;
            _showTab = string.Empty;

            if (e.Error != null)
            {
                DataHelpers.TrackEvent("Error 602", e.Error.Message);
                Logging.Error(e.Error.Message + e.Error.StackTrace);
                MessageBox.Show(e.Error.Message,
                    "Message ID:602 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            switch (showTab)
            {
                case "Document":
                    SelectDocumentTab();
                    ReloadDocuments();
                    break;
                case "AddAppointment":
                    SelectTimeRegTab();
                    ReloadTimeReg();
                    break;
            }

            Task.Run(() => GetMatters());
        }

        /// <summary>
        /// Opens the search hit; nothing happens while a matter is still being opened.
        /// </summary>
        private void OpenSearchResult(SearchResult searchResult)
        {
            if (searchResult == null || bgwLoadPanes.IsBusy)
            {
                return;
            }

            _currentSelectedSearchItem = searchResult;
            _showTab = string.Empty;
            bgwLoadPanes.RunWorkerAsync();
        }

        /// <summary>
        /// Finds the matter of a My matters or Latest matters row, as the list menus do, and opens
        /// it.
        /// </summary>
        private void OpenSelectedMatter(object selectedItem)
        {
            if (!TryGetMatter(selectedItem, out var matterNo, out _))
            {
                return;
            }

            var result = new NAVService().SearchMatter(matterNo, false, PriteniaSetupRepository.PriteniaSetup.JobContactType,
                PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
            if (result.Count() == 0)
            {
                MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.error_matterno_doesnt_exist,
                    "Message ID:603 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.nothingFound,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            OpenSearchResult(result[0]);
        }

        /// <summary>
        /// Return (without modifiers) in a result list opens its selected row.
        /// </summary>
        private static bool IsOpenKey(KeyEventArgs e)
        {
            return e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None;
        }

        private void SearchResult_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsOpenKey(e))
            {
                OpenSearchResult(SearchResult.SelectedItem as SearchResult);
                e.Handled = true;
            }
        }

        /// <summary>
        /// A double click opens the search hit.
        /// </summary>
        private void SearchResult_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenSearchResult(SearchResult.SelectedItem as SearchResult);
        }

        private void MyMatters_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsOpenKey(e))
            {
                OpenSelectedMatter(MyMatters.SelectedItem);
                e.Handled = true;
            }
        }

        private void MyMatters_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedMatter(MyMatters.SelectedItem);
        }

        private void LatestMatters_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsOpenKey(e))
            {
                OpenSelectedMatter(LatestMatters.SelectedItem);
                e.Handled = true;
            }
        }

        private void LatestMatters_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedMatter(LatestMatters.SelectedItem);
        }

        #endregion

        #region My matters and Latest matters

        /// <summary>
        /// Fills My matters (page myMatters) and Latest matters (page lastMatters) afresh. Runs on
        /// any thread; the lists are set on the UI thread.
        /// </summary>
        internal void GetMatters()
        {
            SetSearchResultUI(true);
            try
            {
                var navService = new NAVService();

                NAVService.ReloadMyMatters = true;
                var myMatters = navService.GetMyMatters();
                NAVService.ReloadMyMatters = false;

                NAVService.ReloadLastMatters = true;
                var lastMatters = navService.GetLastMatters();

                UpdateMyMattersUI(myMatters, new object());
                UpdateLatestMattersUI(lastMatters, new object());
                Logging.Info("GetMatters loaded");
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 604", ex.Message);
                Logging.Error(ex.Message + ex.StackTrace);
            }
            finally
            {
                SetSearchResultUI(false);
            }
        }

        private void UpdateMyMattersUI(List<MyMatter> content, object dummy)
        {
            if (!MyMatters.Dispatcher.CheckAccess())
            {
                MyMatters.Dispatcher.BeginInvoke(new UpdateFavDelegate(UpdateMyMattersUI), new object[] { content, dummy });
                return;
            }

            MyMatters.ItemsSource = content;
            ApplyMatterFilter();
        }

        private void UpdateLatestMattersUI(List<LastMatters> content, object dummy)
        {
            if (!LatestMatters.Dispatcher.CheckAccess())
            {
                LatestMatters.Dispatcher.BeginInvoke(new Action(() => UpdateLatestMattersUI(content, dummy)));
                return;
            }

            LatestMatters.ItemsSource = content;
            ApplyMatterFilter();
        }

        /// <summary>
        /// The star adds the open matter to My matters, or removes it when it is there already;
        /// the star then shows what the service holds.
        /// </summary>
        private void btnFavorite_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(ContactNo))
            {
                return;
            }

            var navService = new NAVService();
            var picHelper = new PictureHelper();
            try
            {
                if (navService.IsMatterOnMyMatterList(ContactNo, navService.ShortUserId))
                {
                    navService.RemoveMatterFromMyMatters(ContactNo, navService.ShortUserId);
                }
                else
                {
                    navService.AddMatterToMyMatters(ContactNo, navService.ShortUserId);
                }

                if (navService.IsMatterOnMyMatterList(ContactNo, navService.ShortUserId))
                {
                    ContactInfoPanel.btnFavorite.Source = picHelper.LoadBitmapFromResource("Favorite.png");
                }
                else
                {
                    ContactInfoPanel.btnFavorite.Source = picHelper.LoadBitmapFromResource("Favorite_Gray.png");
                }

                GetMatters();
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 605", ex.Message);
                MessageBox.Show(ex.Message,
                    "Message ID:605 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_error_caption,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
