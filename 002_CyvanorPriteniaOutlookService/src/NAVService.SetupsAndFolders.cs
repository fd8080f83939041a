/*
 * Reads setup records, interaction templates and contact folder and entry lists from the web API
 * for the Outlook add-in, and turns each OData response into a plain result. Most setup readers
 * follow one pattern. They look up the raw JSON under a fixed key in MemoryCacheForAddin, fetch it
 * with GetPageApiResponse when the entry is blank, and store it until Helpers.GetExpireTime before
 * deserializing it. Several readers share the "outlookSetup" key, so whichever runs first fills
 * that entry for the rest. On an unauthorized response a new token comes from UserSetupHandler and
 * the call is repeated through RetryAfterUnauthorized, unless renewingAfterUnauthorized is already
 * set. Other failures are reported through Helpers.ErrorMessage with a per-method code, and the
 * caller gets a fallback value instead of an exception.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.User;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        /// <summary>
        /// The filtered result is stored in the InteractionTemplate field and that field is
        /// returned. When nothing new matches, the caller gets whatever an earlier call left there.
        /// This includes an empty payload.
        /// </summary>
        public InteractionTemplates[] GetInteractionTemplate(string MergeGroupFilter = null, bool filter_isused = false, bool show_all = false)
        {
            // The name is both the cache key and the first argument of GetPageApiResponse, so the
            // cached string is the raw response body for that name.
            string functionName = "interactionTemplates";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                // A blank cached value counts as a miss and triggers a fetch. A hit skips the API
                // entirely, so template changes show up only after the entry expires.
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    // The two empty strings ask for the first page with no filter. Only this one
                    // response is cached and parsed, and any next link it carries is not followed.
                    var response = GetPageApiResponse(functionName, "", "");
                    // Only an unauthorized reply is retried, and only while
                    // renewingAfterUnauthorized is false. With the flag set, the reply falls
                    // through to the IsSuccessful check and ends in the error message below.
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        // The new token is stored in the shared token field before the call is
                        // repeated, and the repeated call passes the same filter arguments.
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetInteractionTemplate(MergeGroupFilter, filter_isused, show_all));
                    }
                    // The error body is parsed as an ErrorRoot and its message becomes the
                    // exception text. Any exception raised while parsing that body lands in the
                    // same catch below.
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    // The entry is written only after a successful response. A failure leaves the
                    // cache empty, so the next call asks the API again.
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                // Parsing runs on every call, cached or not, so each call builds fresh template
                // objects from the stored JSON.
                var interactionTemplates = JsonConvert.DeserializeObject<OdataResponse<InteractionTemplates>>(jsonString).Payload;
                if (interactionTemplates.Count() > 0)
                {
                    // A non-empty filter keeps only templates with that exact MergeGroupCode, and
                    // yields an empty array when none match. The comparison is ordinal and case-sensitive.
                    if (!string.IsNullOrEmpty(MergeGroupFilter))
                    {
                        // The filtered array replaces the field. A later call whose payload is
                        // empty therefore returns this filtered set, not the full list.
                        InteractionTemplate = interactionTemplates.Where(i => i.MergeGroupCode == MergeGroupFilter).ToArray();
                    }
                    else if (string.IsNullOrEmpty(MergeGroupFilter))
                    {
                        InteractionTemplate = interactionTemplates.ToArray();
                    }
                }
                return InteractionTemplate;
            }
            catch (Exception ex)
            {
                // The message is shown with code "035". Control then falls through to return the
                // field, which holds the result of the last call that reached the assignment.
                Helpers.ErrorMessage(ex.Message, "035", functionName);
            }
            return InteractionTemplate;
        }

        /// <summary>
        /// Reads the "cyvanorLegalSetup" entry with the same cache-then-fetch steps and copies its
        /// three contact-type fields into a PriteniaSetup.
        /// </summary>
        public PriteniaSetup GetPriteniaSetup()
        {
            var functionName = "cyvanorLegalSetup";
            // Created before the try so that the error path can still return it.
            PriteniaSetup returnVal = new PriteniaSetup();
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                if (string.IsNullOrEmpty(jsonString))
                {
                    var response = GetPageApiResponse(functionName, "", "");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetPriteniaSetup());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }

                // The rows are CyvanorLegalSetup records. Fields are renamed on copy; for example,
                // ArchiveJobContactType lands in ArchivedJobContactType.
                var aSetup = JsonConvert.DeserializeObject<OdataResponse<CyvanorLegalSetup>>(jsonString).Payload;
                if (aSetup.Count() > 0)
                {
                    // Each row overwrites the previous one. With three rows the values of the
                    // third are returned, and with one row that row's values are returned.
                    foreach (var item in aSetup)
                    {
                        returnVal.ClientContactType = item.ClientContactType;
                        returnVal.JobContactType = item.JobContactType;
                        returnVal.ArchivedJobContactType = item.ArchiveJobContactType;
                    }
                }
            }
            catch (Exception ex)
            {
                // Code "036". Control then reaches the return below with whatever returnVal holds
                // at that point.
                Helpers.ErrorMessage(ex.Message, "036", functionName);
            }

            // When the call fails or returns no rows, a default-constructed PriteniaSetup is
            // returned, not null.
            return returnVal;
        }

        /// <summary>
        /// Returns TimeregistrationJobJnlTmplt from the shared "outlookSetup" rows, or an empty
        /// string when there are no rows or the call fails.
        /// </summary>
        public string GetTimeRegJobJnlTmplt()
        {
            var functionName = "outlookSetup";
            string returnVal = "";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    var response = GetPageApiResponse(functionName, "", "");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetTimeRegJobJnlTmplt());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                var setupOutlook = JsonConvert.DeserializeObject<OdataResponse<OutlookSetup>>(jsonString).Payload;
                if (setupOutlook.Count > 0)
                {
                    // Every row is visited and each assignment replaces the last, so the final
                    // row's value wins, even if it is null.
                    foreach (var item in setupOutlook)
                    {
                        returnVal = item.TimeregistrationJobJnlTmplt;
                    }
                }
            }
            catch (Exception ex)
            {
                // Code "037". The empty string set above is what the caller receives.
                Helpers.ErrorMessage(ex.Message, "037", functionName);
            }

            return returnVal;
        }

        /// <summary>
        /// Async twin of GetTimeDimensionDefault. It shares the TimeDimensionString field and the
        /// "outlookSetup" cache entry with it, and awaits GetPageApiResponseAsync, which is given
        /// only the entry name.
        /// </summary>
        public async Task<string> GetTimeDimensionDefaultAsync()
        {
            // A non-empty TimeDimensionString returns at once without touching the cache. An empty
            // one, which includes a setup with no dimension, sends every call back to the cache or
            // the API.
            if (!string.IsNullOrEmpty(TimeDimensionString))
            {
                return TimeDimensionString;
            }
            var functionName = "outlookSetup";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                string returnVal = "";
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    var response = await GetPageApiResponseAsync(functionName);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        // The retried call passes through the TimeDimensionString check again, so
                        // a value stored in the meantime is returned directly.
                        return await RetryAfterUnauthorized(() => GetTimeDimensionDefaultAsync());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                var setupOutlook = JsonConvert.DeserializeObject<OdataResponse<OutlookSetup>>(jsonString).Payload;
                if (setupOutlook.Count > 0)
                {
                    // Only the first row is read. A null or empty dimension leaves returnVal as an
                    // empty string.
                    if (!String.IsNullOrEmpty(setupOutlook[0].TimeRegistrationDimension))
                    {
                        returnVal = setupOutlook[0].TimeRegistrationDimension;
                    }
                }
                // When nothing was found the field is set to "", which does not pass the
                // early-return check, so the lookup repeats on the next call.
                TimeDimensionString = returnVal;
            }
            catch (Exception ex)
            {
                // The field is not touched on failure. Because the early return did not fire, it
                // was empty, so the caller receives that empty value.
                Helpers.ErrorMessage(ex.Message, "038", functionName);
            }

            return TimeDimensionString;
        }

        /// <summary>
        /// Reads the flag from the object GetUserSetup returns. None of this file's cache, token or
        /// error handling runs here, so GetUserSetup alone decides what happens on failure.
        /// </summary>
        public bool GetTimestampBeforeFilename()
        {
            return (GetUserSetup().TimestampBeforeFilename);
        }

        /// <summary>
        /// Reads ShowSubFolders from the first "outlookSetup" row, and the answer is false when
        /// there are no rows or an error occurs. The result is not kept in a field, so each call
        /// parses the cached JSON again.
        /// </summary>
        public bool GetShowSubFolders()
        {

            var functionName = "outlookSetup";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            bool showSubFolders = false;
            try
            {
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    var response = GetPageApiResponse(functionName, "", "");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetShowSubFolders());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                var setupOutlook = JsonConvert.DeserializeObject<OdataResponse<OutlookSetup>>(jsonString).Payload;
                if (setupOutlook.Count > 0)
                {
                    showSubFolders = setupOutlook[0].ShowSubFolders;
                }
            }
            catch (Exception ex)
            {
                // Code "0381" tells this failure apart from the "038" used by the dimension
                // readers on the same cache entry.
                Helpers.ErrorMessage(ex.Message, "0381", functionName);
            }

            return showSubFolders;
        }

        /// <summary>
        /// Synchronous form of GetTimeDimensionDefaultAsync, with the same early return through
        /// TimeDimensionString. GetPriteniaOutlookSetup calls this version to fill its
        /// TimeRegistrationDimension.
        /// </summary>
        public string GetTimeDimensionDefault()
        {
            if (!string.IsNullOrEmpty(TimeDimensionString))
            {
                return TimeDimensionString;
            }
            var functionName = "outlookSetup";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                string returnVal = "";
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    var response = GetPageApiResponse(functionName, "", "");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetTimeDimensionDefault());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                var setupOutlook = JsonConvert.DeserializeObject<OdataResponse<OutlookSetup>>(jsonString).Payload;
                if (setupOutlook.Count > 0)
                {
                    if (!String.IsNullOrEmpty(setupOutlook[0].TimeRegistrationDimension))
                    {
                        returnVal = setupOutlook[0].TimeRegistrationDimension;
                    }
                }
                // Storing "" here does not stop later lookups, because the check above only
                // returns early on a non-empty value.
                TimeDimensionString = returnVal;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "038", functionName);
            }

            return TimeDimensionString;
        }

        /// <summary>
        /// Reads the shared "outlookSetup" entry and keeps the outcome in the HideEmployee field.
        /// </summary>
        public bool GetHideEmployeTimeReg()
        {
            // Only a stored true short-circuits. A stored false looks the same as not loaded yet,
            // so false results repeat the cache lookup and parse on each call.
            if (HideEmployee)
            {
                return HideEmployee;
            }
            var functionName = "outlookSetup";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                bool returnVal = false;
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    var response = GetPageApiResponse(functionName, "", "");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetHideEmployeTimeReg());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                var setupOutlook = JsonConvert.DeserializeObject<OdataResponse<OutlookSetup>>(jsonString).Payload;
                if (setupOutlook.Count > 0)
                {
                    returnVal = true;
                }
                HideEmployee = returnVal;
            }
            catch (Exception ex)
            {
                // Code "039". HideEmployee keeps its earlier value, which is false here, because a
                // true value would have returned early.
                Helpers.ErrorMessage(ex.Message, "039", functionName);
            }

            return HideEmployee;
        }

        /// <summary>
        /// This builds one object from the shared "outlookSetup" cache entry. When there are no
        /// rows or an error occurs, the defaults of a new PriteniaOutlookSetup are returned.
        /// </summary>
        public PriteniaOutlookSetup GetPriteniaOutlookSetup()
        {
            PriteniaOutlookSetup returnVal = new PriteniaOutlookSetup();
            var functionName = "outlookSetup";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    var response = GetPageApiResponse(functionName, "", "");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return RetryAfterUnauthorized(() => GetPriteniaOutlookSetup());
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime());
                }
                var setupOutlook = JsonConvert.DeserializeObject<OdataResponse<OutlookSetup>>(jsonString).Payload;
                if (setupOutlook.Count > 0)
                {
                    // Each row overwrites every property, so with several rows the last row
                    // decides the whole result.
                    foreach (var item in setupOutlook)
                    {
                        returnVal.DefaultDocCreationFolder = item.DefaultDocCreationFolder;
                        returnVal.DefaultEmailfolder = item.DefaultEmailFolder;
                        returnVal.DefaultFolderForAttachments = item.DefaultFolderForAttachments;
                        returnVal.DefaultWorkTypeCode = item.DefaultWorkTypeCode;
                        returnVal.DefaultUsageCategoryCode = item.DefaultUsageCategory;
                        returnVal.DefaultWorkTypeMail = item.DefaultWorkTypeMail;
                        returnVal.EmailSubject = item.EmailSubjectString;
                        returnVal.JournalizeOnArchivedMatters = item.JournalizeOnArchivedMatters;
                        // Two flags are stored inverted. A true HideTimeRecording gives
                        // TimeRegistrationActive false, and a true HidePriteniaVisibilityToggle
                        // gives ShowHideActionPaneActive false.
                        returnVal.TimeRegistrationActive = !item.HideTimeRecording;
                        returnVal.ShowHideActionPaneActive = !item.HidePriteniaVisibilityToggle;
                        returnVal.timeUrl = item.TimeWebClientUrl;
                        returnVal.cmiURL = item.CmiWebClientUrl;
                        returnVal.icURL = item.IcWebClientUrl;
                        // Set to true whenever at least one row exists; no row field feeds it.
                        returnVal.UseAsynchJournalization = true;
                        returnVal.SharepointDefaultUsername = item.SharePointDefaultUser;
                        returnVal.SharepointDefaultPassword = item.SharePointDefaultPassword;
                        returnVal.Timeregistration_JobJnl_Tmplt = item.TimeregistrationJobJnlTmplt;
                        returnVal.OpenPDFsInBrowser = item.OpenPDFsInBrowser;
                        returnVal.Outlook_Help_URL = item.OutlookHelpUrl;
                        returnVal.UseFullTextSearch = item.UseFullTextSearch;
                        returnVal.MatterPrefixText = item.MatterPrefixText;
                        returnVal.AppFocusDelay = item.AppFocusDelay;
                        // The dimension comes from GetTimeDimensionDefault, not from the row being
                        // copied. That method reads TimeDimensionString or the first row of the
                        // same cache entry, and it is called once per row.
                        returnVal.TimeRegistrationDimension = GetTimeDimensionDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                // Code "040". The defaults or partly filled object in returnVal are returned.
                Helpers.ErrorMessage(ex.Message, "040", functionName);
            }

            return returnVal;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted OData filter literal; for
        /// example, a'b becomes a''b. Null is returned as null, and the string concatenation at the
        /// call sites then treats it as empty, giving contactNo eq ''.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Collects every contact folder and every contact entry for contactNo by following
        /// NextLink through all pages of both endpoints, and returns them as a pair. Nothing is
        /// cached, so each call goes to the API.
        /// </summary>
        public Tuple<ContactFolder[], List<ContactEntry>> GetContactFolderAndEntries(string contactNo)
        {
            try
            {
                IRestResponse response;
                IEnumerable<ContactFolder> returnValFolders = new List<ContactFolder>();
                var nextLink = "";
                var firstCall = true;
                // firstCall forces at least one request. After that, the loop runs while the
                // previous page carried a NextLink. The | operator evaluates both sides, and
                // neither side has side effects.
                while (!String.IsNullOrEmpty(nextLink) | firstCall)
                {
                    firstCall = false;
                    // On the first pass nextLink is empty, so the filtered first page is
                    // requested. Later passes hand over the NextLink of the previous page.
                    response = GetPageApiResponse("contFolders", "?$filter=contactNo eq \'" + EscapeFilterValue(contactNo) + "\'", nextLink);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        // A renewal restarts the whole method, so any folder pages already read
                        // are dropped and fetched again.
                        return RetryAfterUnauthorized(() => GetContactFolderAndEntries(contactNo));
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    var folderPage = JsonConvert.DeserializeObject<OdataResponse<ContactFolder>>(response.Content);
                    // Concat only builds a lazy chain over the pages and copies nothing yet. The
                    // chain is enumerated when the result is built, after all pages have been read.
                    returnValFolders = returnValFolders.Concat(folderPage.Payload);
                    nextLink = folderPage.NextLink;
                }
                List<ContactEntry> returnValEntries = new List<ContactEntry>();
                // Both loop variables are reset so the entries loop starts from its own first
                // page.
                nextLink = ""; firstCall = true;
                while (!String.IsNullOrEmpty(nextLink) | firstCall)
                {
                    firstCall = false;
                    response = GetPageApiResponse("contactEntries", "?$filter=contactNo eq \'" + EscapeFilterValue(contactNo) + "\'", nextLink);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        // An unauthorized reply here also restarts from the folders, so in that
                        // case the folders are read twice.
                        return RetryAfterUnauthorized(() => GetContactFolderAndEntries(contactNo));
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    var entryPage = JsonConvert.DeserializeObject<OdataResponse<ContactEntry>>(response.Content);
                    // ToList copies the list so far after each page. With pages of 50, 50 and 20
                    // entries, the list ends with 120 items.
                    returnValEntries = returnValEntries.Concat(entryPage.Payload).ToList();
                    nextLink = entryPage.NextLink;
                }

                // Count() enumerates the lazy Concat chain and ToArray enumerates it again. An
                // empty chain gives a new zero-length array.
                ContactFolder[] returnFolders = returnValFolders.Count() > 0 ? returnValFolders.ToArray() : new ContactFolder[0];
                return new Tuple<ContactFolder[], List<ContactEntry>>(returnFolders, returnValEntries);
            }
            catch (Exception ex)
            {
                // Code "640" with a fixed label. A failure after some pages were read discards
                // that partial data.
                Helpers.ErrorMessage(ex.Message, "640", "Get contact entries and contact folders");
            }

            // A failure yields two empty collections rather than null, so callers can read both
            // items of the pair without checks.
            return new Tuple<ContactFolder[], List<ContactEntry>>(new ContactFolder[0], new List<ContactEntry>());
        }

        /// <summary>
        /// Same paging and result as GetContactFolderAndEntries. The difference is that the renewal
        /// path awaits the retried async call.
        /// </summary>
        public async Task<Tuple<ContactFolder[], List<ContactEntry>>> GetContactFolderAndEntriesAsync(string contactNo)
        {
            try
            {
                IRestResponse response;
                IEnumerable<ContactFolder> returnValFolders = new List<ContactFolder>();
                var nextLink = "";
                var firstCall = true;
                while (!String.IsNullOrEmpty(nextLink) | firstCall)
                {
                    firstCall = false;
                    response = GetPageApiResponse("contFolders", "?$filter=contactNo eq \'" + EscapeFilterValue(contactNo) + "\'", nextLink);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        return await RetryAfterUnauthorized(() => GetContactFolderAndEntriesAsync(contactNo));
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                    
                    var folderPage = JsonConvert.DeserializeObject<OdataResponse<ContactFolder>>(response.Content);
                    returnValFolders = returnValFolders.Concat(folderPage.Payload);
                    nextLink = folderPage.NextLink;
                }
                List<ContactEntry> returnValEntries = new List<ContactEntry>();
                nextLink = ""; firstCall = true;
                while (!String.IsNullOrEmpty(nextLink) | firstCall)
                {
                    firstCall = false;
                    response = GetPageApiResponse("contactEntries", "?$filter=contactNo eq \'" + EscapeFilterValue(contactNo) + "\'", nextLink);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        // As in the synchronous version, a renewal during the entries loop
                        // restarts from the folders.
                        return await RetryAfterUnauthorized(() => GetContactFolderAndEntriesAsync(contactNo));
                    }
                    if (!response.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);

                    var entryPage = JsonConvert.DeserializeObject<OdataResponse<ContactEntry>>(response.Content);
                    returnValEntries = returnValEntries.Concat(entryPage.Payload).ToList();
                    nextLink = entryPage.NextLink;
                }

                ContactFolder[] returnFolders = returnValFolders.Count() > 0 ? returnValFolders.ToArray() : new ContactFolder[0];
                return new Tuple<ContactFolder[], List<ContactEntry>>(returnFolders, returnValEntries);
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "640", "Get contact entries and contact folders");
            }

            return new Tuple<ContactFolder[], List<ContactEntry>>(new ContactFolder[0], new List<ContactEntry>());
        }

        /// <summary>
        /// Reads contact folders for contactNo with a single call to GetPageApiResponseAsync. Only
        /// the first page is used, and any NextLink in it is ignored.
        /// </summary>
        public async Task<ContactFolder[]> GetContactFolderAsync(string contactNo)
        {
            try
            {
                var response = await GetPageApiResponseAsync("contFolders", "?$filter=contactNo eq \'" + EscapeFilterValue(contactNo) + "\'");
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return await RetryAfterUnauthorized(() => GetContactFolderAsync(contactNo));
                }
                if (!response.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                var folderPage = JsonConvert.DeserializeObject<OdataResponse<ContactFolder>>(response.Content);
                // An empty page falls through to the new empty array at the end instead of
                // returning the payload list.
                if (folderPage.Payload.Count > 0)
                {
                    return folderPage.Payload.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Code "041", which GetContactFolder also uses.
                Helpers.ErrorMessage(ex.Message, "041", "ContactFolders");
            }

            return new ContactFolder[0];
        }

        /// <summary>
        /// Synchronous single-page version of GetContactFolderAsync. It makes one request with an
        /// empty next link, so folders beyond the first page are not returned.
        /// </summary>
        public ContactFolder[] GetContactFolder(string contactNo)
        {
            try
            {
                var response = GetPageApiResponse("contFolders", "?$filter=contactNo eq \'" + EscapeFilterValue(contactNo) + "\'", "");
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => GetContactFolder(contactNo));
                }
                if (!response.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
                var folderPage = JsonConvert.DeserializeObject<OdataResponse<ContactFolder>>(response.Content);
                if (folderPage.Payload.Count() > 0)
                {
                    return folderPage.Payload.ToArray();
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "041", "ContactFolders");
            }
            // Both the no-rows case and the error case end here with a new zero-length array.
            return new ContactFolder[0];
        }
    }
}
