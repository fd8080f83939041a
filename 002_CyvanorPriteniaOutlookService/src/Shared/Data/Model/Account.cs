using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    /// <summary>
    /// What a BC key stands for: the sign-in tenant and client and the Business Central environment.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TenantInformation
    {
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string BcEnvironment { get; set; }
    }

    /// <summary>
    /// Whether Business Central accepted a change of company.
    /// </summary>
    public class UpdateCompanyResponseFromService
    {
        public bool Succes { get; set; }
        public string Message { get; set; }
    }
}
