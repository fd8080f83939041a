/*
 * Fetches the report list from the reports page and runs one report through the
 * GetPriteniaFunctionsWS codeunit, which answers with the file as base64. Both methods repeat once
 * with a new token after an unauthorized answer, and they log failures instead of throwing. On
 * failure GetReportList returns an empty list, and GetReport returns a result with Succes false,
 * with the reason also copied into its ref validation argument.
 */
using System;
using System.Collections.Generic;
using Cyvanor.Pritenia.Shared.Data;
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
        /// The reports the add-in can run (page reports). The list is the same for every user;
        /// userName (the Windows account) is only logged. Empty on failure.
        /// </summary>
        public List<ReportList> GetReportList(string userName)
        {
            List<ReportList> result = new List<ReportList>();
            try
            {
                // Nothing is filtered or cached, so every call reads the whole page.
                IRestResponse response = GetPageApiResponse("reports", "", "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetReportList(userName));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                result = JsonConvert.DeserializeObject<OdataResponse<ReportList>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                // userName is used only in this log label.
                Helpers.ErrorMessage(ex.Message, "804", "GetReportList " + userName, false);
            }
            return result;
        }

        /// <summary>
        /// Runs a report for a matter or client. Dates left at DateTime.MinValue are sent empty (no
        /// limit). On success b64File is the PDF as base64 and validation is empty; on failure
        /// Succes is false and validation and MessageList[0] hold the server's reason.
        /// </summary>
        public OperationResult GetReport(int reportId, string matterNo, DateTime fromDate, DateTime toDate, string resourceNo, ref string validation, ref string b64File)
        {
            OperationResult result = new OperationResult();
            try
            {
                var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetReport"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                AddAuthHeaderToClient(request);
                var postBody = new GetReport
                {
                    ReportId = reportId,
                    MatterNo = matterNo,
                    FromDate = fromDate == DateTime.MinValue ? "" : fromDate.ToString("yyyy-MM-dd"),
                    ToDate = toDate == DateTime.MinValue ? "" : toDate.ToString("yyyy-MM-dd"),
                    ResourceNo = resourceNo
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    // ref parameters can't be captured by a lambda, so the retry is made inline
                    // with the flag raised. The finally lowers the flag even when the retry
                    // throws.
                    renewingAfterUnauthorized.Value = true;
                    try { return GetReport(reportId, matterNo, fromDate, toDate, resourceNo, ref validation, ref b64File); }
                    finally { renewingAfterUnauthorized.Value = false; }
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                // If the payload fails to parse, control jumps to the catch and b64File keeps the
                // value the caller passed in.
                b64File = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
                validation = "";
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "805", "GetReport", false);
                // validation gets the same text that is added to the message list.
                validation = ex.Message;
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            return result;
        }
    }
}
