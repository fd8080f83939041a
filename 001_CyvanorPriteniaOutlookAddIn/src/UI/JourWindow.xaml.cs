using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// Interaction logic for JourWindow.xaml: the filing queue's history, opened from the
    /// JournalizationHistory strip. Each row is a queue item; a double-click opens the item, and a
    /// failed item can be put back in the queue.
    /// </summary>
    public partial class JourWindow : Window
    {
        public JourWindow()
        {
            InitializeComponent();

            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);

            // The shared queue instance, so the list follows its add and remove notifications and
            // each row follows its item's Status.
            lvQueue.ItemsSource = JournalizationQueue.Instance;
        }

        private void lvQueueItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (item == null)
            {
                return;
            }

            JournalizationQueueItem queueItem = item.Content as JournalizationQueueItem;
            if (queueItem != null)
            {
                PopOutWindows.JournalizationQueueItem window = new PopOutWindows.JournalizationQueueItem(queueItem);
                window.Owner = this;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// As the strip's retry: the item whose QueueId is the button's Uid goes back in the queue.
        /// </summary>
        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            Button clickedBtn = e.Source as Button;
            if (clickedBtn == null)
            {
                return;
            }

            try
            {
                var journalizationQueueItem = JournalizationQueue.Instance.FirstOrDefault(x => x.QueueId == clickedBtn.Uid);
                if (journalizationQueueItem != null)
                {
                    PopOutWindows.JournalizationQueueItem.Retry(journalizationQueueItem);
                }
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 730", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Message ID:730 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
