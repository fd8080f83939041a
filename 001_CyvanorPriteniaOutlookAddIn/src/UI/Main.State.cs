using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Cyvanor.Pritenia.Shared.Data.Model;
using ContactItem = Cyvanor.Pritenia.Outlook.Service.Factory.ContactItem;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    /// <summary>
    /// Main's state: the open contact, the load result, the workers and the values the tabs keep
    /// between events. The pane is built in code (InitializeComponent, Main.FilingReloadsAndLayout.cs).
    /// </summary>
    public partial class Main : UserControl
    {
        /// <summary>
        /// Ticks the queue banner (dispatcherTimer_Tick, Main.TabLists.cs) on the UI thread.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Builds the pane, hides the panels that only open on demand and starts the queue banner
        /// timer. The services are not touched here; InitVars does that on WpfHost's worker.
        /// </summary>
        public Main()
        {
            InitializeComponent();

            // The mail panel and the filing list open when something is added to them (their
            // callers test for Collapsed); the document panels open from the documents menu.
            CreateMail.Visibility = Visibility.Collapsed;
            JournalizeStackPanel.Visibility = Visibility.Collapsed;
            CopyDoc.Visibility = Visibility.Collapsed;
            MoveDoc.Visibility = Visibility.Collapsed;
            RenameDoc.Visibility = Visibility.Collapsed;
            RenameFolder.Visibility = Visibility.Collapsed;

            // The documents control reloads itself for its own ContactNo (filter, refresh, the
            // queue going idle), so it follows every contact the pane opens.
            panesLoaded += (sender, e) => Documents.ContactNo = ContactNo;

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Start();
        }

        #region Current contact

        /// <summary>
        /// Number of the open contact or matter; empty when none is open.
        /// </summary>
        public string ContactNo { get; set; } = string.Empty;

        /// <summary>
        /// Contact type of the open contact, e.g. the job contact type for a matter.
        /// </summary>
        public string ContactType { get; set; } = string.Empty;

        /// <summary>
        /// Company (client) number of the open contact.
        /// </summary>
        public string CompanyNo { get; set; } = string.Empty;

        /// <summary>
        /// Matter number handed to the compose form region while a mail is built from the pane.
        /// </summary>
        public string MailMatterNo { get; set; } = string.Empty;

        /// <summary>
        /// The open contact as loaded by LoadContactInfo; null until a contact has been opened.
        /// </summary>
        public ContactItem CurrentContactInfo
        {
            get { return _contactItem; }
        }

        /// <summary>
        /// Signer chosen on the last document created from a template.
        /// </summary>
        public string Signer { get; set; } = string.Empty;

        private ContactItem _contactItem;

        /// <summary>
        /// The search hit, my matter or latest matter that bgwLoadPanes opens next.
        /// </summary>
        private SearchResult _currentSelectedSearchItem;

        /// <summary>
        /// Tab to select once bgwLoadPanes has opened the matter: "Document", "AddAppointment" or
        /// empty for the contact tab.
        /// </summary>
        private string _showTab = string.Empty;

        /// <summary>
        /// Raised by LoadPanes when a contact has been opened; the sender is true.
        /// </summary>
        public event EventHandler panesLoaded;

        #endregion

        #region Load result

        /// <summary>
        /// True once InitVars has run every startup step.
        /// </summary>
        public bool AddInLoadSucces { get; set; }

        /// <summary>
        /// Why InitVars stopped; shown by WpfHost's error view.
        /// </summary>
        public static string AddInLoadErrorMsg { get; set; } = string.Empty;

        #endregion

        #region Workers and panels

        /// <summary>
        /// Runs the matter search off the UI thread.
        /// </summary>
        private BackgroundWorker bgw;

        /// <summary>
        /// Opens _currentSelectedSearchItem in the panes.
        /// </summary>
        private BackgroundWorker bgwLoadPanes;

        /// <summary>
        /// Whether the My matters / Latest matters panel and the tasks panel are shown.
        /// </summary>
        private bool _showMatterExpander = true;
        private bool _showTasksExpander = true;

        #endregion

        #region Tab state

        /// <summary>
        /// Work type chosen before the usage category list was rebuilt, and the usage category a
        /// work type forced (see cbUsageTypeCategory_SelectionChanged).
        /// </summary>
        private string curSelWorkTypeValue = string.Empty;
        private string curSelUsageCategoryValueFromWorkType = string.Empty;

        /// <summary>
        /// Row positions selected in the task grid.
        /// </summary>
        private List<int> myselectedIndex = new List<int>();

        /// <summary>
        /// Whether the new-interaction tab lists all templates or only the contact's.
        /// </summary>
        private bool showAllTemplates;

        /// <summary>
        /// Remembered sort of the task grid.
        /// </summary>
        private ListSortDirection? tasksSortDirection;
        private string tasksSortMemberPath = string.Empty;

        /// <summary>
        /// Whether the timer icon shows a running timer.
        /// </summary>
        private bool timerRunnning;

        #endregion

        #region Win32

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        #endregion
    }
}
