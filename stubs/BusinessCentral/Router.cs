// Stands in for Business Central (and its sign-in); it is not the real service.
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// Sends each request to its handler. Route families:
    ///   POST /{tenant}/oauth2/v2.0/token                                  sign-in (no token)
    ///   GET  /bckey/{key}                                                 BC key → tenant (no token)
    ///   GET  /dms/{entryNo}/{file name}                                   a filed document
    ///   POST /{tenant}/{env}/ODataV4/{ws}_{fn}?company={id}               codeunit functions
    ///   *    /{tenant}/{env}/api/cyvanor/pritenia/v1.0/companies({id})/{page}[({key})][/Microsoft.NAV.{action}]
    ///   POST /{tenant}/{env}/api/cyvanor/pritenia/v1.0/$batch
    ///   GET  /{tenant}/{env}/api/v2.0/companies[({id})[/countriesRegions]]
    /// Everything but sign-in and the BC key needs a bearer token that the sign-in issued.
    /// </summary>
    public class Router
    {
        public const string PageApi = "api/cyvanor/pritenia/v1.0";

        private readonly Dictionary<string, Func<BcRequest, JToken>> codeunits = new Dictionary<string, Func<BcRequest, JToken>>(StringComparer.OrdinalIgnoreCase);
        private readonly Store store;
        private readonly SignIn signIn;
        private readonly Pages pages;

        public Router(Store store, SignIn signIn)
        {
            this.store = store;
            this.signIn = signIn;
            pages = new Pages(store);
            Search.Register(this);
            Documents.Register(this);
            Time.Register(this);
            Tasks.Register(this);
            Matters.Register(this);
            UserSetup.Register(this);
            Contacts.Register(this);
            Reports.Register(this);
        }

        /// <summary>
        /// Publishes a codeunit function. The handler returns the "value" of the answer, or null
        /// for a function without a return value (204).
        /// </summary>
        public void Codeunit(string webService, string function, Func<BcRequest, JToken> handler)
        {
            codeunits[webService + "_" + function] = handler;
        }

        public BcResponse Handle(BcRequest request)
        {
            try
            {
                // Requests run one at a time under a lock on the store, so this stub never serves
                // two calls at once as the real service can.
                lock (store)
                {
                    return Route(request);
                }
            }
            catch (BcException e)
            {
                return BcResponse.Error(e.Status, e.Code, e.Message);
            }
            catch (Exception e)
            {
                return BcResponse.Error(500, "Internal_ServerError", e.Message);
            }
        }

        private BcResponse Route(BcRequest request)
        {
            string[] s = request.Segments;
            // Sign-in is served on this same host and port here, whereas the real token endpoint
            // is on Microsoft Entra ID's own login host, apart from Business Central.
            if (s.Length == 4 && Eq(s[1], "oauth2") && Eq(s[2], "v2.0") && Eq(s[3], "token"))
            {
                RequireMethod(request, "POST");
                return signIn.Token(s[0], request.BodyText);
            }
            if (s.Length == 2 && Eq(s[0], "bckey"))
            {
                RequireMethod(request, "GET");
                return pages.BcKey(s[1]);
            }

            request.UserEmail = signIn.UserOf(request.Authorization);
            if (request.UserEmail == null)
            {
                BcResponse refused = BcResponse.Error(401, "Unauthorized", "The credentials provided are incorrect");
                refused.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                return refused;
            }

            if (s.Length == 3 && Eq(s[0], "dms"))
            {
                RequireMethod(request, "GET");
                return Documents.File(request, s[1]);
            }
            if (s.Length < 3 || !Eq(s[0], store.TenantId))
            {
                throw BcException.NotFound("The tenant in the address is not known.");
            }
            if (!Eq(s[1], store.Environment))
            {
                throw BcException.NotFound("The environment '" + s[1] + "' does not exist.");
            }
            string[] rest = s.Skip(2).ToArray();
            if (rest.Length == 2 && Eq(rest[0], "ODataV4"))
            {
                return CallCodeunit(request, rest[1]);
            }
            if (rest.Length >= 3 && Eq(rest[0], "api") && Eq(rest[1], "v2.0"))
            {
                return pages.Companies(request, rest.Skip(2).ToArray());
            }
            if (rest.Length >= 5 && string.Join("/", rest.Take(4)).Equals(PageApi, StringComparison.OrdinalIgnoreCase))
            {
                string[] page = rest.Skip(4).ToArray();
                if (page.Length == 1 && page[0] == "$batch")
                {
                    RequireMethod(request, "POST");
                    return pages.Batch(request, this);
                }
                return PageRequest(request, page);
            }
            throw BcException.NotFound("No HTTP resource was found that matches the request URI.");
        }

        /// <summary>
        /// companies({id})/{page}[({key})][/Microsoft.NAV.{action}], also used for $batch parts.
        /// </summary>
        public BcResponse PageRequest(BcRequest request, string[] page)
        {
            string companyId = Pages.KeyOf(page[0], "companies");
            if (companyId == null || page.Length < 2 || page.Length > 3)
            {
                throw BcException.NotFound("No HTTP resource was found that matches the request URI.");
            }
            pages.RequireCompany(companyId);
            string action = null;
            if (page.Length == 3)
            {
                if (!page[2].StartsWith("Microsoft.NAV.", StringComparison.OrdinalIgnoreCase))
                {
                    throw BcException.NotFound("No HTTP resource was found that matches the request URI.");
                }
                action = page[2].Substring("Microsoft.NAV.".Length);
            }
            return pages.Handle(request, companyId, page[1], action);
        }

        private BcResponse CallCodeunit(BcRequest request, string name)
        {
            RequireMethod(request, "POST");
            Func<BcRequest, JToken> handler;
            if (!codeunits.TryGetValue(name, out handler))
            {
                throw BcException.NotFound("The web service function '" + name + "' is not published.");
            }
            string company;
            request.Query.TryGetValue("company", out company);
            if (!store.Table("companies").Any(c => c.Is("id", company) || c.Is("name", company)))
            {
                throw BcException.BadRequest("The company '" + company + "' does not exist.");
            }
            JToken value = handler(request);
            if (value == null)
            {
                return BcResponse.NoContent();
            }
            return BcResponse.Json(200, new JObject
            {
                ["@odata.context"] = store.BaseAddress + "/" + store.TenantId + "/" + store.Environment + "/ODataV4/$metadata#Edm." + EdmType(value),
                ["value"] = value
            });
        }

        private static string EdmType(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Integer: return "Int32";
                case JTokenType.Boolean: return "Boolean";
                // Any other value, including a decimal or an object, is labelled Edm.String here,
                // while real OData metadata names its actual type, such as Edm.Decimal.
                default: return "String";
            }
        }

        private static void RequireMethod(BcRequest request, string method)
        {
            if (request.Method != method)
            {
                throw new BcException(405, "BadRequest_MethodNotAllowed", "The HTTP method '" + request.Method + "' is not allowed here.");
            }
        }

        private static bool Eq(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
