// Stands in for Business Central's reports; it is not the real service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// GetReport: checks the request against the report's rules (page reports) and answers with a
    /// PDF (base64) made from it: the report, the matter or client, the period, the employee and
    /// the ledger entries and time entries that fall in it.
    /// </summary>
    public static class Reports
    {
        public static void Register(Router router)
        {
            router.Codeunit("GetPriteniaFunctionsWS", "GetReport", GetReport);
        }

        private static JToken GetReport(BcRequest request)
        {
            Store store = request.Store;
            int reportId = request.Int("ReportId");
            JObject report = store.Find("reports", "reportId", reportId.ToString());
            if (report == null)
            {
                throw BcException.NotFound("The report " + reportId + " does not exist.");
            }
            string no = request.Str("MatterNo");
            if (report.Bool("contactMandatory") && no == "")
            {
                throw BcException.BadRequest("The report " + report.Str("reportName") + " needs a matter or client.");
            }
            JObject contact = no == "" ? null : store.Contact(no);
            bool isJob = report.Is("recordType", "Job");
            if (contact != null && isJob)
            {
                store.Matter(no);
            }
            string resource = request.Str("ResourceNo");
            if (report.Bool("employeeMandatory") && resource == "")
            {
                throw BcException.BadRequest("The report " + report.Str("reportName") + " needs an employee.");
            }
            DateTime from = Date(request.Str("FromDate"), DateTime.MinValue);
            DateTime to = Date(request.Str("ToDate"), DateTime.MaxValue);
            if (from > to)
            {
                throw BcException.BadRequest("The from date is after the to date.");
            }

            var lines = new List<string>
            {
                (isJob ? "Sag: " : "Klient: ") + (contact == null ? "alle" : contact.Str("no") + " " + contact.Str("name")),
                "Periode: " + Show(from) + " - " + Show(to),
                "Medarbejder: " + (resource == "" ? "alle" : resource),
                ""
            };
            foreach (JObject entry in store.Table("customerLedgerEntries").Where(e => contact == null || (isJob ? e.Is("jobNo", no) : e.Is("customerNo", no))))
            {
                DateTime posted = Date(entry.Str("postingDate"), DateTime.MinValue);
                if (posted >= from && posted <= to)
                {
                    lines.Add(entry.Str("postingDate") + "  " + entry.Str("documentNo") + "  " + entry.Str("description") + "  " + entry.Str("amount"));
                }
            }
            var time = store.Table("timeEntries").Where(e => (contact == null || !isJob || e.Is("jobNo", no)) && (resource == "" || e.Is("employeeNo", resource)))
                .Where(e => Date(e.Str("postingDate"), DateTime.MinValue) >= from && Date(e.Str("postingDate"), DateTime.MinValue) <= to).ToList();
            lines.Add("Registreret tid: " + time.Sum(e => e.Int("minutes")) + " min.");
            return Convert.ToBase64String(Pdf.FromLines(report.Str("reportName"), lines));
        }

        private static DateTime Date(string value, DateTime empty)
        {
            DateTime date;
            return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : empty;
        }

        private static string Show(DateTime date)
        {
            return date == DateTime.MinValue || date == DateTime.MaxValue ? "" : date.ToString("dd-MM-yyyy");
        }
    }
}
