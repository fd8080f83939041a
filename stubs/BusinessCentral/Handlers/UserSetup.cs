// Stands in for Business Central's Outlook user setup functions; it is not the real service.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// OutlookUserSetupFunctionsWS: each setter changes the named user's outlookUserSetup row.
    /// </summary>
    public static class UserSetup
    {
        public static void Register(Router router)
        {
            const string ws = "OutlookUserSetupFunctionsWS";
            router.Codeunit(ws, "GetAvailableCompanyList", r =>
            {
                r.UserFromBody("UserId");
                return string.Join(";", r.Store.Table("companies").Select(c => c.Str("name")));
            });
            router.Codeunit(ws, "SetLogEnabled", r => Set(r, "logEnabled", r.Bool("IsEnabled")));
            router.Codeunit(ws, "SetTaskPaneVisible", r => Set(r, "taskPaneVisible", r.Bool("IsTaskPaneVisible")));
            router.Codeunit(ws, "SetCompany", SetCompany);
            router.Codeunit(ws, "SetTimeRegistrationSearchType", r => Set(r, "timeRegistrationSearchType", Range(r, "TimeRegistrationSearchType", 0, 2)));
            router.Codeunit(ws, "SetTaskPaneWidth", r => Set(r, "taskPaneWidth", Range(r, "TaskPaneWidth", 100, 2000)));
            router.Codeunit(ws, "SetTaskPaneDockPosition", r => Set(r, "taskPaneDockPosition", Range(r, "TaskPaneDockPosition", 0, 3)));
            router.Codeunit(ws, "SetLanguage", SetLanguage);
        }

        private static JToken Set(BcRequest request, string field, JToken value)
        {
            request.UserFromBody("UserId").Put(field, value);
            return null;
        }

        private static JToken SetCompany(BcRequest request)
        {
            string name = request.Required("Company");
            JObject company = request.Store.Table("companies").FirstOrDefault(c => c.Is("name", name) || c.Is("displayName", name) || c.Is("id", name));
            if (company == null)
            {
                throw BcException.NotFound("The company '" + name + "' does not exist.");
            }
            return Set(request, "company", company.Str("name"));
        }

        private static JToken SetLanguage(BcRequest request)
        {
            string language = request.Required("Language");
            JObject row = request.Store.Find("outlookAvailableLanguages", "isoLanguageCode", language);
            if (row == null)
            {
                throw BcException.NotFound("The language '" + language + "' is not available.");
            }
            return Set(request, "language", row.Str("isoLanguageCode"));
        }

        private static int Range(BcRequest request, string field, int min, int max)
        {
            int value = request.Int(field);
            if (value < min || value > max)
            {
                throw BcException.BadRequest(field + " must be between " + min + " and " + max + ".");
            }
            return value;
        }
    }
}
