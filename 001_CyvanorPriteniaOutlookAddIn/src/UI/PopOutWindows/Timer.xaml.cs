using Cyvanor.Pritenia.Outlook.AddIn.Model;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.Models;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.TimeReg;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Timeregistration;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows
{
    /// <summary>
    /// Interaction logic for Timer.xaml: the user's Business Central timer lines. The window shows
    /// the week of the selected day (TimeRegMain: the date and the timer time of each day) and the
    /// selected day's timer lines (TimeRegLines). A new timer line is created for today on a matter
    /// found as the user's time registration search type says (search, My matters or Latest
    /// matters), with a description from the DescriptionEdit dialog, and started at once; the
    /// selected line is started or stopped with the timer lines' bound actions. A line's employee,
    /// work type, description and quantity are edited in the grid and saved (Save, Save All); a
    /// line is removed, and the selected stopped lines' time is transferred to job journal lines
    /// on their matters (TimerLineRegistration).
    /// </summary>
    public partial class Timer : Window
    {
        private const string DateFormat = "yyyy-MM-dd";

        private readonly NAVService _navService = NAVServiceRepository.NAVService;
        private readonly TimerLineRegistration _registration = new TimerLineRegistration(NAVServiceRepository.NAVService);

        /// <summary>
        /// The timer lines fetched so far, per day. A week is fetched when it is first shown,
        /// today again after each start, stop or new timer.
        /// </summary>
        private readonly Dictionary<DateTime, List<TimerLine>> _days = new Dictionary<DateTime, List<TimerLine>>();

        /// <summary>
        /// Matter descriptions from My matters and Latest matters, to name the lines' matters.
        /// </summary>
        private readonly Dictionary<string, string> _matterNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly TimeRegMain _week = new TimeRegMain();
        private readonly ObservableCollection<TimeRegLines> _lines = new ObservableCollection<TimeRegLines>();
        private readonly Button[] _dayButtons;
        private readonly DispatcherTimer _runningTimer;

        private DateTime _selectedDate = DateTime.Today;
        private bool _initializing = true;

        /// <summary>
        /// The employee a line with none shows: the user's, when the employee list has it, as on
        /// the time registration tab.
        /// </summary>
        private string _defaultEmployeeNo = string.Empty;

        public Timer()
        {
            InitializeComponent();

            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);

            _dayButtons = new[] { btnMonday, btnTuesday, btnWednesday, btnThursday, btnFriday, btnSaturday, btnSunday };
            DataContext = _week;
            dgTimerLines.ItemsSource = _lines;

            // The search type the user chose last time, kept in the user's Outlook setup.
            cbSearchType.ItemsSource = MainObjectHub.TimeRegistrationSearchType;
            int searchType = UserSetupRepository.UserSetup != null ? UserSetupRepository.UserSetup.TimeRegistrationSearchType : 0;
            cbSearchType.SelectedValue = MainObjectHub.TimeRegistrationSearchType.Any(t => t.No == searchType) ? searchType : 0;
            FillMatterList(SelectedSearchType);
            _initializing = false;

            // Once a minute the running lines are read again, so their minutes grow and a timer
            // stopped elsewhere (the task pane, another window) shows as stopped.
            _runningTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _runningTimer.Tick += RunningTimer_Tick;
            _runningTimer.Start();

            SelectDate(DateTime.Today, true);
        }

        private int SelectedSearchType
        {
            get { return cbSearchType.SelectedValue is int ? (int)cbSearchType.SelectedValue : 0; }
        }

        private static DateTime MondayOf(DateTime date)
        {
            int offset = ((int)date.DayOfWeek + 6) % 7;
            return date.Date.AddDays(-offset);
        }

        private static string FormatMinutes(int minutes)
        {
            return (minutes / 60) + ":" + (minutes % 60).ToString("00");
        }

        #region Days and weeks

        /// <summary>
        /// Shows the day; its week is fetched when it has not been, or when reload is set.
        /// </summary>
        private void SelectDate(DateTime date, bool reload)
        {
            _selectedDate = date.Date;
            txtSelectedDate.Text = _selectedDate.ToString("D", CultureInfo.CurrentCulture);

            DateTime monday = MondayOf(_selectedDate);
            List<DateTime> week = Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).ToList();

            ShowWeek();
            ShowDay();

            if (reload || week.Any(d => !_days.ContainsKey(d)))
            {
                LoadDays(week);
            }
        }

        /// <summary>
        /// Fetches the timer lines of the given days on a background thread; the week and the day
        /// are shown again when the worker completes, back on the UI thread. The first load also
        /// reads My matters and Latest matters to name the lines' matters, and the employees and
        /// work types the lines are registered with, listed as on the time registration tab.
        /// </summary>
        private void LoadDays(IList<DateTime> days)
        {
            var fetched = new Dictionary<DateTime, List<TimerLine>>();
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool readNames = _matterNames.Count == 0;
            bool readLists = colEmployee.ItemsSource == null;
            List<Employee> employees = null;
            List<WorkTypes> workTypes = null;

            Cursor = Cursors.Wait;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (doWorkSender, doWorkArgs) =>
            {
                foreach (DateTime day in days)
                {
                    fetched[day] = _navService.GetTimerLinesOfDay(day.ToString(DateFormat, CultureInfo.InvariantCulture));
                }

                if (readNames)
                {
                    foreach (MyMatter matter in _navService.GetMyMatters() ?? new List<MyMatter>())
                    {
                        names[matter.MatterNo] = matter.Description;
                    }
                    foreach (LastMatters matter in _navService.GetLastMatters() ?? new List<LastMatters>())
                    {
                        names[matter.MatterNo] = matter.Description;
                    }
                }

                if (readLists)
                {
                    employees = _navService.GetEmployees();
                    workTypes = new List<WorkTypes> { new WorkTypes { DmDescription = Lang.ChooseWithDots, VmPhaseCode = string.Empty } };
                    workTypes.AddRange(NAVServiceRepository.WorkTypes);
                }
            };
            worker.RunWorkerCompleted += (completedSender, completedArgs) =>
            {
                Cursor = null;

                if (completedArgs.Error != null)
                {
                    DataHelpers.TrackEvent("Error 735", completedArgs.Error.Message);
                    Utilities.Logging.Error(completedArgs.Error.Message + completedArgs.Error.StackTrace);
                    MessageBox.Show(completedArgs.Error.Message, "Message ID:735 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                foreach (var day in fetched)
                {
                    _days[day.Key] = day.Value ?? new List<TimerLine>();
                }
                foreach (var name in names)
                {
                    _matterNames[name.Key] = name.Value;
                }
                if (employees != null)
                {
                    Employee user = employees.FirstOrDefault(emp => string.Equals(emp.Initials, _navService.ShortUserId, StringComparison.OrdinalIgnoreCase));
                    _defaultEmployeeNo = user != null ? user.Initials : string.Empty;
                    colEmployee.ItemsSource = employees;
                    colWorkType.ItemsSource = workTypes;
                }

                ShowWeek();
                ShowDay();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Fills TimeRegMain for the selected day's week: week number, dates, and the minutes on
        /// each day's timer lines. The selected day's button is marked.
        /// </summary>
        private void ShowWeek()
        {
            DateTime monday = MondayOf(_selectedDate);
            string[] dates = new string[7];
            string[] used = new string[7];
            int weekly = 0;

            for (int i = 0; i < 7; i++)
            {
                DateTime day = monday.AddDays(i);
                dates[i] = day.ToString("ddd d. MMM", CultureInfo.CurrentCulture);

                List<TimerLine> lines;
                if (_days.TryGetValue(day, out lines))
                {
                    int minutes = lines.Sum(l => TimerLineRegistration.MinutesOf(l));
                    weekly += minutes;
                    used[i] = FormatMinutes(minutes);
                }
                else
                {
                    used[i] = string.Empty;
                }

                _dayButtons[i].FontWeight = day == _selectedDate ? FontWeights.Bold : FontWeights.Normal;
                _dayButtons[i].BorderThickness = new Thickness(day == _selectedDate ? 2 : 1);
            }

            _week.IntWeekNo = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(monday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday).ToString();
            _week.DateMonday = dates[0];
            _week.DateTuesday = dates[1];
            _week.DateWednesday = dates[2];
            _week.DateThursday = dates[3];
            _week.DateFriday = dates[4];
            _week.DateSaturday = dates[5];
            _week.DateSunday = dates[6];
            _week.UsedTimeMonday = used[0];
            _week.UsedTimeTuesday = used[1];
            _week.UsedTimeWednesday = used[2];
            _week.UsedTimeThursday = used[3];
            _week.UsedTimeFriday = used[4];
            _week.UsedTimeSaturday = used[5];
            _week.UsedTimeSunday = used[6];
            _week.UsedTimeWeekly = FormatMinutes(weekly);
        }

        /// <summary>
        /// Fills the grid with the selected day's timer lines, keeping the selected line. A line
        /// shown again keeps what was typed on it and not saved; its quantity only while the line
        /// stays stopped, since a running line's quantity is its growing time.
        /// </summary>
        private void ShowDay()
        {
            TimeRegLines selected = dgTimerLines.SelectedItem as TimeRegLines;
            int selectedEntryNo = selected != null ? selected.Entry_No : 0;
            Dictionary<int, TimeRegLines> shown = _lines.ToDictionary(l => l.Entry_No);

            _lines.Clear();

            List<TimerLine> lines;
            if (_days.TryGetValue(_selectedDate, out lines))
            {
                foreach (TimerLine line in lines)
                {
                    TimeRegLines row = ToRow(line);
                    TimeRegLines before;
                    if (!line.Transferred && shown.TryGetValue(line.EntryNo, out before))
                    {
                        row.No = before.No;
                        row.Work_Type_Code = before.Work_Type_Code;
                        row.Description = before.Description;
                        if (!before.Active && !line.Active)
                        {
                            row.Quantity = before.Quantity;
                        }
                    }
                    _lines.Add(row);
                }
            }

            dgTimerLines.SelectedItem = _lines.FirstOrDefault(l => l.Entry_No == selectedEntryNo);
            UpdateButtons();
        }

        private TimeRegLines ToRow(TimerLine line)
        {
            string matterName;
            _matterNames.TryGetValue(line.JobNo ?? string.Empty, out matterName);
            return TimerLineRegistration.ToRow(line, matterName, _defaultEmployeeNo);
        }

        private List<TimeRegLines> SelectedRows
        {
            get { return dgTimerLines.SelectedItems.OfType<TimeRegLines>().ToList(); }
        }

        /// <summary>
        /// A line is started on its own day only when that day is today, and not once transferred;
        /// a running line can always be stopped. Only stopped lines are transferred.
        /// </summary>
        private void UpdateButtons()
        {
            TimeRegLines row = dgTimerLines.SelectedItem as TimeRegLines;
            btnStart.IsEnabled = row != null && !row.Active && !row.Transferred && _selectedDate == DateTime.Today;
            btnStop.IsEnabled = row != null && row.Active;
            btnSave.IsEnabled = SelectedRows.Any(r => !r.Transferred);
            btnRemove.IsEnabled = row != null;
            btnTransfer.IsEnabled = SelectedRows.Any(r => !r.Active && !r.Transferred);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            SelectDate(_selectedDate.AddDays(-1), false);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            SelectDate(_selectedDate.AddDays(1), false);
        }

        /// <summary>
        /// Today, with its week fetched again.
        /// </summary>
        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            SelectDate(DateTime.Today, true);
        }

        private void DayButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            int index;
            if (button != null && int.TryParse(Convert.ToString(button.Tag), out index))
            {
                SelectDate(MondayOf(_selectedDate).AddDays(index), false);
            }
        }

        private void dgTimerLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// A transferred line is not edited, nor the quantity of a running line, whose time still
        /// grows.
        /// </summary>
        private void dgTimerLines_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            TimeRegLines row = e.Row.Item as TimeRegLines;
            e.Cancel = row == null || row.Transferred || (row.Active && e.Column == colQuantity);
        }

        #endregion Days and weeks

        #region Matters

        /// <summary>
        /// Search finds the matter in the matter pop-out; Favorite lists My matters and Latest the
        /// latest matters.
        /// </summary>
        private void FillMatterList(int searchType)
        {
            var matters = new List<KeyValuePair<string, string>>();

            if (searchType == 1)
            {
                foreach (MyMatter matter in _navService.GetMyMatters() ?? new List<MyMatter>())
                {
                    matters.Add(new KeyValuePair<string, string>(matter.MatterNo, matter.MatterNo + ": " + matter.Description));
                    _matterNames[matter.MatterNo] = matter.Description;
                }
            }
            else if (searchType == 2)
            {
                foreach (LastMatters matter in _navService.GetLastMatters() ?? new List<LastMatters>())
                {
                    matters.Add(new KeyValuePair<string, string>(matter.MatterNo, matter.MatterNo + ": " + matter.Description));
                    _matterNames[matter.MatterNo] = matter.Description;
                }
            }

            cbMatter.ItemsSource = matters;
            cbMatter.Visibility = searchType == 0 ? Visibility.Hidden : Visibility.Visible;
            if (matters.Count > 0)
            {
                cbMatter.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The list follows the new search type, which is stored in the user's Outlook setup.
        /// </summary>
        private void cbSearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initializing)
            {
                return;
            }

            int searchType = SelectedSearchType;
            FillMatterList(searchType);

            // A failure is reported by the service; the choice then holds for this window only.
            OperationResult result = UserSetupRepository.UserSetupHandler.SetTimeRegistrationSearchType(searchType);
            if (result.Succes && UserSetupRepository.UserSetup != null)
            {
                UserSetupRepository.UserSetup.TimeRegistrationSearchType = searchType;
            }
        }

        /// <summary>
        /// The matter for a new timer: with search, the one chosen in the matter pop-out's timer
        /// mode (empty when it was cancelled or not found); otherwise the one chosen in the list.
        /// </summary>
        private string ChooseMatter()
        {
            if (SelectedSearchType == 0)
            {
                OpenMatterPopOut popOut = new OpenMatterPopOut(false, true);
                popOut.Owner = this;
                popOut.Title = Lang.Timer_NewTimer;
                if (popOut.ShowDialog() == true)
                {
                    return popOut.SearchBoxText.Text.Trim();
                }
                return string.Empty;
            }

            string matterNo = cbMatter.SelectedValue as string;
            if (string.IsNullOrEmpty(matterNo))
            {
                MessageBox.Show(Lang.ChooseJob, "Message ID:736 " + Lang.msg_information_caption, MessageBoxButton.OK, MessageBoxImage.Information);
                return string.Empty;
            }
            return matterNo;
        }

        #endregion Matters

        #region Start and stop

        /// <summary>
        /// Creates today's timer line on the chosen matter with the description given in the
        /// description dialog, and starts it.
        /// </summary>
        private void btnNewTimer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string matterNo = ChooseMatter();
                if (string.IsNullOrEmpty(matterNo))
                {
                    return;
                }

                DescriptionEdit descriptionEdit = new DescriptionEdit();
                descriptionEdit.Owner = this;
                descriptionEdit.Title = Lang.Timer_Description + " - " + matterNo;
                if (descriptionEdit.ShowDialog() != true)
                {
                    return;
                }

                TimerLine timerLine = _navService.CreateTimerLineForMatter(matterNo, descriptionEdit.txtDescription.Text.Trim());
                if (timerLine == null)
                {
                    MessageBox.Show(Lang.ChooseClientOrMatter + "\n" + Lang.Sagsnr + ": " + matterNo, "Message ID:737 " + Lang.TimerNotStarted, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                StartLine(timerLine.EntryNo, timerLine.JobNo);
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 738", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
                MessageBox.Show(ex.Message, "Message ID:738 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            TimeRegLines row = dgTimerLines.SelectedItem as TimeRegLines;
            if (row != null)
            {
                StartLine(row.Entry_No, row.Job_No);
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            TimeRegLines row = dgTimerLines.SelectedItem as TimeRegLines;
            if (row == null)
            {
                return;
            }

            OperationResult result = _navService.TimerLinesBoundActions("StopTimer", row.Entry_No.ToString());
            if (result.Succes)
            {
                txtStatus.Text = Lang.TimerStopped;
            }
            else
            {
                MessageBox.Show(Lang.AnErrorOccured + "\n" + result.MessageList.FirstOrDefault(), "Message ID:739 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            SyncTaskPane(row.Job_No, row.Entry_No, false);
            LoadDays(new[] { _selectedDate });
        }

        /// <summary>
        /// Starts the timer line. Unless the user may run several timers, Business Central stops
        /// the user's other running line, so today is fetched again either way.
        /// </summary>
        private void StartLine(int entryNo, string jobNo)
        {
            OperationResult result = _navService.TimerLinesBoundActions("StartTimer", entryNo.ToString());
            if (result.Succes)
            {
                txtStatus.Text = Lang.TimerStarted;
                SyncTaskPane(jobNo, entryNo, true);
            }
            else
            {
                MessageBox.Show(Lang.AnErrorOccured + "\n" + result.MessageList.FirstOrDefault(), "Message ID:740 " + Lang.TimerNotStarted, MessageBoxButton.OK, MessageBoxImage.Stop);
                SyncTaskPane(jobNo, entryNo, false);
            }

            SelectDate(DateTime.Today, false);
            LoadDays(new[] { DateTime.Today });
        }

        /// <summary>
        /// Keeps the task pane's timer button true to the server, as the pane's own start does: a
        /// line started on the matter open in the pane becomes the pane's timer; after any other
        /// change the pane checks its own timer line again.
        /// </summary>
        private static void SyncTaskPane(string jobNo, int entryNo, bool started)
        {
            // The timer line itself is already started or stopped; a pane that cannot follow only
            // shows its icon out of date, so the failure is logged and not shown.
            try
            {
                var main = MainObjectHub.Main;
                if (started && !string.IsNullOrEmpty(jobNo) && string.Equals(main.ContactNo, jobNo, StringComparison.OrdinalIgnoreCase))
                {
                    MemoryCacheForAddin.Instance.Set("timerEntryNo", entryNo, DataHelpers.GetExpireTime(ExpireTime.FiveMinutes));
                    main.StartTimerIcon();
                }
                else
                {
                    main.UpdateTimerIcon();
                }
            }
            catch (Exception ex)
            {
                DataHelpers.TrackEvent("Error 741", ex.Message);
                Utilities.Logging.Error(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads each running line of today again: a line gone or stopped elsewhere has today
        /// fetched again; otherwise its minutes are brought up to date.
        /// </summary>
        private void RunningTimer_Tick(object sender, EventArgs e)
        {
            List<TimerLine> today;
            if (!_days.TryGetValue(DateTime.Today, out today) || !today.Any(l => l.Active))
            {
                return;
            }

            bool changedElsewhere = false;
            for (int i = 0; i < today.Count; i++)
            {
                if (!today[i].Active)
                {
                    continue;
                }

                TimerLine current = _navService.GetTimerLine(today[i].EntryNo.ToString());
                if (current == null || !current.Active)
                {
                    changedElsewhere = true;
                    break;
                }
                today[i] = current;
            }

            if (changedElsewhere)
            {
                LoadDays(new[] { DateTime.Today });
                return;
            }

            ShowWeek();
            if (_selectedDate == DateTime.Today)
            {
                foreach (TimeRegLines row in _lines)
                {
                    TimerLine line = today.FirstOrDefault(l => l.EntryNo == row.Entry_No);
                    if (line != null)
                    {
                        int minutes = TimerLineRegistration.MinutesOf(line);
                        row.QtyMin = minutes;
                        row.Quantity = Math.Round(minutes / 60m, 2);
                    }
                }
            }
        }

        #endregion Start and stop

        #region Save, remove and transfer

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            dgTimerLines.CommitEdit(DataGridEditingUnit.Row, true);
            SaveRows(SelectedRows.Where(r => !r.Transferred).ToList());
        }

        /// <summary>
        /// Saves every line of the day that shows changes.
        /// </summary>
        private void btnSaveAll_Click(object sender, RoutedEventArgs e)
        {
            dgTimerLines.CommitEdit(DataGridEditingUnit.Row, true);
            List<TimerLine> lines;
            if (_days.TryGetValue(_selectedDate, out lines))
            {
                SaveRows(_lines.Where(r => lines.Any(l => l.EntryNo == r.Entry_No && TimerLineRegistration.IsChanged(r, l))).ToList());
            }
        }

        /// <summary>
        /// Saves the rows to their timer lines. Each saved line is read again, so the week and the
        /// check for unsaved changes go by what Business Central holds; failures are shown together.
        /// </summary>
        private void SaveRows(IList<TimeRegLines> rows)
        {
            List<TimerLine> lines;
            _days.TryGetValue(_selectedDate, out lines);
            var failures = new List<string>();

            foreach (TimeRegLines row in rows)
            {
                OperationResult result = _registration.Save(row);
                if (!result.Succes)
                {
                    failures.Add(row.Job_No + ": " + result.MessageList.FirstOrDefault());
                    continue;
                }

                TimerLine current = _navService.GetTimerLine(row.Entry_No.ToString());
                int index = lines != null ? lines.FindIndex(l => l.EntryNo == row.Entry_No) : -1;
                if (current != null && index >= 0)
                {
                    lines[index] = current;
                    TimeRegLines saved = ToRow(current);
                    row.QtyMin = saved.QtyMin;
                    row.Quantity = saved.Quantity;
                }
            }

            ShowWeek();
            if (failures.Count > 0)
            {
                MessageBox.Show(Lang.AnErrorOccured + "\n" + string.Join("\n", failures), "Message ID:742 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Deletes the selected timer line; a running one leaves the task pane's timer stopped.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            TimeRegLines row = dgTimerLines.SelectedItem as TimeRegLines;
            if (row == null)
            {
                return;
            }

            OperationResult result = _navService.DeleteTimerLine(row.Entry_No.ToString());
            if (!result.Succes)
            {
                MessageBox.Show(Lang.AnErrorOccured + "\n" + result.MessageList.FirstOrDefault(), "Message ID:743 " + Lang.msg_error_caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            List<TimerLine> lines;
            if (_days.TryGetValue(_selectedDate, out lines))
            {
                lines.RemoveAll(l => l.EntryNo == row.Entry_No);
            }
            _lines.Remove(row);
            ShowWeek();
            if (row.Active)
            {
                SyncTaskPane(row.Job_No, row.Entry_No, false);
            }
        }

        /// <summary>
        /// Registers the time of each selected, stopped line on its matter; a transferred line then
        /// shows as such. A line with no employee, no time or unsaved changes is refused.
        /// </summary>
        private void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            dgTimerLines.CommitEdit(DataGridEditingUnit.Row, true);
            List<TimerLine> lines;
            _days.TryGetValue(_selectedDate, out lines);
            var failures = new List<string>();

            foreach (TimeRegLines row in SelectedRows.Where(r => !r.Active && !r.Transferred))
            {
                OperationResult result = _registration.Transfer(row);
                if (!result.Succes)
                {
                    failures.Add(row.Job_No + ": " + result.MessageList.FirstOrDefault());
                    continue;
                }

                row.Transferred = true;
                TimerLine line = lines != null ? lines.FirstOrDefault(l => l.EntryNo == row.Entry_No) : null;
                if (line != null)
                {
                    line.Transferred = true;
                }
            }

            UpdateButtons();
            if (failures.Count > 0)
            {
                MessageBox.Show(string.Join("\n", failures), "Message ID:744 " + Lang.Timer_Transfer, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        #endregion Save, remove and transfer

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _runningTimer.Stop();
        }
    }
}
