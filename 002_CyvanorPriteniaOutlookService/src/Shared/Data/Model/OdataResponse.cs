using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// A Business Central list answer: the rows and, when there are more, the absolute link to the next page.
    /// </summary>
    public class OdataResponse<T>
    {
        [JsonProperty("value")]
        public List<T> Payload { get; set; } = new List<T>();

        [JsonProperty("@odata.nextLink")]
        public string NextLink { get; set; }
    }

    /// <summary>
    /// A Business Central codeunit answer: {"value": ...}.
    /// </summary>
    public class OdataResponseSingle<T>
    {
        [JsonProperty("value")]
        public T Payload { get; set; }
    }

    /// <summary>
    /// A Business Central error answer: {"error": {"code": ..., "message": ...}}.
    /// </summary>
    public class ErrorRoot
    {
        [JsonProperty("error")]
        public Error Error { get; set; }
    }

    public class Error
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
