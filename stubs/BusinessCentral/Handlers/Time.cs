// Stands in for Business Central's time registration and timers; it is not the real service.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// Time entries (CreateTimeEntry, added up by GetMinutes) and timer lines (page timerLines
    /// with the bound actions StartTimer, StopTimer and TransferTimer).
    /// </summary>
    public static class Time
    {
        public static void Register(Router router)
        {
            router.Codeunit("GetPriteniaFunctionsWS", "CreateTimeEntry", CreateTimeEntry);
            router.Codeunit("GetPriteniaFunctionsWS", "GetMinutes", GetMinutes);
        }

        private static string Today
        {
            get { return DateTime.Today.ToString("yyyy-MM-dd"); }
        }

        /// <summary>
        /// Stores a time entry for an employee on a matter; its work type decides if it is
        /// chargeable.
        /// </summary>
        private static JToken CreateTimeEntry(BcRequest request)
        {
            AddTimeEntry(request.Store, request.Required("EmployeeNo"), request.Required("JobNo"), request.Required("PostingDate"), request.Str("WorkTypeCode"), request.Str("Description"),
                request.Int("QtyInHours") * 60 + request.Int("QtyInMinuttes"), request.Str("DimensionValue"));
            return null;
        }

        /// <summary>
        /// The time entry (job journal line) that CreateTimeEntry and a timer line's transfer make.
        /// </summary>
        private static void AddTimeEntry(Store store, string employeeNo, string jobNo, string postingDateText, string workTypeCode, string description, int minutes, string dimensionValue)
        {
            if (store.Find("employees", "no", employeeNo) == null)
            {
                throw BcException.NotFound("The employee '" + employeeNo + "' does not exist.");
            }
            JObject job = store.Matter(jobNo);
            DateTime postingDate;
            if (!DateTime.TryParseExact(postingDateText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out postingDate))
            {
                throw BcException.BadRequest("The posting date '" + postingDateText + "' is not a date (yyyy-MM-dd).");
            }
            JObject workType = null;
            if (workTypeCode != "")
            {
                workType = store.Find("workTypes", "vmPhaseCode", workTypeCode);
                if (workType == null)
                {
                    throw BcException.NotFound("The work type '" + workTypeCode + "' does not exist.");
                }
            }
            if (minutes <= 0)
            {
                throw BcException.BadRequest("The quantity must be greater than zero.");
            }
            store.Table("timeEntries").Add(new JObject
            {
                ["entryNo"] = store.NextNo("timeEntries", "entryNo"),
                ["employeeNo"] = employeeNo,
                ["postingDate"] = postingDate.ToString("yyyy-MM-dd"),
                ["jobNo"] = job.Str("no"),
                ["workTypeCode"] = workTypeCode,
                ["description"] = description,
                ["minutes"] = minutes,
                ["chargeable"] = workType == null || workType.Bool("chargeable"),
                ["dimensionValue"] = dimensionValue
            });
        }

        /// <summary>
        /// "total;chargeable" minutes registered today by the user's employee.
        /// </summary>
        private static JToken GetMinutes(BcRequest request)
        {
            JObject user = request.UserFromBody("UserID");
            var today = request.Store.Table("timeEntries").Where(e => e.Is("employeeNo", user.Str("employeeNo")) && e.Is("postingDate", Today)).ToList();
            return today.Sum(e => e.Int("minutes")) + ";" + today.Where(e => e.Bool("chargeable")).Sum(e => e.Int("minutes"));
        }

        /// <summary>
        /// Fills a timer line posted to the page: a new entry number, the user, today, stopped, with
        /// no employee or work type yet and not transferred.
        /// </summary>
        public static void NewTimerLine(BcRequest request, JObject row)
        {
            Store store = request.Store;
            row.Put("jobNo", store.Matter(row.Str("jobNo") == "" ? "(none)" : row.Str("jobNo")).Str("no"));
            row.Put("entryNo", store.NextNo("timerLines", "entryNo"));
            row.Put("userId", request.UserId);
            row.Put("date", Today);
            row.Put("active", false);
            row.Put("startTime", null);
            row.Put("minutes", 0);
            row.Put("employeeNo", "");
            row.Put("workTypeCode", "");
            row.Put("transferred", false);
            if (row.Get("description") == null)
            {
                row.Put("description", "");
            }
        }

        /// <summary>
        /// POST timerLines({entryNo})/Microsoft.NAV.StartTimer, .StopTimer or .TransferTimer.
        /// Starting stops the user's other running timers unless the user may run several;
        /// stopping adds the elapsed minutes; transferring makes the stopped line's time entry
        /// (its employee, matter, day, work type, description and minutes) and marks it
        /// transferred. A transferred line is neither started nor transferred again.
        /// </summary>
        public static void BoundAction(BcRequest request, string page, JObject line, string action)
        {
            if (!page.Equals("timerLines", StringComparison.OrdinalIgnoreCase))
            {
                throw BcException.NotFound("The page '" + page + "' has no bound actions.");
            }
            if (!line.Is("userId", request.UserId))
            {
                throw new BcException(403, "Forbidden", "The timer line " + line.Str("entryNo") + " belongs to another user.");
            }
            if (line.Bool("transferred"))
            {
                throw BcException.BadRequest("The timer line " + line.Str("entryNo") + " is already transferred.");
            }
            if (action.Equals("StartTimer", StringComparison.OrdinalIgnoreCase))
            {
                JObject user = request.User ?? new JObject();
                if (!user.Bool("multipleTimers"))
                {
                    foreach (JObject running in request.Store.Table("timerLines").Where(l => l != line && l.Is("userId", request.UserId) && l.Bool("active")).ToList())
                    {
                        Stop(running);
                    }
                }
                if (!line.Bool("active"))
                {
                    line.Put("active", true);
                    line.Put("startTime", DateTime.UtcNow.ToString("o"));
                }
            }
            else if (action.Equals("StopTimer", StringComparison.OrdinalIgnoreCase))
            {
                if (!line.Bool("active"))
                {
                    throw BcException.BadRequest("The timer " + line.Str("entryNo") + " is not running.");
                }
                Stop(line);
            }
            else if (action.Equals("TransferTimer", StringComparison.OrdinalIgnoreCase))
            {
                if (line.Bool("active"))
                {
                    throw BcException.BadRequest("The timer " + line.Str("entryNo") + " is running.");
                }
                AddTimeEntry(request.Store, line.Str("employeeNo"), line.Str("jobNo"), line.Str("date"), line.Str("workTypeCode"), line.Str("description"), line.Int("minutes"), "");
                line.Put("transferred", true);
            }
            else
            {
                throw BcException.NotFound("The action '" + action + "' is not bound to timerLines.");
            }
        }

        private static void Stop(JObject line)
        {
            DateTime started = DateTime.Parse(line.Str("startTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            int elapsed = (int)Math.Ceiling((DateTime.UtcNow - started.ToUniversalTime()).TotalMinutes);
            line.Put("minutes", line.Int("minutes") + Math.Max(elapsed, 0));
            line.Put("active", false);
            line.Put("startTime", null);
        }
    }
}
