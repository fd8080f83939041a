using System;
using System.Linq;
using System.Threading.Tasks;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Newtonsoft.Json;
using RestSharp;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        private static bool? autoLoginChecked;

        /// <summary>
        /// Set when a change (sign-in, BC key, registry) needs Outlook to start the add-in again.
        /// </summary>
        public static bool AddInShouldRestart { get; set; }

        /// <summary>
        /// The ribbon's "log in automatically" box; starts as the config's AutoLogin.
        /// </summary>
        public static bool AutoLoginChecked
        {
            get
            {
                if (autoLoginChecked == null)
                {
                    autoLoginChecked = new UserSetupHandler().GetAutoLogin();
                }
                return autoLoginChecked.Value;
            }
            set
            {
                autoLoginChecked = value;
            }
        }

        /// <summary>
        /// The company (client) number and contact type of a contact or matter (page contacts).
        /// Both stay as given when it is not found; Succes is then false with a message.
        /// </summary>
        public OperationResult GetContactCompanyNoAndType(string contactNo, ref string companyNo, ref string contactType)
        {
            OperationResult result = new OperationResult();
            try
            {
                IRestResponse response = GetPageApiResponse("contacts", "?$filter=no eq '" + (contactNo ?? "").Replace("'", "''") + "'", "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    renewingAfterUnauthorized.Value = true;
                    try { return GetContactCompanyNoAndType(contactNo, ref companyNo, ref contactType); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                Contacts contact = JsonConvert.DeserializeObject<OdataResponse<Contacts>>(response.Content).Payload.FirstOrDefault();
                if (contact == null)
                {
                    throw new Exception("The contact '" + contactNo + "' does not exist.");
                }
                companyNo = contact.CompanyNo;
                contactType = contact.ContactType;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "814", "GetContactCompanyNoAndType", false);
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// As GetContactCompanyNoAndType: (result, company number, contact type); the two strings
        /// are empty when it is not found.
        /// </summary>
        public async Task<Tuple<OperationResult, string, string>> GetContactCompanyNoAndTypeAsync(string contactNo)
        {
            OperationResult result = new OperationResult();
            try
            {
                IRestResponse response = await GetPageApiResponseAsync("contacts", "no", contactNo);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return await RetryAfterUnauthorized(() => GetContactCompanyNoAndTypeAsync(contactNo));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                Contacts contact = JsonConvert.DeserializeObject<OdataResponse<Contacts>>(response.Content).Payload.FirstOrDefault();
                if (contact == null)
                {
                    throw new Exception("The contact '" + contactNo + "' does not exist.");
                }
                return Tuple.Create(result, contact.CompanyNo, contact.ContactType);
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "814", "GetContactCompanyNoAndType", false);
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            return Tuple.Create(result, "", "");
        }

        /// <summary>
        /// The sign-in tenant, client id and Business Central environment a BC key stands for. The
        /// fields are null when the key is unknown or the lookup failed.
        /// </summary>
        public TenantInformation GetTenantInfoFromDatabaseWithUserBcKey(string bcKey)
        {
            try
            {
                var client = new RestClient(GetBCKeyUrl(bcKey));
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                return JsonConvert.DeserializeObject<TenantInformation>(response.Content);
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "815", "GetTenantInfoFromDatabaseWithUserBcKey", false);
            }
            return new TenantInformation();
        }
    }
}
