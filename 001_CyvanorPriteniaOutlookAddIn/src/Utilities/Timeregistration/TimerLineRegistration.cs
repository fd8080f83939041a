using System;
using System.Globalization;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.Models;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;
using NAVService = Cyvanor.Pritenia.Outlook.Service.NAVService;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Timeregistration
{
    /// <summary>
    /// The Timer window's lines and their time registration: a timer line shown as a row
    /// (TimeRegLines: the employee in No, the work type, and the quantity in hours), the row's
    /// changes saved to the line (PATCH timerLines), and a stopped, saved line with an employee
    /// and time transferred to a job journal line on its matter (the bound action TransferTimer).
    /// It names no WPF type.
    /// </summary>
    public class TimerLineRegistration
    {
        private const string DateFormat = "yyyy-MM-dd";

        private readonly NAVService _navService;

        public TimerLineRegistration(NAVService navService)
        {
            _navService = navService;
        }

        /// <summary>
        /// Minutes on the line: those of its stopped periods plus, while it runs, the time since
        /// it started.
        /// </summary>
        public static int MinutesOf(TimerLine line)
        {
            int minutes = line.Minutes;
            if (line.Active && line.StartTime.HasValue)
            {
                TimeSpan running = DateTime.UtcNow - line.StartTime.Value.ToUniversalTime();
                minutes += Math.Max(0, (int)running.TotalMinutes);
            }
            return minutes;
        }

        /// <summary>
        /// The line as a row. A line with no employee yet shows defaultEmployeeNo (the user's),
        /// which counts as a change until it is saved.
        /// </summary>
        public static TimeRegLines ToRow(TimerLine line, string matterName, string defaultEmployeeNo)
        {
            DateTime postingDate;
            DateTime.TryParseExact(line.Date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out postingDate);

            int minutes = MinutesOf(line);
            return new TimeRegLines
            {
                Entry_No = line.EntryNo,
                Key = line.EntryNo.ToString(),
                Job_No = line.JobNo,
                MatterName = matterName,
                No = string.IsNullOrEmpty(line.EmployeeNo) ? defaultEmployeeNo : line.EmployeeNo,
                Work_Type_Code = line.WorkTypeCode ?? string.Empty,
                Description = line.Description,
                Posting_Date = postingDate,
                QtyMin = minutes,
                Quantity = Math.Round(minutes / 60m, 2),
                Active = line.Active,
                Transferred = line.Transferred
            };
        }

        /// <summary>
        /// True when the row shows another employee, work type or description than the line holds,
        /// or, on a stopped line, another quantity.
        /// </summary>
        public static bool IsChanged(TimeRegLines row, TimerLine line)
        {
            return (row.No ?? string.Empty) != (line.EmployeeNo ?? string.Empty)
                || (row.Work_Type_Code ?? string.Empty) != (line.WorkTypeCode ?? string.Empty)
                || (row.Description ?? string.Empty) != (line.Description ?? string.Empty)
                || (!line.Active && row.Quantity != Math.Round(line.Minutes / 60m, 2));
        }

        /// <summary>
        /// Writes the row's employee, work type and description to its timer line, and its
        /// quantity as the line's minutes unless the line runs (its time is still growing).
        /// </summary>
        public OperationResult Save(TimeRegLines row)
        {
            var changes = new TimerLineUpdate
            {
                EmployeeNo = row.No ?? string.Empty,
                WorkTypeCode = row.Work_Type_Code ?? string.Empty,
                Description = row.Description ?? string.Empty,
                Minutes = row.Active ? (int?)null : (int)Math.Round(row.Quantity * 60)
            };
            return _navService.UpdateTimerLine(row.Entry_No.ToString(), changes);
        }

        /// <summary>
        /// Registers the line's time on its matter. The line as Business Central holds it must have
        /// an employee and time, and the row no unsaved changes; otherwise it is refused with
        /// Timer_SelectEmployeeError. A running or transferred line is refused by Business Central.
        /// </summary>
        public OperationResult Transfer(TimeRegLines row)
        {
            TimerLine line = _navService.GetTimerLine(row.Entry_No.ToString());
            if (line == null || string.IsNullOrEmpty(line.EmployeeNo) || MinutesOf(line) <= 0 || IsChanged(row, line))
            {
                var refused = new OperationResult { Succes = false };
                refused.AddMessage(Lang.Timer_SelectEmployeeError);
                return refused;
            }
            return _navService.TimerLinesBoundActions("TransferTimer", row.Entry_No.ToString());
        }
    }
}
