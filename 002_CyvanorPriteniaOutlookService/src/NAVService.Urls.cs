using System;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Newtonsoft.Json;
using RestSharp;

namespace Cyvanor.Pritenia.Outlook.Service
{
    /// <summary>
    /// The Business Central addresses, in one place, and the synchronous page read.
    /// Page, batch and company URLs keep the {TenantID}, {BCEnvironment} and {CompanyID}
    /// placeholders that their callers fill; the codeunit URL is complete.
    /// </summary>
    public partial class NAVService
    {
        private const string PageApiPath = "/api/cyvanor/pritenia/v1.0/";

        private static string TemplateBaseUrl
        {
            get { return new UserSetupHandler().GetBaseUrl() + "/{TenantID}/{BCEnvironment}"; }
        }

        /// <summary>
        /// An unbound codeunit function published as web service ws, e.g.
        /// .../ODataV4/GetPriteniaFunctionsWS_DoSearch?company=...
        /// </summary>
        public string GetBCCodeUnitUrl(string webService, string functionName)
        {
            return CompleteNAVUrl + "/ODataV4/" + webService + "_" + functionName + "?company=" + new UserSetupHandler().GetBCCompanyID();
        }

        public string GetBCPageUrl()
        {
            return TemplateBaseUrl + PageApiPath + "companies({CompanyID})/";
        }

        public string GetBCCountriesRegionsUrl()
        {
            return TemplateBaseUrl + "/api/v2.0/companies({CompanyID})/countriesRegions";
        }

        public string GetBatchUrl()
        {
            return TemplateBaseUrl + PageApiPath + "$batch";
        }

        public string GetBCCompanyUrl()
        {
            return TemplateBaseUrl + "/api/v2.0/companies";
        }

        /// <summary>
        /// Where a BC key is looked up: {BaseUrl}/bckey/{key}. It is asked before any tenant is
        /// known, so it takes no token.
        /// </summary>
        public string GetBCKeyUrl(string bcKey)
        {
            return new UserSetupHandler().GetBaseUrl() + "/bckey/" + Uri.EscapeDataString(bcKey ?? "");
        }

        /// <summary>
        /// A URL template with the configured tenant, environment and company filled in.
        /// </summary>
        internal static string FillPlaceholders(string url)
        {
            var userSetup = new UserSetupHandler();
            return url
                .Replace("{TenantID}", userSetup.GetTenantID())
                .Replace("{BCEnvironment}", userSetup.GetBCEnvironment())
                .Replace("{CompanyID}", userSetup.GetBCCompanyID());
        }

        /// <summary>
        /// Reads a page. The filter is appended as given (with its ?$filter= prefix); a nextLink
        /// from an earlier page is used verbatim instead of the built URL.
        /// </summary>
        public IRestResponse GetPageApiResponse(string apiName, string filter = "", string nextLink = "")
        {
            var userSetup = new UserSetupHandler();
            var url = nextLink;
            if (string.IsNullOrEmpty(nextLink))
            {
                url = FillPlaceholders(apiName.ToLower() == "countriesregions" ? GetBCCountriesRegionsUrl() : GetBCPageUrl() + apiName) + filter;
            }

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false) && !renewingAfterUnauthorized.Value)
            {
                token = new UserSetupHandler().GetToken(true);
                return RetryAfterUnauthorized(() => GetPageApiResponse(apiName, filter, nextLink));
            }
            return response;
        }

        /// <summary>
        /// The short form of a user id: the part after the domain, e.g. CONTOSO\JD gives JD.
        /// </summary>
        public string GetUserId(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return userId;
            }
            return userId.Split('\\').Last();
        }

        /// <summary>
        /// Upper-cases the first letter, e.g. "advokat" gives "Advokat".
        /// </summary>
        public string CapitalizeString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return char.ToUpper(value[0]) + value.Substring(1);
        }

        public string TruncateString(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Asks Business Central to delete the contact person with this contact number.
        /// </summary>
        public bool DeleteContactPerson(string contactPersonNo)
        {
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "DeleteContactPerson"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                DeleteContactPerson content = new DeleteContactPerson
                {
                    ContactPersonNo = contactPersonNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(content), ParameterType.RequestBody);
                var response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => DeleteContactPerson(contactPersonNo));
                }
                if (!response.IsSuccessful)
                {
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                }
                return true;
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "068", "Delete ContactPersons");
                return false;
            }
        }
    }
}
