/*
 * Wraps the add-in's calls to remote web services for saving user settings, reading contacts or
 * jobs, reading and writing client text, and listing customer ledger entries. Each method builds a
 * RestSharp request carrying the auth header, then either posts a JSON body to a URL from
 * GetBCCodeUnitUrl or queries a page API with an OData filter. When Helpers.IsUnauthorized flags
 * the response and renewingAfterUnauthorized.Value is false, the method forces a fresh token into
 * the shared token field and runs itself again through RetryAfterUnauthorized. A non-success
 * response becomes an exception carrying the server's error message. The catch blocks report
 * through Helpers.ErrorMessage and then return an OperationResult, rethrow, or fall back to an
 * empty value, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;

using Newtonsoft.Json;
using RestSharp;

using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.User;
using Model = Cyvanor.Pritenia.Shared.Data.Model;

namespace Cyvanor.Pritenia.Outlook.Service
{
    public partial class NAVService
    {
        /// <summary>
        /// Saves the user's time-registration search type and reports the outcome in an
        /// OperationResult instead of throwing.
        /// </summary>
        internal OperationResult SetTimeRegistrationSearchType(string domainUserId, int timeRegistrationSearchType)
        {
            OperationResult operationResult = new OperationResult();
            Model.SetTimeRegistrationSearchType inputParamObj = new Model.SetTimeRegistrationSearchType()
            {
                UserId = domainUserId,
                TimeRegistrationSearchType = timeRegistrationSearchType
            };
            try
            {
                RestClient client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetTimeRegistrationSearchType"));
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(inputParamObj), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                // A forced GetToken(true) replaces the shared token before the retry, so the
                // repeated call sends the new credentials; the retry's own result is returned as
                // is.
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => SetTimeRegistrationSearchType(domainUserId, timeRegistrationSearchType));
                }
                if (!response.IsSuccessful)
                {
                    // The error body is read as ErrorRoot so the server's message reaches the
                    // caller; a body of another shape fails here instead, and that exception goes
                    // to the same catch.
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                // Reached only after a successful post, so a failed update leaves the cached
                // outlookUserSetup entry untouched; the new entry expires after three hours.
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.ThreeHours));
            }

            catch (Exception ex)
            {
                // The failure is logged and also copied into the result, with Succes set to false,
                // so callers must check the result rather than catch.
                Helpers.ErrorMessage(ex.Message, "022", "SetTimeRegistrationSearchType");
                operationResult.Succes = false;
                operationResult.AddMessage(ex.Message);
            }
            return operationResult;
        }
        /// <summary>
        /// Saves the task pane width; it follows the same request, retry, cache and error flow as
        /// SetTimeRegistrationSearchType, with its own error code.
        /// </summary>
        internal OperationResult SetTaskPaneWidth(string domainUserId, int taskPaneWidth)
        {
            OperationResult operationResult = new OperationResult();
            Model.SetTaskPaneWidth inputParamObj = new Model.SetTaskPaneWidth()
            {
                UserId = domainUserId,
                TaskPaneWidth = taskPaneWidth
            };
            try
            {
                RestClient client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetTaskPaneWidth"));
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(inputParamObj), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => SetTaskPaneWidth(domainUserId, taskPaneWidth));
                }
                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.ThreeHours));
            }

            catch (Exception ex)
            {
                // Errors become a failed OperationResult here too; nothing is rethrown.
                Helpers.ErrorMessage(ex.Message, "023", "SetTaskPaneWidth");
                operationResult.Succes = false;
                operationResult.AddMessage(ex.Message);
            }
            return operationResult;
        }
        /// <summary>
        /// Saves the user's language code; unlike the two setters above, a failure is rethrown as
        /// an exception.
        /// </summary>
        internal void SetLanguage(string domainUserId, string isoLanguageCode)
        {
            Model.SetLanguage inputParamObj = new Model.SetLanguage()
            {
                UserId = domainUserId,
                Language = isoLanguageCode
            };
            try
            {
                RestClient client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetLanguage"));
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(inputParamObj), ParameterType.RequestBody);
                var response = client.Execute(request);
                // Because the retry result is not returned, execution continues after the retry
                // and still writes the cache entry below.
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    RetryAfterUnauthorized(() => SetLanguage(domainUserId, isoLanguageCode));
                }
                else if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.ThreeHours));
            }

            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "024", "SetLanguage");
                // Only the message survives the rethrow; the original exception type and stack
                // trace are replaced by a plain Exception.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Saves the task pane dock position with the same flow as SetLanguage, including
        /// rethrowing on failure.
        /// </summary>
        internal void SetTaskPaneDockPosition(string domainUserId, int taskPaneDockPostion)
        {
            Model.SetTaskPaneDockPosition inputParamObj = new Model.SetTaskPaneDockPosition()
            {
                UserId = domainUserId,
                TaskPaneDockPosition = taskPaneDockPostion
            };
            try
            {
                RestClient client = new RestClient(GetBCCodeUnitUrl("OutlookUserSetupFunctionsWS", "SetTaskPaneDockPosition"));
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                request.AddParameter("application/json", JsonConvert.SerializeObject(inputParamObj), ParameterType.RequestBody);
                var response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // As in SetLanguage, control falls through to the cache write after the retry
                    // finishes.
                    RetryAfterUnauthorized(() => SetTaskPaneDockPosition(domainUserId, taskPaneDockPostion));
                }
                else if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                MemoryCacheForAddin.Instance.Set("outlookUserSetup", "", Helpers.GetExpireTime(ExpireTime.ThreeHours));
            }

            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "025", "SetTaskPaneDockPosition");
                throw new Exception(ex.Message);
            }
        }

        #region Customer// Contact
        /// <summary>
        /// Builds a ContactItem either from a job or from a contact record, depending on how
        /// contactType compares with jobContactType; any failure yields a partly or fully blank
        /// ContactItem instead of an exception.
        /// </summary>
        public async Task<ContactItem> GetContactItem(string contactNo, string contactType, string jobContactType)
        {
            ContactItem contact = new ContactItem();
            // A blank item is returned without a request only when both the number and the type
            // are empty; an empty number with a type still goes on to query.
            if (string.IsNullOrEmpty(contactNo) && string.IsNullOrEmpty(contactType)) return contact;
            try
            {
                // The first test is an exact, case-sensitive match; the second treats the literal
                // pair arkivsag and sag as a match, ignoring case through ToLower. If contactType
                // is null and differs from jobContactType, ToLower throws and the catch returns
                // the blank item.
                if (contactType == jobContactType || (contactType.ToLower() == "arkivsag" && jobContactType.ToLower() == "sag"))
                {
                    // GetJobDetail falls back to an empty Job on error, so the fields below then
                    // copy default values.
                    Model.Job result = await GetJobDetail(contactNo);
                    contact.No = result.No;
                    contact.CompanyNo = result.BillToCustomerNo;
                    contact.Name = result.Description;
                    contact.ClientName = result.ClientName;
                    contact.Type = result.ContactTypeDesc;
                    contact.Address = result.ClientAddress;
                    contact.PostCode = result.ClientZipCode;
                    contact.City = result.ClientCity;
                    contact.Phone = result.PhoneNo;
                    contact.Mobile = result.MobilePhoneNo;
                    contact.Email = result.Email;
                    // The "C" format uses the current culture's currency, so the text depends on
                    // the machine's regional settings.
                    contact.NetChangeLCY = result.NetChangeLCY.ToString("C");
                    contact.ClientNetChangeLCY = result.ClientNetChangeLCY.ToString("C");
                    contact.InvoiceQty = result.InvoicedQty.ToString();
                    contact.InvoiceableQty = result.InvoiceableQty.ToString();
                    contact.ClientInfoExist = result.ClientInfoExist;
                    contact.HasRoleOnClient = result.HasRoleOnClient;
                    contact.MergeGroupFilter = result.MergeGroupFilter;
                    contact.Notes = result.Notes;
                }
                else
                {
                    // Contact branch: ClientName repeats Name, and the job-only fields such as
                    // NetChangeLCY, the quantities and MergeGroupFilter stay unset.
                    Model.Contacts result = await GetContactAsync(contactNo);

                    contact.No = result.No;
                    contact.CompanyNo = result.CompanyNo;
                    contact.Name = result.Name;
                    contact.ClientName = result.Name;
                    contact.Type = result.ContactTypeDesc;
                    contact.Address = result.Address;
                    contact.PostCode = result.PostCode;
                    contact.City = result.City;
                    contact.Phone = result.PhoneNo;
                    contact.Mobile = result.MobilePhoneNo;
                    contact.Email = result.Email;
                    contact.ClientNetChangeLCY = result.ClientNetChargeLCY.ToString("C");
                    contact.ClientInfoExist = result.ClientInfoExist;
                    contact.HasRoleOnClient = result.HasRoleOnClient;
                    contact.Notes = result.Notes;
                }
            }
            catch (Exception exce)
            {
                // Errors only go to the trace output here; the caller gets whatever fields were
                // filled before the failure.
                Trace.WriteLine(exce.Message);
            }
            return contact;
        }
        /// <summary>
        /// Looks up one contact by number through the contacts page API, returning the first match
        /// or a new empty Contacts when there is none or the call fails.
        /// </summary>
        private Model.Contacts GetContact(string contactNo)
        {
            try
            {
                // Single quotes are doubled to keep the OData literal intact, so O'Neil becomes
                // 'O''Neil'; a null number becomes an empty filter value.
                IRestResponse response = GetPageApiResponse("contacts", "?$filter=no eq '" + (contactNo ?? string.Empty).Replace("'", "''") + "'");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetContact(contactNo));
                }
                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                Model.OdataResponse<Model.Contacts> result = JsonConvert.DeserializeObject<Model.OdataResponse<Model.Contacts>>(response.Content);
                // With several matches, only the first is returned.
                if (result.Payload.Count() > 0)
                    return result.Payload.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "026", "Contacts");
            }
            return new Model.Contacts();
        }
        /// <summary>
        /// Async twin of GetContact with the same filter, retry and fallback rules; GetContactItem
        /// uses this one.
        /// </summary>
        private async Task<Model.Contacts> GetContactAsync(string contactNo)
        {
            try
            {
                IRestResponse response = await GetPageApiResponseAsync("contacts", "?$filter=no eq '" + (contactNo ?? string.Empty).Replace("'", "''") + "'");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // The retry is awaited so the caller receives the contact from the second
                    // attempt.
                    return await RetryAfterUnauthorized(() => GetContactAsync(contactNo));
                }
                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                Model.OdataResponse<Model.Contacts> result = JsonConvert.DeserializeObject<Model.OdataResponse<Model.Contacts>>(response.Content);
                if (result.Payload.Count() > 0)
                    return result.Payload.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "026", "Contacts");
            }
            return new Model.Contacts();
        }
        /// <summary>
        /// Fetches a job by its number using the overload that takes the field name and value
        /// separately, returning the first match or an empty Job.
        /// </summary>
        private async Task<Model.Job> GetJobDetail(string contactNo)
        {
            try
            {
                IRestResponse response = await GetPageApiResponseAsync("jobs", "no", contactNo);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return await RetryAfterUnauthorized(() => GetJobDetail(contactNo));
                }
                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                Model.OdataResponse<Model.Job> result = JsonConvert.DeserializeObject<Model.OdataResponse<Model.Job>>(response.Content);
                if (result.Payload.Count() > 0)
                    return result.Payload.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Errors are logged with their own code and name, then the method falls through to
                // the empty Job.
                Helpers.ErrorMessage(ex.Message, "027", "Jobs");
            }
            return new Model.Job();
        }
        /// <summary>
        /// Reads a client's stored text through a codeunit call and returns the Payload of a
        /// single-value response; any failure gives an empty string.
        /// </summary>
        public string GetClientText(string clientNo)
        {
            try
            {
                RestClient client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "ReadClientText"));
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                Model.ReadClientText inputParamObj = new Model.ReadClientText()
                {
                    ClientNo = clientNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(inputParamObj), ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetClientText(clientNo));
                }
                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
                // The response is expected as an OdataResponseSingle<string>, and only its Payload
                // is returned.
                return JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "028", "ReadClientText");
            }
            return string.Empty;
        }
        /// <summary>
        /// Writes a client's text and reports success or failure in an OperationResult; unlike the
        /// setup setters, it does not touch the cache.
        /// </summary>
        public OperationResult SetClientText(string clientNo, string clientTxt)
        {
            var operationResult = new OperationResult();
            try
            {
                RestClient client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "SetClientText"));
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);

                // DescBigText carries the full client text in the JSON body.
                Model.SetClientText inputParamObj = new Model.SetClientText()
                {
                    ClientNo = clientNo,
                    DescBigText = clientTxt
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(inputParamObj), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => SetClientText(clientNo, clientTxt));
                }
                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "029", "SetClientText");
                operationResult.Succes = false;
                operationResult.AddMessage(ex.Message);
            }
            return operationResult;
        }

        #endregion
        #region CustomerLedgerEntries
        /// <summary>
        /// Returns ledger entries for a job or a customer: it queries by job number and by customer
        /// number, merges both lists, reformats posting dates, then narrows the list by contact
        /// type. It yields an empty array when nothing matches or any step fails.
        /// </summary>
        public async Task<Model.CustomerLedgerEntries[]> GetCustLedgerEntriesAsync(string jobId, string companyNo, string clientContactType, string jobContactType, string archivedContactType)
        {
            try
            {
                // Both queries use the synchronous GetPageApiResponse, so the method blocks while
                // they run even though it is declared async.
                IRestResponse response = GetPageApiResponse("customerLedgerEntries", "?$filter=jobNo eq '" + (jobId ?? string.Empty).Replace("'", "''") + "'");

                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // An unauthorized reply on either query restarts the whole method, so both
                    // queries run again with the new token.
                    return await RetryAfterUnauthorized(() => GetCustLedgerEntriesAsync(jobId, companyNo, clientContactType, jobContactType, archivedContactType));
                }

                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }


                List<Model.CustomerLedgerEntries> jobEntries = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.OdataResponse<Model.CustomerLedgerEntries>>(response.Content).Payload;

                response = GetPageApiResponse("customerLedgerEntries", "?$filter=customerNo eq '" + (companyNo ?? string.Empty).Replace("'", "''") + "'");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return await RetryAfterUnauthorized(() => GetCustLedgerEntriesAsync(jobId, companyNo, clientContactType, jobContactType, archivedContactType));
                }

                if (!response.IsSuccessful)
                {
                    var errormessage = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(errormessage.Error.Message);
                }

                List<Model.CustomerLedgerEntries> customerEntries = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.OdataResponse<Model.CustomerLedgerEntries>>(response.Content).Payload;
                // The union keeps each job entry whose Id is absent from the customer entries,
                // followed by all customer entries. For example, job Ids 1 and 2 and customer Ids
                // 2 and 3 give 1, 2, 3, with the customer copy of 2.
                List<Model.CustomerLedgerEntries> mergedEntries = jobEntries.Where(i => !customerEntries.Select(x => x.Id).Contains(i.Id)).Concat(customerEntries).ToList();

                if (mergedEntries.Count() > 0)
                {
                    var outlookSetup = GetUserSetup();
                    var dateFormat = "mm-dd-yyyy";
                    // Only the da-dk setup language selects the pattern that starts with dd; every
                    // other language keeps the one starting with mm.
                    if (outlookSetup.Language.ToLower() == "da-dk") dateFormat = "dd-mm-yyyy";
                    foreach (Model.CustomerLedgerEntries ent in mergedEntries)
                    {
                        // A non-empty PostingDate that fails ParseExact throws, and the catch then
                        // returns an empty array.
                        if (!string.IsNullOrEmpty(ent.PostingDate))
                            ent.PostingDate = DateTime.ParseExact(ent.PostingDate, "yyyy-mm-dd", CultureInfo.InvariantCulture).ToString(dateFormat);
                    }
                    // Job and archived contact types are filtered by JobNo and every other type by
                    // CustomerNo, so the merged list is narrowed to one side again.
                    if (clientContactType == jobContactType || clientContactType == archivedContactType)
                    {
                        // If the filter matches nothing, control falls through to the empty array
                        // at the end.
                        if (mergedEntries.Where(i => i.JobNo == jobId).Count() > 0)
                            return mergedEntries.Where(i => i.JobNo == jobId).ToArray();
                    }
                    else
                    {
                        if (mergedEntries.Where(i => i.CustomerNo == companyNo).Count() > 0)
                            return mergedEntries.Where(i => i.CustomerNo == companyNo).ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the caller receives an empty array instead of an
                // exception.
                Helpers.ErrorMessage(ex.Message, "030", "CustomerLedgerEntries");
            }
            return new Model.CustomerLedgerEntries[0];
        }
        #endregion

    }
}
