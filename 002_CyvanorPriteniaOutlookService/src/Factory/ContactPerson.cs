/*
 * Carries one contact person between the party editor and the service as JSON. The attribute makes
 * Json.NET write each property in camel case, so CountryRegionCode goes out as "countryRegionCode"
 * and PhoneNo as "phoneNo".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Outlook.Service.Factory
{
    /// <summary>
    /// A contact person in the party editor. New, Altered and Delete mark what
    /// NAVService.HandleContactPersons has to send.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactPerson
    {
        public string Id { get; set; }
        public string ContactNo { get; set; }
        public string CompanyNo { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PhoneNo { get; set; }
        public string PostCode { get; set; }
        public string CountryRegionCode { get; set; }
        public string Email { get; set; }
        public string MobilePhoneNo { get; set; }
        /// <summary>
        /// New, Altered and Delete are kept out of the JSON by JsonIgnore. They decide what gets
        /// sent but are never sent themselves.
        /// </summary>
        [JsonIgnore]
        public bool New { get; set; }
        [JsonIgnore]
        public bool Altered { get; set; }
        [JsonIgnore]
        public bool Delete { get; set; }
    }
}
