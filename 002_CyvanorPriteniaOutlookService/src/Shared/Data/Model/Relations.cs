using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// A row of the relationTypes page, e.g. MODPART / Modpart.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RelationType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
