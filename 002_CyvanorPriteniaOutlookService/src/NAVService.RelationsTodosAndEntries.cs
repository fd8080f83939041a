/*
 * Methods of the NAVService partial class that read contact relations, to-dos, contact entries and
 * interaction templates from OData-style page endpoints, and that delete a relation through a
 * codeunit endpoint. Each request follows the same pattern. On a 401, when the shared
 * renewingAfterUnauthorized flag is not set, the method refreshes the shared token and runs again
 * through RetryAfterUnauthorized. Any other failure throws the server's error message, and the
 * method's own catch reports it with Helpers.ErrorMessage and returns an empty or null result.
 * Relation lookups and interaction templates can be cached in MemoryCacheForAddin. The two
 * relation builders merge a contact's relations with contacts found by job or company number into
 * one display list.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using Newtonsoft.Json;
using RestSharp.Serialization;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Cache;
using RestSharp;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.User;
using System.Collections;
namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        /// <summary>
        /// Get relations with contacts
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<ContactRelations[], List<ContactRelations>>> GetRelationWithContactsAsync(string JobId, string CompanyNo, string contactNo, string contactType, string jobContactType)
        {
            // Working list for the merged display entries. It becomes the second tuple item, while
            // the first item is the raw relation array.
            List<ContactRelations> contactRelList = new List<ContactRelations>();
            List<ContactRelations> contactRelListLastStep = new List<ContactRelations>();

            try
            {
                // When contactType and jobContactType differ, the contacts lookup searches by
                // JobId; when they are equal, it searches by CompanyNo. For example, "A" vs "B"
                // picks JobId, and "A" vs "A" picks CompanyNo.
                string SearchNo = (contactType != jobContactType) ? JobId : CompanyNo;
                // Single quotes are doubled to escape the value as an OData string literal, so A'B
                // becomes 'A''B'. A null contactNo interpolates as empty and gives the filter
                // contact1 eq ''.
                var response = GetPageApiResponse("contactRelations", $"?$filter=contact1 eq '{contactNo?.Replace("'", "''")}'");
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    // On 401 the token is renewed and the whole method is re-entered from the
                    // start once; the retry repeats both requests. If the renewed token is
                    // rejected too, the retry reports the error.
                    token = new UserSetupHandler().GetToken(true, "", "");
                    return await RetryAfterUnauthorized(() => GetRelationWithContactsAsync(JobId, CompanyNo, contactNo, contactType, jobContactType));
                }

                // A non-401 failure is turned into an exception carrying the server's error text.
                // The catch at the end turns it into an empty result.
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                var jsonContactRel = JsonConvert.DeserializeObject<OdataResponse<ContactRelations>>(response.Content);

                List<ContactRelations> contactRelPayload = jsonContactRel.Payload;

                // Second request, against the contacts page, filtered on SearchNo. A 401 here
                // re-runs the whole method, so the relations request is sent again as well.
                var resposeFromModulus = GetPageApiResponse("contacts", $"?$filter=no eq '{SearchNo?.Replace("'", "''")}'");
                if (resposeFromModulus.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true, "", "");
                    return await RetryAfterUnauthorized(() => GetRelationWithContactsAsync(JobId, CompanyNo, contactNo, contactType, jobContactType));
                }

                if (!resposeFromModulus.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(resposeFromModulus.Content);
                    throw new Exception(error.Error.Message);
                }
                var jsonModulus = JsonConvert.DeserializeObject<OdataResponse<Contacts>>(resposeFromModulus.Content);

                List<Contacts> contactModulus = jsonModulus.Payload;

                // The raw relation records are returned unchanged as the first tuple item. Only
                // the second item holds formatted display entries.
                ContactRelations[] contactRel = contactRelPayload.Count() > 0 ? contactRelPayload.ToArray() : new ContactRelations[] { };

                if (contactRel.Count() > 0)
                {
                    foreach (var a in contactRel.ToArray())
                    {
                        // Relations without a Contact2 or without a relation description are
                        // skipped and never reach the display list.
                        if (a.Contact2 != null && !string.IsNullOrEmpty(a.RelationDescription))
                        {
                            // Entries with an attention number include it in the label. With
                            // DmDescription "X", Attention "Y" and RelationDescription "SUPPLIER",
                            // the label is "X - Y (" + CapitalizeString("supplier") + ")".
                            if (!string.IsNullOrEmpty(a.AttentionNo))
                            {
                                contactRelListLastStep.Add(new ContactRelations
                                {
                                    Contact2 = a.Contact2,
                                    DmDescription = $@"{a.DmDescription + " - " + a.Attention + " (" + CapitalizeString(a.RelationDescription.ToLower()) + ")"}",
                                    AttentionNo = a.AttentionNo,
                                    RelationNo = a.RelationNo,
                                    Relation = a.Relation

                                });
                            }
                            else
                            {
                                // Without an attention number the label omits the attention part,
                                // and AttentionNo is stored as "" rather than null.
                                contactRelListLastStep.Add(new ContactRelations
                                {
                                    Contact2 = a.Contact2,
                                    DmDescription = $@"{a.DmDescription + " (" + CapitalizeString(a.RelationDescription.ToLower()) + ")"}",
                                    AttentionNo = "",
                                    RelationNo = a.RelationNo,
                                    Relation = a.Relation

                                });
                            }
                        }
                    }
                }

                // Each looked-up contact is added with RelationNo 0 and an empty Relation, unless
                // a relation entry already has the same Contact2. A relation entry therefore takes
                // precedence over a plain contact with the same number. A null ContactType throws
                // and ends in the catch.
                foreach (var m in contactModulus.ToArray())
                {
                    var item = m.No + " : " + m.Name + " (" + CapitalizeString(m.ContactType.ToLower()) + ")";
                    var contactRelation = new ContactRelations { Contact2 = m.No, DmDescription = item, AttentionNo = "", RelationNo = 0, Relation = "" };
                    if (!contactRelListLastStep.Any(i => i.Contact2 == m.No))
                    {
                        contactRelListLastStep.Add(contactRelation);
                    }
                }
                //Remove possible double contacts
                var DistinctContactsRelList = contactRelListLastStep.Select(o => new ContactRelations { Contact2 = o.Contact2, DmDescription = o.DmDescription, AttentionNo = o.AttentionNo, RelationNo = o.RelationNo, Relation = o.Relation }).Distinct();

                contactRelList = new List<ContactRelations>();
                foreach (var i in DistinctContactsRelList)
                {
                    contactRelList.Add(i);
                }
                // The copied, de-duplicated list replaces the working list that is returned.
                contactRelListLastStep = contactRelList;


                return Tuple.Create(contactRel, contactRelListLastStep);
            }

            catch (Exception e)
            {
                // Any exception shows the message with code "0301", and the caller gets an empty
                // array and an empty list rather than null.
                Helpers.ErrorMessage(e.Message, "0301", "Get relation with contact");
                return Tuple.Create(new ContactRelations[] { }, new List<ContactRelations>());
            }

        }

        /// <summary>
        /// Get ContactRelations
        /// <param name="JobId">JobId for search</param>
        /// <param name="CompanyNo">CompanyNo for search</param>
        /// <param name="contactNo">contactNo for search</param>
        /// <param name="contactType">contactType for search</param>
        /// <param name="jobContactType">jobContactNo for search</param>
        /// <param name="contactRelations">ContactRelations[]</param>
        /// <param name="contactRelList">List of contactRelations</param>
        /// <returns></returns>
        public void GetRelationWithContacts(string JobId, string CompanyNo, string contactNo, string contactType, string jobContactType, out ContactRelations[] contactRelations, out IList<ContactRelations> contactRelList)
        {
            // Synchronous counterpart of GetRelationWithContactsAsync. It takes relations from
            // GetRelationsFromContact, which can be served from the cache and catches its own
            // errors, and contacts from GetContacts. This method has no catch of its own, so an
            // exception raised in its loops reaches the caller.
            contactRelList = new List<ContactRelations>();
            contactRelations = GetRelationsFromContact(contactNo);

            // Same choice as the async version: JobId when the contact types differ, CompanyNo
            // when they match.
            string SearchNo = (contactType != jobContactType) ? JobId : CompanyNo;
            var contacts = GetContacts(SearchNo);

            if (contactRelations.Length > 0)
            {
                foreach (var a in contactRelations.ToArray())
                {
                    // Same rule as the async version: a relation needs both Contact2 and a
                    // relation description to be listed.
                    if (a.Contact2 != null && !string.IsNullOrEmpty(a.RelationDescription))
                    {
                        if (!string.IsNullOrEmpty(a.AttentionNo))
                        {
                            contactRelList.Add(new ContactRelations
                            {
                                Contact2 = a.Contact2,
                                DmDescription = $@"{a.DmDescription + " - " + a.Attention + " (" + CapitalizeString(a.RelationDescription.ToLower()) + ")"}",
                                AttentionNo = a.AttentionNo,
                                RelationNo = a.RelationNo,
                                Relation = a.Relation

                            });
                        }
                        else
                        {
                            // No attention number, so the label is "DmDescription (relation)" and
                            // AttentionNo is forced to "".
                            contactRelList.Add(new ContactRelations
                            {
                                Contact2 = a.Contact2,
                                DmDescription = $@"{a.DmDescription + " (" + CapitalizeString(a.RelationDescription.ToLower()) + ")"}",
                                AttentionNo = "",
                                RelationNo = a.RelationNo,
                                Relation = a.Relation

                            });
                        }
                    }
                }
            }

            foreach (var m in contacts)
            {
                var item = m.No + " : " + m.Name + " (" + CapitalizeString(m.ContactType.ToLower()) + ")";
                var contactRelation = new ContactRelations { Contact2 = m.No, DmDescription = item, AttentionNo = "", RelationNo = 0, Relation = "" };
                // A contact is only added when no relation entry already carries its number.
                if (!contactRelList.Any(i => i.Contact2 == m.No))
                {
                    contactRelList.Add(contactRelation);
                }
            }
            //Remove possible double contacts
            var DistinctContactsRelList = contactRelList.Select(o => new ContactRelations { Contact2 = o.Contact2, DmDescription = o.DmDescription, AttentionNo = o.AttentionNo, RelationNo = o.RelationNo, Relation = o.Relation }).Distinct();

            // The out parameter is reassigned to a fresh list, so the caller receives the
            // de-duplicated copy.
            contactRelList = new List<ContactRelations>();
            foreach (var i in DistinctContactsRelList)
            {
                contactRelList.Add(i);
            }
        }

        /// <summary>
        /// GetRelationsFromContact
        /// </summary>
        /// <param name="contactNo"></param>
        /// <returns></returns>
        public ContactRelations[] GetRelationsFromContact(string contactNo)
        {
            // Cache key is the endpoint name plus the contact number; a null contactNo gives just
            // "contactRelations".
            string cacheKey = "contactRelations" + contactNo;
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(cacheKey);
            // A missing or whitespace cache entry counts as a miss and triggers a request.
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                try
                {
                    IRestResponse response = GetPageApiResponse("contactRelations", $"?$filter=contact1 eq '{contactNo?.Replace("'", "''")}'");
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true, "", "");
                        // The retried call returns directly, so this call stores nothing; the
                        // retried call may cache its own result.
                        return RetryAfterUnauthorized(() => GetRelationsFromContact(contactNo));
                    }

                    if (!response.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                        throw new Exception(error.Error.Message);
                    }
                    // Only a response with at least one relation is cached. For a contact with no
                    // relations, every call goes to the server again.
                    if (JsonConvert.DeserializeObject<OdataResponse<ContactRelations>>(response.Content).Payload.Count() != 0)
                    {
                        jsonString = response.Content;
                        // The raw JSON text is cached with the medium expiry, and every cache hit
                        // is deserialized again.
                        MemoryCacheForAddin.Instance.Set(cacheKey, jsonString, Helpers.GetExpireTime(ExpireTime.Medium));
                    }
                }
                catch (Exception e)
                {
                    // On failure, jsonString stays empty, so the checks below fall through to an
                    // empty array.
                    Helpers.ErrorMessage(e.Message, "031", "ContactRelations");
                }
            }

            if (!string.IsNullOrEmpty(jsonString))
            {
                var contactRel = JsonConvert.DeserializeObject<OdataResponse<ContactRelations>>(jsonString).Payload;
                if (contactRel.Count() != 0)
                {
                    return contactRel.ToArray();
                }
            }
            return new ContactRelations[] { };
        }
        /// <summary>
        /// GetRelationsFromContactAsync
        /// </summary>
        /// <param name="contactNo"></param>
        /// <returns></returns>
        public async Task<ContactRelations[]> GetRelationsFromContactAsync(string contactNo)
        {
            try
            {
                // Unlike the synchronous version, this one neither reads nor writes the cache.
                IRestResponse response = await GetPageApiResponseAsync("contactRelations", "contact1", contactNo);
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true, "", "");
                    return await RetryAfterUnauthorized(() => GetRelationsFromContactAsync(contactNo));
                }

                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                OdataResponse<ContactRelations> jsonContactRelations = JsonConvert.DeserializeObject<OdataResponse<ContactRelations>>(response.Content);
                // An empty payload falls through to the empty array at the end, as a caught error
                // does.
                if (jsonContactRelations.Payload.Count() != 0)
                {
                    return jsonContactRelations.Payload.ToArray();
                }
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "031", "ContactRelations");
            }
            return new ContactRelations[] { };
        }
        /// <summary>
        /// DeleteRelation
        /// </summary>
        /// <param name="relationNo"></param>
        /// <returns></returns>
        public OperationResult DeleteRelation(int relationNo)
        {
            OperationResult operation = new OperationResult();
            try
            {
                // The delete goes to a codeunit function URL as a POST, not to a page endpoint.
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "DeleteRelation"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                // The request body holds only the relation number, serialized to JSON.
                Cyvanor.Pritenia.Shared.Data.Model.DeleteRelation deleteRel = new Cyvanor.Pritenia.Shared.Data.Model.DeleteRelation
                {
                    RelationNo = relationNo,
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(deleteRel), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true, "", "");
                    // The retried call's OperationResult is returned as is.
                    return RetryAfterUnauthorized(() => DeleteRelation(relationNo));
                }

                // A failed response throws. The catch then marks the result Succes = false and
                // adds the message, so callers check the returned object rather than catching.
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "032", "DeleteRelation");
                operation.Succes = false;
                operation.AddMessage(e.Message);
            }
            return operation;
        }

        /// <summary>
        /// Get Todos 
        /// </summary>
        /// <param name="contactNo">Contact Number to filter on</param>
        /// <returns></returns>
        public async Task<ToDo[]> GetTodosAsync(string contactNo)
        {
            // This version fetches every to-do without a server-side filter and filters by
            // ContactNo in memory afterwards.
            List<ToDo> toDoList = new List<ToDo>();
            try
            {
                IRestResponse response = await GetPageApiResponseAsync("todo");
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true, "", "");
                    return await RetryAfterUnauthorized(() => GetTodosAsync(contactNo));
                }

                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                OdataResponse<ToDo> json = JsonConvert.DeserializeObject<OdataResponse<ToDo>>(response.Content);
                toDoList = json.Payload;
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "033", "Todo");
            }

            // Returns only the to-dos whose ContactNo equals contactNo. When none match, or the
            // request failed, it returns null instead of an empty array, so callers must check for
            // null.
            if (toDoList.Count() > 0 && toDoList.Where(i => i.ContactNo == contactNo).Count() > 0)
            {
                return toDoList.Where(i => i.ContactNo == contactNo).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Get Todos 
        /// </summary>
        /// <param name="contactNo">Contact Number to filter on without odata</param>
        /// <returns></returns>
        public ToDo[] GetTodos(string contactNo)
        {
            List<ToDo> toDoList = new List<ToDo>();
            try
            {
                // Unlike the async version, this call filters on contactNo on the server, so the
                // whole payload is returned without further filtering.
                IRestResponse response = GetPageApiResponse("todo", $"?$filter=contactNo eq '{contactNo?.Replace("'", "''")}'");
                if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true, "", "");
                    return RetryAfterUnauthorized(() => GetTodos(contactNo));
                }

                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                OdataResponse<ToDo> json = JsonConvert.DeserializeObject<OdataResponse<ToDo>>(response.Content);
                toDoList = json.Payload;
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "033", "Todo");
            }

            // Returns null, not an empty array, when nothing came back or the request failed.
            if (toDoList.Count() > 0)
            {
                return toDoList.ToArray();
            }
            return null;
        }
        /// <summary>
        /// Get ContactEntries 
        /// </summary>
        /// <param name="contactNo"></param>
        /// <returns></returns>
        public List<ContactEntry> GetContactEntries(string contactNo)
        {
            try
            {
                var result = new List<ContactEntry>();
                string nextUrl = "";
                bool firstIteration = true;
                // Paging loop: the first pass always runs. After that it continues while the
                // previous page supplied a NextLink, which is passed back as the third argument to
                // fetch the next page.
                while (!string.IsNullOrEmpty(nextUrl) | firstIteration) //To traverse next pages
                {
                    firstIteration = false;
                    IRestResponse response = GetPageApiResponse("contactEntries", $"?$filter=contactNo eq '{contactNo?.Replace("'", "''")}'",nextUrl);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true, "", "");
                        // A 401 on any page restarts from the first page, and the entries gathered
                        // so far in this call are discarded.
                        return RetryAfterUnauthorized(() => GetContactEntries(contactNo));
                    }

                    if (!response.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                        throw new Exception(error.Error.Message);
                    }
                    // Always true at this point, because a failed response has already thrown.
                    if (response.IsSuccessful)
                    {
                        OdataResponse<ContactEntry> jsonContactEntries = JsonConvert.DeserializeObject<OdataResponse<ContactEntry>>(response.Content);
                        result.AddRange(jsonContactEntries.Payload);
                        // A null or empty NextLink ends the loop after this page.
                        nextUrl = jsonContactEntries.NextLink;
                    }
                }
                if (result.Count() > 0)
                {
                    return result;
                }              
            }
            catch (Exception e)
            {
                // Entries collected from earlier pages are discarded, and an empty list is
                // returned.
                Helpers.ErrorMessage(e.Message, "340", "ContactEntries");
            }
            return (new List<ContactEntry>());
        }
        /// <summary>
        /// Get ContactEntries async
        /// </summary>
        /// <param name="contactNo"></param>
        /// <returns></returns>
        public async Task<List<ContactEntry>> GetContactEntriesAsync(string contactNo)
        {
            try
            {
                var result = new List<ContactEntry>();
                string nextUrl = "";
                bool firstIteration = true;
                while (!string.IsNullOrEmpty(nextUrl) | firstIteration) //To traverse next pages
                {
                    firstIteration = false;
                    // Same paging as GetContactEntries, with the filter field and value passed
                    // separately to the async page helper.
                    IRestResponse response = await GetPageApiResponseAsync("contactEntries", "contactNo", contactNo, nextUrl);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true, "", "");
                        // A 401 on a later page restarts the paging from the first page.
                        return await RetryAfterUnauthorized(() => GetContactEntriesAsync(contactNo));
                    }

                    if (!response.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                        throw new Exception(error.Error.Message);
                    }
                    if (response.IsSuccessful)
                    {
                        OdataResponse<ContactEntry> jsonContactEntries = JsonConvert.DeserializeObject<OdataResponse<ContactEntry>>(response.Content);
                        result.AddRange(jsonContactEntries.Payload);
                        nextUrl = jsonContactEntries.NextLink;
                    }
                }
                if (result.Count() > 0)
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                // Logged with code "341", separate from the synchronous version's "340", and an
                // empty list is returned.
                Helpers.ErrorMessage(e.Message, "341", "ContactEntries");
            }
            return (new List<ContactEntry>());
        }

        /// <summary>
        /// Get interaction templates
        /// </summary>
        /// <param name="MergeGroupFilter"></param>
        /// <param name="filter_isused"></param>
        /// <param name="show_all"></param>
        /// <returns></returns>
        public async Task<InteractionTemplates[]> GetInteractionTemplateAsync(string MergeGroupFilter = null, bool filter_isused = false, bool show_all = false)
        {
            // The cache key is the endpoint name alone, so every filter value shares one cached
            // copy. Filtering is applied to the cached data afterwards.
            string functionName = "interactionTemplates";
            string jsonString = MemoryCacheForAddin.Instance.Get<string>(functionName);
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                try
                {
                    IRestResponse response = await GetPageApiResponseAsync(functionName);
                    if (response.IsUnauthorized() && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken(true, "", "");
                        return await RetryAfterUnauthorized(() => GetInteractionTemplateAsync(MergeGroupFilter, filter_isused, show_all));
                    }

                    if (!response.IsSuccessful)
                    {
                        var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                        throw new Exception(error.Error.Message);
                    }
                    // The full response is cached with the long expiry even when it holds no
                    // templates, unlike the relation cache.
                    jsonString = response.Content;
                    MemoryCacheForAddin.Instance.Set(functionName, jsonString, Helpers.GetExpireTime(ExpireTime.Long));
                }
                catch (Exception e)
                {
                    Helpers.ErrorMessage(e.Message, "035", functionName);
                }
            }
            // If the request failed, jsonString is still empty, and deserializing it yields null,
            // so an empty list is used instead.
            var hosCubeInteractionTemplates = JsonConvert.DeserializeObject<OdataResponse<InteractionTemplates>>(jsonString ?? "")?.Payload ?? new List<InteractionTemplates>();
            // InteractionTemplate is class state. When no templates are available, it is not
            // reassigned, and the value left by an earlier call, possibly null, is returned.
            if (hosCubeInteractionTemplates.Count() > 0)
            {
                // When a filter is given but no template has that merge group, InteractionTemplate
                // becomes an empty array.
                if (!string.IsNullOrEmpty(MergeGroupFilter))
                {
                    // Only templates whose MergeGroupCode exactly equals the filter are kept.
                    InteractionTemplate = hosCubeInteractionTemplates.Where(i => i.MergeGroupCode == MergeGroupFilter).ToArray();
                }
                else if (string.IsNullOrEmpty(MergeGroupFilter))
                {
                    // With no filter, every template is stored and returned.
                    InteractionTemplate = hosCubeInteractionTemplates.ToArray();
                }


            }
            return InteractionTemplate;
        }
    }
}
