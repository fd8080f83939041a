/*
 * Wraps the Outlook add-in's calls to a remote service. List reads go through page endpoints via
 * GetPageApiResponse, and single actions post JSON to codeunit functions whose URL
 * GetBCCodeUnitUrl builds. Most list readers keep the raw response text in MemoryCacheForAddin for
 * a day under their function name and deserialize it on each call; salespersons are also kept
 * parsed in the SalesPersons field. Most calls that get a 401 replace the shared token field with
 * a forced new one and run themselves again through RetryAfterUnauthorized, unless
 * renewingAfterUnauthorized is set. The user-setting setters overwrite the cached outlookUserSetup
 * text with an empty string, which GetUserSetup treats as a miss and so refetches.
 */
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Method = RestSharp.Method;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        /// <summary>
        /// Asks the GetMatterListFromEmail_996172203 codeunit function for the matters tied to a
        /// sender email and subject, and returns its single string payload as a message of an
        /// OperationResult. On any failure the result is marked unsuccessful and carries the
        /// exception text instead, so callers check Succes rather than catching.
        /// </summary>
        private OperationResult GetMattersFromEmail(string email, string subject)
        {
            OperationResult res = new OperationResult();
            try
            {
                // The URL names the GetPriteniaFunctionsWS service and the function to run; the
                // JSON body holds the email and subject as the parameter object serializes them.
                var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetMatterListFromEmail_996172203"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                GetMatterListFromEmail_996172203 _params = new GetMatterListFromEmail_996172203
                {
                    Email = email,
                    EmailSubject = subject
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                // A 401 is retried once with a forced new token. This path does not check
                // renewingAfterUnauthorized or use RetryAfterUnauthorized, and whatever the second
                // response is goes on to the success check below.
                if (Helpers.IsUnauthorized(response))
                {
                    token = new UserSetupHandler().GetToken(true);
                    // A new request is built because the old one already carries the header added
                    // before the token changed; the client and the serialized parameters are
                    // reused.
                    request = new RestRequest(Method.POST);
                    AddAuthHeaderToClient(request);
                    request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                    response = client.Execute(request);
                }
                // Error bodies are read as ErrorRoot. If the body has another shape, the
                // deserialization or the Error.Message access throws instead, and that exception
                // lands in the same catch, so the caller gets a failed result either way.
                if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                // The payload is taken as one opaque string and stored as the result's message;
                // its inner structure is left to callers.
                res.AddMessage(JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload);
            }
            catch (Exception ex)
            {
                // Logged with code 009 and the function name before the failure is folded into the
                // result.
                Helpers.ErrorMessage(ex.Message, "009", "GetMatterListFromEmail");
                res.Succes = false;
                res.AddMessage(ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Async twin of GetUsageCategory with the same cache key, error code and fallbacks; only
        /// the page request is awaited. When the UsageCategory field is already set, it is returned
        /// as is. Otherwise the list comes from cached JSON or a fresh page call, and an empty list
        /// or an error falls through to returning the field, which is still null then. The parsed
        /// array is returned but never stored in UsageCategory, so each call parses the cached text
        /// again.
        /// </summary>
        public async Task<UsageCategories[]> GetUsageCategoryAsync()
        {
            var functionName = "usageCategories";
            // The cache is read even when UsageCategory is set, though its value is unused in that
            // case.
            string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
            if (UsageCategory == null)
            {
                try
                {
                    List<UsageCategories> _result;
                    // A null, empty or whitespace cache entry counts as a miss. Only then is the
                    // page endpoint called and its raw content cached for a day, so later calls
                    // within that day skip the network and only deserialize.
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        var response = await GetPageApiResponseAsync(functionName);
                        if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken(true);
                            // A 401 response fetches a forced new token and repeats the whole
                            // call once, including the cache read. A 401 in the repeat is an error.
                            return await RetryAfterUnauthorized(() => GetUsageCategoryAsync());
                        }
                        if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                        result = response.Content;
                        MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                    }
                    _result = JsonConvert.DeserializeObject<OdataResponse<UsageCategories>>(result).Payload;
                    // An empty payload is not returned as an empty array; it falls through to the
                    // field, so callers see the same result as on an error.
                    if (_result.Count() > 0)
                    {
                        return _result.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    Helpers.ErrorMessage(ex.Message, "010", functionName);
                }
            }
            return UsageCategory;
        }

        /// <summary>
        /// Same flow as GetUsageCategoryAsync with a blocking page call. The retry lambda calls
        /// this method again, which reads the cache before fetching.
        /// </summary>
        public UsageCategories[] GetUsageCategory()
        {
            var functionName = "usageCategories";
            string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
            if (UsageCategory == null)
            {
                try
                {
                    List<UsageCategories> _result;
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        var response = GetPageApiResponse(functionName);
                        if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken(true);
                            return RetryAfterUnauthorized(() => GetUsageCategory());
                        }
                        if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                        result = response.Content;
                        // Content is cached only after it passed the success check, so an error
                        // body is never served from the cache.
                        MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                    }
                    _result = JsonConvert.DeserializeObject<OdataResponse<UsageCategories>>(result).Payload;
                    if (_result.Count() > 0)
                    {
                        return _result.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    Helpers.ErrorMessage(ex.Message, "010", functionName);
                }
            }
            return UsageCategory;
        }

        /// <summary>
        /// Returns work types, narrowed to those whose UsageCategoryCode equals the filter only
        /// when at least one item matches. A null or empty filter, or one that matches nothing,
        /// yields the full list: with items in categories A and B, filter B returns only the B
        /// items, while filter C returns both. The raw list is cached under workTypes, shared with
        /// GetAllWorkTypes, so filtering happens after the read and never changes what is cached.
        /// </summary>
        public WorkTypes[] GetWorkTypes(string usageCategoryfilter)
        {
            var functionName = "workTypes";
            string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                List<WorkTypes> _result;
                if (string.IsNullOrWhiteSpace(result))
                {
                    var response = GetPageApiResponse(functionName);
                    if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return RetryAfterUnauthorized(() => GetWorkTypes(usageCategoryfilter));
                    }
                    if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    result = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                }
                _result = JsonConvert.DeserializeObject<OdataResponse<WorkTypes>>(result).Payload;
                if (_result.Count() > 0)
                {
                    // The matching set is computed twice, once to test for any match and once to
                    // build the array; both use exact, case-sensitive string equality.
                    if (!string.IsNullOrEmpty(usageCategoryfilter) && _result.Where(i => i.UsageCategoryCode == usageCategoryfilter).Count() > 0)
                    {
                        return _result.Where(i => i.UsageCategoryCode == usageCategoryfilter).ToArray();
                    }
                    return _result.ToArray();
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "011", functionName);
            }
            // Null, not an empty array, stands for both an empty payload and a failure.
            return null;
        }
        
        /// <summary>
        /// Unfiltered read of the same cached workTypes content as GetWorkTypes, returned as the
        /// deserialized list. The list starts empty, so an exception before the assignment still
        /// returns an empty list; a payload that deserializes to null is returned as null.
        /// </summary>
        public List<WorkTypes> GetAllWorkTypes()
        {
            List<WorkTypes> _result = new List<WorkTypes>();
            string functionName = "workTypes";
            string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                if (string.IsNullOrWhiteSpace(result))
                {
                    var response = GetPageApiResponse(functionName);
                    if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return RetryAfterUnauthorized(() => GetAllWorkTypes());
                    }
                    if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    result = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                }
                _result = JsonConvert.DeserializeObject<OdataResponse<WorkTypes>>(result).Payload;
            }
            catch (Exception ex)
            {
                // Code 012 differs from GetWorkTypes' 011, so the two readers of the same key can
                // be told apart in logs.
                Helpers.ErrorMessage(ex.Message, "012", functionName);
            }

            return _result;
        }

        /// <summary>
        /// Uses two cache layers: the SalesPersons field, checked first and returned untouched once
        /// set, and the day-long raw JSON in MemoryCacheForAddin. The field is assigned only from a
        /// non-empty payload, so an empty list or any error leaves it null and the next call tries
        /// again. GetSalespersons shares the same field and cache key, so whichever runs first
        /// fills both.
        /// </summary>
        public async Task<List<SalesPersons>> GetSalespersonsAsync()
        {
            if (SalesPersons == null)
            {
                var functionName = "salespersons";
                string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
                try
                {
                    OdataResponse<SalesPersons> _result;
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        var response = await GetPageApiResponseAsync(functionName);
                        if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken(true);
                            return await RetryAfterUnauthorized(() => GetSalespersonsAsync());
                        }
                        if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                        result = response.Content;
                        MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                    }
                    _result = JsonConvert.DeserializeObject<OdataResponse<SalesPersons>>(result);
                    // Count() is called on Payload directly, so a payload that deserializes to
                    // null throws here and is handled like any other error.
                    if ((_result.Payload).Count() != 0)
                    {
                        SalesPersons = _result.Payload;
                    }
                }
                catch (Exception ex)
                {
                    Helpers.ErrorMessage(ex.Message, "013", functionName);
                }
            }
            return SalesPersons;
        }

        /// <summary>
        /// Blocking twin of GetSalespersonsAsync, with the same field, cache key and error code
        /// 013.
        /// </summary>
        public List<SalesPersons> GetSalespersons()
        {
            if (SalesPersons == null)
            {
                var functionName = "salespersons";
                string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
                try
                {
                    OdataResponse<SalesPersons> _result;
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        var response = GetPageApiResponse(functionName);
                        if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken(true);
                            return RetryAfterUnauthorized(() => GetSalespersons());
                        }
                        if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                        result = response.Content;
                        MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                    }
                    _result = JsonConvert.DeserializeObject<OdataResponse<SalesPersons>>(result);
                    if ((_result.Payload).Count() != 0)
                    {
                        SalesPersons = _result.Payload;
                    }
                }
                catch (Exception ex)
                {
                    Helpers.ErrorMessage(ex.Message, "013", functionName);
                }
            }
            return SalesPersons;
        }

        /// <summary>
        /// Looks up contacts whose no field equals the given value through an OData $filter, with
        /// no caching. Single quotes are doubled to keep the value inside the OData string literal,
        /// so O'Neil is sent as 'O''Neil', and a null filter is sent as an empty literal. An empty
        /// or null payload, or any failure, yields an empty array, never null.
        /// </summary>
        public Contacts[] GetContacts(string contactNoFilter)
        {
            try
            {
                var response = GetPageApiResponse("contacts", "?$filter=no eq '" + (contactNoFilter ?? "").Replace("'", "''") + "'");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetContacts(contactNoFilter));
                }
                if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                var result = JsonConvert.DeserializeObject<OdataResponse<Contacts>>(response.Content);
                if (result.Payload.Count() > 0)
                {
                    return result.Payload.ToArray();
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "014", "Contacts");
            }
            return new Contacts[0];
        }

        /// <summary>
        /// Loads the current user's settings row by filtering outlookUserSetup on
        /// sharePointUserName. The raw response is cached for a day under a key that does not
        /// include the email. The setters in this class blank that entry, which makes the next call
        /// here refetch. The method never returns null: a missing row, an empty payload or an error
        /// gives a new OutlookUserSetup.
        /// </summary>
        internal OutlookUserSetup GetUserSetup()
        {
            var functionName = "outlookUserSetup";
            OutlookUserSetup outlookUserSetup = new OutlookUserSetup();
            string result = MemoryCacheForAddin.Instance.Get<string>(functionName);

            UserSetupHandler userSetup = new UserSetupHandler();
            // userEmail is filled from UserSetupHandler only when it is exactly the empty string;
            // a null value is left as is, and the filter below then sends an empty literal.
            if (userEmail == "") userEmail = userSetup.GetUserEmail();
            try
            {
                if (string.IsNullOrWhiteSpace(result))
                {
                    var response = GetPageApiResponse(functionName, "?$filter=sharePointUserName eq '" + (userEmail ?? "").Replace("'", "''") + "'");
                    if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return RetryAfterUnauthorized(() => GetUserSetup());
                    }
                    if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    result = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                }
                // FirstOrDefault takes the first matching row and yields null when none matched;
                // that case is handled after the catch.
                outlookUserSetup = JsonConvert.DeserializeObject<OdataResponse<OutlookUserSetup>>(result).Payload.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "015", functionName);
            }
            if (outlookUserSetup == null) outlookUserSetup = new OutlookUserSetup();
            // The en-US default is applied after the catch, so it covers rows returned without a
            // language as well as failures.
            if (string.IsNullOrEmpty(outlookUserSetup.Language)) outlookUserSetup.Language = "en-US";
            return outlookUserSetup;
        }
        /// <summary>
        /// Reports whether UserSetupHandler.ConnectedToBC succeeds. Passing false returns false at
        /// once, with no call and no notice. Otherwise a negative answer and any exception both
        /// show Helpers.NotConnected and return false.
        /// </summary>
        public bool TestConnection(bool isConnected = true)
        {
            if (isConnected)
            {
                try
                {
                    if (new UserSetupHandler().ConnectedToBC())
                    {
                        return true;
                    }
                    else
                    {
                        Helpers.NotConnected();
                        return false;
                    }
                }
                catch 
                {
                    Helpers.NotConnected();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the domain user id to the GetAvailableCompanyList codeunit function and returns
        /// its single string payload unchanged. On any failure it logs code 716 and returns an
        /// empty string, so an empty string stands for both an error and an empty answer.
        /// </summary>
        internal string GetAvailableCompanies(string domainUserId)
        {
            GetAvailableCompanyList _params = new GetAvailableCompanyList
            {
                UserId = domainUserId
            };
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "GetAvailableCompanyList"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetAvailableCompanies(domainUserId));
                }
                if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                return JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "716", "GetAvailableCompanyList");
            }
            return "";
        }

        /// <summary>
        /// Same cached page read as GetAllWorkTypes, for the outlookAvailableLanguages list: a
        /// day-long raw cache, an empty list on an exception before the assignment, and error code
        /// 017.
        /// </summary>
        public List<OutlookAvailableLanguages> GetAvailableLanguages()
        {
            List<OutlookAvailableLanguages> _result = new List<OutlookAvailableLanguages>();
            string functionName = "outlookAvailableLanguages";
            string result = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                if (string.IsNullOrWhiteSpace(result))
                {
                    var response = GetPageApiResponse(functionName);
                    if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return RetryAfterUnauthorized(() => GetAvailableLanguages());
                    }
                    if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    result = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, result, Helpers.GetExpireTime(ExpireTime.Day));
                }
                _result = JsonConvert.DeserializeObject<OdataResponse<OutlookAvailableLanguages>>(result).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "017", functionName);
            }
            return _result;
        }

        /// <summary>
        /// Posts the user's log flag to the SetLogEnabled codeunit function, then blanks the cached
        /// outlookUserSetup text so GetUserSetup refetches the changed row. Errors are logged with
        /// code 018 and rethrown as a new Exception carrying only the message, so callers must
        /// catch.
        /// </summary>
        internal void SetLogEnabled(string domainUserId, bool enabled)
        {
            SetLogEnabled _params = new SetLogEnabled
            {
                UserId = domainUserId,
                IsEnabled = enabled
            };
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetLogEnabled"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // The retried call runs the whole method again, cache reset included, and its
                    // outcome is not inspected here. The else keeps the original 401 from being
                    // thrown, so execution goes on to the reset below. If the retry throws, that
                    // exception passes through this method's catch and is logged a second time.
                    RetryAfterUnauthorized(() => SetLogEnabled(domainUserId, enabled));
                }
                else if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                // An empty string works in place of removing the entry because GetUserSetup checks
                // IsNullOrWhiteSpace; the month expiry only bounds how long the blank entry stays.
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.Month));
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "018", nameof(SetLogEnabled));
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same request, retry, cache-reset and rethrow flow as SetLogEnabled, for the task pane
        /// flag, with error code 019.
        /// </summary>
        internal void SetTaskPaneVisible(string domainUserId, bool taskPaneVisible)
        {
            SetTaskPaneVisible _params = new SetTaskPaneVisible
            {
                UserId = domainUserId,
                IsTaskPaneVisible = taskPaneVisible
            };
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetTaskPaneVisible"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    RetryAfterUnauthorized(() => SetTaskPaneVisible(domainUserId, taskPaneVisible));
                }
                else if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.Month));
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "019", nameof(SetTaskPaneVisible));
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends formRegionVisible as IsTaskPaneVisible to the SetTaskPaneVisible codeunit
        /// function, so it posts the same request SetTaskPaneVisible would. Unlike that method, it
        /// swallows errors after logging code 020, so callers get no failure signal.
        /// </summary>
        internal void SetFormRegionVisible(string domainUserId, bool formRegionVisible)
        {
            try
            {
                SetTaskPaneVisible _params = new SetTaskPaneVisible
                {
                    UserId = domainUserId,
                    IsTaskPaneVisible = formRegionVisible
                };
                var client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetTaskPaneVisible"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    RetryAfterUnauthorized(() => SetFormRegionVisible(domainUserId, formRegionVisible));
                }
                else if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.Month));
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "020", nameof(SetTaskPaneVisible));
            }
        }

        /// <summary>
        /// Posts the chosen company for the user to the SetCompany codeunit function and, on
        /// success, blanks the cached outlookUserSetup text so the next GetUserSetup reloads. It
        /// returns an OperationResult instead of throwing: on failure Succes is false and the
        /// message holds the error text. After a 401, the retried call's result is returned as is.
        /// </summary>
        internal OperationResult SetCompany(string domainUserId, string companyName)
        {
            OperationResult res = new OperationResult();
            SetCompany _params = new SetCompany
            {
                UserId = domainUserId,
                Company = companyName
            };
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetCompany"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(_params), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => SetCompany(domainUserId, companyName));
                }
                if (!response.IsSuccessful) throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.Month));
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "021", nameof(SetCompany));
                res.Succes = false;
                res.AddMessage(ex.Message);
            }
            return res;
        }
    }
}
