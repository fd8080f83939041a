// Stands in for Business Central's to-do functions; it is not the real service.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// Creates, closes and changes rows of the page todo.
    /// </summary>
    public static class Tasks
    {

        public static void Register(Router router)
        {
            const string ws = "GetPriteniaFunctionsWS";
            router.Codeunit(ws, "CreateTodo", CreateTodo);
            router.Codeunit(ws, "CreateShortTodo", CreateShortTodo);
            router.Codeunit(ws, "CloseTodo", CloseTodo);
            router.Codeunit(ws, "UpdateToDoSalesPerson", r => Change(r, "salespersonCode", SalesPerson(r.Store, r.Required("SalesPersonCode"))));
            router.Codeunit(ws, "UpdateToDoStartDate", r => Change(r, "date", Date(r, r.Required("StartDate"))));
            router.Codeunit(ws, "UpdateToDoDescription", r => Change(r, "description", r.Required("NewDescription")));
        }

        /// <summary>
        /// A to-do from an Outlook task; the same Outlook EntryId again updates the to-do it made.
        /// </summary>
        private static JToken CreateTodo(BcRequest request)
        {
            Store store = request.Store;
            string contactNo = store.Contact(request.Required("ContactNo")).Str("no");
            string entryId = request.Str("EntryId");
            JObject todo = entryId == "" ? null : store.Find("todo", "entryId", entryId);
            if (todo == null)
            {
                todo = New(store, contactNo, (request.User ?? new JObject()).Str("salespersonCode"));
                todo.Put("entryId", entryId);
            }
            todo.Put("contactNo", contactNo);
            todo.Put("description", request.Required("Description"));
            todo.Put("status", request.Int("Status"));
            todo.Put("importance", request.Int("Importance"));
            todo.Put("closed", request.Bool("Closed"));
            todo.Put("date", request.Str("DueDate") == "" ? DateTime.Today.ToString("yyyy-MM-ddT00:00:00") : Date(request, request.Str("DueDate")));
            todo.Put("dateCompleted", request.Str("DateCompleted") == "" ? "" : Date(request, request.Str("DateCompleted")));
            return "TASKINSERTED";
        }

        private static JToken CreateShortTodo(BcRequest request)
        {
            Store store = request.Store;
            JObject todo = New(store, store.Contact(request.Required("ContactNo")).Str("no"), SalesPerson(store, request.Required("User")));
            todo.Put("description", request.Required("Description"));
            todo.Put("date", request.Str("DueDate") == "" ? DateTime.Today.ToString("yyyy-MM-ddT00:00:00") : Date(request, request.Str("DueDate")));
            return "TASKINSERTED";
        }

        /// <summary>
        /// Closes a to-do; false when it was closed already.
        /// </summary>
        private static JToken CloseTodo(BcRequest request)
        {
            JObject todo = Todo(request.Store, request.Required("TodoNumber"));
            if (todo.Bool("closed"))
            {
                return false;
            }
            todo.Put("closed", true);
            todo.Put("dateCompleted", DateTime.Today.ToString("yyyy-MM-ddT00:00:00"));
            return true;
        }

        private static JToken Change(BcRequest request, string field, string value)
        {
            Todo(request.Store, request.Required("TodoNo")).Put(field, value);
            return null;
        }

        private static JObject New(Store store, string contactNo, string salespersonCode)
        {
            var todo = new JObject
            {
                ["no"] = store.NextCode("todo", "no", "TD", 6),
                ["contactNo"] = contactNo,
                ["salespersonCode"] = salespersonCode,
                ["status"] = 0,
                ["importance"] = 1,
                ["closed"] = false,
                ["entryId"] = ""
            };
            store.Table("todo").Add(todo);
            return todo;
        }

        private static JObject Todo(Store store, string no)
        {
            JObject todo = store.Find("todo", "no", no);
            if (todo == null)
            {
                throw BcException.NotFound("The to-do '" + no + "' does not exist.");
            }
            return todo;
        }

        private static string SalesPerson(Store store, string code)
        {
            if (store.Find("salespersons", "vmCode", code) == null)
            {
                throw BcException.NotFound("The salesperson '" + code + "' does not exist.");
            }
            return code;
        }

        /// <summary>
        /// A date as the client sends it (ISO, or the short date of da-DK, en-US or de-DE) in
        /// the page's form yyyy-MM-ddT00:00:00.
        /// </summary>
        /// <summary>
        /// A date as the client sends it: ISO, or in the short date format of the company's
        /// language (GetGlobalLanguage), as Business Central reads its session's dates.
        /// </summary>
        private static string Date(BcRequest request, string value)
        {
            int language = request.Store.Service.Int("globalLanguage");
            var culture = new CultureInfo(language == 0 ? 1033 : language);
            DateTime date;
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(value, culture, DateTimeStyles.None, out date))
            {
                return date.ToString("yyyy-MM-ddT00:00:00");
            }
            throw BcException.BadRequest("'" + value + "' is not a valid date.");
        }
    }
}
