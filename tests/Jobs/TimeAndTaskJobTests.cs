using System;
using System.Linq;
using System.Threading.Tasks;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.Models;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Timeregistration;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;
using AddInUtilities = Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// Time and task jobs J14–J17. Their screens (pane tabs, Timer window) are WPF; each test
    /// starts with what the screen hands on and runs the calls its handler makes.
    /// </summary>
    [Collection("BusinessCentral")]
    public class TimeAndTaskJobTests
    {
        private const string Matter = "10000-0001";

        private readonly Store store;
        private readonly NAVService nav = new NAVService();
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A due date whose day and month cannot be swapped (the 20th of next month).
        /// </summary>
        private readonly DateTime due = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 20).AddMonths(1);

        public TimeAndTaskJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
        }

        /// <summary>
        /// J14: an Outlook task becomes a BC to-do with its EntryID, status, importance, due date and
        /// subject cut to 79 characters, and is categorised.
        /// </summary>
        [Fact]
        public void J14_OutlookTaskBecomesABcToDo()
        {
            var task = new TaskItem
            {
                Subject = "Gennemgå modpartens processkrift og forbered svarskrift med bilag " + id + " inden fristen udløber",
                Importance = OlImportance.olImportanceHigh,
                Status = OlTaskStatus.olTaskInProgress,
                DueDate = due
            };
            task.Save();

            bool created = OutlookToNavRepository.journalizationItemHandler.CreateTask(task, Matter);

            Assert.True(created);
            JObject todo = store.Table("todo").ToList().Single(t => t.Str("entryId") == task.EntryID);
            Assert.Equal(Matter, todo.Str("contactNo"));
            Assert.Equal(task.Subject.Substring(0, 79), todo.Str("description"));
            Assert.Equal(1, todo.Int("status"));
            Assert.Equal(2, todo.Int("importance"));
            Assert.Equal(due.ToString("yyyy-MM-ddT00:00:00"), todo.Str("date"));
            Assert.Equal(Lang.createdInPritenia, task.Categories);
        }

        /// <summary>
        /// J15: two time registrations add up in the day totals of GetDailyMinutesAsync; one of no time is
        /// refused.
        /// </summary>
        [Fact]
        public async Task J15_RegisteredTimeAddsUpInTheDailyMinutes()
        {
            Tuple<int, int> before = await nav.GetDailyMinutesAsync(nav.ShortUserId);

            OperationResult meeting = nav.CreateJobJournalLine("JD", DateTime.Today, Matter, "FAKT", "MOEDE", "Møde med klienten " + id, "1", "30", "AARHUS");
            OperationResult filing = nav.CreateJobJournalLine("JD", DateTime.Today, Matter, "INTERN", "ADM", "Sagsoprettelse " + id, "", "20");
            OperationResult nothing = nav.CreateJobJournalLine("JD", DateTime.Today, Matter, "FAKT", "RAADG", "Ingen tid " + id, "0", "0");
            Tuple<int, int> after = await nav.GetDailyMinutesAsync(nav.ShortUserId);

            Assert.True(meeting.Succes);
            Assert.True(filing.Succes);
            Assert.False(nothing.Succes);
            Assert.Equal(before.Item1 + 110, after.Item1);
            Assert.Equal(before.Item2 + 90, after.Item2);
        }

        /// <summary>
        /// J16: the timer follows the opened matter: started on a new line, stopped when another opens, its
        /// line reused on return; an empty number gets none. In the Timer window the stopped line gets
        /// the user as employee, a work type and a quarter of an hour, refused for transfer until saved,
        /// then transferred into the day's minutes, and the matter's timer then starts on a new line; a
        /// line with no employee is refused; a removed line is gone.
        /// </summary>
        [Fact]
        public async Task J16_TimerFollowsTheOpenedMatter()
        {
            int first = OpenMatter("20000-0001", 0);
            int second = OpenMatter("30000-0001", first);
            bool secondRan = nav.GetTimerLine(second.ToString()).Active;
            int again = OpenMatter("20000-0001", second);
            int none = OpenMatter("", again);

            Assert.True(secondRan);
            Assert.NotEqual(first, second);
            Assert.Equal(first, again);
            Assert.Equal(0, none);
            JObject[] lines = store.Table("timerLines").ToList().Where(l => l.Is("userId", "JD") && l.Is("date", DateTime.Today.ToString("yyyy-MM-dd"))).ToArray();
            Assert.DoesNotContain(lines, l => l.Bool("active"));
            Assert.Equal(new[] { "20000-0001", "30000-0001" }, lines.Where(l => l.Int("entryNo") == first || l.Int("entryNo") == second).Select(l => l.Str("jobNo")).OrderBy(n => n));

            var registration = new TimerLineRegistration(nav);
            Tuple<int, int> before = await nav.GetDailyMinutesAsync(nav.ShortUserId);
            TimeRegLines row = TimerLineRegistration.ToRow(nav.GetTimerLine(first.ToString()), "", "JD");
            row.Work_Type_Code = "RAADG";
            row.Quantity = 0.25m;
            OperationResult unsaved = registration.Transfer(row);
            OperationResult saved = registration.Save(row);
            OperationResult transferred = registration.Transfer(row);
            Tuple<int, int> after = await nav.GetDailyMinutesAsync(nav.ShortUserId);
            int reopened = OpenMatter("20000-0001", 0);
            OpenMatter("", reopened);
            OperationResult noEmployee = registration.Transfer(TimerLineRegistration.ToRow(nav.GetTimerLine(second.ToString()), "", ""));
            OperationResult removed = nav.DeleteTimerLine(second.ToString());

            Assert.Equal(Lang.Timer_SelectEmployeeError, unsaved.MessageList.Single());
            Assert.True(saved.Succes && transferred.Succes);
            Assert.Equal(before.Item1 + 15, after.Item1);
            Assert.Equal(before.Item2 + 15, after.Item2);
            Assert.True(nav.GetTimerLine(first.ToString()).Transferred);
            Assert.DoesNotContain(reopened, new[] { 0, first });
            Assert.Equal(Lang.Timer_SelectEmployeeError, noEmployee.MessageList.Single());
            Assert.True(removed.Succes);
            Assert.Null(store.Find("timerLines", "entryNo", second.ToString()));
        }

        /// <summary>
        /// J17: two to-dos are created and listed, one is edited, both are closed and leave the list,
        /// and closing one again is refused.
        /// </summary>
        [Fact]
        public async Task J17_CreateEditAndCloseToDos()
        {
            string matter = Matter;
            Assert.True(nav.CreateShortTask(ref matter, "JD", "Indhent tilbud " + id, AddInUtilities.FormatDate(due)));
            Assert.True(nav.CreateShortTask(ref matter, "MK", "Ring til skønsmanden " + id, AddInUtilities.FormatDate(due)));
            ToDo[] listed = await nav.GetTodosAsync(Matter);
            ToDo offer = listed.Single(t => t.Description == "Indhent tilbud " + id);
            ToDo call = listed.Single(t => t.Description == "Ring til skønsmanden " + id);

            OperationResult described = nav.UpdateToDoDescription(offer.No, "Indhent to tilbud " + id);
            OperationResult dated = nav.UpdateToDoStartDate(offer.No, due.AddDays(2).ToString("yyyy-MM-dd"));
            OperationResult assigned = nav.UpdateToDoSalesPerson(offer.No, "LB");
            bool closedOffer = nav.CloseTodo(offer.No);
            bool closedCall = nav.CloseTodo(call.No);
            bool closedAgain = nav.CloseTodo(offer.No);

            Assert.True(described.Succes && dated.Succes && assigned.Succes);
            Assert.True(closedOffer && closedCall);
            Assert.False(closedAgain);
            JObject row = store.Find("todo", "no", offer.No);
            Assert.Equal("Indhent to tilbud " + id, row.Str("description"));
            Assert.Equal(due.AddDays(2).ToString("yyyy-MM-ddT00:00:00"), row.Str("date"));
            Assert.Equal("LB", row.Str("salespersonCode"));
            Assert.True(row.Bool("closed") && store.Find("todo", "no", call.No).Bool("closed"));
            Assert.DoesNotContain(await nav.GetTodosAsync(Matter) ?? new ToDo[0], t => t.No == offer.No || t.No == call.No);
            Assert.Equal(due.ToString("yyyy-MM-ddT00:00:00"), store.Find("todo", "no", call.No).Str("date"));
        }

        /// <summary>
        /// Main.LoadPanes's timer part with the user's setup (start on opening, one timer):
        /// StopTimerForPrevMatter, then StartTimerForMatter, which reuses today's last line of the
        /// matter or creates one. Returns the running entry number, 0 when none started.
        /// </summary>
        private int OpenMatter(string matterNo, int runningEntryNo)
        {
            if (runningEntryNo != 0)
            {
                nav.TimerLinesBoundActions("StopTimer", runningEntryNo.ToString());
            }
            int entryNo = 0;
            var lines = nav.GetTimerLines(matterNo, DateTime.Today.ToString("yyyy-MM-dd"));
            if (lines.Count > 0)
            {
                entryNo = lines.Last().EntryNo;
            }
            if (entryNo == 0)
            {
                TimerLine created = nav.CreateTimerLineForMatter(matterNo);
                if (created != null)
                {
                    entryNo = created.EntryNo;
                }
            }
            return nav.TimerLinesBoundActions("StartTimer", entryNo.ToString()).Succes ? entryNo : 0;
        }
    }
}
