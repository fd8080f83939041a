using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for DMSSearch.xaml: searches the filed documents of all matters. The
    /// search word goes to the SearchDMS code unit, which answers with a search entry number; the
    /// hits are that number's dmsSearchLines rows. A hit opens as the Documents tab opens a
    /// document.
    /// </summary>
    public partial class DMSSearch : Window
    {
        public DMSSearch()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtSearch.Focus();
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Search();
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Runs the search on a background thread so the window stays responsive; the list is
        /// filled when the worker completes, back on the UI thread.
        /// </summary>
        private void Search()
        {
            string searchWord = txtSearch.Text.Trim();
            if (string.IsNullOrEmpty(searchWord))
            {
                txtSearch.Focus();
                return;
            }

            List<DMSSearchLine> lines = null;

            btnSearch.IsEnabled = false;
            Cursor = Cursors.Wait;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (doWorkSender, doWorkArgs) =>
            {
                try
                {
                    // The service reports its own failures and answers 0, which is no search.
                    int searchEntryNo = NAVServiceRepository.NAVService.SearchDMS(new SearchDMS { SearchWord = searchWord });
                    if (searchEntryNo != 0)
                    {
                        lines = NAVServiceRepository.NAVService.DMSSearchLines(searchEntryNo);
                    }
                }
                catch (Exception ex)
                {
                    DataHelpers.TrackEvent("Error 732", ex.Message);
                    Utilities.Logging.Error(ex.Message + ex.StackTrace);
                    Dispatcher.Invoke(new Action(() => MessageBox.Show(ex.Message, "Message ID:732 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand)));
                }
            };
            worker.RunWorkerCompleted += (completedSender, completedArgs) =>
            {
                btnSearch.IsEnabled = true;
                Cursor = null;

                if (lines == null)
                {
                    return;
                }

                dgResults.ItemsSource = lines;
                txtResult.Text = lines.Count == 0
                    ? Lang.DMSSearch_SearchResult + ": " + Lang.nothingFound
                    : Lang.DMSSearch_SearchResult + ": " + lines.Count;
            };
            worker.RunWorkerAsync();
        }

        private void dgResults_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            btnOpenFile.IsEnabled = dgResults.SelectedItem is DMSSearchLine;
        }

        private void dgResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a row opens; one on the header or the scroll bar does not.
            if (System.Windows.Controls.ItemsControl.ContainerFromElement(dgResults, e.OriginalSource as DependencyObject) is System.Windows.Controls.DataGridRow)
            {
                OpenSelected();
            }
        }

        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenSelected();
        }

        /// <summary>
        /// The hit's Url is the stored file path that the Documents tab opens: Office files in
        /// their program, mails and PDFs fetched from SharePoint into a temporary file.
        /// </summary>
        private void OpenSelected()
        {
            DMSSearchLine line = dgResults.SelectedItem as DMSSearchLine;
            if (line == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(line.Url))
            {
                MessageBox.Show(line.Description + ": " + Lang.DMSSearch_UrlNotFound, "Message ID:733 " + Lang.msg_information_caption, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                MainObjectHub.Main.Documents.OpenFile(line.Url);
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 734", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Message ID:734 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
