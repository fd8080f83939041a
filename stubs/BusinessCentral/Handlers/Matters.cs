// Stands in for Business Central's matter functions; it is not the real service.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// My matters and last matters per user, client texts, the client language warning and the
    /// global language.
    /// </summary>
    public static class Matters
    {
        private const int LastMattersKept = 20;

        public static void Register(Router router)
        {
            const string ws = "GetPriteniaFunctionsWS";
            router.Codeunit(ws, "AddToMyMatters", AddToMyMatters);
            router.Codeunit(ws, "RemoveFromMyMatters", RemoveFromMyMatters);
            router.Codeunit(ws, "IsOnMyMatterList", r => MyMatter(r, r.UserFromBody("UserId"), r.Required("MatterNo")) != null);
            router.Codeunit(ws, "ReadClientText", r => r.Store.Contact(r.Required("ClientNo")).Str("clientText"));
            router.Codeunit(ws, "SetClientText", SetClientText);
            router.Codeunit(ws, "GetClientLanguageWarning", ClientLanguageWarning);
            router.Codeunit(ws, "GetGlobalLanguage", r => r.Store.Service.Int("globalLanguage") == 0 ? 1033 : r.Store.Service.Int("globalLanguage"));
            router.Codeunit("PriteniaWSContactFunctions", "TouchMatter", TouchMatter);
        }

        private static JToken AddToMyMatters(BcRequest request)
        {
            JObject user = request.UserFromBody("UserId");
            JObject job = request.Store.Matter(request.Required("MatterNo"));
            if (MyMatter(request, user, job.Str("no")) == null)
            {
                request.Store.Table("myMatters").Add(new JObject
                {
                    ["userId"] = user.Str("userId"),
                    ["matterNo"] = job.Str("no"),
                    ["description"] = Description(request.Store, job),
                    ["clientName"] = job.Str("clientName")
                });
            }
            return null;
        }

        private static JToken RemoveFromMyMatters(BcRequest request)
        {
            JObject user = request.UserFromBody("UserId");
            JObject row = MyMatter(request, user, request.Required("MatterNo"));
            if (row == null)
            {
                throw BcException.NotFound("The matter '" + request.Str("MatterNo") + "' is not on the user's my matters list.");
            }
            request.Store.Table("myMatters").Remove(row);
            return null;
        }

        /// <summary>
        /// Puts the matter first in the user's last matters (time stamp now).
        /// </summary>
        private static JToken TouchMatter(BcRequest request)
        {
            JObject user = request.UserFromBody("ExtUserID");
            Store store = request.Store;
            JObject contact = store.Contact(request.Required("MatterNo"));
            var last = store.Table("lastMatters");
            last.RemoveAll(r => r.Is("userId", user.Str("userId")) && r.Is("matterNo", contact.Str("no")));
            last.Add(new JObject
            {
                ["userId"] = user.Str("userId"),
                ["matterNo"] = contact.Str("no"),
                ["description"] = contact.Str("name"),
                ["clientName"] = (store.Find("jobs", "no", contact.Str("no")) ?? new JObject()).Str("clientName"),
                ["timeStamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
            });
            foreach (JObject old in last.Where(r => r.Is("userId", user.Str("userId"))).OrderByDescending(r => r.Str("timeStamp")).Skip(LastMattersKept).ToList())
            {
                last.Remove(old);
            }
            return null;
        }

        private static JToken SetClientText(BcRequest request)
        {
            request.Store.Contact(request.Required("ClientNo")).Put("clientText", request.Str("DescBigText"));
            return null;
        }

        /// <summary>
        /// A warning when the matter's client corresponds in another language than the user's.
        /// </summary>
        private static JToken ClientLanguageWarning(BcRequest request)
        {
            JObject job = request.Store.Matter(request.Required("MatterNo"));
            JObject client = request.Store.Find("contacts", "no", job.Str("billToCustomerNo")) ?? new JObject();
            string clientLanguage = client.Str("languageCode");
            string userLanguage = (request.User ?? new JObject()).Str("language");
            if (clientLanguage == "" || userLanguage.StartsWith(clientLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            return "The client " + client.Str("name") + " corresponds in " + clientLanguage + ".";
        }

        private static JObject MyMatter(BcRequest request, JObject user, string matterNo)
        {
            return request.Store.Table("myMatters").FirstOrDefault(r => r.Is("userId", user.Str("userId")) && r.Is("matterNo", matterNo));
        }

        private static string Description(Store store, JObject job)
        {
            JObject contact = store.Find("contacts", "no", job.Str("no"));
            return contact == null ? job.Str("description") : contact.Str("name");
        }
    }
}
