/*
 * Runs document and contact searches and keeps contact and contact-person records up to date over
 * REST, in two kinds of call: JSON bodies posted to code-unit functions whose URLs come from
 * GetBCCodeUnitUrl, and OData page reads, creates, patches and deletes through the GetPageApi
 * helpers. Each method checks answers for a refusal first; on one it fetches a new token and
 * reruns itself once, guarded by renewingAfterUnauthorized. Other failures become exceptions
 * carrying the server's error text, are reported with a fixed message ID and end in an empty, zero
 * or false result. The contact methods build on one another: a contactSearches row is written
 * before UpdateContact runs for its line number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data;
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
        /// Doubles each single quote so the value can sit inside a quoted OData string literal,
        /// e.g. O'Hara becomes O''Hara in "contactNo eq 'O''Hara'". A null value is returned
        /// unchanged.
        /// </summary>
        private static string EscapeODataLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the result lines of one DMS search entry from the dmsSearchLines page. Any failure
        /// is reported as message 728, and the method then returns the empty list created here.
        /// </summary>
        public List<DMSSearchLine> DMSSearchLines(int searchEntryNo)
        {
            List<DMSSearchLine> searchLines = new List<DMSSearchLine>();
            try
            {
                // The number is numeric, so it goes into the filter unquoted: entry 15 gives
                // "?$filter=searchEntryNo eq 15".
                var restResponse = this.GetPageApiResponse("dmsSearchLines", "?$filter=searchEntryNo eq " + searchEntryNo, "");
                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    // On a refused call the token is renewed and the whole method is called again,
                    // once. If the renewed token is also refused, the retry reports the error.
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => DMSSearchLines(searchEntryNo));
                }

                if (restResponse.IsSuccessful)
                    return JsonConvert.DeserializeObject<OdataResponse<DMSSearchLine>>(restResponse.Content).Payload;
                else
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "728", "dmsSearchLines");
            }

            return searchLines;
        }

        /// <summary>
        /// Posts the serialized search object to the SearchDMS function and returns the integer
        /// from the answer's payload. Any failure is reported as message 729 and gives 0.
        /// </summary>
        public int SearchDMS(SearchDMS searchDMS)
        {
            int result = 0;
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "SearchDMS"));
                // A timeout of -1 removes the time limit, so the caller waits until the backend
                // function answers.
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                // The rerun after a refusal starts again at the top of the method, so the request
                // is rebuilt and this header is added again after the token is renewed.
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(searchDMS), ParameterType.RequestBody);

                var restResponse = client.Execute(request);
                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => SearchDMS(searchDMS));
                }

                if (restResponse.IsSuccessful)
                    return JsonConvert.DeserializeObject<OdataResponseSingle<int>>(restResponse.Content).Payload;
                else
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "729", "SearchDMS");
            }
            
            return result;
        }

        /// <summary>
        /// Posts the search word and search type to the DoSearch function, which answers with a
        /// status string. Only "SearchDone" counts as success; the current user's search rows are
        /// then read through GetContactSearches. Any other status, any failure and an empty result
        /// all give an empty array, and failures are reported as message 058.
        /// </summary>
        public ContactSearch[] SearchContact(string searchCriteria, int searchSwitch)
        {
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "DoSearch"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                DoContactsSearch doContactsSearch = new DoContactsSearch
                {
                    SearchWord = searchCriteria,
                    SearchType = searchSwitch
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(doContactsSearch), ParameterType.RequestBody);
                var restResponse = client.Execute(request);
                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => SearchContact(searchCriteria, searchSwitch));
                }

                if (!restResponse.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);

                string result = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(restResponse.Content).Payload;
                if (result == "SearchDone")
                {
                    List<ContactSearch> contactSearchLines = this.GetContactSearches(ShortUserId);
                    // With no rows, control falls through to the empty array at the end.
                    if (contactSearchLines.Count() > 0)
                    {
                        return contactSearchLines.ToArray();
                    }
                }
                else
                    throw new Exception(result);
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "058", "DoSearch");
            }

            return new ContactSearch[0];
        }

        /// <summary>
        /// Returns the country and region list, keeping the raw JSON answer in the add-in memory
        /// cache under the page name with the VeryLong expiry. The cached text is parsed again on
        /// every call. A missing or whitespace-only cache entry counts as a miss and triggers a
        /// page read. Failures are reported as message 059 and give an empty array.
        /// </summary>
        public CountriesRegions[] GetCountryCodes()
        {
            var name = "countriesRegions";
            string resultString = MemoryCacheForAddin.Instance.Get<string>(name);

            try
            {
                if (string.IsNullOrWhiteSpace(resultString))
                {
                    var restResponse = this.GetPageApiResponse(name, "", "");
                    if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        // The rerun happens before anything is cached, so a refused answer never
                        // enters the cache.
                        return RetryAfterUnauthorized(() => GetCountryCodes());
                    }

                    if (!restResponse.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);

                    resultString = restResponse.Content;
                    // The cache is written only after the success check, so error bodies are never
                    // cached and the next call tries the server again.
                    MemoryCacheForAddin.Instance.Set(name, resultString, Helpers.GetExpireTime(ExpireTime.VeryLong));
                }

                var result = JsonConvert.DeserializeObject<OdataResponse<CountriesRegions>>(resultString);
                // An empty payload falls through to the empty array below.
                if (result.Payload.Count() != 0)
                    return result.Payload.ToArray();
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "059", name);

            }
            return new CountriesRegions[0];
        }

        /// <summary>
        /// Posts the contact number to the BuildContactPersons function. Only after that succeeds
        /// does it read the contactPersons page twice, once by contactNo and once by companyNo, and
        /// merge the two results. A refusal at any of the three calls reruns the whole method,
        /// including the post. Failures inside the try are reported as message 060 and give an
        /// empty list.
        /// </summary>
        public List<ContactPersons> GetContactPersons(string contactNo)
        {
            List<ContactPersons> contactPersons = new List<ContactPersons>();

            var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "BuildContactPersons"));
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            AddAuthHeaderToClient(request);
            BuildContactPersons postBody = new BuildContactPersons
            {
                ContactNo = contactNo
            };

            request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);

            var restResponse = client.Execute(request);
            if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
            {
                token = new UserSetupHandler().GetToken();
                return RetryAfterUnauthorized(() => GetContactPersons(contactNo));
            }

            try
            {
                if (!restResponse.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);

                // For contact number C0'1 the filter is "?$filter=contactNo eq 'C0''1'"; the
                // companyNo query below uses the same escaped value.
                var contactsResponse = this.GetPageApiResponse("contactPersons", "?$filter=contactNo eq '" + EscapeODataLiteral(contactNo) + "'", "");

                if (Helpers.IsUnauthorized(contactsResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => GetContactPersons(contactNo));
                }

                if (!contactsResponse.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(contactsResponse.Content).Error.Message);

                List<ContactPersons> personsByContactNo = JsonConvert.DeserializeObject<OdataResponse<ContactPersons>>(contactsResponse.Content).Payload;

                contactsResponse = this.GetPageApiResponse("contactPersons", "?$filter=companyNo eq '" + EscapeODataLiteral(contactNo) + "'", "");
                if (Helpers.IsUnauthorized(contactsResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => GetContactPersons(contactNo));
                }

                if (!contactsResponse.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(contactsResponse.Content).Error.Message);

                List<ContactPersons> personsByCompanyNo = JsonConvert.DeserializeObject<OdataResponse<ContactPersons>>(contactsResponse.Content).Payload;

                // Rows from the contactNo query whose Id also occurs in the companyNo result are
                // dropped, and then every companyNo row is appended. A row found by both queries
                // therefore appears once, taken from the second query. Example: ids {A, B} and {B,
                // C} merge to A, B, C.
                List<ContactPersons> merged = personsByContactNo.Where(i => !personsByCompanyNo.Select(x => x.Id).ToArray().Contains(i.Id)).Concat(personsByCompanyNo).ToList();
                if (merged.Count > 0)
                    contactPersons = merged;
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "060", "BuildContactPersons");
            }
            return contactPersons;
        }
        /// <summary>
        /// Replaces the current user's contactSearches rows with contactObj: each existing row is
        /// deleted by Id, contactObj is created as a new row, and UpdateContact is then called for
        /// its LineNo. Create failures and exceptions from the inner block set errorMessage and
        /// return false. A failure in the first read is reported as 062 and returns false with
        /// errorMessage left empty.
        /// </summary>
        public bool CreatePartyInformation(ref ContactSearch contactObj, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                var response = this.GetPageApiResponse("contactSearches", "?$filter=userId eq '" + EscapeODataLiteral(ShortUserId) + "'", "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    // A lambda cannot use ref or out parameters, so RetryAfterUnauthorized is not
                    // used here. The flag is raised by hand around the recursive call, and finally
                    // lowers it again even if the retry throws, so later calls can renew the token
                    // once more.
                    renewingAfterUnauthorized.Value = true;
                    try { return CreatePartyInformation(ref contactObj, out errorMessage); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }

                if (!response.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);

                List<ContactSearch> contactSearchLines = JsonConvert.DeserializeObject<OdataResponse<ContactSearch>>(response.Content).Payload;

                try
                {
                    List<ContactSearch> list = new List<ContactSearch>();
                    if (contactSearchLines.Count() > 0)
                        list = contactSearchLines;
                    foreach (ContactSearch contactSearch in list)
                        this.GetPageApiDeleteResponseById("contactSearches", contactSearch.Id.ToString());

                    IRestResponse createResponse = this.GetPageApiCreateResponseByObj("contactSearches", ref contactObj);
                    // When the create is refused, the server's error text goes to the caller
                    // through errorMessage and UpdateContact is not called.
                    if (!createResponse.IsSuccessful)
                    {
                        errorMessage = JsonConvert.DeserializeObject<ErrorRoot>(createResponse.Content).Error.Message;
                        return false;
                    }

                    // UpdateContact answers the contact number for this line number, or an empty
                    // string after showing its own message box. That answer is stored in
                    // contactObj before true is returned.
                    contactObj.ContactNo = UpdateContact(contactObj.LineNo);

                    return true;
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    Helpers.ErrorMessage(e.Message, "061", "contactSearches");
                    return false;
                }
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "062", "contactSearches");
                return false;
            }
        }

        /// <summary>
        /// Looks up the user's contactSearches row with the given line number, copies contactObj's
        /// fields onto it, and patches it by the fetched row's Id. It then runs UpdateContact for
        /// lineNo. An empty answer from UpdateContact, or any failure, gives false. Inner failures
        /// are reported as 063 and outer ones as 064, with errorMessage left empty in both cases.
        /// </summary>
        public bool UpdatePartyInformation(ContactSearch contactObj, int lineNo, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                var response = this.GetPageApiResponse("contactSearches", string.Format("?$filter=userId eq '{0}' and lineNo eq {1}",
                    EscapeODataLiteral(ShortUserId), lineNo), "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    renewingAfterUnauthorized.Value = true;
                    try { return UpdatePartyInformation(contactObj, lineNo, out errorMessage); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }

                if (!response.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);

                var contactSearchLines = JsonConvert.DeserializeObject<OdataResponse<ContactSearch>>(response.Content).Payload;

                try
                {
                    // Only the first matching row is used. If nothing matches, contactSearch is
                    // null, the first assignment throws, and the inner catch returns false.
                    ContactSearch contactSearch = contactSearchLines.FirstOrDefault();

                    contactSearch.Address = contactObj.Address;
                    contactSearch.Address2 = contactObj.Address2;
                    contactSearch.City = contactObj.City;
                    contactSearch.CivilRegistrationNo = contactObj.CivilRegistrationNo;
                    contactSearch.CompanyName = contactObj.CompanyName;
                    contactSearch.CompanyNo = contactObj.CompanyNo;
                    contactSearch.ContactName = contactObj.ContactName;
                    contactSearch.ContactName2 = contactObj.ContactName2;
                    contactSearch.ContactNo = contactObj.ContactNo;
                    contactSearch.ContactType = contactObj.ContactType;
                    contactSearch.CountryCode = contactObj.CountryCode;
                    contactSearch.DataWatch = contactObj.DataWatch;
                    contactSearch.Email = contactObj.Email;
                    contactSearch.KobNo = contactObj.KobNo;
                    contactSearch.LineNo = contactObj.LineNo;
                    contactSearch.MobilePhoneNo = contactObj.MobilePhoneNo;
                    contactSearch.PostCode = contactObj.PostCode;
                    contactSearch.UserId = contactObj.UserId;
                    contactSearch.VatNo = contactObj.VatNo;
                    contactSearch.PhoneNo = contactObj.PhoneNo;

                    // The patch targets the Id of the fetched row, so the server row keeps its
                    // identity while every copied field is replaced.
                    var patchResponse = this.GetPageApiPatchResponseById("contactSearches", contactSearch.Id, contactSearch);

                    // A refused patch reruns the whole method, so the row is looked up again
                    // before the next patch.
                    if (Helpers.IsUnauthorized(patchResponse) && !renewingAfterUnauthorized.Value)
                    {
                        token = new UserSetupHandler().GetToken();
                        renewingAfterUnauthorized.Value = true;
                        try { return UpdatePartyInformation(contactObj, lineNo, out errorMessage); }
                        finally { renewingAfterUnauthorized.Value = false; }
                    }

                    if (!patchResponse.IsSuccessful)
                        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(patchResponse.Content).Error.Message);

                    // UpdateContact answers an empty string only after it has shown its own
                    // message, so errorMessage stays empty here.
                    if (UpdateContact(lineNo) == string.Empty)
                        return false;

                    return true;
                }
                catch (Exception e)
                {
                    Helpers.ErrorMessage(e.Message, "063", "ContactSearches");
                    return false;
                }
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "064", "ContactSearches");
                return false;
            }
        }

        /// <summary>
        /// Makes a single pass over the caller's collection. For each person it may create the
        /// person when New, delete it when Delete is set and it has an Id, and patch it when
        /// Altered, in that order. changesMade becomes true after any server change succeeds. A
        /// failed create or patch returns false at once, and the remaining persons are left
        /// untouched. A failed delete only sets errorMessage and the pass goes on. A null
        /// collection returns true with no changes.
        /// </summary>
        public bool HandleContactPersons(ref ObservableCollection<Pritenia.Outlook.Service.Factory.ContactPerson> contactPersons, out bool changesMade, out string errorMessage)
        {
            errorMessage = "";
            changesMade = false;
            if (contactPersons == null)
                return true;

            // The snapshot is used for the removals after the main loop.
            ObservableCollection<Pritenia.Outlook.Service.Factory.ContactPerson> peopleCopy = new ObservableCollection<Pritenia.Outlook.Service.Factory.ContactPerson>();
            foreach (var contPer in contactPersons)
                peopleCopy.Add(contPer);

            foreach (Pritenia.Outlook.Service.Factory.ContactPerson contPer in contactPersons)
            {
                // A new person with an empty name is neither created nor has its New flag cleared.
                // Only the fields listed below are sent; the new object carries no Id or
                // ContactNo.
                if (contPer.New & !string.IsNullOrEmpty(contPer.Name))
                {
                    try
                    {
                        Pritenia.Outlook.Service.Factory.ContactPerson contactPerson = new Pritenia.Outlook.Service.Factory.ContactPerson()
                        {
                            Address = contPer.Address,
                            Address2 = contPer.Address2,
                            City = contPer.City,
                            CompanyNo = contPer.CompanyNo,
                            CountryRegionCode = contPer.CountryRegionCode,
                            Email = contPer.Email,
                            MobilePhoneNo = contPer.MobilePhoneNo,
                            Name = contPer.Name,
                            Name2 = contPer.Name2,
                            PhoneNo = contPer.PhoneNo,
                            PostCode = contPer.PostCode
                        };

                        var createResponse = this.GetPageApiCreateResponseByObj("contactPersons", ref contactPerson);

                        if (Helpers.IsUnauthorized(createResponse) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken();
                            renewingAfterUnauthorized.Value = true;
                            // The rerun walks the whole collection again. Persons already created
                            // have New cleared, so they are not created a second time.
                            try { return HandleContactPersons(ref contactPersons, out changesMade, out errorMessage); }
                            finally { renewingAfterUnauthorized.Value = false; }
                        }

                        if (!createResponse.IsSuccessful)
                            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(createResponse.Content).Error.Message);

                        // The page answers the new row, so the person carries its id from here
                        // on, e.g. for a delete later in the same pass.
                        contPer.Id = JsonConvert.DeserializeObject<ContactPersons>(createResponse.Content).Id;

                        string contactNo = "";
                        // Passes the company number and an empty contact number; the contact
                        // number that UpdateContPerson answers is written back through ref. On
                        // failure UpdateContactPerson reports the problem itself, and contactNo
                        // stays empty.
                        this.UpdateContactPerson(contPer.CompanyNo, ref contactNo);
                        contPer.ContactNo = contactNo;
                        changesMade = true;
                        // New is cleared only after every step above has succeeded, so a failed
                        // create leaves the flag set.
                        contPer.New = false;
                    }
                    catch (Exception e)
                    {
                        Helpers.ErrorMessage(e.Message, "065", "Create ContactPersons");
                        errorMessage = e.Message;
                        return false;
                    }
                }

                // A person with no Id was never stored, so no server call is made for it; it is
                // only dropped from the collection at the end.
                if (contPer.Delete)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(contPer.Id))
                        {
                            // The contact number is handed to DeleteContactPerson before the page
                            // row is deleted by Id.
                            this.DeleteContactPerson(contPer.ContactNo);
                            var deleteResponse = this.GetPageApiDeleteResponseById("contactPersons", contPer.Id);

                            if (Helpers.IsUnauthorized(deleteResponse) && !renewingAfterUnauthorized.Value)
                            {
                                token = new UserSetupHandler().GetToken();
                                renewingAfterUnauthorized.Value = true;
                                try { return HandleContactPersons(ref contactPersons, out changesMade, out errorMessage); }
                                finally { renewingAfterUnauthorized.Value = false; }
                            }

                            if (!deleteResponse.IsSuccessful)
                                throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(deleteResponse.Content).Error.Message);

                            changesMade = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed delete does not stop the pass. The method can therefore return
                        // true with errorMessage set, and the person is still removed from the
                        // collection below.
                        errorMessage = e.Message;
                        Helpers.ErrorMessage(e.Message, "066", "Delete ContactPersons");
                    }
                }

                if (contPer.Altered)
                {
                    try
                    {
                        // Finds the stored row by company and contact number, e.g.
                        // "?$filter=companyNo eq 'K1' and contactNo eq 'P7'".
                        IRestResponse contResult = this.GetPageApiResponse("contactPersons", "?$filter=companyNo eq '" + EscapeODataLiteral(contPer.CompanyNo) + "' and contactNo eq '" + EscapeODataLiteral(contPer.ContactNo) + "'", "");
                        if (Helpers.IsUnauthorized(contResult) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken();
                            renewingAfterUnauthorized.Value = true;
                            try { return HandleContactPersons(ref contactPersons, out changesMade, out errorMessage); }
                            finally { renewingAfterUnauthorized.Value = false; }
                        }

                        if (!contResult.IsSuccessful)
                            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(contResult.Content).Error.Message);
                        
                        // Only the first row found is used, and only the eleven fields below are
                        // overwritten; the rest of the fetched row is sent back as it was read.
                        Pritenia.Outlook.Service.Factory.ContactPerson contPersonToUpdate = JsonConvert.DeserializeObject<OdataResponse<Pritenia.Outlook.Service.Factory.ContactPerson>>(contResult.Content).Payload.ToList().FirstOrDefault();

                        contPersonToUpdate.Address = contPer.Address;
                        contPersonToUpdate.Address2 = contPer.Address2;
                        contPersonToUpdate.City = contPer.City;
                        contPersonToUpdate.CompanyNo = contPer.CompanyNo;
                        contPersonToUpdate.CountryRegionCode = contPer.CountryRegionCode;
                        contPersonToUpdate.Email = contPer.Email;
                        contPersonToUpdate.MobilePhoneNo = contPer.MobilePhoneNo;
                        contPersonToUpdate.Name = contPer.Name;
                        contPersonToUpdate.Name2 = contPer.Name2;
                        contPersonToUpdate.PhoneNo = contPer.PhoneNo;
                        contPersonToUpdate.PostCode = contPer.PostCode;

                        // The patch targets contPer.Id, not the Id of the row fetched above.
                        contResult = this.GetPageApiPatchResponseById("contactPersons", contPer.Id, contPersonToUpdate);

                        if (Helpers.IsUnauthorized(contResult) && !renewingAfterUnauthorized.Value)
                        {
                            token = new UserSetupHandler().GetToken();
                            renewingAfterUnauthorized.Value = true;
                            try { return HandleContactPersons(ref contactPersons, out changesMade, out errorMessage); }
                            finally { renewingAfterUnauthorized.Value = false; }
                        }
                        if (!contResult.IsSuccessful)
                            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(contResult.Content).Error.Message);

                        string contactNo = contPersonToUpdate.ContactNo;
                        // After a successful patch, the stored row's company and contact numbers
                        // are posted to UpdateContPerson.
                        this.UpdateContactPerson(contPersonToUpdate.CompanyNo, ref contactNo);
                        changesMade = true;
                        contPer.Altered = false;
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        Helpers.ErrorMessage(e.Message, "067", "ContactPersons");
                        return false;
                    }
                }
            }

            // Removing through the snapshot avoids changing contactPersons while a foreach is
            // enumerating it; ObservableCollection would throw InvalidOperationException for that.
            foreach (var contPer in peopleCopy)
            {
                if (contPer.Delete)
                {
                    contactPersons.Remove(contPer);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs a delete in two steps: the contact number is posted to the DeleteContactPerson
        /// function, and only if that succeeds is the contactPersons page row deleted by Id. A
        /// refusal at either step reruns both steps. Failures set errorMessage, are reported as
        /// 068, and return false.
        /// </summary>
        public bool DeleteContactPerson(Pritenia.Outlook.Service.Factory.ContactPerson contactPerson, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "DeleteContactPerson"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                DeleteContactPerson content = new DeleteContactPerson
                {
                    ContactPersonNo = contactPerson.ContactNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(content), ParameterType.RequestBody);

                var restResponse = client.Execute(request);
                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    renewingAfterUnauthorized.Value = true;
                    try { return DeleteContactPerson(contactPerson, out errorMessage); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }
                if (!restResponse.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);

                restResponse = this.GetPageApiDeleteResponseById("contactPersons", contactPerson.Id);

                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    renewingAfterUnauthorized.Value = true;
                    try { return DeleteContactPerson(contactPerson, out errorMessage); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }

                if (!restResponse.IsSuccessful)
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);

                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                Helpers.ErrorMessage(e.Message, "068", "Delete ContactPersons");
                return false;
            }
        }

        /// <summary>
        /// Posts the search line number to the UpdateContact function and returns its string
        /// payload; CreatePartyInformation stores this as the contact number. Unlike the other
        /// methods, failures are shown directly in a message box, and the method then returns an
        /// empty string.
        /// </summary>
        public string UpdateContact(int lineNo)
        {
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "UpdateContact"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                UpdateContact content = new UpdateContact
                {
                    SearchLineNo = lineNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(content), ParameterType.RequestBody);

                var restResponse = client.Execute(request);
                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    return RetryAfterUnauthorized(() => UpdateContact(lineNo));
                }

                if (restResponse.IsSuccessful)
                {
                    return JsonConvert.DeserializeObject<OdataResponseSingle<string>>(restResponse.Content).Payload;
                }

                throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);
            }
            catch (Exception e)
            {
                // Cuts the text off where "CorrelationId" begins, so "Name missing. CorrelationId:
                // x" is shown as "Name missing. ". An index of 0 or -1 keeps the whole message.
                int correlationIdIndex = e.Message.IndexOf("CorrelationId");
                string errorMes = e.Message;
                if (correlationIdIndex > 0)
                {
                    errorMes = e.Message.Substring(0, correlationIdIndex);
                }

                // MessageBox.Show is modal, so the calling thread waits here until the user closes
                // the box.
                System.Windows.Forms.MessageBox.Show(errorMes, "Message ID:069");
            }

            return string.Empty;
        }

        /// <summary>
        /// Posts a company number and a contact number to UpdateContPerson and writes the contact
        /// number it answers back through ref. On failure the problem is reported as message 070,
        /// and contactNo keeps the value it came in with.
        /// </summary>
        public void UpdateContactPerson(string companyNo, ref string contactNo)
        {
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "UpdateContPerson"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                UpdateContPerson content = new UpdateContPerson
                {
                    ContactNo = contactNo,
                    CompanyNo = companyNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(content), ParameterType.RequestBody);

                var restResponse = client.Execute(request);

                if (Helpers.IsUnauthorized(restResponse) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken();
                    renewingAfterUnauthorized.Value = true;
                    // The ref parameter passes straight through, so a number answered on the retry
                    // reaches the original caller.
                    try { UpdateContactPerson(companyNo, ref contactNo); }
                    finally { renewingAfterUnauthorized.Value = false; }
                    // Returning here stops the outer call from going on to read the refused
                    // response as an error.
                    return;
                }
                if (restResponse.IsSuccessful)
                {
                    contactNo = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(restResponse.Content).Payload;
                }
                else
                {
                    throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(restResponse.Content).Error.Message);
                }
            }
            catch (Exception e)
            {
                Helpers.ErrorMessage(e.Message, "070", "UpdateContactPerson");
            }
        }
    }
}
