/*
 * Shows the journalization queue as a collapsible panel and keeps its header in step with the
 * queue's progress. The constructor shows the expander only when the setup enables asynchronous
 * journalization, starts the panel at a small collapsed height and starts a five-second dispatcher
 * timer. Once the add-in reports the queue loaded, each tick copies the queue's history label into
 * a bindable property and picks a header colour from the total, transferred and error counts.
 * QueuedItems and Number expose the shared queue singleton for binding. Row clicks open a modal
 * detail window, Retry re-queues one item and persists the queue, and ShowHistory reuses or opens
 * a single history window.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.MainParts
{
    /// <summary>
    /// Interaction logic for JournalizationHistory.xaml
    /// </summary>
    public partial class JournalizationHistory : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Read once at construction, so the label has the queue's text before the first tick
        /// refreshes it.
        /// </summary>
        private string historyLabel = JournalizationQueue.Instance.HistoryLabel;
        private string expanderHeaderColor = "#ffffff";

        public JournalizationHistory()
        {
            InitializeComponent();

            // If the setup is not loaded yet, the expander keeps the visibility given in the
            // markup.
            if (PriteniaOutlookSetupRepository.PriteniaOutlookSetup != null && PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseAsynchJournalization)
            {
                this.HistoryExpander.Visibility = Visibility.Visible;
            }

            //Start the panel at the collapsed status
            this.Height = 18;
            this.HistoryExpander.Height = 18;
            // A DispatcherTimer raises Tick on the UI thread, so the handler can set Background
            // and raise PropertyChanged directly.
            var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();


        }

        void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            ExpandedOrCollapsed(sender as Expander);
        }

        void ExpandedOrCollapsed(Expander expander)
        {
            // The control and the expander are sized together so that the parent layout gives the
            // list room when it is expanded.
            if (expander.IsExpanded)
            {
                this.Height = 140;
                this.HistoryExpander.Height = 140;
            }
            else
            {
                this.Height = 25;
                this.HistoryExpander.Height = 25;
            }
        }

        private void LVQueue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sender is the clicked row, and its Content holds the bound queue item.
            ListViewItem item = sender as ListViewItem;
            if (item != null)
            {
                JournalizationQueueItem queueItem = item.Content as JournalizationQueueItem;
                if (queueItem != null)
                {
                    PopOutWindows.JournalizationQueueItem window = new PopOutWindows.JournalizationQueueItem(queueItem);
                    window.ShowDialog();
                }
            }
        }

        public ObservableCollection<JournalizationQueueItem> QueuedItems
        {
            // Returns the singleton itself, so bindings receive its collection-change
            // notifications.
            get { return JournalizationQueue.Instance; }
            
        }

        public int Number
        {
            get { return JournalizationQueue.Number; }
        }

        public string HistoryLabel
        {
            get { return this.historyLabel; }
            set
            {
                this.historyLabel = value;
                OnPropertyChanged("HistoryLabel");
            }
        }

        public string ExpanderHeaderColor
        {
            get { return this.expanderHeaderColor; }
            set
            {
                this.expanderHeaderColor = value;
                OnPropertyChanged("ExpanderHeaderColor");
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Ticks do nothing until the queue is loaded, so the counts are never compared against
            // an empty queue.
            if (!ThisAddIn.QueueLoaded)
            {
                return;
            }

            this.HistoryLabel = JournalizationQueue.Instance.HistoryLabel;

            // The first branch wins even when there are errors: with Number 5 and Transferred 5,
            // the first colour is used. With Number 5, Transferred 3 and Errors 1, the second
            // colour is used; with Errors 0, the third.
            if (JournalizationQueue.Number == JournalizationQueue.Transferred)
            {
                this.ExpanderHeaderColor = "#FF98FB98";
            }
            else if (JournalizationQueue.Instance.Errors > 0)
            {
                this.ExpanderHeaderColor = "\t#FFFF6347";
            }
            else
            {
                this.ExpanderHeaderColor = "#FFFFFF00";
            }
            // BrushConverter parses the colour string into the brush that is set as the expander's
            // background.
            var bc = new BrushConverter();
            this.HistoryExpander.Background = (Brush)bc.ConvertFrom(this.ExpanderHeaderColor);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first means an unsubscribe between the check and the
            // call cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        protected void Retry_Click(object sender, RoutedEventArgs e)
        {
            // The button's Uid carries the queue id, and only the first item with a matching
            // QueueId is retried.
            Button ClickedBtn = e.Source as Button;
            if (ClickedBtn != null)
            {
                var journalizationQueueItem = JournalizationQueue.Instance.FirstOrDefault(x => x.QueueId == ClickedBtn.Uid);
                if (journalizationQueueItem != null)
                {
                    journalizationQueueItem.Status = QueueItemStatus.Queued;
                    JournalizationQueue.Instance.HistoryLabel = "something";
                    // The status change is saved so the retry survives a reload of the queue.
                    LocalCache.PersistQueue();
                }
            }
        }

        private void ShowHistory(object sender, MouseButtonEventArgs e)
        {
            // Reusing an already open JourWindow keeps a single history window, and the field is
            // pointed at that instance.
            if (WPFutil.IsWindowOpen<JourWindow>(""))
            {
                jWindow = Application.Current.Windows.OfType<JourWindow>().First();
                jWindow.Focus();
            }
            else
            {
                jWindow = new JourWindow();
                jWindow.Title = HistoryLabel;
                jWindow.Height = 510;
                jWindow.Width = 900;
                    
                jWindow.Show();
                jWindow.ResizeMode = ResizeMode.NoResize;            
            }
        }
        private JourWindow jWindow;
    }
}
