using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// A row of the reports page. RecordType is "Job" or "Client": what the report is run for.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ReportList
    {
        public int ReportId { get; set; }
        public string ReportName { get; set; }
        public string RecordType { get; set; }
        public bool UseDateFilter { get; set; }
        public bool EmployeeMandatory { get; set; }
        public bool ContactMandatory { get; set; }
    }

    /// <summary>
    /// What the report window searches for: clients or matters (jobs).
    /// </summary>
    public enum Record_Type
    {
        CLIENT,
        JOB
    }
}
