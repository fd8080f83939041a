/*
 * Reads and changes a matter's parties through Business Central. Relation types come from the
 * relationTypes page and are cached as raw JSON for a day. A contact is turned into a party-editor
 * row by a codeunit call followed by a page read, and relations are created or updated through
 * PriteniaWSContactFunctions. Every call repeats once with a new token after an unauthorized
 * answer; the methods with out parameters raise renewingAfterUnauthorized themselves around that
 * retry. Relation writes blank the matter's contactRelations cache entry, and failures are logged
 * and become an empty list, null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Newtonsoft.Json;
using RestSharp;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        /// <summary>
        /// The relation types (page relationTypes), cached for a day. Empty on failure.
        /// </summary>
        public List<RelationType> GetRelationTypes()
        {
            // The page name doubles as the cache key and as the function name in the log.
            var functionName = "relationTypes";
            List<RelationType> result = new List<RelationType>();
            // The cache holds the raw response text, not the parsed list, so every call
            // deserializes a fresh list that the caller may change.
            string payload = MemoryCacheForAddin.Instance.Get<string>(functionName);
            try
            {
                // A missing or blank cached entry counts as no cache, so an entry overwritten with
                // an empty string is fetched again.
                if (string.IsNullOrWhiteSpace(payload))
                {
                    IRestResponse response = GetPageApiResponse(functionName, "", "");
                    if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true);
                        return RetryAfterUnauthorized(() => GetRelationTypes());
                    }
                    if (!response.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                        throw new Exception(error.Error.Message);
                    }
                    payload = response.Content;
                    // Only a successful response reaches the cache; an error throws before this
                    // line and leaves the entry as it was.
                    MemoryCacheForAddin.Instance.Set(functionName, payload, Helpers.GetExpireTime(ExpireTime.Day));
                }
                // Cached and freshly fetched text go through the same parse; if the text fails to
                // parse, the catch leaves the empty list as the result.
                result = JsonConvert.DeserializeObject<OdataResponse<RelationType>>(payload).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "806", functionName, false);
            }
            return result;
        }

        /// <summary>
        /// A contact as a party-editor row: the codeunit puts the contact into a new contactSearches
        /// row of this user and answers with its line number, which is then read from the page.
        /// Null on failure.
        /// </summary>
        public ContactSearch GetContactSearch(string contactNo)
        {
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "GetContactSearch"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new GetContactSearch
                {
                    ContactNo = contactNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetContactSearch(contactNo));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                // The codeunit answers only with the line number of the row it created for this
                // user.
                int lineNo = JsonConvert.DeserializeObject<OdataResponseSingle<int>>(response.Content).Payload;

                IRestResponse pageResponse = GetPageApiResponse("contactSearches", "?$filter=userId eq '" + (ShortUserId ?? "").Replace("'", "''") + "' and lineNo eq " + lineNo, "");
                if (Helpers.IsUnauthorized(pageResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // A rejection of the page read repeats the whole method, so the codeunit is
                    // called again and a new line number is read.
                    return RetryAfterUnauthorized(() => GetContactSearch(contactNo));
                }
                if (!pageResponse.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(pageResponse.Content);
                    throw new Exception(error.Error.Message);
                }
                // FirstOrDefault gives null when no row matches, which is the same result as a
                // failure.
                return JsonConvert.DeserializeObject<OdataResponse<ContactSearch>>(pageResponse.Content).Payload.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "807", "GetContactSearch", false);
            }
            return null;
        }

        /// <summary>
        /// Relates a contact, and optionally one of its contact persons, to a matter. On failure
        /// errorMessage holds the server's reason.
        /// </summary>
        public bool CreateContactRelation(string matterNo, string contactNo, string contactPersonNo, string relationType, out string errorMessage)
        {
            // errorMessage must be assigned before any return, so it starts empty and is filled
            // only in the catch.
            errorMessage = "";
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "CreateRelation"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new CreateRelation
                {
                    MatterNo = matterNo,
                    ContactNo = contactNo,
                    ContactPersonNo = contactPersonNo,
                    RelationType = relationType
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // An out parameter can't be used inside a lambda, so the retry is made
                    // directly. The flag is raised so that a second rejection isn't retried, and
                    // the finally lowers it even if the retry throws.
                    renewingAfterUnauthorized.Value = true;
                    try { return CreateContactRelation(matterNo, contactNo, contactPersonNo, relationType, out errorMessage); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                // The relation list of the matter is read again on its next use.
                MemoryCacheForAddin.Instance.Set("contactRelations" + matterNo, "", Helpers.GetExpireTime(ExpireTime.Five));
                // True as soon as the server accepts the call; the response body is not read.
                return true;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "808", "CreateContactRelation", false);
                errorMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Changes the contact, contact person and type of a matter's relation. On failure
        /// errorMessage holds the server's reason.
        /// </summary>
        public bool UpdateContactRelation(string matterNo, string contactNo, string contactPersonNo, string relationType, int relationNo, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "UpdateRelation"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new UpdateRelation
                {
                    RelationNo = relationNo,
                    MatterNo = matterNo,
                    ContactNo = contactNo,
                    ContactPersonNo = contactPersonNo,
                    RelationType = relationType
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    renewingAfterUnauthorized.Value = true;
                    // This uses the same direct retry as CreateContactRelation, because
                    // errorMessage is an out parameter.
                    try { return UpdateContactRelation(matterNo, contactNo, contactPersonNo, relationType, relationNo, out errorMessage); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                // The cache is blanked before the payload is read, so it is reset whenever the
                // server accepts the update, even when the payload is false.
                MemoryCacheForAddin.Instance.Set("contactRelations" + matterNo, "", Helpers.GetExpireTime(ExpireTime.Five));
                // Unlike create, the result here is the server's boolean payload, not just
                // acceptance of the call.
                return JsonConvert.DeserializeObject<OdataResponseSingle<bool>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "809", "UpdateContactRelation", false);
                errorMessage = ex.Message;
            }
            return false;
        }
    }
}
