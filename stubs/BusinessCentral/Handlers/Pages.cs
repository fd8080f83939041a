// Stands in for Business Central's API pages; it is not the real service.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// The API pages: lists with $filter and paging (@odata.nextLink), key access, the writes that
    /// contactSearches, contactPersons and timerLines take, and bound actions; also companies,
    /// countries, $batch and the BC key lookup.
    /// </summary>
    public class Pages
    {
        private static readonly HashSet<string> Writable = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "contactSearches", "contactPersons", "timerLines" };

        /// <summary>
        /// Pages that show the signed-in user's rows only, with the field that holds the user.
        /// </summary>
        private static readonly Dictionary<string, string> PerUser = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "myMatters", "userId" }, { "lastMatters", "userId" }, { "timerLines", "userId" }
        };

        /// <summary>
        /// Tables of the data file that are not pages.
        /// </summary>
        private static readonly HashSet<string> NotPages = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "companies", "bcKeys", "timeEntries", "dataWatch", "countriesRegions" };

        private readonly Store store;

        public Pages(Store store)
        {
            this.store = store;
        }

        public BcResponse Handle(BcRequest request, string companyId, string segment, string action)
        {
            string key = KeyOf(segment, null);
            string name = key == null ? segment : segment.Substring(0, segment.IndexOf('('));
            if (!store.HasTable(name) || NotPages.Contains(name))
            {
                throw BcException.NotFound("Resource not found for the segment '" + name + "'.");
            }
            string context = store.BaseAddress + "/" + store.TenantId + "/" + store.Environment + "/" + Router.PageApi + "/$metadata#companies(" + companyId + ")/" + name;
            if (action != null)
            {
                if (request.Method != "POST" || key == null)
                {
                    throw new BcException(405, "BadRequest_MethodNotAllowed", "Bound actions are called with POST on one row.");
                }
                Time.BoundAction(request, name, ByKey(name, key), action);
                return BcResponse.NoContent();
            }
            bool writable = Writable.Contains(name);
            if (request.Method == "GET" && key == null)
            {
                return List(request, Rows(request, name), context);
            }
            if (request.Method == "GET")
            {
                return Entity(200, ByKey(name, key), context);
            }
            if (request.Method == "POST" && key == null && writable)
            {
                return Entity(201, Create(request, name), context);
            }
            if (request.Method == "PATCH" && key != null && writable)
            {
                JObject row = ByKey(name, key);
                // The fields are changed without checking an If-Match header, unlike Business
                // Central, whose API refuses a PATCH that has no If-Match header.
                foreach (JProperty field in request.Body.Properties().Where(p => !p.Name.StartsWith("@") && !p.Name.Equals(KeyField(name), StringComparison.OrdinalIgnoreCase)))
                {
                    row.Put(field.Name, field.Value);
                }
                return Entity(200, row, context);
            }
            if (request.Method == "DELETE" && key != null && writable)
            {
                // The row is deleted without checking an If-Match header, unlike Business Central,
                // whose API also asks for If-Match on a DELETE.
                store.Table(name).Remove(ByKey(name, key));
                return BcResponse.NoContent();
            }
            throw new BcException(405, "BadRequest_MethodNotAllowed", "The page '" + name + "' does not allow " + request.Method + (key == null ? "" : " on one row") + ".");
        }

        /// <summary>
        /// api/v2.0/companies, companies({id}) (a bare object) and companies({id})/countriesRegions.
        /// </summary>
        public BcResponse Companies(BcRequest request, string[] path)
        {
            string context = store.BaseAddress + "/" + store.TenantId + "/" + store.Environment + "/api/v2.0/$metadata#companies";
            if (request.Method != "GET")
            {
                throw new BcException(405, "BadRequest_MethodNotAllowed", "The companies API is read-only.");
            }
            if (path.Length == 1 && path[0].Equals("companies", StringComparison.OrdinalIgnoreCase))
            {
                return List(request, store.Table("companies"), context);
            }
            string id = KeyOf(path[0], "companies");
            if (id != null && path.Length == 1)
            {
                return Entity(200, RequireCompany(id), context);
            }
            if (id != null && path.Length == 2 && path[1].Equals("countriesRegions", StringComparison.OrdinalIgnoreCase))
            {
                RequireCompany(id);
                return List(request, store.Table("countriesRegions"), context + "(" + id + ")/countriesRegions");
            }
            throw BcException.NotFound("No HTTP resource was found that matches the request URI.");
        }

        /// <summary>
        /// {"requests":[{method,id,url:"companies(…)/page?…"}]} answered as {"responses":[{id,status,body}]}.
        /// </summary>
        public BcResponse Batch(BcRequest request, Router router)
        {
            var responses = new JArray();
            foreach (JObject part in (request.Body.Get("requests") as JArray ?? new JArray()).OfType<JObject>())
            {
                string url = part.Str("url");
                string path = url.Split('?')[0];
                var sub = new BcRequest
                {
                    Method = (part.Str("method") == "" ? "GET" : part.Str("method")).ToUpperInvariant(),
                    Url = new Uri(store.BaseAddress + "/" + store.TenantId + "/" + store.Environment + "/" + Router.PageApi + "/" + url),
                    Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                    Query = BcRequest.ParseQuery(url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : ""),
                    BodyText = part.Get("body") == null ? "" : part.Get("body").ToString(),
                    Authorization = request.Authorization,
                    UserEmail = request.UserEmail,
                    Store = store
                };
                BcResponse answer;
                try
                {
                    answer = router.PageRequest(sub, sub.Segments);
                }
                catch (BcException e)
                {
                    answer = BcResponse.Error(e.Status, e.Code, e.Message);
                }
                responses.Add(new JObject
                {
                    ["id"] = part.Str("id"),
                    ["status"] = answer.Status,
                    ["headers"] = new JObject { ["content-type"] = answer.ContentType },
                    ["body"] = answer.Body.Length == 0 ? null : Json.Parse(System.Text.Encoding.UTF8.GetString(answer.Body))
                });
            }
            return BcResponse.Json(200, new JObject { ["responses"] = responses });
        }

        /// <summary>
        /// The tenant, client id and environment a BC key stands for (asked before sign-in).
        /// </summary>
        public BcResponse BcKey(string key)
        {
            JObject row = store.Find("bcKeys", "key", key);
            if (row == null)
            {
                throw BcException.NotFound("The BC key '" + key + "' is not known.");
            }
            return BcResponse.Json(200, new JObject
            {
                ["tenantId"] = row.Str("tenantId"),
                ["clientId"] = row.Str("clientId"),
                ["bcEnvironment"] = row.Str("bcEnvironment")
            });
        }

        public JObject RequireCompany(string id)
        {
            JObject company = store.Find("companies", "id", id);
            if (company == null)
            {
                throw BcException.NotFound("The company '" + id + "' does not exist.");
            }
            return company;
        }

        /// <summary>
        /// The key of "name(key)", quotes removed; null when the segment has none (or another name
        /// than the one asked for).
        /// </summary>
        public static string KeyOf(string segment, string name)
        {
            int open = segment.IndexOf('(');
            if (open < 0 || !segment.EndsWith(")") || (name != null && !segment.Substring(0, open).Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            return segment.Substring(open + 1, segment.Length - open - 2).Trim('\'');
        }

        private static string KeyField(string page)
        {
            return page.Equals("timerLines", StringComparison.OrdinalIgnoreCase) ? "entryNo" : "id";
        }

        private JObject ByKey(string page, string key)
        {
            JObject row = store.Find(page, KeyField(page), key);
            if (row == null)
            {
                throw BcException.NotFound("The " + page + " row '" + key + "' does not exist.");
            }
            return row;
        }

        private IEnumerable<JObject> Rows(BcRequest request, string page)
        {
            IEnumerable<JObject> rows = store.Table(page);
            string userField;
            if (PerUser.TryGetValue(page, out userField))
            {
                rows = rows.Where(r => r.Is(userField, request.UserId));
            }
            if (page.Equals("todo", StringComparison.OrdinalIgnoreCase))
            {
                // BC's todo page lists open to-dos only.
                rows = rows.Where(r => !r.Bool("closed"));
            }
            return rows;
        }

        private BcResponse List(BcRequest request, IEnumerable<JObject> rows, string context)
        {
            string filter;
            // Only $filter and $skiptoken are read here, so other OData query options such as
            // $top, $skip, $select, $orderby and $expand are ignored, whereas Business Central's
            // API pages apply them.
            request.Query.TryGetValue("$filter", out filter);
            var odataFilter = new ODataFilter(filter);
            List<JObject> matching = rows.Where(odataFilter.Matches).ToList();
            int skip;
            string skipToken;
            request.Query.TryGetValue("$skiptoken", out skipToken);
            int.TryParse(skipToken, out skip);

            var answer = new JObject
            {
                ["@odata.context"] = context,
                ["value"] = new JArray(matching.Skip(skip).Take(store.PageSize).Select(r => r.DeepClone()))
            };
            if (skip + store.PageSize < matching.Count)
            {
                var query = request.Query.Where(q => !q.Key.Equals("$skiptoken", StringComparison.OrdinalIgnoreCase))
                    .Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value))
                    .Concat(new[] { "$skiptoken=" + (skip + store.PageSize) });
                answer["@odata.nextLink"] = store.BaseAddress + request.Url.AbsolutePath + "?" + string.Join("&", query);
            }
            return BcResponse.Json(200, answer);
        }

        private static BcResponse Entity(int status, JObject row, string context)
        {
            var answer = new JObject { ["@odata.context"] = context + "/$entity" };
            answer.Merge(row.DeepClone());
            return BcResponse.Json(status, answer);
        }

        private JObject Create(BcRequest request, string page)
        {
            var row = new JObject();
            foreach (JProperty field in request.Body.Properties().Where(p => !p.Name.StartsWith("@")))
            {
                row.Put(field.Name, field.Value);
            }
            if (page.Equals("timerLines", StringComparison.OrdinalIgnoreCase))
            {
                Time.NewTimerLine(request, row);
            }
            else
            {
                row.Put("id", Guid.NewGuid().ToString());
                if (page.Equals("contactSearches", StringComparison.OrdinalIgnoreCase))
                {
                    if (row.Str("userId") == "")
                    {
                        row.Put("userId", request.UserId);
                    }
                    row.Put("lineNo", store.Table(page).Where(r => r.Is("userId", row.Str("userId"))).Select(r => r.Int("lineNo")).DefaultIfEmpty(0).Max() + 10000);
                }
            }
            store.Table(page).Add(row);
            return row;
        }
    }
}
