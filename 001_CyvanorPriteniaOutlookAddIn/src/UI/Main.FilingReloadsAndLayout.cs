/*
 * Part of the Main control. It files the current Outlook selection, reloads single tab panels,
 * clears the inputs on the tabs and builds the control tree in code. Both
 * SelectedItemsJournalizing overloads take one Outlook item by type, or queue every mail when
 * several items are selected; they differ only in the flags passed on for mails. Each reload
 * method hides its panel, empties it through its Update call, awaits fresh data for the current
 * ContactNo or CompanyNo and then shows the panel again. InitializeComponent creates every
 * internal control field and hooks up its handlers, so it must run before any other member uses
 * those fields.
 */
using System;
using System.Windows.Controls;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Outlook.AddIn.Repository; 
using System.Collections.Generic; 
using Microsoft.Office.Interop.Outlook; 
using System.Threading.Tasks;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using System.Drawing;
using System.Windows;
using Cyvanor.Pritenia.Shared.Data.Model;
using static Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers.AbaTreeViewItem;
using System.Linq;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Telerik.Windows.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using Newtonsoft.Json;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    public partial class Main : UserControl
    {

        /// <summary>
        /// Files the selection, or the active explorer's selection when none is given. Overload
        /// resolution picks this version for a call with no arguments or with only a Selection,
        /// because the other version needs a bool. It is async void, so callers cannot await it.
        /// Exceptions from the awaited reloads are still caught below, because the awaits sit
        /// inside the try block.
        /// </summary>
        public async void SelectedItemsJournalizing(Selection selection = null)
        {
           
            try
            {
                // Falls back to whatever is selected in the active explorer window at the time of
                // the call.
                if (selection == null)
                    selection = Globals.ThisAddIn.AddinApplication.ActiveExplorer().Selection;
                
                // Outlook's Selection is indexed from 1, and a Count of 0 matches neither branch,
                // so an empty selection does nothing.
                if (selection.Count == 1)
                {
                    OperationResult res = new OperationResult();
                    // With exactly one item, the first item is at index 1, not index 0.
                    Object selOb = selection[1];

                    if (selOb is MailItem)
                    {
                        MailItem mailItem = selOb as MailItem;
                        // This overload passes true for the mail. The other overload passes false
                        // together with its deleteAfterJournalizing flag.
                        AddMailToJournalizationList(mailItem, true);

                        // After a mail is queued, the contact information expander is collapsed.
                        CollapsContactInfoExpander();
                    }                    
                    else if(selOb is TaskItem)
                    {
                        TaskItem task = selOb as TaskItem;
                        if (OutlookToNavRepository.journalizationItemHandler.CreateTask(task, ContactNo))
                            await GetTodoContent(ContactNo);
                    }
                    else if (selOb is ReportItem)
                    {
                        ReportItem report = selOb as ReportItem;
                        // The report is saved against the current ContactNo. On success the
                        // contact's document entries are fetched again; on failure the first
                        // message in the result is shown.
                        res = OutlookToNavRepository.journalizationItemHandler.SaveReport(report,ContactNo);
                        if (res.Succes)
                        {            
                            await Documents.GetContactEntries(ContactNo, "");
                        }
                        else
                            MessageBox.Show(res.MessageList.First(), "Message ID:062");
                    }
                    else
                        MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_outlook_type_not_supported, "Message ID:063 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);

                    // Drops the local reference to the selected item once it has been handled.
                    selOb = null;
                }
                else if (selection.Count > 1)
                {
                    // The loop runs from 1 to Count inclusive because of the 1-based index. Only
                    // mails are queued here. For example, a mail, a task and another mail give two
                    // queued mails, and the task is skipped without any message.
                    for (int i = 1; i <= selection.Count; i++)
                    {
                        Object selOb = selection[i];

                        if (selOb is MailItem)
                        {
                            MailItem mailItem = selOb as MailItem;

                            // A new handler turns each mail into a list of journalization items,
                            // using the same true flag as the single-mail path.
                            List<Utilities.Journalization.JournalizationItem> journalizationItems = new Utilities.Journalization.JournalizationItemHandler().EmailToJournalizationItemList(mailItem, true);

                            // Each mail's items are appended to the shared repository list before
                            // the grid is refreshed.
                            JournalizationRepository.AddListJournalizationItemList(journalizationItems);
                            mailItem = null;
                        }

                        selOb = null;
                    }

                    // The grid is refreshed once after the loop, so it shows every mail that was
                    // added. Then the journalize panel is made visible and its expander opened.
                    JournalizePanel.RefreshGridView();
                    SetJournalizeStackPanelVisible();
                    JournalizeMailItemsExpander.IsExpanded = true;

                    CollapsContactInfoExpander();
                }
            }
            catch (System.Exception exp)
            {
                // Errors are logged under "Error 0641" and shown to the user. The other overload
                // uses 064, so the log tells the two apart.
                Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 0641", exp.Message);
                MessageBox.Show(exp.Message, "Message ID:0641");
            }
        }

        /// <summary>
        /// Same routing as the overload above. Here mails are passed false plus
        /// deleteAfterJournalizing, so a call such as SelectedItemsJournalizing(true) asks for
        /// mails to be deleted after they are filed. TaskItem and ReportItem handling is the same
        /// in both overloads.
        /// </summary>
        public async void SelectedItemsJournalizing(bool deleteAfterJournalizing, Selection selection = null)
        {

            try
            {
                if (selection == null)
                    selection = Globals.ThisAddIn.AddinApplication.ActiveExplorer().Selection;

                if (selection.Count == 1)
                {
                    OperationResult res = new OperationResult();
                    Object selOb = selection[1];

                    if (selOb is MailItem)
                    {
                        MailItem mailItem = selOb as MailItem;
                        // The delete flag travels with the mail into the journalization list and
                        // is not applied at this point.
                        AddMailToJournalizationList(mailItem, false, deleteAfterJournalizing);

                        CollapsContactInfoExpander();
                    }
                    else if (selOb is TaskItem)
                    {
                        TaskItem task = selOb as TaskItem;
                        if (OutlookToNavRepository.journalizationItemHandler.CreateTask(task, ContactNo))
                            await GetTodoContent(ContactNo);
                    }
                    else if (selOb is ReportItem)
                    {
                        ReportItem report = selOb as ReportItem;
                        res = OutlookToNavRepository.journalizationItemHandler.SaveReport(report, ContactNo);
                        if (res.Succes)
                        {
                            await Documents.GetContactEntries(ContactNo, "");
                        }
                        else
                            MessageBox.Show(res.MessageList.First(), "Message ID:062");
                    }
                    else
                        MessageBox.Show(Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_outlook_type_not_supported, "Message ID:063 " + Cyvanor.Pritenia.Outlook.AddIn.Language.Language.msg_information_caption);

                    selOb = null;
                }
                else if (selection.Count > 1)
                {
                    for (int i = 1; i <= selection.Count; i++)
                    {
                        Object selOb = selection[i];

                        if (selOb is MailItem)
                        {
                            MailItem mailItem = selOb as MailItem;

                            // Every mail in a multi-selection gets the same
                            // deleteAfterJournalizing value as a single mail would.
                            List<Utilities.Journalization.JournalizationItem> journalizationItems = new Utilities.Journalization.JournalizationItemHandler().EmailToJournalizationItemList(mailItem, false, deleteAfterJournalizing);

                            JournalizationRepository.AddListJournalizationItemList(journalizationItems);
                            mailItem = null;
                        }
                    }

                    // Refresh, visibility and expander steps follow the same order as in the other
                    // overload.
                    JournalizePanel.RefreshGridView();
                    SetJournalizeStackPanelVisible();
                    JournalizeMailItemsExpander.IsExpanded = true;
                    CollapsContactInfoExpander();
                }
            }
            catch (System.Exception exp)
            {
                // Logged under code 064, which separates this overload's failures from those of
                // the one without the delete flag.
                Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.TrackEvent("Error 064", exp.Message);
                MessageBox.Show(exp.Message, "Message ID:064");
            }
        }

        /// <summary>
        /// Hides the ledger panel and empties it with an empty array, so no rows from an earlier
        /// contact show while the entries for ContactNo and CompanyNo load. There is no try/catch,
        /// so if the fetch throws, the panel stays hidden and the exception leaves this async void
        /// method.
        /// </summary>
        private async void ReloadStats()
        {
            CustLedgerEntries.Visibility = Visibility.Hidden;
            UpdateLedgerEntriesUI(new List<CustomerLedgerEntries>().ToArray(), new object());
            await GetCustLedgerEntries(ContactNo, CompanyNo);
            CustLedgerEntries.Visibility = Visibility.Visible;

        }

        private async void ReloadMyTasks()
        {
            MyTasks.Visibility = Visibility.Hidden;
            UpdateTodoUI(new List<ToDo>().ToArray(), new object());
            await GetTodoContent(ContactNo);
            await GetSalesPerson();
            MyTasks.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs only while Helpers.IsConnected() is true. Otherwise the panel keeps whatever it
        /// showed before.
        /// </summary>
        private async void ReloadTimeReg()
        {
            if (Cyvanor.Pritenia.Shared.Data.Helpers.Helpers.IsConnected())
            {
                TimeRegistration.Visibility = Visibility.Hidden;
                // Daily minutes are reset to 0 and 0 before the three lookups run in order: daily
                // minutes, usage types and the value fetched by GetResNo.
                UpdateTimesheetDailyMinutes(0, 0, new object());
                await GetDailyMinutes();
                await GetUsageType();
                await GetResNo();       
                TimeRegistration.Visibility = Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Hides the relations panel and clears it to an empty array before the relations are
        /// loaded again.
        /// </summary>
        private async void ReloadUsers()
        {
            MyRelations.Visibility = Visibility.Hidden;
            UpdateRelationUI(new RelationItemSmall[] { }, new object());
            // For a job contact the relations are looked up with CompanyNo as the second argument;
            // any other contact type uses ContactNo twice. For example, a job contact J1 in
            // company C1 gives GetRelationContent(J1, C1, type).
            if (ContactType != PriteniaSetupRepository.PriteniaSetup.JobContactType)
                await GetRelationContent(ContactNo, ContactNo, ContactType);
            else
                await GetRelationContent(ContactNo, CompanyNo, ContactType);

            MyRelations.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Empties the inputs on the tabs. cbFolder and lbRecipients are cleared through Items,
        /// which WPF allows only while ItemsSource is unset. The other lists get fresh empty lists
        /// as ItemsSource, and the two text boxes get empty strings.
        /// </summary>
        private void ResetTabs()
        {
            NewInteraction.txtInteractionSubject.Text = string.Empty;
            NewInteraction.cbDocSigner.ItemsSource = new List<Employee>();
            NewInteraction.cbFolder.Items.Clear();
            NewInteraction.cbInteractionType.ItemsSource = new List<DocumentTemplate>();
            NewInteraction.lbRecipients.Items.Clear();
            CustLedgerEntries.dgCustLedgerEntries.ItemsSource = new List<CustomerLedgerEntries>();
            MyTasks.cbSalesPerson.ItemsSource = new List<SalesPersons>();
            MyTasks.dgSalesPerson.ItemsSource = new List<SalesPersons>();
            TimeRegistration.cbWorkTypeCategory.ItemsSource = new List<WorkTypes>();
            TimeRegistration.cbDimensionValue.ItemsSource = new List<DimensionValues>();
            TimeRegistration.cbResNo.ItemsSource = new List<Employee>();
            TimeRegistration.cbUsageTypeCategory.ItemsSource = new List<UsageCategories>();
            TimeRegistration.txtDescription.Text = string.Empty;
            MyRelations.dgRelations.ItemsSource = new List<MainParts.Relations>();
        }

        /// <summary>
        /// Controls built by InitializeComponent. They are null until it has run.
        /// </summary>
        internal System.Windows.Controls.StackPanel DebugHeader;
        internal System.Windows.Controls.StackPanel JournalizationErrorMessage;
        internal System.Windows.Controls.StackPanel QueueIsLoading;
        internal System.Windows.Controls.StackPanel CompanyHeader;
        internal System.Windows.Controls.TextBlock CompanyNameTextField;
        internal System.Windows.Controls.Image btnTimer;
        internal MainParts.JournalizationHistory JournalizationHistory;
        internal System.Windows.Controls.TextBlock SearchBoxText;
        internal System.Windows.Controls.TextBox txtSearch;
        internal System.Windows.Controls.Button btnSearch;
        internal System.Windows.Controls.Viewbox SearchBtnSpinner;
        internal System.Windows.Controls.Expander SearchExpander;
        internal System.Windows.Controls.DataGrid SearchResult;
        internal System.Windows.Controls.DataGridTextColumn MatterNo;
        internal System.Windows.Controls.DataGridTextColumn MatterDesc;
        internal System.Windows.Controls.DataGridTextColumn ClientDesc;
        internal System.Windows.Controls.StackPanel SearchResultLoadSpinner;
        internal System.Windows.Controls.StackPanel MatterPanel;
        internal System.Windows.Controls.Expander MatterExpander;
        internal System.Windows.Controls.TabControl MatterTabs;
        internal System.Windows.Controls.TabItem MyMattersTab;
        internal System.Windows.Controls.Image imgFavorites;
        internal System.Windows.Controls.DataGrid MyMatters;
        internal System.Windows.Controls.ContextMenu cmMyMatters;
        internal System.Windows.Controls.MenuItem cmiMyMattersTimeReg;
        internal System.Windows.Controls.MenuItem cmiMyMattersDocuments;
        internal System.Windows.Controls.DataGridTextColumn MyMatterNo;
        internal System.Windows.Controls.DataGridTextColumn MyMatterDesc;
        internal System.Windows.Controls.DataGridTextColumn MyMatterClientDesc;
        internal System.Windows.Controls.StackPanel MyMattersLoadSpinner;
        internal System.Windows.Controls.TabItem LatestMattersTab;
        internal System.Windows.Controls.Image imgLastMatter;
        internal System.Windows.Controls.DataGrid LatestMatters;
        internal System.Windows.Controls.ContextMenu cmLatestMatters;
        internal System.Windows.Controls.MenuItem cmiLatestMattersTimeReg;
        internal System.Windows.Controls.MenuItem cmiLatestMattersDocuments;
        internal System.Windows.Controls.DataGridTextColumn LatestMatterNo;
        internal System.Windows.Controls.DataGridTextColumn LatestMatterDesc;
        internal System.Windows.Controls.DataGridTextColumn LatestMatterClientDesc;
        internal System.Windows.Controls.StackPanel LastMattersLoadSpinner;
        internal System.Windows.Controls.StackPanel TasksPanel;
        internal System.Windows.Controls.Expander TasksExpander;
        internal System.Windows.Controls.StackPanel CreateMail;
        internal System.Windows.Controls.Expander CreateMailExpander;
        internal MainParts.CreateMailPanel CreateMailPanel;
        internal System.Windows.Controls.StackPanel Journalize;
        internal MainParts.JournalizeButton JournalizeButton;
        internal System.Windows.Controls.StackPanel JournalizeStackPanel;
        internal System.Windows.Controls.Expander JournalizeMailItemsExpander;
        internal MainParts.JournalizePanel JournalizePanel;
        internal System.Windows.Controls.Button btnTestConnection;
        internal System.Windows.Controls.StackPanel KontaktInfo;
        internal System.Windows.Controls.Expander ContactInfoExpander;
        internal System.Windows.Controls.TextBox ContactInfoExpanderHeader;
        internal System.Windows.Controls.TabControl Tabs;
        internal System.Windows.Controls.TabItem ContactInfoTab;
        internal System.Windows.Controls.Image imgUser;
        internal MainParts.ContactInfoPanel ContactInfoPanel;
        internal System.Windows.Controls.TabItem Users;
        internal System.Windows.Controls.Image imgUsers;
        internal MainParts.Relations MyRelations;
        internal System.Windows.Controls.TabItem Document;
        internal System.Windows.Controls.Image imgDoc;
        internal MainParts.Documents Documents;
        internal MainParts.CopyDoc CopyDoc;
        internal MainParts.MoveDoc MoveDoc;
        internal MainParts.RenameDoc RenameDoc;
        internal MainParts.RenameFolder RenameFolder;
        internal System.Windows.Controls.TabItem AddDocument;
        internal System.Windows.Controls.Image imgAddDoc;
        internal System.Windows.Controls.CheckBox cbAllTemplates;
        internal MainParts.NewInteraction NewInteraction;
        internal System.Windows.Controls.TabItem AddAppointment;
        internal System.Windows.Controls.Image imgAddAppointment;
        internal MainParts.TimeRegistration TimeRegistration;
        internal System.Windows.Controls.TabItem Calendar;
        internal System.Windows.Controls.Image imgCalendar;
        internal MainParts.Tasks MyTasks;
        internal System.Windows.Controls.TabItem Stats;
        internal System.Windows.Controls.Image imgStats;
        internal MainParts.CustLedgerEntries CustLedgerEntries;

        /// <summary>
        /// Builds the whole tree in code. The main StackPanel stacks its sections from top to
        /// bottom in the order they are added: status panels, company row, history, search row,
        /// search results, matter tabs, task tools and contact tabs. Controls added to the same
        /// Grid cell overlap, and later ones draw on top. The search hint gets ZIndex 1 to stay
        /// above txtSearch, and the five document panels share one cell. Content is set only after
        /// the tree is complete.
        /// </summary>
        public void InitializeComponent()
        {
            System.Windows.Controls.DockPanel rootPanel = new System.Windows.Controls.DockPanel();
            rootPanel.PreviewKeyUp += GlobalKeyUpEvent;
            System.Windows.Controls.StackPanel mainStack = new System.Windows.Controls.StackPanel();
            rootPanel.Children.Add(mainStack);

            DebugHeader = new System.Windows.Controls.StackPanel();
            JournalizationErrorMessage = new System.Windows.Controls.StackPanel();
            QueueIsLoading = new System.Windows.Controls.StackPanel();
            mainStack.Children.Add(DebugHeader);
            mainStack.Children.Add(JournalizationErrorMessage);
            mainStack.Children.Add(QueueIsLoading);

            CompanyHeader = new System.Windows.Controls.StackPanel();
            System.Windows.Controls.Grid companyGrid = new System.Windows.Controls.Grid();
            companyGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            companyGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            companyGrid.SizeChanged += gridChanged;
            CompanyNameTextField = new System.Windows.Controls.TextBlock();
            btnTimer = new System.Windows.Controls.Image();
            System.Windows.Controls.Grid.SetColumn(btnTimer, 1);
            companyGrid.Children.Add(CompanyNameTextField);
            companyGrid.Children.Add(btnTimer);
            CompanyHeader.Children.Add(companyGrid);
            mainStack.Children.Add(CompanyHeader);

            JournalizationHistory = new MainParts.JournalizationHistory();
            mainStack.Children.Add(JournalizationHistory);

            System.Windows.Controls.Grid searchGrid = new System.Windows.Controls.Grid();
            searchGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            searchGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            SearchBoxText = new System.Windows.Controls.TextBlock();
            SearchBoxText.Text = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_Default_SearchBox_Text;
            // The hint lies over the empty search box, as in the report window, and lets clicks through to it.
            System.Windows.Controls.Panel.SetZIndex(SearchBoxText, 1);
            SearchBoxText.IsHitTestVisible = false;
            txtSearch = new System.Windows.Controls.TextBox();
            txtSearch.KeyDown += KeyDownHandler;
            txtSearch.TextChanged += txtSearch_TextChanged;
            btnSearch = new System.Windows.Controls.Button();
            btnSearch.Click += btnSearch_Click;
            SearchBtnSpinner = new System.Windows.Controls.Viewbox();
            btnSearch.Content = SearchBtnSpinner;
            System.Windows.Controls.Grid.SetColumn(btnSearch, 1);
            searchGrid.Children.Add(SearchBoxText);
            searchGrid.Children.Add(txtSearch);
            searchGrid.Children.Add(btnSearch);
            mainStack.Children.Add(searchGrid);

            SearchExpander = new System.Windows.Controls.Expander();
            SearchExpander.Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_SearchExpander;
            System.Windows.Controls.StackPanel searchResultPanel = new System.Windows.Controls.StackPanel();
            SearchResult = new System.Windows.Controls.DataGrid();
            SearchResult.AutoGenerateColumns = false;
            SearchResult.PreviewKeyDown += SearchResult_KeyDown;
            SearchResult.PreviewMouseDoubleClick += SearchResult_PreviewMouseDown;
            MatterNo = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterNo, Binding = new System.Windows.Data.Binding("MatterId") };
            MatterDesc = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterDesc, Binding = new System.Windows.Data.Binding("MatterName") };
            ClientDesc = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterClientDesc, Binding = new System.Windows.Data.Binding("ClientName") };
            SearchResult.Columns.Add(MatterNo);
            SearchResult.Columns.Add(MatterDesc);
            SearchResult.Columns.Add(ClientDesc);
            SearchResultLoadSpinner = new System.Windows.Controls.StackPanel();
            searchResultPanel.Children.Add(SearchResult);
            searchResultPanel.Children.Add(SearchResultLoadSpinner);
            SearchExpander.Content = searchResultPanel;
            mainStack.Children.Add(SearchExpander);

            MatterPanel = new System.Windows.Controls.StackPanel();
            MatterExpander = new System.Windows.Controls.Expander();
            MatterExpander.Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_MatterExpander;
            MatterTabs = new System.Windows.Controls.TabControl();

            MyMattersTab = new System.Windows.Controls.TabItem();
            imgFavorites = new System.Windows.Controls.Image();
            MyMattersTab.Header = CreateTabHeader(imgFavorites, "Favorite.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatters);
            System.Windows.Controls.Grid myMattersGrid = new System.Windows.Controls.Grid();
            MyMatters = new System.Windows.Controls.DataGrid();
            MyMatters.AutoGenerateColumns = false;
            MyMatters.PreviewKeyDown += MyMatters_KeyDown;
            MyMatters.PreviewMouseDoubleClick += MyMatters_PreviewMouseDown;
            cmMyMatters = new System.Windows.Controls.ContextMenu();
            cmiMyMattersTimeReg = new System.Windows.Controls.MenuItem { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RegistrerTime };
            cmiMyMattersDocuments = new System.Windows.Controls.MenuItem { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.gen_string_documents };
            cmMyMatters.Items.Add(cmiMyMattersTimeReg);
            cmMyMatters.Items.Add(cmiMyMattersDocuments);
            MyMatters.ContextMenu = cmMyMatters;
            MyMatterNo = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterNo, Binding = new System.Windows.Data.Binding("MatterNo") };
            MyMatterDesc = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterDesc, Binding = new System.Windows.Data.Binding("Description") };
            MyMatterClientDesc = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterClientDesc, Binding = new System.Windows.Data.Binding("ClientName") };
            MyMatters.Columns.Add(MyMatterNo);
            MyMatters.Columns.Add(MyMatterDesc);
            MyMatters.Columns.Add(MyMatterClientDesc);
            MyMattersLoadSpinner = new System.Windows.Controls.StackPanel();
            myMattersGrid.Children.Add(MyMatters);
            myMattersGrid.Children.Add(MyMattersLoadSpinner);
            MyMattersTab.Content = myMattersGrid;
            MatterTabs.Items.Add(MyMattersTab);

            LatestMattersTab = new System.Windows.Controls.TabItem();
            imgLastMatter = new System.Windows.Controls.Image();
            LatestMattersTab.Header = CreateTabHeader(imgLastMatter, "TimerSmall.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.LatestMatters);
            System.Windows.Controls.Grid latestMattersGrid = new System.Windows.Controls.Grid();
            LatestMatters = new System.Windows.Controls.DataGrid();
            LatestMatters.AutoGenerateColumns = false;
            LatestMatters.PreviewKeyDown += LatestMatters_KeyDown;
            LatestMatters.PreviewMouseDoubleClick += LatestMatters_PreviewMouseDown;
            cmLatestMatters = new System.Windows.Controls.ContextMenu();
            cmiLatestMattersTimeReg = new System.Windows.Controls.MenuItem { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.RegistrerTime };
            cmiLatestMattersDocuments = new System.Windows.Controls.MenuItem { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.gen_string_documents };
            cmLatestMatters.Items.Add(cmiLatestMattersTimeReg);
            cmLatestMatters.Items.Add(cmiLatestMattersDocuments);
            LatestMatters.ContextMenu = cmLatestMatters;
            LatestMatterNo = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterNo, Binding = new System.Windows.Data.Binding("MatterNo") };
            LatestMatterDesc = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterDesc, Binding = new System.Windows.Data.Binding("Description") };
            LatestMatterClientDesc = new System.Windows.Controls.DataGridTextColumn { Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.MyMatterClientDesc, Binding = new System.Windows.Data.Binding("ClientName") };
            LatestMatters.Columns.Add(LatestMatterNo);
            LatestMatters.Columns.Add(LatestMatterDesc);
            LatestMatters.Columns.Add(LatestMatterClientDesc);
            LastMattersLoadSpinner = new System.Windows.Controls.StackPanel();
            latestMattersGrid.Children.Add(LatestMatters);
            latestMattersGrid.Children.Add(LastMattersLoadSpinner);
            LatestMattersTab.Content = latestMattersGrid;
            MatterTabs.Items.Add(LatestMattersTab);

            MatterExpander.Content = MatterTabs;
            MatterPanel.Children.Add(MatterExpander);
            mainStack.Children.Add(MatterPanel);

            TasksPanel = new System.Windows.Controls.StackPanel();
            TasksExpander = new System.Windows.Controls.Expander();
            TasksExpander.Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_TasksExpander;
            System.Windows.Controls.StackPanel tasksContent = new System.Windows.Controls.StackPanel();

            CreateMail = new System.Windows.Controls.StackPanel();
            CreateMailExpander = new System.Windows.Controls.Expander();
            CreateMailExpander.Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.CreateMailExpander;
            CreateMailPanel = new MainParts.CreateMailPanel();
            CreateMailExpander.Content = CreateMailPanel;
            CreateMail.Children.Add(CreateMailExpander);
            tasksContent.Children.Add(CreateMail);

            Journalize = new System.Windows.Controls.StackPanel();
            JournalizeButton = new MainParts.JournalizeButton();
            Journalize.Children.Add(JournalizeButton);
            tasksContent.Children.Add(Journalize);

            JournalizeStackPanel = new System.Windows.Controls.StackPanel();
            JournalizeMailItemsExpander = new System.Windows.Controls.Expander();
            JournalizeMailItemsExpander.Header = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.JournalizeExpander;
            JournalizePanel = new MainParts.JournalizePanel();
            JournalizeMailItemsExpander.Content = JournalizePanel;
            JournalizeStackPanel.Children.Add(JournalizeMailItemsExpander);
            tasksContent.Children.Add(JournalizeStackPanel);

            btnTestConnection = new System.Windows.Controls.Button();
            btnTestConnection.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_ErrorMessage42;
            btnTestConnection.Click += btnTestConnection_Click;
            tasksContent.Children.Add(btnTestConnection);

            TasksExpander.Content = tasksContent;
            TasksPanel.Children.Add(TasksExpander);
            mainStack.Children.Add(TasksPanel);

            KontaktInfo = new System.Windows.Controls.StackPanel();
            ContactInfoExpander = new System.Windows.Controls.Expander();
            ContactInfoExpanderHeader = new System.Windows.Controls.TextBox();
            ContactInfoExpander.Header = ContactInfoExpanderHeader;
            Tabs = new System.Windows.Controls.TabControl();
            Tabs.SelectionChanged += Tabs_SelectionChanged;

            ContactInfoTab = new System.Windows.Controls.TabItem();
            imgUser = new System.Windows.Controls.Image();
            ContactInfoTab.Header = CreateTabHeader(imgUser, "Info.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_tittContactInfo);
            ContactInfoPanel = new MainParts.ContactInfoPanel();
            ContactInfoTab.Content = ContactInfoPanel;
            Tabs.Items.Add(ContactInfoTab);

            Users = new System.Windows.Controls.TabItem();
            imgUsers = new System.Windows.Controls.Image();
            System.Windows.Controls.StackPanel usersHeader = CreateTabHeader(imgUsers, "UsersSmall.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_tittRelation);
            usersHeader.MouseLeftButtonDown += Users_MouseLeftButtonDown;
            Users.Header = usersHeader;
            MyRelations = new MainParts.Relations();
            Users.Content = MyRelations;
            Tabs.Items.Add(Users);

            Document = new System.Windows.Controls.TabItem();
            imgDoc = new System.Windows.Controls.Image();
            System.Windows.Controls.StackPanel documentHeader = CreateTabHeader(imgDoc, "Blank Folder.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.gen_string_documents);
            documentHeader.MouseLeftButtonDown += Document_MouseLeftButtonDown;
            Document.Header = documentHeader;
            System.Windows.Controls.Grid documentGrid = new System.Windows.Controls.Grid();
            Documents = new MainParts.Documents();
            CopyDoc = new MainParts.CopyDoc();
            MoveDoc = new MainParts.MoveDoc();
            RenameDoc = new MainParts.RenameDoc();
            RenameFolder = new MainParts.RenameFolder();
            documentGrid.Children.Add(Documents);
            documentGrid.Children.Add(CopyDoc);
            documentGrid.Children.Add(MoveDoc);
            documentGrid.Children.Add(RenameDoc);
            documentGrid.Children.Add(RenameFolder);
            Document.Content = documentGrid;
            Tabs.Items.Add(Document);

            AddDocument = new System.Windows.Controls.TabItem();
            imgAddDoc = new System.Windows.Controls.Image();
            System.Windows.Controls.StackPanel addDocumentHeader = CreateTabHeader(imgAddDoc, "Word.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.formRegionMain_btnOpenAddDocumentToolTip);
            addDocumentHeader.MouseLeftButtonDown += NewInteraction_MouseLeftButtonDown;
            AddDocument.Header = addDocumentHeader;
            System.Windows.Controls.StackPanel addDocumentPanel = new System.Windows.Controls.StackPanel();
            cbAllTemplates = new System.Windows.Controls.CheckBox();
            cbAllTemplates.Content = Cyvanor.Pritenia.Outlook.AddIn.Language.Language.ShowAllTemplates;
            cbAllTemplates.Checked += cbAllTemplates_CheckedChanged;
            cbAllTemplates.Unchecked += cbAllTemplates_CheckedChanged;
            NewInteraction = new MainParts.NewInteraction();
            addDocumentPanel.Children.Add(cbAllTemplates);
            addDocumentPanel.Children.Add(NewInteraction);
            AddDocument.Content = addDocumentPanel;
            Tabs.Items.Add(AddDocument);

            AddAppointment = new System.Windows.Controls.TabItem();
            imgAddAppointment = new System.Windows.Controls.Image();
            System.Windows.Controls.StackPanel addAppointmentHeader = CreateTabHeader(imgAddAppointment, "TimeRegSmall.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_txtBlockTimeRegistrationToolTip);
            addAppointmentHeader.MouseLeftButtonDown += TimeRegistration_MouseLeftButtonDown;
            AddAppointment.Header = addAppointmentHeader;
            TimeRegistration = new MainParts.TimeRegistration();
            AddAppointment.Content = TimeRegistration;
            Tabs.Items.Add(AddAppointment);

            Calendar = new System.Windows.Controls.TabItem();
            imgCalendar = new System.Windows.Controls.Image();
            System.Windows.Controls.StackPanel calendarHeader = CreateTabHeader(imgCalendar, "Notepad.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.main_txtBlockCalendarToolTip);
            calendarHeader.MouseLeftButtonDown += MyTasks_MouseLeftButtonDown;
            Calendar.Header = calendarHeader;
            MyTasks = new MainParts.Tasks();
            Calendar.Content = MyTasks;
            Tabs.Items.Add(Calendar);

            Stats = new System.Windows.Controls.TabItem();
            imgStats = new System.Windows.Controls.Image();
            System.Windows.Controls.StackPanel statsHeader = CreateTabHeader(imgStats, "Invoice.png", Cyvanor.Pritenia.Outlook.AddIn.Language.Language.txtBlockImgStatsToolTip);
            statsHeader.MouseLeftButtonDown += Stats_MouseLeftButtonDown;
            Stats.Header = statsHeader;
            CustLedgerEntries = new MainParts.CustLedgerEntries();
            Stats.Content = CustLedgerEntries;
            Tabs.Items.Add(Stats);

            ContactInfoExpander.Content = Tabs;
            KontaktInfo.Children.Add(ContactInfoExpander);
            mainStack.Children.Add(KontaktInfo);

            Content = rootPanel;
        }

        /// <summary>
        /// Wraps a tab icon (an image of src/Resources) in a horizontal panel with the tab's tooltip
        /// so that header clicks can be handled on the panel.
        /// </summary>
        private static System.Windows.Controls.StackPanel CreateTabHeader(System.Windows.Controls.Image image, string resourceName, string toolTip)
        {
            System.Windows.Controls.StackPanel header = new System.Windows.Controls.StackPanel();
            header.Orientation = System.Windows.Controls.Orientation.Horizontal;
            header.ToolTip = toolTip;
            // The image passed in gets its bitmap here and is placed in the header. That way the
            // caller's field, such as imgFavorites, refers to the icon that is actually shown.
            image.Source = new PictureHelper().LoadBitmapFromResource(resourceName);
            header.Children.Add(image);
            return header;
        }

        /// <summary>
        /// The copy, move and rename delegates have the same signature but are separate types. A
        /// method group therefore has to be converted to each of them on its own, and one cannot be
        /// assigned to another.
        /// </summary>
        private delegate void SetContactInfoExpanderDelegate(string MatterId, object dummy);
        private delegate void SetCopyDocVisibilityDelegate(List<Helpers.AbaTreeViewItem> SelectedItems);
        private delegate void SetMoveDocVisibilityDelegate(List<Helpers.AbaTreeViewItem> SelectedItems);
        private delegate void SetRenameDocVisibilityDelegate(List<Helpers.AbaTreeViewItem> SelectedItems);
        private delegate void ShowTimeRegDelegate(string hour, string min, object dummy);
        private delegate void SimpleDelegate();
    }
}
