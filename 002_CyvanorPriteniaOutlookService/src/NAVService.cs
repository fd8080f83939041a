/*
 * Wraps the Business Central web-service calls the Outlook add-in relies on: matter search,
 * SharePoint paths, to-do updates, DMS refresh, time dimension values and company lookups. Most
 * methods POST a JSON body to a code-unit function URL built by GetBCCodeUnitUrl, or read a page
 * or company API, always adding the auth header first. On a 401 a method requests a renewed token
 * and calls itself once more; the AsyncLocal flag makes a second 401 count as an ordinary failure.
 * Other non-success responses are parsed as ErrorRoot and thrown, then caught in the same method,
 * reported through Helpers.ErrorMessage with a numeric code and turned into an empty or default
 * result. Shared state is the lazily created singleton, the static URL and username caches, and
 * raw JSON payloads kept in MemoryCacheForAddin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data;
using RestSharp;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Cache;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        /// <summary>
        /// Backing field for the lazily created shared instance; it stays null until Instance is
        /// first read.
        /// </summary>
        private static NAVService _Instance;
        /// <summary>
        /// The instance is created on the first read and the same object is returned on every later
        /// read.
        /// </summary>
        public static NAVService Instance
        {
            get
            {
                // No locking is used, so creation relies on the null check alone.
                if (_Instance == null)
                {
                    _Instance = new NAVService();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Static, so every NAVService shares it; filled on first use by CompleteNAVUrl and read
        /// again after that.
        /// </summary>
        private static string completeNAVUrl;
        /// <summary>
        /// Static cache behind BCUsername; OutlookUserId and ShortUserId both derive from it.
        /// </summary>
        private static string bcUsername;
        public string TimeRegJobJnlTmplt;
        public string TimeDimensionString;
        public bool HideEmployee;

        /// <summary>
        /// Set while a call runs again after a forced token, so a second 401 is treated as an error.
        /// </summary>
        private static readonly AsyncLocal<bool> renewingAfterUnauthorized = new AsyncLocal<bool>();

        /// <summary>
        /// Sets the flag, runs the retry and clears the flag in finally, so it is reset even when
        /// the retried call throws. When the retry is an async method, the flag is already true
        /// when that method starts, and its later continuations keep the value they captured even
        /// after this finally has reset it here.
        /// </summary>
        private static T RetryAfterUnauthorized<T>(Func<T> retry)
        {
            renewingAfterUnauthorized.Value = true;
            // Returning inside try means the retried call's result (or Task) is passed straight
            // back to the caller once the flag has been reset.
            try { return retry(); } finally { renewingAfterUnauthorized.Value = false; }
        }

        /// <summary>
        /// Void variant of the same guard, for retries that return nothing.
        /// </summary>
        private static void RetryAfterUnauthorized(Action retry)
        {
            renewingAfterUnauthorized.Value = true;
            try { retry(); } finally { renewingAfterUnauthorized.Value = false; }
        }

        /// <summary>
        /// Just an alias for BCUsername, so its first read can trigger the UserSetupHandler lookup.
        /// </summary>
        public string OutlookUserId
        {
            get
            {
                return BCUsername;
            }
        }

        /// <summary>
        /// Reads the SharePoint location for a matter. The result's MessageList always ends with
        /// three entries, site URL, site-relative path and folder-relative path, in that order; any
        /// value not read stays an empty string.
        /// </summary>
        internal OperationResult GetSharePointPath(string contactNo)
        {
            OperationResult result = new OperationResult();
            
            string siteUrl = string.Empty;
            string siteRelativePath = string.Empty;
            string folderRelativePath = string.Empty;

            try
            {
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetSharePoint"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new GetSharePoint
                {
                    MatterId = contactNo
                };

                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);

                IRestResponse response = restClient.Execute(request);

                // A 401 is retried only when this call is not already a retry; inside a retry it
                // falls through to the non-success branch and is thrown like any other error.
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    // The renewed token is stored before the retry, so the retried request picks
                    // it up when it adds its auth header.
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetSharePointPath(contactNo));
                }
                else if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }

                // The payload is a single semicolon-separated string, e.g. "A;B;C" gives site "A",
                // site path "B" and folder path "C".
                var pathsString = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;

                // Each part is read by index, so a payload with fewer than three parts throws
                // IndexOutOfRange partway through; the catch marks the result failed, and any
                // parts already read are kept.
                siteUrl = pathsString.Split(';')[0];
                siteRelativePath = pathsString.Split(';')[1];
                folderRelativePath = pathsString.Split(';')[2];
            }
            catch (Exception ex)
            {
                // The error is reported and recorded on the result, but execution still continues
                // to append the three path entries below.
                Helpers.ErrorMessage("" + ex.Message, "001", "GetSharePointPath", false);
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            // These appends run on both success and failure, so callers can always read three
            // entries from the end of MessageList.
            result.MessageList.Add(siteUrl);
            result.MessageList.Add(siteRelativePath);
            result.MessageList.Add(folderRelativePath);

            return result;
        }

        /// <summary>
        /// Asks the server to refresh the DMS for a contact and returns the server's boolean. The
        /// nullable return lets null (default for bool?) mean the call failed, which differs from a
        /// false answer.
        /// </summary>
        public bool? RefreshDMS(string contactNo)
        {
            try
            {
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "RefreshDMS"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new RefreshDMS
                {
                    ContactNo = contactNo
                };

                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);

                IRestResponse response = restClient.Execute(request);

                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => RefreshDMS(contactNo));
                }
                else if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }

                // OData single-value wrapper; Payload holds the boolean result.
                return JsonConvert.DeserializeObject<OdataResponseSingle<bool>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage("" + ex.Message, "002", "RefreshDMS", false);
            }

            // Only reached after the catch has run, so any failure returns null.
            return default;
        }

        /// <summary>
        /// Converts the full BC username into the short id that SearchMatter uses to filter its
        /// results page.
        /// </summary>
        public string ShortUserId
        {
            get
            {
                return this.GetUserId(this.OutlookUserId);
            }
        }

        /// <summary>
        /// Sends a to-do's new salesperson code. The returned OperationResult is marked failed and
        /// carries the error message when the call fails, and is returned as constructed when it
        /// succeeds.
        /// </summary>
        public OperationResult UpdateToDoSalesPerson(string todoNo, string salesPersonCode)
        {
            OperationResult operationResult = new OperationResult();

            try
            {
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "UpdateToDoSalesPerson"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new UpdateToDoSalesPerson
                {
                    TodoNo = todoNo,
                    SalesPersonCode = salesPersonCode
                };

                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);

                IRestResponse response = restClient.Execute(request);

                // Same 401 guard as the other calls; the retried call's OperationResult replaces
                // this one.
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => UpdateToDoSalesPerson(todoNo, salesPersonCode));
                }
                else if (!response.IsSuccessful)
                {
                    // Marks the failure before throwing; the catch below sets it again and adds
                    // the server's error text.
                    operationResult.Succes = false;
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage("" + ex.Message, "003", "UpdateToDoSalesPerson", false);
                operationResult.Succes = false;
                operationResult.AddMessage(ex.Message);
            }

            return operationResult;
        }

        /// <summary>
        /// Sends a new start date for a to-do as a string, passed on unchanged in the JSON body.
        /// </summary>
        public OperationResult UpdateToDoStartDate(string todoNo, string startDate)
        {
            OperationResult operationResult = new OperationResult();

            try
            {
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "UpdateToDoStartDate"));
                restClient.Timeout = -1;
                var request = new RestRequest(Method.POST);

                AddAuthHeaderToClient(request);
                var postBody = new UpdateToDoStartDate
                {
                    TodoNo = todoNo,
                    StartDate = startDate
                };

                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);

                IRestResponse response = restClient.Execute(request);

                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => UpdateToDoStartDate(todoNo, startDate));
                }
                else if (!response.IsSuccessful)
                {
                    operationResult.Succes = false;
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
            }
            catch (Exception ex)
            {
                // This catch only reports the error; failures after a response arrives are
                // reflected only by the Succes flag set in the non-success branch.
                Helpers.ErrorMessage("" + ex.Message, "004", "UpdateToDoStartDate", false);
            }

            return operationResult;
        }

        /// <summary>
        /// Sends a new description for a to-do and reports failure the same way as
        /// UpdateToDoSalesPerson.
        /// </summary>
        public OperationResult UpdateToDoDescription(string todoNo, string description)
        {
            OperationResult operationResult = new OperationResult();

            try
            {
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "UpdateToDoDescription"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new UpdateToDoDescription
                {
                    NewDescription = description,
                    TodoNo = todoNo,
                };

                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);

                IRestResponse response = restClient.Execute(request);

                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => UpdateToDoDescription(todoNo, description));
                }
                else if (!response.IsSuccessful)
                {
                    operationResult.Succes = false;
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage("" + ex.Message, "005", "UpdateToDoDescription", false);
                operationResult.Succes = false;
                operationResult.AddMessage(ex.Message);
            }

            return operationResult;
        }


        /// <summary>
        /// Built once by UserSetupHandler and cached in the static field; an empty value is treated
        /// as missing, so the build is tried again on the next read.
        /// </summary>
        public string CompleteNAVUrl
        {
            get
            {
                if (string.IsNullOrEmpty(completeNAVUrl))
                {
                    completeNAVUrl = new UserSetupHandler().BuildCompleteNAVUrl();
                }
                return completeNAVUrl;
            }
        }

        /// <summary>
        /// Same lazy pattern as CompleteNAVUrl: fetched from UserSetupHandler while the cached
        /// value is null or empty.
        /// </summary>
        public string BCUsername
        {
            get
            {
                if (string.IsNullOrEmpty(bcUsername))
                {
                    bcUsername = new UserSetupHandler().GetBCUsername();
                }
                return bcUsername;
            }
        }

        public static string fix_url(string service_url)
        {
            if (!service_url.StartsWith("https://api"))
                return service_url + "?tenant=default";
            else
                return service_url;
        }

        /// <summary>
        /// Two-step search: the POST to DoSearch makes the server run the search, and the results
        /// are then read from the searchResults page. Any failure, a non-"SearchDone" status or an
        /// empty page gives an empty array, so callers cannot tell errors from no hits.
        /// </summary>
        public SearchResult[] SearchMatter(string SearchWord, bool JobsOnly, string jobContactType, string archivedJobContactType)
        {
            try
            {
                UserSetupHandler setup = new UserSetupHandler();
                var searchFunction = new DoSearchFunction
                {
                    SearchWord = SearchWord
                };

                // Invoke the function for execution via POST
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "DoSearch"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(searchFunction), ParameterType.RequestBody);
                IRestResponse response = restClient.Execute(request);
                
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => SearchMatter(SearchWord, JobsOnly, jobContactType, archivedJobContactType));
                }
                else if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }

                // The status is compared after lowercasing, so "SearchDone" in any casing
                // continues. The results page is filtered on myUserId equal to ShortUserId, with
                // single quotes doubled for the OData literal, e.g. O'Neil becomes O''Neil; a null
                // id gives an empty filter value.
                string result = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;

                // The status should be updated to SearchDone if the search was successful
                if (result.ToLower() == "searchdone")
                {
                    //###### Get Page
                    IRestResponse pageResponse = GetPageApiResponse("searchResults", "?$filter=myUserId eq '" + (ShortUserId ?? "").Replace("'", "''") + "'", "");
                    
                    // A 401 on the page read reruns the whole search, including the DoSearch POST.
                    if (Helpers.IsUnauthorized(pageResponse) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return RetryAfterUnauthorized(() => SearchMatter(SearchWord, JobsOnly, jobContactType, archivedJobContactType));
                    }
                    else if (!pageResponse.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(pageResponse.Content);
                        throw new Exception(error.Error.Message);
                    }
                    OdataResponse<SearchResult> list = JsonConvert.DeserializeObject<OdataResponse<SearchResult>>(pageResponse.Content);

                    // An empty page skips both returns below and ends at the empty array after the
                    // try block.
                    if (list.Payload.Count() > 0)
                    {
                        var searchResults = list.Payload;

                        // JobsOnly narrows to the two job contact types only when at least one
                        // result has one of them; otherwise every result is returned. E.g. three
                        // results with none of those types returns all three even with JobsOnly
                        // set.
                        if (JobsOnly && searchResults.Where(x => x.ContactType == jobContactType || x.ContactType == archivedJobContactType).Count() > 0)
                        {
                            return searchResults.Where(x => x.ContactType == jobContactType || x.ContactType == archivedJobContactType).ToArray();
                        }
                        else
                            return searchResults.ToArray();
                    }
                }
                else
                {
                    // Any other status text becomes the exception message, so it is what gets
                    // reported.
                    throw new Exception(result);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage("" + ex.Message, "006", "DoSearch", false);
            }

            // Reached on failure or when the page had no rows.
            return new SearchResult[] { };
        }

        /// <summary>
        /// Same flow as SearchMatter, but the DoSearch POST is awaited; the results-page read and
        /// its retry check still run synchronously on the calling thread.
        /// </summary>
        public async Task<SearchResult[]> SearchMatterAsync(string SearchWord, bool JobsOnly, string jobContactType, string archivedJobContactType)
        {
            try
            {
                UserSetupHandler setup = new UserSetupHandler();
                var searchFunction = new DoSearchFunction
                {
                    SearchWord = SearchWord
                };

                // Invoke the function for execution via POST
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "DoSearch"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(searchFunction), ParameterType.RequestBody);

                // Only this request is awaited, so the AsyncLocal flag read below is the one this
                // call started with.
                IRestResponse response = await restClient.ExecuteAsync(request);
                
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // T here is Task<SearchResult[]>, so the helper returns the retried task,
                    // which is then awaited.
                    return await RetryAfterUnauthorized(() => SearchMatterAsync(SearchWord, JobsOnly, jobContactType, archivedJobContactType));
                }
                else if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
  
                string result = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
                
                // The status should be updated to SearchDone if the search was successful
                if (result.ToLower() == "searchdone")
                {
                    //###### Get Page
                    IRestResponse pageResponse = GetPageApiResponse("searchResults", "?$filter=myUserId eq '" + (ShortUserId ?? "").Replace("'", "''") + "'", "");
                    
                    // A 401 on the page read restarts the whole async search, as in the
                    // synchronous version.
                    if (Helpers.IsUnauthorized(pageResponse) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return await RetryAfterUnauthorized(() => SearchMatterAsync(SearchWord, JobsOnly, jobContactType, archivedJobContactType));
                    }
                    else if (!pageResponse.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(pageResponse.Content);
                        throw new Exception(error.Error.Message);
                    }
                    OdataResponse<SearchResult> list = JsonConvert.DeserializeObject<OdataResponse<SearchResult>>(pageResponse.Content);

                    if (list.Payload.Count() > 0)
                    {
                        var searchResults = list.Payload;

                        if (JobsOnly && searchResults.Where(x => x.ContactType == jobContactType || x.ContactType == archivedJobContactType).Count() > 0)
                        {
                            return searchResults.Where(x => x.ContactType == jobContactType || x.ContactType == archivedJobContactType).ToArray();
                        }
                        else
                            return searchResults.ToArray();
                    }
                }
                else
                {
                    throw new Exception(result);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage("" + ex.Message, "006", "DoSearch", false);
            }

            return new SearchResult[] { };
        }

        /// <summary>
        /// Asks the server for the case number that matches a document file name, using the text
        /// before the first "_v", e.g. "ABC123_v2.docx" sends "ABC123". Returns an empty string
        /// when there is no "_v", nothing before it, or any failure; a null name throws inside the
        /// try and ends the same way.
        /// </summary>
        public string GetMatterNoFromFileName(string fileName)
        {
            try
            {
                // Names without the marker never reach the server.
                if (fileName.IndexOf("_v") == -1)
                {
                    return string.Empty;
                }
                // A name such as "_v1.docx" has an empty prefix and is also rejected locally.
                if (string.IsNullOrEmpty(fileName.Substring(0, fileName.IndexOf("_v"))))
                {
                    return string.Empty;
                }

                var getCaseNoFromDocumentFileName = new GetCaseNoFromDocumentFileName
                {
                    FileName = fileName.Substring(0, fileName.IndexOf("_v"))
                };

                // Invoke the function for execution via POST
                RestClient restClient = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetCaseNoFromDocumentFileName"));
                restClient.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(getCaseNoFromDocumentFileName), ParameterType.RequestBody);

                IRestResponse response = restClient.Execute(request);
                
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetMatterNoFromFileName(fileName));
                }
                else if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
  
                // Any failure is reported with code 007 and falls through to the empty string
                // below.
                return JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage("" + ex.Message, "007", "GetCaseNoFromDocumentFileName", false);
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns the first message of GetMattersFromEmail's result into a list of matter numbers
        /// split on '¤', dropping blank entries, e.g. "M1¤M2¤" gives M1 and M2. A failed result
        /// gives an empty list.
        /// </summary>
        public List<string> GetMatterListFromEmail(string email, string subject)
        {
            OperationResult operationResult = GetMattersFromEmail(email, subject);

            var listOfMatters = new List<string>();
            try
            {
                // On failure the split is skipped and the empty list is filtered and returned.
                if (operationResult.Succes)
                {
                    string result = operationResult.MessageList.First();
                    // First() throws when MessageList is empty; the catch then returns the list as
                    // it stands.
                    listOfMatters = result.Split('¤').ToList();
                }
                return listOfMatters.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            }
            catch
            {
                // Returns the unfiltered list, which is empty unless the split had already
                // finished.
                return listOfMatters;
            }
        }

        //=================================================== TIMEREG

        public async Task<List<DimensionValues>> TimeDimensionValueAsync()
        {
            // Three layers are tried in order: the in-object list, the raw JSON kept in
            // MemoryCacheForAddin under "dimensionValues", then the page API. A null or empty list
            // counts as missing, so an empty answer is fetched again on the next call.
            if (TimeDimensionValueList == null || TimeDimensionValueList.Count == 0)
            {
                string functionName = "dimensionValues";

                //First try to get from cache
                string payload = MemoryCacheForAddin.Instance.Get<string>(functionName);

                try
                {
                    // A blank cached payload counts as a cache miss.
                    if (string.IsNullOrWhiteSpace(payload))
                    {
                        //Then try to get from service
                        IRestResponse response = await GetPageApiResponseAsync(functionName);
                        
                        if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken(true);
                            return await RetryAfterUnauthorized(() => TimeDimensionValueAsync());
                        }
                        else if (!response.IsSuccessful)
                        {
                            var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                            throw new Exception(error.Error.Message);
                        }

                        // Only a successful response reaches this point, so error bodies are never
                        // cached; the raw JSON is kept with the ThirtyFiveMinutes expiry.
                        payload = response.Content;
                        //If service returns a Value then add it to the cache.
                        MemoryCacheForAddin.Instance.Set(functionName, payload, Helpers.GetExpireTime(ExpireTime.ThirtyFiveMinutes));
                    }

                    // Both cached and freshly fetched payloads are parsed here, so cache hits also
                    // refill the in-object list.
                    TimeDimensionValueList = JsonConvert.DeserializeObject<OdataResponse<DimensionValues>>(payload).Payload;
                }
                catch (Exception ex)
                {
                    Helpers.ErrorMessage("" + ex.Message, "008", functionName, false);
                }
            }

            // After a failure this returns whatever the list held before, possibly null.
            return TimeDimensionValueList;
        }

        /// <summary>
        /// Blocking twin of TimeDimensionValueAsync, sharing the same list, cache key, expiry and
        /// error code 008.
        /// </summary>
        public List<DimensionValues> TimeDimensionValue()
        {
            if (TimeDimensionValueList == null || TimeDimensionValueList.Count == 0)
            {
                string functionName = "dimensionValues";

                //First try to get from cache
                string payload = MemoryCacheForAddin.Instance.Get<string>(functionName);

                try
                {
                    // Same cache check as the async version; the page is requested without a
                    // filter or extra argument.
                    if (string.IsNullOrWhiteSpace(payload))
                    {
                        //Then try to get from service
                        IRestResponse response = GetPageApiResponse(functionName, "", "");
                        
                        if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken(true);
                            return RetryAfterUnauthorized(() => TimeDimensionValue());
                        }
                        else if (!response.IsSuccessful)
                        {
                            var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                            throw new Exception(error.Error.Message);
                        }

                        payload = response.Content;

                        //If service returns a Value then add it to the cache.
                        MemoryCacheForAddin.Instance.Set(functionName, payload, Helpers.GetExpireTime(ExpireTime.ThirtyFiveMinutes));
                    }

                    TimeDimensionValueList = JsonConvert.DeserializeObject<OdataResponse<DimensionValues>>(payload).Payload;
                }
                catch (Exception ex)
                {
                    Helpers.ErrorMessage("" + ex.Message, "008", functionName, false);
                }
            }

            return TimeDimensionValueList;
        }


        /// <summary>
        /// Looks up one company by id and returns its DisplayName, or its Name when DisplayName is
        /// null or empty. Any failure is reported with code 339 and gives an empty string.
        /// </summary>
        public string GetCompanyDisplayname(string companyID)
        {
            string displayName = "";

            try
            {
                UserSetupHandler setup = new UserSetupHandler();
                // The company URL template holds {TenantID} and {BCEnvironment} placeholders,
                // filled from the user setup.
                string companyApiUrl = GetBCCompanyUrl().Replace("{TenantID}", setup.GetTenantID()).Replace("{BCEnvironment}", setup.GetBCEnvironment());

                // The id is appended in OData key form, e.g. id X gives the company URL followed
                // by "(X)".
                IRestResponse response = GetCompaniesApiResponse(companyApiUrl + "(" + companyID + ")", setup.GetTenantID(), setup.GetClientID());
                
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetCompanyDisplayname(companyID));
                }
                else if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                var company = JsonConvert.DeserializeObject<BCCompany>(response.Content);

                // Falls back to Name so a company without a display name still shows something.
                displayName = string.IsNullOrEmpty(company.DisplayName) ? company.Name : company.DisplayName;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "339", "GetCompanyDisplayname", false);
            }
            return displayName;
        }

        /// <summary>
        /// Lists the BC companies for the given API URL, tenant and client. With checkConnection
        /// set, failures are not reported and just return an empty list.
        /// </summary>
        public List<BCCompany> GetBCCompanies(string url, string tenantID, string clientID, bool checkConnection = false, bool refresh = false)
        {
            List<BCCompany> result = new List<BCCompany>();
            try
            {
                string entry = "bcCompanies";
                string payload = "";
                // Either flag skips the cache read and forces a live request; a successful
                // response is still cached afterwards.
                if (!checkConnection && !refresh) payload = MemoryCacheForAddin.Instance.Get<string>(entry);
                if (string.IsNullOrWhiteSpace(payload))
                {

                    IRestResponse response = GetCompaniesApiResponse(url, tenantID, clientID);
                    
                    if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                    {
                        // The renewed token is requested for the tenant and client passed in, not
                        // the stored setup values.
                        token = new UserSetupHandler().GetToken(true, tenantID, clientID);
                        // The retry passes only url, tenantID and clientID, so both flags take
                        // their default false: it may answer from the cache, and it reports
                        // failures even when checkConnection was set.
                        return RetryAfterUnauthorized(() => GetBCCompanies(url, tenantID, clientID));
                    }
                    else if (!response.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                        throw new Exception(error.Error.Message);
                    }

                    payload = response.Content;

                    //If service returns a Value then add it to the cache.
                    if (!string.IsNullOrWhiteSpace(payload)) MemoryCacheForAddin.Instance.Set(entry, payload, Helpers.GetExpireTime(ExpireTime.ThirtyFiveMinutes));
                }
                // Cached and live payloads are parsed the same way; a parse failure leaves result
                // as the empty list.
                result = JsonConvert.DeserializeObject<OdataResponse<BCCompany>>(payload).Payload;
            }
            catch (Exception ex)
            {
                // Connection checks stay silent so the caller can treat an empty list as a failed
                // connection.
                if (!checkConnection)
                {
                    Helpers.ErrorMessage("" + ex.Message, "009", "GetBCCompanies", false);
                }
            }
            return result;
        }
    }
}
