/*
 * Wraps three Business Central codeunit actions on filed documents and folders. Each method posts
 * a small JSON body to GetPriteniaFunctionsWS with the auth header and repeats once with a new
 * token after an unauthorized answer. A failed answer becomes an exception whose message is logged
 * and handed back to the caller. Deleting a document or creating a folder overwrites the shared
 * contactEntriesInDMS cache entry with an empty string for five minutes.
 */
using System;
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
        /// Downloads a filed document by its url (ContactEntry.Url). On success MessageList[0] is
        /// the file as base64; on failure Succes is false and MessageList[0] is the error text.
        /// </summary>
        public OperationResult GetSharePointFile(string fileUrl)
        {
            OperationResult result = new OperationResult();
            try
            {
                // Each call builds its own client for the codeunit function's URL, so no client is
                // shared between calls.
                var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetSharePointFile"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new GetSharePointFile
                {
                    FileUrl = fileUrl
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                // While renewingAfterUnauthorized is set, a 401 is not retried here and goes on to
                // the error branch below.
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    // The shared token field is replaced before the call is repeated with the same
                    // argument.
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetSharePointFile(fileUrl));
                }
                if (!response.IsSuccessful)
                {
                    // The server's error message becomes the exception text, so the catch below
                    // logs and returns the server's own reason.
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                // Only the payload string is kept; it is unwrapped from the OData single-value
                // envelope.
                result.AddMessage(JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload);
            }
            catch (Exception ex)
            {
                // Errors are logged and returned rather than thrown, so callers must check Succes.
                Helpers.ErrorMessage(ex.Message, "801", "GetSharePointFile", false);
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Deletes a filed document by its ExternalDocumentId. False when the server refused or
        /// could not be reached.
        /// </summary>
        public bool DeleteDocument(string externalDocumentId)
        {
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "DeleteDocument"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new DeleteDocument
                {
                    ExternalDocumentId = externalDocumentId
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => DeleteDocument(externalDocumentId));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                // The cache entry is blanked as soon as the server accepts the call, before the
                // payload is read, so it is reset even when the payload is false.
                MemoryCacheForAddin.Instance.Set("contactEntriesInDMS", "", Helpers.GetExpireTime(ExpireTime.Five));
                return JsonConvert.DeserializeObject<OdataResponseSingle<bool>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "802", "DeleteDocument", false);
            }
            // Reached only after a caught exception; a successful call returns from inside the
            // try.
            return false;
        }

        /// <summary>
        /// Creates a folder in the contact's document library; "a/b/c" creates the missing levels
        /// too. On success MessageList[0] is the folder's path; on failure Succes is false and
        /// MessageList[0] is the error text.
        /// </summary>
        public OperationResult CreateFolderInDMS(string contactNo, string folderPath)
        {
            OperationResult result = new OperationResult();
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateFolderInDMS"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new CreateFolderInDMS
                {
                    ContactNo = contactNo,
                    FolderPath = folderPath
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => CreateFolderInDMS(contactNo, folderPath));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                result.AddMessage(JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload);
                // The cache is blanked only after the path was parsed, so a response that fails to
                // parse leaves the cache entry as it was.
                MemoryCacheForAddin.Instance.Set("contactEntriesInDMS", "", Helpers.GetExpireTime(ExpireTime.Five));
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "803", "CreateFolderInDMS", false);
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            return result;
        }
    }
}
