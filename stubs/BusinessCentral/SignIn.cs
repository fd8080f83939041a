// Stands in for the sign-in service (the OAuth2 token endpoint) that Business Central trusts; it is not the real service.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// POST /{tenant}/oauth2/v2.0/token: a new random bearer token, bound to the form's username,
    /// for the tenant and client id of the data file only. Business Central routes accept only
    /// tokens issued here and not revoked since.
    /// </summary>
    public class SignIn
    {
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        private readonly Store store;

        public SignIn(Store store)
        {
            this.store = store;
        }

        /// <summary>
        /// Test hook: the next this many calls are refused whatever their token, even a new one, as
        /// when the account lacks permission. Each refusal counts it down; 0 (the default) refuses
        /// none this way.
        /// </summary>
        public int RefuseNextCalls { get; set; }

        public BcResponse Token(string tenant, string formBody)
        {
            var form = BcRequest.ParseQuery(formBody ?? "");
            string clientId, username;
            form.TryGetValue("client_id", out clientId);
            form.TryGetValue("username", out username);
            if (!string.Equals(tenant, store.TenantId, StringComparison.OrdinalIgnoreCase))
            {
                return OAuthError("invalid_tenant", "AADSTS90002: Tenant '" + tenant + "' not found.");
            }
            if (!string.Equals(clientId, store.ClientId, StringComparison.OrdinalIgnoreCase))
            {
                return OAuthError("unauthorized_client", "AADSTS700016: Application with identifier '" + clientId + "' was not found in the directory.");
            }
            if (string.IsNullOrWhiteSpace(username))
            {
                return OAuthError("invalid_request", "AADSTS900144: The request body must contain the parameter 'username'.");
            }

            byte[] random = new byte[32];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(random);
            }
            string token = Convert.ToBase64String(random).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            tokens[token] = username;
            return BcResponse.Json(200, new JObject
            {
                ["token_type"] = "Bearer",
                ["expires_in"] = 3599,
                ["access_token"] = token
            });
        }

        /// <summary>
        /// The account a valid "Bearer …" header belongs to; null when the token was not issued
        /// here or has been revoked, or while RefuseNextCalls is above 0.
        /// </summary>
        public string UserOf(string authorization)
        {
            if (RefuseNextCalls > 0)
            {
                RefuseNextCalls--;
                return null;
            }
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string user;
            return tokens.TryGetValue(authorization.Substring(7).Trim(), out user) ? user : null;
        }

        /// <summary>
        /// Makes every issued token invalid, as if they had all expired.
        /// </summary>
        public void RevokeAll()
        {
            tokens.Clear();
        }

        private static BcResponse OAuthError(string error, string description)
        {
            return BcResponse.Json(400, new JObject { ["error"] = error, ["error_description"] = description });
        }
    }
}
