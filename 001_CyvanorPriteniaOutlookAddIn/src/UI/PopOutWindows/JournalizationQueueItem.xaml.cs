using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using System;
using System.ComponentModel;
using System.Windows;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;
using QueueItem = Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization.JournalizationQueueItem;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for JournalizationQueueItem.xaml: one entry of the filing queue, opened
    /// from the history strip and the history window. It shows what the queue item holds and
    /// offers the strip's retry for an item that failed.
    /// </summary>
    public partial class JournalizationQueueItem : Window
    {
        private readonly QueueItem _queueItem;

        public JournalizationQueueItem(QueueItem queueItem)
        {
            InitializeComponent();

            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);

            _queueItem = queueItem;
            Title = queueItem.FileName;

            ShowItem();

            // The queue worker changes Status on its own thread while the window is open.
            _queueItem.PropertyChanged += QueueItem_PropertyChanged;
            Closed += (sender, e) => _queueItem.PropertyChanged -= QueueItem_PropertyChanged;
        }

        /// <summary>
        /// Puts a queue item back in the queue as the history strip's Retry button does: status
        /// Queued, the history label notified, and the whole queue written to the local cache.
        /// </summary>
        internal static void Retry(QueueItem queueItem)
        {
            queueItem.Status = QueueItemStatus.Queued;
            // The value is ignored; assigning raises PropertyChanged so the label is read again.
            JournalizationQueue.Instance.HistoryLabel = "something";
            LocalCache.PersistQueue();
        }

        private void QueueItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowItem));
        }

        private void ShowItem()
        {
            JournalizationItem item = _queueItem.CurrentItem;

            txtFileName.Text = _queueItem.FileName;
            txtSubject.Text = item != null ? item.Subject : string.Empty;
            txtMatter.Text = _queueItem.ContactNo;
            txtFolder.Text = _queueItem.ContactFolder;
            txtCreated.Text = _queueItem.Created.ToString("g");
            txtStatus.Text = _queueItem.Status.ToString();

            bool transferred = _queueItem.Status == QueueItemStatus.Transferred;
            lblTransferred.Visibility = transferred ? Visibility.Visible : Visibility.Collapsed;
            txtTransferred.Visibility = lblTransferred.Visibility;
            // Destination is the stored document's name that Business Central returned.
            txtTransferred.Text = _queueItem.Transferred.ToString("g")
                + (item != null && !string.IsNullOrEmpty(item.Destination) ? Environment.NewLine + item.Destination : string.Empty);

            // The queue item keeps when it failed, not why.
            bool failed = _queueItem.Status == QueueItemStatus.Error;
            lblError.Visibility = failed ? Visibility.Visible : Visibility.Collapsed;
            txtError.Visibility = lblError.Visibility;
            txtError.Text = Lang.JournalizationHasFailed + " " + _queueItem.Errored.ToString("g");

            btnRetry.IsEnabled = failed;
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Retry(_queueItem);
                ShowItem();
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 731", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Message ID:731 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
