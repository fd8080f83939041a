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
        /// The user's timer lines on a matter for one day (date as yyyy-MM-dd) that are not yet
        /// transferred, oldest first. Empty on failure.
        /// </summary>
        public List<TimerLine> GetTimerLines(string contactNo, string date)
        {
            List<TimerLine> result = new List<TimerLine>();
            try
            {
                IRestResponse response = GetPageApiResponse("timerLines", "?$filter=jobNo eq '" + (contactNo ?? "").Replace("'", "''") + "' and date eq " + date + " and transferred eq false", "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetTimerLines(contactNo, date));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                result = JsonConvert.DeserializeObject<OdataResponse<TimerLine>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "810", "GetTimerLines", false);
            }
            return result;
        }

        /// <summary>
        /// The user's timer lines on all matters for one day (date as yyyy-MM-dd), oldest first;
        /// the Timer window's day. Empty on failure.
        /// </summary>
        public List<TimerLine> GetTimerLinesOfDay(string date)
        {
            List<TimerLine> result = new List<TimerLine>();
            try
            {
                IRestResponse response = GetPageApiResponse("timerLines", "?$filter=date eq " + date, "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetTimerLinesOfDay(date));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                result = JsonConvert.DeserializeObject<OdataResponse<TimerLine>>(response.Content).Payload;
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "816", "GetTimerLinesOfDay", false);
            }
            return result;
        }

        /// <summary>
        /// One timer line by its entry number (timerLines({entryNo})); null when it is gone or the
        /// call failed.
        /// </summary>
        public TimerLine GetTimerLine(string entryNo)
        {
            try
            {
                IRestResponse response = GetPageApiResponse("timerLines(" + entryNo + ")", "", "");
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => GetTimerLine(entryNo));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                return JsonConvert.DeserializeObject<TimerLine>(response.Content);
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "811", "GetTimerLine", false);
            }
            return null;
        }

        /// <summary>
        /// Creates a stopped timer line for today on the matter (POST timerLines) with the given
        /// description; the new line, or null on failure.
        /// </summary>
        public TimerLine CreateTimerLineForMatter(string matterNo, string description = "")
        {
            try
            {
                var client = new RestClient(FillPlaceholders(GetBCPageUrl() + "timerLines"));
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                if (token == "")
                {
                    token = new UserSetupHandler().GetToken();
                }
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("If-Match", "*");
                var postBody = new TimerLineCreate
                {
                    JobNo = matterNo,
                    Description = description ?? ""
                };
                request.AddParameter("application/json", JsonConvert.SerializeObject(postBody), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => CreateTimerLineForMatter(matterNo, description));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
                return JsonConvert.DeserializeObject<TimerLine>(response.Content);
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "812", "CreateTimerLineForMatter", false);
            }
            return null;
        }

        /// <summary>
        /// Calls a bound action of a timer line, "StartTimer", "StopTimer" or "TransferTimer"
        /// (POST timerLines({entryNo})/Microsoft.NAV.{action}); TransferTimer registers a stopped
        /// line's time as a job journal line on its matter. On failure Succes is false and
        /// MessageList[0] is the error text.
        /// </summary>
        public OperationResult TimerLinesBoundActions(string action, string entryNo)
        {
            return SendToTimerLine(Method.POST, entryNo, "/Microsoft.NAV." + action, null, "813", "TimerLinesBoundActions " + action);
        }

        /// <summary>
        /// Writes the changed fields to a timer line (PATCH timerLines({entryNo})). On failure
        /// Succes is false and MessageList[0] is the error text.
        /// </summary>
        public OperationResult UpdateTimerLine(string entryNo, TimerLineUpdate changes)
        {
            return SendToTimerLine(Method.PATCH, entryNo, "", changes, "817", "UpdateTimerLine");
        }

        /// <summary>
        /// Deletes a timer line (DELETE timerLines({entryNo})). On failure Succes is false and
        /// MessageList[0] is the error text.
        /// </summary>
        public OperationResult DeleteTimerLine(string entryNo)
        {
            return SendToTimerLine(Method.DELETE, entryNo, "", null, "818", "DeleteTimerLine");
        }

        /// <summary>
        /// Sends a request to timerLines({entryNo}) followed by path, with body as JSON when there
        /// is one; a PATCH or DELETE goes with If-Match: *. On failure Succes is false and
        /// MessageList[0] is the error text, which is logged under messageId.
        /// </summary>
        private OperationResult SendToTimerLine(Method method, string entryNo, string path, object body, string messageId, string functionName)
        {
            OperationResult result = new OperationResult();
            try
            {
                var client = new RestClient(FillPlaceholders(GetBCPageUrl() + "timerLines(" + entryNo + ")" + path));
                client.Timeout = -1;
                var request = new RestRequest(method);
                if (token == "")
                {
                    token = new UserSetupHandler().GetToken();
                }
                request.AddHeader("Authorization", "Bearer " + token);
                if (method != Method.POST)
                {
                    request.AddHeader("If-Match", "*");
                }
                if (body != null)
                {
                    request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
                }
                IRestResponse response = client.Execute(request);
                if (Helpers.IsUnauthorized(response) && !renewingAfterUnauthorized.Value)
                {
                    token = new UserSetupHandler().GetToken(true);
                    return RetryAfterUnauthorized(() => SendToTimerLine(method, entryNo, path, body, messageId, functionName));
                }
                if (!response.IsSuccessful)
                {
                    var error = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
                    throw new Exception(error.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, messageId, functionName, false);
                result.Succes = false;
                result.AddMessage(ex.Message);
            }
            return result;
        }
    }
}
