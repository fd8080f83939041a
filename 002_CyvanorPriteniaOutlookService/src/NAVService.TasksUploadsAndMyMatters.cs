/*
 * Wraps a set of remote web-service calls for emails filed to a document system, to-do tasks,
 * chunked uploads, language settings, daily minutes and a user's matter list. Each method
 * serialises its arguments to JSON, POSTs them to an endpoint built by GetBCCodeUnitUrl, and reads
 * the reply as an OData-style object whose Payload holds the answer. GetContactSearches instead
 * issues a filtered query through GetPageApiResponse. Every method shares the instance's token
 * field and the renewingAfterUnauthorized flag, which together allow one token refresh and retry
 * per call. Failures are caught inside each method and become a fallback return value, usually
 * after ErrorMessage is called with a numeric code.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using Cyvanor.Pritenia.Shared.Data;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using static Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;
using System.IO;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Xml.XPath;
using System.Threading.Tasks;
using System.Globalization;

namespace Cyvanor.Pritenia.Outlook.Service
{
	public partial class NAVService
	{
		/// <summary>
		/// Gets the OperationResult. The message will contain the documentno created in dms.
		/// </summary>
		public OperationResult CreateContactEntryInDMSWithIDSmallFiles(string contactNo, string emailFrom, string subject, string emailFileName,
			DateTime receivedTime, string folderName, DateTime sentOn, string emailTo, string emailBCC, string emailCC,
			int emailAttachmentCount, string emailConversationTopic, string contentB64, string internetMessageId)
		{
			// Sends the email's metadata and its base64 content in one JSON body. On success the
			// result's message is the document number from the reply payload. On any failure
			// Succes is false and the message is the exception text; unlike the other methods
			// here, ErrorMessage is not called, so the caller must read the result.
			OperationResult result = new OperationResult();
			// This check sits before the try, so a null emailFileName throws out of the method
			// instead of landing in the result. A value such as "dir\sub\mail.msg" is reduced to
			// its last segment, "mail.msg".
			if (emailFileName.Contains('\\'))
			{
				emailFileName = emailFileName.Split('\\').Last();
			}

			try
			{
				// A subject such as "Report.msg" is sent as "Report"; only a trailing, exact-case
				// ".msg" is removed.
				if (subject.EndsWith(".msg"))
				{
					subject = subject.Substring(0, subject.Length - 4);
				}

				// An unset sent time becomes the current local time, which is then converted to
				// UTC like the received time.
				if (sentOn == DateTime.MinValue || sentOn == default(DateTime))
				{
					sentOn = DateTime.Now;
				}

				var userHandler = new UserSetupHandler();

				// Both dates are converted to UTC and written to whole seconds with a fixed ".00Z"
				// suffix, so a UTC time of 14:05:09.750 is sent as "…T14:05:09.00Z" and the
				// fraction is dropped. A DateTime of unspecified kind is treated as local by
				// ToUniversalTime.
				CreateContEntryInDMSwithID createContEntryInDMSwithID = new CreateContEntryInDMSwithID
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
					ContentB64 = contentB64,
					InternetMessageId = internetMessageId
				};

				var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateContEntryInDMSwithID"));
				// A timeout of -1 lets the call wait without limit, so a stalled server blocks
				// this thread until it answers.
				client.Timeout = -1;
				var request = new RestRequest(Method.POST);
				// The retry below re-enters this method and builds a fresh request, so the header
				// is added again after the token refresh.
				AddAuthHeaderToClient(request);
				request.AddParameter("application/json", JsonConvert.SerializeObject(createContEntryInDMSwithID), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				// A 401 refreshes the token and re-runs the whole call once with the same arguments.
				// If the retry is also rejected, the error is reported in the result.
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					// The refreshed token replaces the shared field, so every later call on this
					// instance uses it too.
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => CreateContactEntryInDMSWithIDSmallFiles(contactNo, emailFrom, subject, emailFileName, receivedTime, folderName, sentOn, emailTo, emailBCC, emailCC,
						emailAttachmentCount, emailConversationTopic, contentB64, internetMessageId));
				}

				if (response.IsSuccessful)
				{
					emailFileName = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;
					result.AddMessage(emailFileName);
					// The cached "contactEntriesInDMS" value is overwritten with an empty string
					// for the ExpireTime.Five period, so readers of that key get nothing stale
					// after a new entry is filed.
					MemoryCacheForAddin.Instance.Set("contactEntriesInDMS", "", GetExpireTime(ExpireTime.Five));

					return result;
				}
				else
				{
					result.Succes = false;
					// If the body is not an error object, deserialising it or reading
					// Error.Message throws instead; either way the catch below turns the text into
					// the result message.
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				result.Succes = false;
				result.AddMessage(ex.Message);
			}

			return result;
		}

		/// <summary>
		/// Returns true only when the server replies with the exact payload "TASKINSERTED", with
		/// errorMessage empty. Any other successful payload is returned as errorMessage with false;
		/// a transport or server error is passed to ErrorMessage and leaves errorMessage empty.
		/// </summary>
		public bool CreateTask(ref string contactNo, string description, int status, int importance, bool closed, string dueDate, string dateCompleted, string entryId, out string errorMessage)
		{
			string errorMessageInsideTry = "";

			try
			{
				var userHandler = new UserSetupHandler();

				CreateTodo createToDo = new CreateTodo
				{
					ContactNo = contactNo,
					Description = description,
					Status = status,
					Importance = importance,
					Closed = closed,
					DueDate = dueDate,
					DateCompleted = dateCompleted,
					EntryId = entryId
				};

				var client = new RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateTodo"));
				client.Timeout = -1;
				var request = new RestRequest(Method.POST);
				AddAuthHeaderToClient(request);
				request.AddParameter("application/json", JsonConvert.SerializeObject(createToDo), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					// The flag is raised so the nested call skips this branch if it is rejected
					// again, and the finally lowers it even when the nested call throws. The
					// nested call assigns errorMessage itself.
					renewingAfterUnauthorized.Value = true;
					try { return CreateTask(ref contactNo, description, status, importance, closed, dueDate, dateCompleted, entryId, out errorMessage); }
					finally { renewingAfterUnauthorized.Value = false; }
				}

				if (response.IsSuccessful)
				{
					errorMessageInsideTry = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;

					// The comparison is exact and case-sensitive; "TaskInserted" would fall
					// through and be returned as the error text.
					if (errorMessageInsideTry == "TASKINSERTED")
					{
						errorMessage = string.Empty;
						return true;
					}
				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				// errorMessageInsideTry is still empty here, so a failed request reports through
				// ErrorMessage only, not through the out parameter.
				ErrorMessage(ex.Message, "047", "CreateTodo", false);
			}

			errorMessage = errorMessageInsideTry;
			return false;
		}

		/// <summary>
		/// Posts one string chunk tagged with the given upload id. Success needs the payload "true"
		/// in any letter case; a null payload throws on ToLower and ends as false via the catch.
		/// </summary>
		public bool UploadChunk(Int64 uploadID, string chunkString)
		{
			try
			{
				var userHandler = new UserSetupHandler();

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "UploadChunk"));
				client.Timeout = -1;
				var request = new RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				UploadChunk uploadChunk = new UploadChunk
				{
					UploadId = uploadID,
					NewChunk = chunkString
				};

				request.AddParameter("application/json", JsonConvert.SerializeObject(uploadChunk), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => UploadChunk(uploadID, chunkString));
				}

				if (response.IsSuccessful)
				{
					var returnValue = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;

					if (returnValue.ToLower() == "true")
					{
						return true;
					}
				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "0475", "UploadChunk", false);
			}

			return false;
		}

		/// <summary>
		/// Requests a new upload id with an empty body. Returns -1 on any failure, so a caller must
		/// check for -1 before passing the id to UploadChunk, whose id is an Int64 and accepts it.
		/// </summary>
		public Int32 GetUploadId()
		{
			try
			{
				var userHandler = new UserSetupHandler();

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetUploadId"));
				client.Timeout = -1;
				var request = new RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => GetUploadId());
				}

				if (response.IsSuccessful)
				{
					return JsonConvert.DeserializeObject<OdataResponseSingle<Int32>>(response.Content).Payload;
				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "0470", "GetUploadId", false);
			}

			return -1;
		}

		/// <summary>
		/// Follows the same pattern and retry flag as CreateTask, but any payload other than
		/// "TASKINSERTED" simply yields false with no server text handed back.
		/// </summary>
		public bool CreateShortTask(ref string contactNo, string user, string description, string dueDate)
		{
			try
			{
				var userHandler = new UserSetupHandler();

				CreateShortTodo createToDo = new CreateShortTodo
				{
					ContactNo = contactNo,
					User = user,
					Description = description,
					DueDate = dueDate
				};

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CreateShortTodo"));
				client.Timeout = -1;
				var request = new RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				request.AddParameter("application/json", JsonConvert.SerializeObject(createToDo), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					renewingAfterUnauthorized.Value = true;
					try { return CreateShortTask(ref contactNo, user, description, dueDate); }
					finally { renewingAfterUnauthorized.Value = false; }
				}

				if (response.IsSuccessful)
				{
					var returnValue = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;

					if (returnValue == "TASKINSERTED")
					{
						return true;
					}
				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "048", "CreateShortTodo", false);
			}

			return false;
		}

		/// <summary>
		/// The result is the boolean payload the server returns for the given to-do number; errors
		/// and exceptions yield false after ErrorMessage.
		/// </summary>
		public bool CloseTodo(string number)
		{
			try
			{
				var userHandler = new UserSetupHandler();

				CloseToDo request = new CloseToDo
				{
					TodoNumber = number
				};

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "CloseTodo"));
				client.Timeout = -1;
				var closeRequest = new RestRequest(Method.POST);

				AddAuthHeaderToClient(closeRequest);

				closeRequest.AddParameter("application/json", JsonConvert.SerializeObject(request), ParameterType.RequestBody);
				IRestResponse response = client.Execute(closeRequest);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => CloseTodo(number));
				}

				if (response.IsSuccessful)
				{
					return JsonConvert.DeserializeObject<OdataResponseSingle<bool>>(response.Content).Payload;
				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "049", "CloseTodo", false);
			}

			return false;
		}

		/// <summary>
		/// The warning text is returned as the first message of the result.
		/// </summary>
		public OperationResult GetClientLanguageWarning(string matterNo)
		{
			OperationResult result = new OperationResult();

			try
			{
				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetClientLanguageWarning"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				var matter = new GetClientLanguageWarning
				{
					MatterNo = matterNo
				};

				request.AddParameter("application/json", JsonConvert.SerializeObject(matter), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => GetClientLanguageWarning(matterNo));
				}

				// The body is read as a payload before the status is checked, so on a failed call
				// whatever that yields is added first and the error text follows from the catch,
				// with Succes set to false.
				result.AddMessage(JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload);

				if (!response.IsSuccessful)
				{
					result.Succes = false;
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "050", "GetClientLanguageWarning", false);
				result.Succes = false;
				result.AddMessage(ex.Message);
			}

			return result;
		}


		/// <summary>
		/// Returns the language id from the server's integer payload.
		/// </summary>
		public int GetNavLanguageId()
		{
			try
			{
				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetGlobalLanguage"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => GetNavLanguageId());
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				return JsonConvert.DeserializeObject<OdataResponseSingle<int>>(response.Content).Payload;
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "051", "GetGlobalLanguage", false);
			}

			// Any failure returns 1033, so callers cannot tell a failed call from a server that
			// answered 1033.
			return 1033;
		}

		/// <summary>
		/// The payload is expected as two integers joined by ';'. For "120;450" the result is (120,
		/// 450).
		/// </summary>
		public async Task<Tuple<int, int>> GetDailyMinutesAsync(string userId)
		{
			try
			{
				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "GetMinutes"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				GetMinutes getMinutes = new GetMinutes
				{
					UserID = userId
				};

				request.AddParameter("application/json", JsonConvert.SerializeObject(getMinutes), ParameterType.RequestBody);
				IRestResponse response = await client.ExecuteAsync(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					// The async variants retry the same way, also only once.
					return await RetryAfterUnauthorized(() => GetDailyMinutesAsync(userId));
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				string minutes = JsonConvert.DeserializeObject<OdataResponseSingle<string>>(response.Content).Payload;

				// A payload with no ';' throws an index error and a non-numeric part throws a
				// format error; both are caught and produce (0, 0). int.Parse uses the current
				// culture.
				return Tuple.Create(int.Parse(minutes.Split(';')[0]), int.Parse(minutes.Split(';')[1]));
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "052", "GetMinutes", false);
			}

			return Tuple.Create(0, 0);
		}

		/// <summary>
		/// Adds the matter to the user's list; there is no return value, so failures surface only
		/// through ErrorMessage.
		/// </summary>
		public void AddMatterToMyMatters(string matterNo, string userId)
		{
			try
			{
				var userHandler = new UserSetupHandler();

				var myMatter = new AddToMyMatters
				{
					MatterNo = matterNo,
					UserId = userId,
				};

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "AddToMyMatters"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				request.AddParameter("application/json", JsonConvert.SerializeObject(myMatter), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					RetryAfterUnauthorized(() => AddMatterToMyMatters(matterNo, userId));
					return;
				}

				if (response.IsSuccessful)
				{

				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				// Reached only on success, because a failed status throws first. The "myMatters"
				// cache key is overwritten with an empty string for the ExpireTime.Five period; on
				// the retry path the nested call does this instead.
				MemoryCacheForAddin.Instance.Set("myMatters", "", GetExpireTime(ExpireTime.Five));
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "053", "AddToMyMatters", false);
			}
		}

		/// <summary>
		/// Mirrors AddMatterToMyMatters with the remove function, resetting the same "myMatters"
		/// cache key only after a successful reply.
		/// </summary>
		public void RemoveMatterFromMyMatters(string matterNo, string userId)
		{
			try
			{
				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "RemoveFromMyMatters"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				RemoveFromMyMatters remove = new RemoveFromMyMatters
				{
					MatterNo = matterNo,
					UserId = userId,
				};

				request.AddParameter("application/json", JsonConvert.SerializeObject(remove), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					RetryAfterUnauthorized(() => RemoveMatterFromMyMatters(matterNo, userId));
					return;
				}

				if (response.IsSuccessful)
				{

				}
				else
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				MemoryCacheForAddin.Instance.Set("myMatters", "", GetExpireTime(ExpireTime.Five));
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "054", "RemoveFromMyMatters", false);
			}
		}

		/// <summary>
		/// Returns the server's boolean for whether the matter is on the user's list, or false on
		/// any failure, including a null matterNo, which throws on Length.
		/// </summary>
		public bool IsMatterOnMyMatterList(string matterNo, string userId)
		{
			try
			{
				// Values longer than 20 characters are cleaned: the "- Vælg..." marker is removed
				// if it appears after the first character, then the rest is cut to 20. A
				// 25-character value made of 16 characters plus the 9-character marker becomes 16
				// characters; a 25-character value without it keeps its first 20. The retry lambda
				// captures the already cleaned value.
				if (matterNo.Length > 20)
				{
					if (matterNo.IndexOf("- Vælg...") > 0)
					{
						matterNo = matterNo.Replace("- Vælg...", "");
					}

					if (matterNo.Length > 20)
					{
						matterNo = matterNo.Substring(0, 20);
					}
				}

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "IsOnMyMatterList"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				IsOnMyMatterList myMatters = new IsOnMyMatterList
				{
					MatterNo = matterNo,
					UserId = userId,
				};

				request.AddParameter("application/json", JsonConvert.SerializeObject(myMatters), ParameterType.RequestBody);
				IRestResponse response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => IsMatterOnMyMatterList(matterNo, userId));
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				return JsonConvert.DeserializeObject<OdataResponseSingle<bool>>(response.Content).Payload;
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "055", "IsOnMyMatterList", false);
				return false;
			}
		}

		/// <summary>
		/// Awaits the request instead of blocking; trimming, retry and the false fallback match
		/// IsMatterOnMyMatterList, including the same error code.
		/// </summary>
		public async Task<bool> IsMatterOnMyMatterListAsync(string matterNo, string userId)
		{
			try
			{
				if (matterNo.Length > 20)
				{
					if (matterNo.IndexOf("- Vælg...") > 0)
					{
						matterNo = matterNo.Replace("- Vælg...", "");
					}

					if (matterNo.Length > 20)
					{
						matterNo = matterNo.Substring(0, 20);
					}
				}

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("GetPriteniaFunctionsWS", "IsOnMyMatterList"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				IsOnMyMatterList myMatters = new IsOnMyMatterList
				{
					MatterNo = matterNo,
					UserId = userId,
				};

				request.AddParameter("application/json", JsonConvert.SerializeObject(myMatters), ParameterType.RequestBody);
				IRestResponse response = await client.ExecuteAsync(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return await RetryAfterUnauthorized(() => IsMatterOnMyMatterListAsync(matterNo, userId));
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				return JsonConvert.DeserializeObject<OdataResponseSingle<bool>>(response.Content).Payload;
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "055", "IsOnMyMatterList", false);
				return false;
			}
		}

		/// <summary>
		/// Sends the user id as ExtUserID to a different service, PriteniaWSContactFunctions.
		/// Nothing is read from a successful reply; only a failed status raises an error.
		/// </summary>
		public async Task TouchMatterAsync(string matterNo, string userId)
		{
			try
			{
				var touch = new TouchMatter
				{
					ExtUserID = userId,
					MatterNo = matterNo,
				};

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "TouchMatter"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				request.AddParameter("application/json", JsonConvert.SerializeObject(touch), ParameterType.RequestBody);
				var response = await client.ExecuteAsync(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					await RetryAfterUnauthorized(() => TouchMatterAsync(matterNo, userId));
					return;
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "056", "TouchMatter", false);
			}
		}

		/// <summary>
		/// Blocking twin of TouchMatterAsync, reporting under the same error code.
		/// </summary>
		public void TouchMatter(string matterNo, string userId)
		{
			try
			{
				var touch = new TouchMatter
				{
					ExtUserID = userId,
					MatterNo = matterNo,
				};

				var client = new RestSharp.RestClient(GetBCCodeUnitUrl("PriteniaWSContactFunctions", "TouchMatter"));
				client.Timeout = -1;
				var request = new RestSharp.RestRequest(Method.POST);

				AddAuthHeaderToClient(request);

				request.AddParameter("application/json", JsonConvert.SerializeObject(touch), ParameterType.RequestBody);
				var response = client.Execute(request);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					RetryAfterUnauthorized(() => TouchMatter(matterNo, userId));
					return;
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "056", "TouchMatter", false);
			}
		}

		/// <summary>
		/// Returns the user's saved contact searches, or an empty list when the request fails.
		/// </summary>
		public List<ContactSearch> GetContactSearches(string userId)
		{
			var returnValue = new List<ContactSearch>();
			try
			{

				// Single quotes are doubled as OData string literals require, so "a'b" becomes
				// "?$filter=userId eq 'a''b'". A null userId gives "userId eq ''" because
				// string.Concat treats null as empty.
				var filter = string.Concat("?$filter=userId eq '", userId?.Replace("'", "''"), "'");

				var response = GetPageApiResponse("contactSearches", filter);
				if (IsUnauthorized(response, onlyShowOnce: false) && !renewingAfterUnauthorized.Value)
				{
					token = new UserSetupHandler().GetToken(forceRefresh: true);
					return RetryAfterUnauthorized(() => GetContactSearches(userId));
				}

				if (!response.IsSuccessful)
				{
					var root = JsonConvert.DeserializeObject<ErrorRoot>(response.Content);
					throw new Exception(root.Error.Message);
				}

				// The list comes from the reply's Payload collection and replaces the empty list
				// created above.
				returnValue = JsonConvert.DeserializeObject<OdataResponse<ContactSearch>>(response.Content).Payload;
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message, "057", "ContactSearches", false);
			}
			return returnValue;
		}
	}
}
