/*
 * Sends REST calls to a Business Central web service and returns the raw IRestResponse, leaving
 * status checks and parsing to callers. Each call takes a URL template from GetBCPageUrl,
 * GetBCCountriesRegionsUrl or GetBatchUrl, fills its tenant, environment and company placeholders
 * from a fresh UserSetupHandler, and creates a new RestClient for that one call. All calls share
 * the static bearer token, which is fetched on first use. Most methods force a token refresh and
 * resend once when Helpers.IsUnauthorized flags the reply. A Microsoft Graph lookup returns the
 * categories of a received Outlook mail, and static fields hold cached lookup lists and reload
 * flags.
 */
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        private enum SplitType
        {
            WordBreak,
            SpaceBreak,
            NewLineBreak
        }

        #region "Properties/Fields"
        /// <summary>
        /// These lookup caches are static, so every NAVService instance in the process shares them,
        /// and they stay null until something assigns them.
        /// </summary>
        private static List<DimensionValues> TimeDimensionValueList = null;
        private static UsageCategories[] UsageCategory = null;
        private static List<SalesPersons> SalesPersons = null;
        private static InteractionTemplates[] InteractionTemplate = null;

        public static string userEmail = "";

        private static List<Employee> Employees = null;

        private static List<MyMatter> MyMatters = null;
        public static bool ReloadMyMatters = false;

        private static List<LastMatters> LastMatters = null;
        public static bool ReloadLastMatters = false;
        /// <summary>
        /// This table is created when the class is initialized, unlike the null caches above, so
        /// lookups against it never meet a null table.
        /// </summary>
        private static Hashtable UserIds = new Hashtable();


        /// <summary>
        /// Bearer token shared by every request method here. It is empty until the first call
        /// fetches one, and any method that gets an unauthorized reply overwrites it for all later
        /// calls, including calls from other instances.
        /// </summary>
        public static string token = "";
        #endregion

        #region "API Library"
        /// <summary>
        /// Async GET of one page. The filter is appended to the URL exactly as given, so it must
        /// carry its own leading "?" and escaping. For example, apiName "customers" with filter
        /// "?$top=5" requests the page URL ending in "customers?$top=5". A call with only apiName
        /// binds to the one-parameter overload below, because C# prefers the candidate that needs
        /// no default argument filled in.
        /// </summary>
        public async Task<IRestResponse> GetPageApiResponseAsync(string apiName, string filter = "")
        {
            #region "Url List"
            var url = "";
            // The comparison is case-insensitive through ToLower, so "CountriesRegions" also takes
            // the dedicated countries URL instead of the page URL.
            if (apiName.ToLower() == "countriesregions")
            {
                url = GetBCCountriesRegionsUrl();
            }
            else
            {
                url = GetBCPageUrl() + apiName;
            }
            #endregion

            var userSetup = new UserSetupHandler();

            // Each Replace is a no-op when the template lacks that placeholder, so the countries
            // URL and the page URL can contain different sets of placeholders.
            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());
            url = url + filter;

            var client = new RestClient(url);
            // A timeout of -1 means RestSharp sets no client-side limit, so the await lasts as
            // long as the server takes to answer.
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            // The token is fetched lazily here with false, while the unauthorized path below
            // passes true to force a new token.
            if (token == "")
            {
                token = userSetup.GetToken(false);
            }
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);
            // On an unauthorized response a fresh token is forced and the request is sent once
            // more. The caller only ever sees the response from the last
            // attempt.
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                // The old Authorization parameter has to be removed first, otherwise AddHeader
                // would leave two Authorization headers on the resent request.
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = await client.ExecuteAsync(request);
            }
            return response;
        }
        /// <summary>
        /// Same flow as the overload above but without a filter. It calls GetToken with its default
        /// arguments when no token is cached yet.
        /// </summary>
        public async Task<IRestResponse> GetPageApiResponseAsync(string apiName)
        {
            #region "Url List"
            var url = "";
            if (apiName.ToLower() == "countriesregions")
            {
                url = GetBCCountriesRegionsUrl();
            }
            else
            {
                url = GetBCPageUrl() + apiName;
            }
            #endregion

            var userSetup = new UserSetupHandler();

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = await client.ExecuteAsync(request);
            }
            return response;
        }
        /// <summary>
        /// GET with one OData equality filter, or a follow-up request for a further page of
        /// results. Without nextLink the URL ends in "?$filter=" + key + " eq '" + value + "'". For
        /// example, key "no" and value "O'Brien" give "no eq 'O''Brien'", because single quotes are
        /// doubled to stay inside the literal, and a null value becomes ''. With nextLink, apiName
        /// and both filter arguments are ignored and the link is used verbatim, with no placeholder
        /// replacement.
        /// </summary>
        public async Task<IRestResponse> GetPageApiResponseAsync(string apiName, string filterKey, string filterValue, string nextLink = "")
        {
            #region "Url List"
            var url = "";
            // userSetup is created outside the branch because the token fetch below needs it even
            // when nextLink skips URL building.
            var userSetup = new UserSetupHandler();

            if (String.IsNullOrEmpty(nextLink))
            {
                if (apiName.ToLower() == "countriesregions")
                {
                    url = GetBCCountriesRegionsUrl();
                }
                else
                {
                    url = GetBCPageUrl() + apiName;
                }

                url = url.Replace("{TenantID}", userSetup.GetTenantID());
                url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
                url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());
                // Only filterValue is quote-escaped; filterKey is inserted raw, so it must already
                // be a valid field name for the page.
                url = url + "?$filter=" + filterKey + " eq '" + (filterValue ?? "").Replace("'", "''") + "'";
            }
            else
            {
                url = nextLink;
            }
            

            #endregion
            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            if (token == "")
            {
                token = userSetup.GetToken(false);
            }
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = await client.ExecuteAsync(request);
            }
            return response;
        }

        /// <summary>
        /// DELETE of one record addressed by key. The id goes verbatim between parentheses: apiName
        /// "contacts" and id "abc" give a URL ending "contacts(abc)", so any quoting the key format
        /// needs must already be in id. The synchronous Execute blocks the calling thread until the
        /// reply arrives.
        /// </summary>
        public IRestResponse GetPageApiDeleteResponseById(string apiName, string id)
        {
            var userSetup = new UserSetupHandler();
            var url = "";
            url = GetBCPageUrl() + apiName + "(" + id + ")";

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.DELETE);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);
            // "If-Match: *" matches any current version of the entity, so the server does not
            // require an ETag and acts on the record whatever its current version.
            request.AddHeader("If-Match", "*");

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }
        /// <summary>
        /// PATCH of a contact-search record by key. The JSON body is serialized from a
        /// ContactSearchCreate built from the listed fields, not from contactSearch itself, so any
        /// field that is not copied here is never sent.
        /// </summary>
        public IRestResponse GetPageApiPatchResponseById(string apiName, string id, ContactSearch contactSearch)
        {
            var userSetup = new UserSetupHandler();
            var url = "";
            url = GetBCPageUrl() + apiName + "(" + id + ")";

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.PATCH);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("If-Match", "*");

            var createObj = new ContactSearchCreate
            {
                UserId = contactSearch.UserId,
                ContactNo = contactSearch.ContactNo,
                ContactName = contactSearch.ContactName,
                ContactName2 = contactSearch.ContactName2,
                ContactType = contactSearch.ContactType,
                Address = contactSearch.Address,
                Address2 = contactSearch.Address2,
                PostCode = contactSearch.PostCode,
                City = contactSearch.City,
                CompanyNo = contactSearch.CompanyNo,
                CompanyName = contactSearch.CompanyName,
                VatNo = contactSearch.VatNo,
                CivilRegistrationNo = contactSearch.CivilRegistrationNo,
                CountryCode = contactSearch.CountryCode,
                KobNo = contactSearch.KobNo,
                Email = contactSearch.Email,
                MobilePhoneNo = contactSearch.MobilePhoneNo,
                Emphasize = contactSearch.Emphasize,
                DataWatch = contactSearch.DataWatch,
                PhoneNo = contactSearch.PhoneNo
            };
            // With ParameterType.RequestBody, RestSharp takes the first argument as the content
            // type and sends the serialized string as the raw request body.
            request.AddParameter("application/json", JsonConvert.SerializeObject(createObj), ParameterType.RequestBody);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }
        /// <summary>
        /// Same PATCH flow for a contact person, with the body built from a ContactPersonsCreate
        /// copy of the listed fields.
        /// </summary>
        public IRestResponse GetPageApiPatchResponseById(string apiName, string id, ContactPerson contactPerson)
        {
            var userSetup = new UserSetupHandler();
            var url = "";
            url = GetBCPageUrl() + apiName + "(" + id + ")";

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.PATCH);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("If-Match", "*");

            var createObj = new ContactPersonsCreate
            {
                ContactNo = contactPerson.ContactNo,
                CompanyNo = contactPerson.CompanyNo,
                Name = contactPerson.Name,
                Name2 = contactPerson.Name2,
                Address = contactPerson.Address,
                Address2 = contactPerson.Address2,
                City = contactPerson.City,
                PhoneNo = contactPerson.PhoneNo,
                PostCode = contactPerson.PostCode,
                CountryRegionCode = contactPerson.CountryRegionCode,
                Email = contactPerson.Email,
                MobilePhoneNo = contactPerson.MobilePhoneNo
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(createObj), ParameterType.RequestBody);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }

        /// <summary>
        /// POST that creates a contact-search record at the collection URL, which has no key in
        /// parentheses. The body is a ContactSearchCreate copy of contactSearch, and any
        /// server-side result reaches the caller only through the returned response content.
        /// </summary>
        public IRestResponse GetPageApiCreateResponseByObj(string apiName, ref ContactSearch contactSearch)
        {
            var userSetup = new UserSetupHandler();
            var url = "";
            url = GetBCPageUrl() + apiName;

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.POST);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("If-Match", "*");

            var createObj = new ContactSearchCreate
            {
                UserId = contactSearch.UserId,
                ContactNo = contactSearch.ContactNo,
                ContactName = contactSearch.ContactName,
                ContactName2 = contactSearch.ContactName2,
                ContactType = contactSearch.ContactType,
                Address = contactSearch.Address,
                Address2 = contactSearch.Address2,
                PostCode = contactSearch.PostCode,
                City = contactSearch.City,
                CompanyNo = contactSearch.CompanyNo,
                CompanyName = contactSearch.CompanyName,
                VatNo = contactSearch.VatNo,
                CivilRegistrationNo = contactSearch.CivilRegistrationNo,
                CountryCode = contactSearch.CountryCode,
                KobNo = contactSearch.KobNo,
                Email = contactSearch.Email,
                MobilePhoneNo = contactSearch.MobilePhoneNo,
                Emphasize = contactSearch.Emphasize,
                DataWatch = contactSearch.DataWatch,
                PhoneNo = contactSearch.PhoneNo
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(createObj), ParameterType.RequestBody);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }
        /// <summary>
        /// POST that creates a contact person, with the body built from a ContactPersonsCreate copy
        /// of the listed fields and the same single unauthorized retry.
        /// </summary>
        public IRestResponse GetPageApiCreateResponseByObj(string apiName, ref ContactPerson contactPerson)
        {
            var userSetup = new UserSetupHandler();
            var url = "";
            url = GetBCPageUrl() + apiName;

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.POST);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("If-Match", "*");

            var createObj = new ContactPersonsCreate
            {
                ContactNo = contactPerson.ContactNo,
                CompanyNo = contactPerson.CompanyNo,
                Name = contactPerson.Name,
                Name2 = contactPerson.Name2,
                Address = contactPerson.Address,
                Address2 = contactPerson.Address2,
                City = contactPerson.City,
                PhoneNo = contactPerson.PhoneNo,
                PostCode = contactPerson.PostCode,
                CountryRegionCode = contactPerson.CountryRegionCode,
                Email = contactPerson.Email,
                MobilePhoneNo = contactPerson.MobilePhoneNo
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(createObj), ParameterType.RequestBody);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }

        /// <summary>
        /// Sends a body-less request with whatever HTTP method the caller passes, with no If-Match
        /// header, to the page URL built from apiName.
        /// </summary>
        public IRestResponse GetPageApiResponse(string apiName, Method method)
        {
            var userSetup = new UserSetupHandler();
            var url = "";
            url = GetBCPageUrl() + apiName;

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());
            url = url.Replace("{CompanyID}", userSetup.GetBCCompanyID());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(method);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }

        /// <summary>
        /// Sends a GET to the caller's url exactly as given, with no placeholder replacement. The
        /// tenantID and clientID are used only when no token is cached yet; an existing token is
        /// reused as is. There is no unauthorized retry here, so the first response is returned
        /// unchanged.
        /// </summary>
        public IRestResponse GetCompaniesApiResponse(string url, string tenantID, string clientID)
        {
            var userSetup = new UserSetupHandler();

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.GET);
            if (token == "")
            {
                token = userSetup.GetToken(false, tenantID, clientID);
            }
            request.AddHeader("Authorization", "Bearer " + token);

            return client.Execute(request);
        }


        /// <summary>
        /// Packs one GET sub-request per page name into a single POST to the batch URL. Ids count
        /// up from 1 in list order, so caller code can match each sub-response to its page. For
        /// example, ["customers", "items"] gives ids "1" and "2" with URLs "companies(X)/customers"
        /// and "companies(X)/items", where X is the configured company id. An empty list still
        /// posts a body with an empty requests list.
        /// </summary>
        public async Task<IRestResponse> GetBatchApiResponseAsync(List<string> pageNames)
        {
            var url = GetBatchUrl();

            var userSetup = new UserSetupHandler();

            // Only the tenant and environment placeholders are filled here, because the company id
            // goes into each sub-request URL instead of the batch URL.
            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.POST);
            if (token == "")
            {
                token = userSetup.GetToken(false);
            }
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Accept", "application/json");

            // The counter starts at 1, so sub-request ids run 1..n rather than from 0.
            int i = 1;
            List<SubRequest> requests = new List<SubRequest>();
            SubRequest subRequest = new SubRequest();
            Header headers = new Header();
            foreach (string pageName in pageNames)
            {
                subRequest = new SubRequest();
                subRequest.Method = "GET";
                subRequest.Id = i.ToString();
                subRequest.Url = "companies(" + userSetup.GetBCCompanyID() + ")/" + pageName;
                headers = new Header();
                headers.ContentType = "application/json";
                subRequest.Headers = headers;
                requests.Add(subRequest);
                i++;
            }


            // The sub-request list is wrapped under the "requests" key, so the serialized body is
            // an object holding that one array.
            var payload = new Dictionary<string, object>();
            payload.Add("requests", requests);

            request.AddParameter("application/json", JsonConvert.SerializeObject(payload), ParameterType.RequestBody);

            var response = await client.ExecuteAsync(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = await client.ExecuteAsync(request);
            }
            return response;
        }
        /// <summary>
        /// Synchronous twin of GetBatchApiResponseAsync with the same body and ids. It blocks on
        /// Execute and fetches a missing token with GetToken's default arguments.
        /// </summary>
        public IRestResponse GetBatchApiResponse(List<string> pageNames)
        {
            var url = GetBatchUrl();

            var userSetup = new UserSetupHandler();

            url = url.Replace("{TenantID}", userSetup.GetTenantID());
            url = url.Replace("{BCEnvironment}", userSetup.GetBCEnvironment());

            var client = new RestClient(url);
            client.Timeout = -1;

            var request = new RestRequest(Method.POST);
            if (token == "")
            {
                token = userSetup.GetToken();
            }
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Accept", "application/json");

            int i = 1;
            List<SubRequest> requests = new List<SubRequest>();
            SubRequest subRequest = new SubRequest();
            Header headers = new Header();
            foreach (string pageName in pageNames)
            {
                subRequest = new SubRequest();
                subRequest.Method = "GET";
                subRequest.Id = i.ToString();
                subRequest.Url = "companies(" + userSetup.GetBCCompanyID() + ")/" + pageName;
                headers = new Header();
                headers.ContentType = "application/json";
                subRequest.Headers = headers;
                requests.Add(subRequest);
                i++;
            }


            var payload = new Dictionary<string, object>();
            payload.Add("requests", requests);

            request.AddParameter("application/json", JsonConvert.SerializeObject(payload), ParameterType.RequestBody);

            var response = client.Execute(request);
            if (Helpers.IsUnauthorized(response, false))
            {
                token = new UserSetupHandler().GetToken(true);
                request.Parameters.RemoveAll(p => p.Name == "Authorization");
                request.AddHeader("Authorization", "Bearer " + token);
                response = client.Execute(request);
            }
            return response;
        }
        #endregion

        /// <summary>
        /// Adds the currently cached token without fetching or refreshing it, so it relies on an
        /// earlier request having set token.
        /// </summary>
        public static void AddAuthHeaderToClient(RestRequest request)
        {
            request.AddHeader("Authorization", "Bearer " + token);
        }

        #region "Car"

        /// <summary>
        /// Reads an Outlook mail's categories from Microsoft Graph by matching the message on
        /// receive time and exact subject, and returns them joined with commas. It returns null
        /// when no user email is configured, when the reply is not successful, or when any step
        /// throws, including the case where no message matches.
        /// </summary>
        public string GetMailCategoriesFromGraph(MailItem mailItem)
        {
            try
            {
                var email = new UserSetupHandler().GetUserEmail();
                if (string.IsNullOrEmpty(email))
                    return null;

                // The window runs one second either side of the local receive time and is then
                // converted to UTC. For a mail received at 10:15:30 local time at UTC+2, the
                // filter covers 08:15:29Z to 08:15:31Z.
                var startdateline = mailItem.ReceivedTime.AddSeconds(-1);
                startdateline = TimeZoneInfo.ConvertTimeToUtc(startdateline, TimeZoneInfo.Local);
                // The value is already UTC after conversion, so the literal 'Z' suffix is correct.
                // The format drops fractions of a second, which the two-second window absorbs.
                var startTimeString = startdateline.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

                var endDateline = mailItem.ReceivedTime.AddSeconds(1);
                endDateline = TimeZoneInfo.ConvertTimeToUtc(endDateline, TimeZoneInfo.Local);
                var endTimeString = endDateline.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");


                var graphToken = "";

                // Quotes in the subject are doubled for the OData string literal before
                // EscapeUriString encodes the result for the URL.
                var client = new RestClient($"https://graph.microsoft.com/v1.0/users/{email}/messages?filter=receivedDateTime ge {startTimeString} and receivedDateTime le {endTimeString} and subject eq '{Uri.EscapeUriString(mailItem.Subject.Replace("'", "''"))}'");
                client.Timeout = -1;
                var request = new RestRequest();
                request.AddHeader("Authorization", "Bearer " + graphToken);
                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    // First() throws when the filter matches nothing, and the catch turns that
                    // into null. A matched mail with no categories yields an empty string rather
                    // than null. When several mails match, only the first one's categories are
                    // returned.
                    var mails = JsonConvert.DeserializeObject<OdataResponse<GraphMail>>(response.Content).Payload;
                    return string.Join(",", mails.First().Categories);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
        #endregion

    }

    /// <summary>
    /// Holds only auto-properties. The combined name fields such as EmpFullName and
    /// EmpNoAndFullName are stored values that whoever fills the object must set; they are not
    /// computed from the name parts.
    /// </summary>
    class OEmployee
    {
        public string No { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
        public string Job_Title { get; set; }
        public string Status { get; set; }

        public string EmpFullName { get; set; }
        public string EmpNoAndFullName { get; set; }
        public string EmpInitialsAndFullName { get; set; }
        public string Resource_No { get; set; }
        public bool ModifyAllowedInApp { get; set; }
    }
}
