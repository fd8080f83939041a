// Stands in for Business Central (and its sign-in); it is not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// A Business Central error: answered as {"error":{"code":…,"message":…}} with its status.
    /// </summary>
    public class BcException : Exception
    {
        public int Status { get; private set; }
        public string Code { get; private set; }

        public BcException(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public static BcException NotFound(string message)
        {
            return new BcException(404, "BadRequest_NotFound", message);
        }

        public static BcException BadRequest(string message)
        {
            return new BcException(400, "BadRequest", message);
        }
    }

    /// <summary>
    /// JSON reading and writing as Business Central does it: dates stay strings, names are read
    /// without regard to case.
    /// </summary>
    public static class Json
    {
        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                return JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
            }
        }

        /// <summary>
        /// The field's value, the name matched without regard to case; null when absent.
        /// </summary>
        public static JToken Get(this JObject row, string field)
        {
            return row == null ? null : row.GetValue(field, StringComparison.OrdinalIgnoreCase);
        }

        public static string Str(this JObject row, string field)
        {
            JToken value = row.Get(field);
            return value == null || value.Type == JTokenType.Null ? "" : value.ToString();
        }

        public static int Int(this JObject row, string field)
        {
            int result;
            int.TryParse(row.Str(field), out result);
            return result;
        }

        public static bool Bool(this JObject row, string field)
        {
            return row.Str(field).Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets a field, keeping the spelling of a field the row already has, else in camelCase.
        /// </summary>
        public static void Put(this JObject row, string field, JToken value)
        {
            JProperty existing = row.Properties().FirstOrDefault(p => p.Name.Equals(field, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                existing.Value = value ?? JValue.CreateNull();
            }
            else
            {
                row[char.ToLowerInvariant(field[0]) + field.Substring(1)] = value ?? JValue.CreateNull();
            }
        }

        public static bool Is(this JObject row, string field, string value)
        {
            return string.Equals(row.Str(field), value ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// One request as the handlers see it: route parts, query, the body read without regard to the
    /// case of its names, and the signed-in user.
    /// </summary>
    public class BcRequest
    {
        private JObject body;

        public string Method { get; set; }
        public Uri Url { get; set; }
        public string[] Segments { get; set; }
        public Dictionary<string, string> Query { get; set; }
        public string BodyText { get; set; }
        public string Authorization { get; set; }
        public Store Store { get; set; }

        /// <summary>
        /// The account (e-mail) the bearer token was issued to.
        /// </summary>
        public string UserEmail { get; set; }

        public static BcRequest From(HttpListenerRequest request, Store store)
        {
            string bodyText;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                bodyText = reader.ReadToEnd();
            }
            string rawPath = request.RawUrl.Split('?')[0];
            return new BcRequest
            {
                Method = request.HttpMethod.ToUpperInvariant(),
                Url = new Uri(store.BaseAddress + request.RawUrl),
                Segments = rawPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                Query = ParseQuery(request.RawUrl.Contains("?") ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : ""),
                BodyText = bodyText,
                Authorization = request.Headers["Authorization"] ?? "",
                Store = store
            };
        }

        /// <summary>
        /// Query or form fields.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in query.Split('&').Where(p => p.Length > 0))
            {
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? "" : part.Substring(eq + 1);
                result[Decode(name)] = Decode(value);
            }
            return result;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        public JObject Body
        {
            get
            {
                if (body == null)
                {
                    try
                    {
                        body = string.IsNullOrWhiteSpace(BodyText) ? new JObject() : (JObject)Json.Parse(BodyText);
                    }
                    catch (Exception)
                    {
                        throw BcException.BadRequest("The request body is not a valid JSON object.");
                    }
                }
                return body;
            }
        }

        public string Str(string field)
        {
            return Body.Str(field);
        }

        public int Int(string field)
        {
            return Body.Int(field);
        }

        public bool Bool(string field)
        {
            return Body.Bool(field);
        }

        /// <summary>
        /// A body field that must be present and non-empty.
        /// </summary>
        public string Required(string field)
        {
            string value = Str(field);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw BcException.BadRequest("The parameter '" + field + "' is missing or empty.");
            }
            return value;
        }

        /// <summary>
        /// The outlookUserSetup row of the signed-in user.
        /// </summary>
        public JObject User
        {
            get { return Store.FindUser(UserEmail); }
        }

        /// <summary>
        /// The BC user id of the signed-in user, e.g. JD.
        /// </summary>
        public string UserId
        {
            get { return User == null ? UserEmail : User.Str("userId"); }
        }

        /// <summary>
        /// The user a body field names (e-mail, BC user id or DOMAIN\id); 404 when unknown.
        /// </summary>
        public JObject UserFromBody(string field)
        {
            string id = Required(field);
            JObject user = Store.FindUser(id);
            if (user == null)
            {
                throw BcException.NotFound("The user '" + id + "' does not exist.");
            }
            return user;
        }
    }

    /// <summary>
    /// What goes back to the client.
    /// </summary>
    public class BcResponse
    {
        public int Status { get; set; }
        public string ContentType { get; set; }
        public byte[] Body { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public static BcResponse Json(int status, JToken body)
        {
            return new BcResponse
            {
                Status = status,
                ContentType = "application/json; odata.metadata=minimal; charset=utf-8",
                Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None))
            };
        }

        public static BcResponse Error(int status, string code, string message)
        {
            return Json(status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });
        }

        public static BcResponse NoContent()
        {
            return new BcResponse { Status = 204, ContentType = "application/json", Body = new byte[0] };
        }

        public static BcResponse Bytes(byte[] content, string contentType)
        {
            return new BcResponse { Status = 200, ContentType = contentType, Body = content };
        }
    }
}
