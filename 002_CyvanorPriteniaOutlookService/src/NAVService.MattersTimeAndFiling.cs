/*
 * Fetches employee and matter lists from backend page APIs and posts time entries, document and
 * mail merges and filed e-mails to codeunit web service functions. The getters look in a static
 * NAVService field first, then (for employees and my matters) in a JSON string kept in
 * MemoryCacheForAddin, and only then call the API, filling both caches on the way back. Every
 * request follows one unauthorized pattern: if the response is unauthorized and no renewal is
 * under way, a fresh token is stored in NAVService.token and the same call is made again. Filing
 * an e-mail takes a single-request path or a chunked-upload path depending on the decoded size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json;
using System.Xml.Serialization;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;
using Cyvanor.Pritenia.Shared.Data.Cache;

namespace Cyvanor.Pritenia.Outlook.Service
{
  public partial class NAVService
  {
    /// <summary>
    /// Returns the shared NAVService.Employees list, loading it from cache or API on first use.
    /// Lookup order is the static field, then the "employees" JSON in the memory cache, then the
    /// active-status page request, whose raw JSON is cached for 30 minutes. Errors, including a
    /// failed response and a JSON error body, are caught and reported under code "042", so the
    /// caller gets the current static value, which may still be null.
    /// </summary>
    public async Task<List<Employee>> GetEmployeesAsync()
    {
      if (NAVService.Employees != null)
        return NAVService.Employees;
      string key = "employees";
      string jsonString = MemoryCacheForAddin.Instance.Get<string>(key);
      try
      {
        if (string.IsNullOrWhiteSpace(jsonString))
        {
          IRestResponse response = await this.GetPageApiResponseAsync(key, "status", "active", "");
          // The renewingAfterUnauthorized flag stops a renewal from starting another one. While it
          // is set, an unauthorized response falls through to the IsSuccessful check and is
          // reported as an error.
          if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
          {
            NAVService.token = new UserSetupHandler().GetToken(true);
            return await NAVService.RetryAfterUnauthorized(() => this.GetEmployeesAsync());
          }
          if (!response.IsSuccessful)
            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
          jsonString = response.Content;
          MemoryCacheForAddin.Instance.Set(key, jsonString, Helpers.GetExpireTime(ExpireTime.Minutes30));
        }
        List<Employee> payload = JsonConvert.DeserializeObject<OdataResponse<Employee>>(jsonString).Payload;
        // An empty payload leaves the static field as it was, so a first load that returns no
        // employees keeps it null. A later call then parses the cached JSON again instead of
        // short-circuiting.
        if (payload.Count() > 0)
          NAVService.Employees = payload;
      }
      catch (Exception ex)
      {
        Helpers.ErrorMessage(ex.Message, "042", key);
      }
      return NAVService.Employees;
    }

    /// <summary>
    /// Blocking twin of GetEmployeesAsync with the same cache order, 30-minute expiry and error
    /// code. The active-status filter is passed as a ready-made OData query string here, not as
    /// separate field and value arguments.
    /// </summary>
    public List<Employee> GetEmployees()
    {
      if (NAVService.Employees != null)
        return NAVService.Employees;
      string key = "employees";
      string jsonString = MemoryCacheForAddin.Instance.Get<string>(key);
      try
      {
        if (string.IsNullOrWhiteSpace(jsonString))
        {
          IRestResponse apiResponse = this.GetPageApiResponse(key, "?$filter=status eq 'active'", "");
          if (Helpers.IsUnauthorized(apiResponse) && !NAVService.renewingAfterUnauthorized.Value)
          {
            NAVService.token = new UserSetupHandler().GetToken(true);
            return NAVService.RetryAfterUnauthorized(() => this.GetEmployees());
          }
          if (!apiResponse.IsSuccessful)
            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(apiResponse.Content).Error.Message);
          jsonString = apiResponse.Content;
          MemoryCacheForAddin.Instance.Set(key, jsonString, Helpers.GetExpireTime(ExpireTime.Minutes30));
        }
        List<Employee> payload = JsonConvert.DeserializeObject<OdataResponse<Employee>>(jsonString).Payload;
        if (payload.Count() > 0)
          NAVService.Employees = payload;
      }
      catch (Exception ex)
      {
        Helpers.ErrorMessage(ex.Message, "042", key);
      }
      return NAVService.Employees;
    }

    /// <summary>
    /// Returns the shared MyMatters list. ReloadMyMatters only skips the static field: a
    /// "myMatters" JSON string still in the memory cache (10-minute expiry) is parsed again without
    /// an API call. This method reads ReloadMyMatters without changing it.
    /// </summary>
    public List<MyMatter> GetMyMatters()
    {
      if (NAVService.MyMatters != null && !NAVService.ReloadMyMatters)
        return NAVService.MyMatters;
      string key = "myMatters";
      string jsonString = MemoryCacheForAddin.Instance.Get<string>(key);
      try
      {
        if (string.IsNullOrWhiteSpace(jsonString))
        {
          IRestResponse apiResponse = this.GetPageApiResponse(key, "", "");
          if (Helpers.IsUnauthorized(apiResponse) && !NAVService.renewingAfterUnauthorized.Value)
          {
            NAVService.token = new UserSetupHandler().GetToken(true);
            return NAVService.RetryAfterUnauthorized(() => this.GetMyMatters());
          }
          if (!apiResponse.IsSuccessful)
            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(apiResponse.Content).Error.Message);
          jsonString = apiResponse.Content;
          MemoryCacheForAddin.Instance.Set(key, jsonString, Helpers.GetExpireTime(ExpireTime.Minutes10));
        }
        // Unlike the employee getters, the result is stored even when the list is empty, so an
        // empty answer is kept and returned on later calls.
        NAVService.MyMatters = JsonConvert.DeserializeObject<OdataResponse<MyMatter>>(jsonString).Payload;
      }
      catch (Exception ex)
      {
        // Errors are reported under code "043", and the previous MyMatters value, possibly null,
        // is returned.
        Helpers.ErrorMessage(ex.Message, "043", key);
      }
      return NAVService.MyMatters;
    }

    /// <summary>
    /// Async twin of GetMyMatters with the same static-field check, cache key, 10-minute expiry and
    /// error code. The page request here takes only the key.
    /// </summary>
    public async Task<List<MyMatter>> GetMyMattersAsync()
    {
      if (NAVService.MyMatters != null && !NAVService.ReloadMyMatters)
        return NAVService.MyMatters;
      string key = "myMatters";
      string jsonString = MemoryCacheForAddin.Instance.Get<string>(key);
      try
      {
        if (string.IsNullOrWhiteSpace(jsonString))
        {
          IRestResponse response = await this.GetPageApiResponseAsync(key);
          if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
          {
            NAVService.token = new UserSetupHandler().GetToken(true);
            return await NAVService.RetryAfterUnauthorized(() => this.GetMyMattersAsync());
          }
          if (!response.IsSuccessful)
            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
          jsonString = response.Content;
          MemoryCacheForAddin.Instance.Set(key, jsonString, Helpers.GetExpireTime(ExpireTime.Minutes10));
        }
        NAVService.MyMatters = JsonConvert.DeserializeObject<OdataResponse<MyMatter>>(jsonString).Payload;
      }
      catch (Exception ex)
      {
        Helpers.ErrorMessage(ex.Message, "043", key);
      }
      return NAVService.MyMatters;
    }

    /// <summary>
    /// Returns recently used matters, newest first. There is no memory-cache layer, so each call
    /// with ReloadLastMatters set, or with nothing loaded yet, makes a live request.
    /// </summary>
    public async Task<List<LastMatters>> GetLastMattersAsync()
    {
      if (NAVService.LastMatters != null && !NAVService.ReloadLastMatters)
        return NAVService.LastMatters;
      try
      {
        IRestResponse response = await this.GetPageApiResponseAsync("lastMatters");
        if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          return await NAVService.RetryAfterUnauthorized(() => this.GetLastMattersAsync());
        }
        if (!response.IsSuccessful)
          throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
        // Sorting by TimeStamp descending puts the most recent entry at index 0.
        List<LastMatters> lastMatters = JsonConvert.DeserializeObject<OdataResponse<LastMatters>>(response.Content).Payload.OrderByDescending(o => o.TimeStamp).ToList();
        if (lastMatters.Count() > 0)
          NAVService.LastMatters = lastMatters;
        // The reload flag is cleared after any successful parse, even an empty one. If an
        // exception is thrown first, the flag stays set and the next call requests again.
        NAVService.ReloadLastMatters = false;
      }
      catch (Exception ex)
      {
        // Errors are reported under "044", and the previous LastMatters value is returned
        // unchanged.
        Helpers.ErrorMessage(ex.Message, "044", "LastMatters");
      }
      return NAVService.LastMatters;
    }

    /// <summary>
    /// Blocking twin of GetLastMattersAsync with the same ordering, flag handling and error code.
    /// </summary>
    public List<LastMatters> GetLastMatters()
    {
      if (NAVService.LastMatters != null && !NAVService.ReloadLastMatters)
        return NAVService.LastMatters;
      try
      {
        IRestResponse apiResponse = this.GetPageApiResponse("lastMatters", "", "");
        if (Helpers.IsUnauthorized(apiResponse) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          return NAVService.RetryAfterUnauthorized(() => this.GetLastMatters());
        }
        if (!apiResponse.IsSuccessful)
          throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(apiResponse.Content).Error.Message);
        List<LastMatters> lastMatters = JsonConvert.DeserializeObject<OdataResponse<LastMatters>>(apiResponse.Content).Payload.OrderByDescending(o => o.TimeStamp).ToList();
        if (lastMatters.Count() > 0)
          NAVService.LastMatters = lastMatters;
        NAVService.ReloadLastMatters = false;
      }
      catch (Exception ex)
      {
        Helpers.ErrorMessage(ex.Message, "044", "LastMatters");
      }
      return NAVService.LastMatters;
    }

    /// <summary>
    /// Posts one time entry to the CreateTimeEntry codeunit function. On failure it returns an
    /// OperationResult with Succes false and the error message added. On success the result is
    /// returned as it was created.
    /// </summary>
    public OperationResult CreateJobJournalLine(string resNo, DateTime postingDate, string jobno, string usagecategory, string worktype, string description, string qtyinhours, string qtyinmin, string dimensionValue = "")
    {
      OperationResult operationResult = new OperationResult();
      try
      {
        // Parse results are ignored, so text that is not a whole number becomes 0. For example,
        // "1.5" hours or an empty minutes field is sent as 0.
        int.TryParse(qtyinhours, out int hours);
        int.TryParse(qtyinmin, out int minutes);
        CreateTimeEntry data = new CreateTimeEntry()
        {
          EmployeeNo = resNo,
          PostingDate = postingDate.ToString("yyyy-MM-dd"),
          JobNo = jobno,
          WorkTypeCode = worktype,
          Description = description,
          QtyInHours = hours,
          QtyInMinuttes = minutes,
          DimensionValue = dimensionValue
        };
        RestClient restClient = new RestClient(this.GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateTimeEntry"));
        // A timeout of -1 removes the client-side limit, so this call blocks until the server
        // answers.
        restClient.Timeout = -1;
        RestRequest request = new RestRequest(Method.POST);
        NAVService.AddAuthHeaderToClient(request);
        request.AddParameter("application/json", JsonConvert.SerializeObject(data), ParameterType.RequestBody);
        IRestResponse response = restClient.Execute(request);
        // The retry passes every original argument through, so the repeated request is built from
        // the same inputs with the new token.
        if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          return NAVService.RetryAfterUnauthorized(() => this.CreateJobJournalLine(resNo, postingDate, jobno, usagecategory, worktype, description, qtyinhours, qtyinmin, dimensionValue));
        }
        else if (!response.IsSuccessful)
        {
          operationResult.Succes = false;
          throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
        }
      }
      catch (Exception ex)
      {
        // Errors here are reported under code "044", the same code the last-matters getters use.
        Helpers.ErrorMessage(ex.Message, "044", "CreateTimeEntry");
        operationResult.Succes = false;
        operationResult.AddMessage(ex.Message);
      }
      return operationResult;
    }

    /// <summary>
    /// Asks the CreateDocument codeunit function to merge a template for a contact and returns the
    /// resulting file name in endFilename. All four out values are set to empty first, so they are
    /// assigned on every path, including a thrown exception.
    /// </summary>
    public void GetMergeDataDocument(string contactNo, string templateCode, string ToContactXML, string description, string folderName, string signer, out string endFilename, out string templateFilename, out string mergeData, out string documentJournalLineNo)
    {
      CreateDocument data = new CreateDocument()
      {
        ContactNo = contactNo,
        TemplateCode = templateCode,
        ToContactList = ToContactXML,
        Desc = description,
        FolderName = folderName,
        Signer = signer
      };
      endFilename = string.Empty;
      templateFilename = string.Empty;
      mergeData = string.Empty;
      documentJournalLineNo = string.Empty;
      try
      {
        RestClient restClient = new RestClient(this.GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateDocument"));
        restClient.Timeout = -1;
        RestRequest request = new RestRequest(Method.POST);
        NAVService.AddAuthHeaderToClient(request);
        // Sends the user's language from GetUserSetup as Accept-Language with the request.
        request.AddHeader("Accept-Language", this.GetUserSetup().Language);
        request.AddParameter("application/json", JsonConvert.SerializeObject(data), ParameterType.RequestBody);
        IRestResponse response = restClient.Execute(request);
        if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          // The flag is set by hand around the recursive call and cleared in finally. A second
          // unauthorized answer inside that call therefore skips renewal and is treated as a
          // failed response.
          NAVService.renewingAfterUnauthorized.Value = true;
          try { this.GetMergeDataDocument(contactNo, templateCode, ToContactXML, description, folderName, signer, out endFilename, out templateFilename, out mergeData, out documentJournalLineNo); }
          finally { NAVService.renewingAfterUnauthorized.Value = false; }
        }
        else
        {
          if (!response.IsSuccessful)
            throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
          description = this.TruncateString(description, 50);
          endFilename = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
        }
      }
      catch (Exception ex)
      {
        // The error is reported under "101" and then thrown again as a new Exception carrying only
        // the message, so callers must catch it. The original stack trace is not kept.
        Helpers.ErrorMessage(ex.Message, "101", "CreateDocument");
        throw new Exception(ex.Message);
      }
    }

    /// <summary>
    /// Asks the CreateNewMail codeunit function to build a mail from a template and returns the
    /// integer payload from the response. Every failure is reported under "045" and gives 0, so 0
    /// means the call failed. Both out values are always left empty.
    /// </summary>
    public int CreateMail(string aboutContactNo, string templateCode, string toContactXML, string desc, string signer, out string outTemplateFilename, out string outMergeData)
    {
      CreateNewEmail data = new CreateNewEmail()
      {
        AboutContactNo = aboutContactNo,
        TemplateCode = templateCode,
        ToContactList = toContactXML,
        Desc = desc,
        Signer = signer
      };
      outTemplateFilename = string.Empty;
      outMergeData = string.Empty;
      try
      {
        RestClient restClient = new RestClient(this.GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateNewMail"));
        restClient.Timeout = -1;
        RestRequest request = new RestRequest(Method.POST);
        NAVService.AddAuthHeaderToClient(request);
        request.AddParameter("application/json", JsonConvert.SerializeObject(data), ParameterType.RequestBody);
        IRestResponse response = restClient.Execute(request);
        if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          // This uses the same manual flag guard as GetMergeDataDocument. The return inside try
          // still runs the finally, so the flag is cleared before the result reaches the caller.
          NAVService.renewingAfterUnauthorized.Value = true;
          try { return this.CreateMail(aboutContactNo, templateCode, toContactXML, desc, signer, out outTemplateFilename, out outMergeData); }
          finally { NAVService.renewingAfterUnauthorized.Value = false; }
        }
        if (!response.IsSuccessful)
          throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
        desc = this.TruncateString(desc, 50);
        return JsonConvert.DeserializeObject<OdataResponseSingle<int>>(response.Content).Payload;
      }
      catch (Exception ex)
      {
        Helpers.ErrorMessage(ex.Message, "045", "CreateNewMail");
      }
      return 0;
    }

    /// <summary>
    /// Routes an e-mail to one of two filing paths by the size of the decoded content. Note that
    /// contentB64 is decoded here only to measure it.
    /// </summary>
    public OperationResult CreateContactEntryInDMS(
      string contactNo,
      string emailFrom,
      string subject,
      string emailFileName,
      DateTime receivedTime,
      string folderName,
      DateTime sentOn,
      string emailTo,
      string emailBCC,
      string emailCC,
      int emailAttachmentCount,
      string emailConversationTopic,
      string contentB64,
      string internetMessageId)
    {
      // The threshold of 800,000 is compared with the decoded byte count. A 600,000-byte message
      // (800,000 Base64 characters) goes the single-request way. A 900,000-byte message is sent in
      // chunks. Only the single-request path receives internetMessageId.
      if (Convert.FromBase64String(contentB64).Length <= 800000L)
        return this.CreateContactEntryInDMSWithIDSmallFiles(contactNo, emailFrom, subject, emailFileName, receivedTime, folderName, sentOn, emailTo, emailBCC, emailCC, emailAttachmentCount, emailConversationTopic, contentB64, internetMessageId);
      return this.CreateContactEntryInDMSLargeFiles(contactNo, emailFrom, subject, emailFileName, receivedTime, folderName, sentOn, emailTo, emailBCC, emailCC, emailAttachmentCount, emailConversationTopic, contentB64);
    }

    /// <summary>
    /// Files a large e-mail in two steps. First the Base64 text is uploaded in pieces under a new
    /// upload id. Then CreateLargeContEntryInDMS is called with that id instead of the content. On
    /// success the returned file name is added to the result's messages.
    /// </summary>
    public OperationResult CreateContactEntryInDMSLargeFiles(
      string contactNo,
      string emailFrom,
      string subject,
      string emailFileName,
      DateTime receivedTime,
      string folderName,
      DateTime sentOn,
      string emailTo,
      string emailBCC,
      string emailCC,
      int emailAttachmentCount,
      string emailConversationTopic,
      string contentB64)
    {
      OperationResult operationResult = new OperationResult();
      // Keeps only the part after the last backslash, so "folder\\mail.msg" becomes "mail.msg".
      if (emailFileName.Contains('\\'))
        emailFileName = emailFileName.Split('\\').Last();
      try
      {
        long uploadId = this.GetUploadId();
        // A negative id means no upload session was obtained, and the method fails before any
        // chunk is sent.
        if (uploadId < 0L)
          throw new Exception("Get UploadID failed");
        int chunkSize = 800000;
        _ = new System.IO.BinaryReader(new MemoryStream(Convert.FromBase64String(contentB64))).BaseStream.Length;
        string Chunk = string.Empty;
        // The chunks split the Base64 string itself, not the decoded bytes. The count is rounded
        // up: a 900,000-byte message is 1,200,000 characters, which gives 1 full chunk plus a
        // remainder, so 2 chunks.
        long chunkCount = contentB64.Length / chunkSize;
        if (contentB64.Length % chunkSize > 0)
          ++chunkCount;
        for (int index = 0; index < chunkCount; ++index)
        {
          // overrun is how far the end of this chunk would run past the end of the string. If it is
          // zero or negative, a full 800,000-character chunk fits. For 1,900,000 characters, index
          // 0 gives -1,100,000 (full chunk) and index 2 gives 500,000 (short chunk).
          int overrun = chunkSize * (index + 1) - contentB64.Length;
          if (Math.Min(chunkSize, overrun) <= 0)
          {
            Chunk = contentB64.Substring(index * chunkSize, chunkSize);
          }
          else
          {
            // The last chunk takes whatever is left. For 1,900,000 characters at index 2, that is
            // 1,900,000 - 1,600,000 = 300,000 characters. When the length is an exact multiple of
            // 800,000, overrun is 0 on the last pass, so this branch is never reached.
            int lastChunkLength = contentB64.Length - chunkSize * index;
            Chunk = contentB64.Substring(index * chunkSize, lastChunkLength);
          }
          // Chunks are sent in order, and the first one that fails stops the loop. Chunks already
          // sent stay under that upload id.
          if (!this.UploadChunk(uploadId, Chunk))
            throw new Exception("Upload failed.");
        }
        // The check is case-sensitive: "Report.msg" becomes "Report", but "Report.MSG" is sent as
        // it is.
        if (subject.EndsWith(".msg"))
          subject = subject.Substring(0, subject.Length - 4);
        // An unset sentOn (the default DateTime value) is replaced with the current local time
        // before it is converted to UTC.
        if (sentOn == DateTime.MinValue || sentOn == new DateTime())
          sentOn = DateTime.Now;
        new UserSetupHandler();
        CreateLargeContEntryInDMS data = new CreateLargeContEntryInDMS()
        {
          MatterId = contactNo,
          EmailFrom = emailFrom,
          EmailSubject = subject,
          EmailFileName = emailFileName,
          EmailCreatedDate = receivedTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + ".00Z",
          FolderName = folderName,
          EmailSentOn = sentOn.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + ".00Z",
          EmailTo = emailTo,
          EmailBCC = emailBCC,
          EmailCC = emailCC,
          EmailAttachmentCount = emailAttachmentCount,
          EmailConversationTopic = emailConversationTopic,
          UploadId = uploadId
        };
        RestClient restClient = new RestClient(this.GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateLargeContEntryInDMS"));
        restClient.Timeout = -1;
        RestRequest request = new RestRequest(Method.POST);
        NAVService.AddAuthHeaderToClient(request);
        request.AddParameter("application/json", JsonConvert.SerializeObject(data), ParameterType.RequestBody);
        IRestResponse response = restClient.Execute(request);
        if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          // The retry after renewal repeats the whole method, chunk upload included, under a fresh
          // upload id.
          return NAVService.RetryAfterUnauthorized(() => this.CreateContactEntryInDMSLargeFiles(contactNo, emailFrom, subject, emailFileName, receivedTime, folderName, sentOn, emailTo, emailBCC, emailCC, emailAttachmentCount, emailConversationTopic, contentB64));
        }
        if (response.IsSuccessful)
        {
          emailFileName = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
          operationResult.AddMessage(emailFileName);
          return operationResult;
        }
        // A non-success response is turned into an exception so the catch below records its
        // message. Both paths return Succes false.
        operationResult.Succes = false;
        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
      }
      catch (Exception ex)
      {
        operationResult.Succes = false;
        operationResult.AddMessage(ex.Message);
      }
      return operationResult;
    }

    /// <summary>
    /// Files an e-mail in one request, with the Base64 content embedded in the CreateContEntryInDMS
    /// body. File name, subject and date handling match the large-file path.
    /// </summary>
    public OperationResult CreateContactEntryInDMSSmallFiles(
      string contactNo,
      string emailFrom,
      string subject,
      string emailFileName,
      DateTime receivedTime,
      string folderName,
      DateTime sentOn,
      string emailTo,
      string emailBCC,
      string emailCC,
      int emailAttachmentCount,
      string emailConversationTopic,
      string contentB64)
    {
      OperationResult operationResult = new OperationResult();
      if (emailFileName.Contains('\\'))
        emailFileName = emailFileName.Split('\\').Last();
      try
      {
        if (subject.EndsWith(".msg"))
          subject = subject.Substring(0, subject.Length - 4);
        if (sentOn == DateTime.MinValue || sentOn == new DateTime())
          sentOn = DateTime.Now;
        new UserSetupHandler();
        CreateContEntryInDMS data = new CreateContEntryInDMS()
        {
          MatterId = contactNo,
          EmailFrom = emailFrom,
          EmailSubject = subject,
          EmailFileName = emailFileName,
          EmailCreatedDate = receivedTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + ".00Z",
          FolderName = folderName,
          EmailSentOn = sentOn.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + ".00Z",
          EmailTo = emailTo,
          EmailBCC = emailBCC,
          EmailCC = emailCC,
          EmailAttachmentCount = emailAttachmentCount,
          EmailConversationTopic = emailConversationTopic,
          ContentB64 = contentB64
        };
        RestClient restClient = new RestClient(this.GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateContEntryInDMS"));
        restClient.Timeout = -1;
        RestRequest request = new RestRequest(Method.POST);
        NAVService.AddAuthHeaderToClient(request);
        request.AddParameter("application/json", JsonConvert.SerializeObject(data), ParameterType.RequestBody);
        IRestResponse response = restClient.Execute(request);
        if (Helpers.IsUnauthorized(response) && !NAVService.renewingAfterUnauthorized.Value)
        {
          NAVService.token = new UserSetupHandler().GetToken(true);
          return NAVService.RetryAfterUnauthorized(() => this.CreateContactEntryInDMSSmallFiles(contactNo, emailFrom, subject, emailFileName, receivedTime, folderName, sentOn, emailTo, emailBCC, emailCC, emailAttachmentCount, emailConversationTopic, contentB64));
        }
        if (response.IsSuccessful)
        {
          emailFileName = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
          operationResult.AddMessage(emailFileName);
          // On success the "contactEntriesInDMS" cache entry is overwritten with an empty string
          // for 60 minutes. Under the IsNullOrWhiteSpace test that this file's getters use, an
          // empty cached value counts as a miss.
          MemoryCacheForAddin.Instance.Set("contactEntriesInDMS", "", Helpers.GetExpireTime(ExpireTime.Minutes60));
          return operationResult;
        }
        operationResult.Succes = false;
        throw new Exception(JsonConvert.DeserializeObject<ErrorRoot>(response.Content).Error.Message);
      }
      catch (Exception ex)
      {
        // Any exception, including a deserialization error on the error body, ends up as Succes
        // false with its message added.
        operationResult.Succes = false;
        operationResult.AddMessage(ex.Message);
      }
      return operationResult;
    }
  }
}
