using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// A row of the timerLines page: one timer of a user on a matter for one day. Active is true
    /// while it runs (since StartTime); Minutes holds the time of earlier runs. EmployeeNo and
    /// WorkTypeCode are what its time is registered with; Transferred is true once it is.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TimerLine
    {
        public int EntryNo { get; set; }
        public string UserId { get; set; }
        public string JobNo { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public DateTime? StartTime { get; set; }
        public int Minutes { get; set; }
        public string EmployeeNo { get; set; }
        public string WorkTypeCode { get; set; }
        public bool Transferred { get; set; }
    }
}
