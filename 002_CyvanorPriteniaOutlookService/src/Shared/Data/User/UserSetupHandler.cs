/*
 * Reads configuration values from a JSON file under the roaming AppData folder, parsing the file
 * anew on every lookup. A missing or unreadable file acts as an empty object, so each getter falls
 * back to its default. Writes merge the given keys into the current content and rewrite the whole
 * file. The bearer token is held in a static field shared by every instance, seeded from a
 * credential file and otherwise fetched from the authority's token endpoint. ClearTokenCache
 * empties the field, NAVService.token and that file together. Company and user-setting methods
 * pass work to NAVService.Instance, using the user email from GetUserEmail as the user id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Cyvanor.Pritenia.Shared.Data.User
{
    /// <summary>
    /// The user's configuration (Business Central address, sign-in tenant and client, company,
    /// account) in a JSON file beside the add-in's logs, the sign-in token, and the user settings
    /// that Business Central keeps.
    /// </summary>
    public class UserSetupHandler
    {
        /// <summary>
        /// Used when BaseUrl is missing or empty. GetBaseUrl trims any trailing slash before
        /// concatenating.
        /// </summary>
        public const string DefaultBaseUrl = "https://api.businesscentral.dynamics.com/v2.0";
        public const string DefaultAuthority = "https://login.microsoftonline.com";
        /// <summary>
        /// The /.default suffix asks the identity platform for the permissions already granted to
        /// the client for this resource.
        /// </summary>
        private const string Scope = "https://api.businesscentral.dynamics.com/.default";

        /// <summary>
        /// Static, so every instance in the process sees the same token. Empty means none is held.
        /// GetToken sets it, and both ClearTokenCache and a failed GetToken empty it.
        /// </summary>
        private static string cachedToken = "";

        public static string ConfigFolder
        {
            get
            {
                // The configuration file and the credential file both live in this per-user
                // roaming folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyvanor", "PriteniaOutlookAddIn");
            }
        }

        public static string ConfigFilePath
        {
            get { return Path.Combine(ConfigFolder, "UserConfig.json"); }
        }

        /// <summary>
        /// The stored sign-in; deleting it makes the next start sign in anew.
        /// </summary>
        private static string CredentialFilePath
        {
            get { return Path.Combine(ConfigFolder, "credential.properties"); }
        }

        #region Config file
        /// <summary>
        /// Any error while reading or parsing is reported through TrackEvent and treated like a
        /// missing file. Because UpdateConfig starts from this result, a file that cannot be parsed
        /// is replaced by one holding only the newly written keys.
        /// </summary>
        private JObject ReadConfig()
        {
            try
            {
                if (File.Exists(ConfigFilePath))
                {
                    return JObject.Parse(File.ReadAllText(ConfigFilePath));
                }
            }
            catch (Exception ex)
            {
                Helpers.Helpers.TrackEvent("Error UserConfig", ex.Message);
            }
            return new JObject();
        }

        private string GetConfigValue(string name, string defaultValue = "")
        {
            // A missing key yields null. A non-string value is converted to its string form, so a
            // JSON boolean true comes back as "True".
            string value = (string)ReadConfig()[name];
            // An empty string counts as missing, so a key stored as "" cannot override a default.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// Keys not named in values are kept as they are. A null value stores JSON null, which
        /// GetConfigValue then reads as missing, giving the default. Returns false and reports the
        /// error when anything fails.
        /// </summary>
        private bool UpdateConfig(IDictionary<string, object> values)
        {
            try
            {
                JObject config = ReadConfig();
                foreach (var value in values)
                {
                    config[value.Key] = value.Value == null ? null : JToken.FromObject(value.Value);
                }
                // The folder is created first because the first write can happen before any file
                // exists.
                Directory.CreateDirectory(ConfigFolder);
                File.WriteAllText(ConfigFilePath, config.ToString(Formatting.Indented));
                return true;
            }
            catch (Exception ex)
            {
                Helpers.Helpers.ErrorMessage(ex.Message, "401", "UpdateConfig", false);
                return false;
            }
        }

        public string GetBaseUrl()
        {
            return GetConfigValue("BaseUrl", DefaultBaseUrl).TrimEnd('/');
        }

        public string GetAuthority()
        {
            return GetConfigValue("Authority", DefaultAuthority).TrimEnd('/');
        }

        public string GetTenantID()
        {
            return GetConfigValue("TenantID");
        }

        public string GetBCEnvironment()
        {
            return GetConfigValue("BCEnvironment");
        }

        public string GetClientID()
        {
            return GetConfigValue("ClientID");
        }

        public string GetBCCompanyID()
        {
            return GetConfigValue("CompanyID");
        }

        public string GetBCUsername()
        {
            return GetConfigValue("BCUsername");
        }

        public bool GetAutoLogin()
        {
            // A missing or empty key gives true. The comparison ignores case, so "True" also
            // counts, while any other value, for example "yes", gives false.
            return GetConfigValue("AutoLogin", "true").ToLower() == "true";
        }

        public string GetReplyWindowRegistry()
        {
            // Returned as the raw string with "false" as the default. The caller interprets it.
            return GetConfigValue("ReplyWindowRegistry", "false");
        }

        /// <summary>
        /// The signed-in account; kept in the cache too, since it is read on every user setup lookup.
        /// </summary>
        public string GetUserEmail()
        {
            // A cached empty string is read from the file again on the next call. A cached email
            // stays in use for up to 59 minutes, even if the file changes.
            string userEmail = MemoryCacheForAddin.Instance.Get<string>("userEmail");
            if (string.IsNullOrEmpty(userEmail))
            {
                userEmail = GetConfigValue("UserEmail");
                MemoryCacheForAddin.Instance.Set("userEmail", userEmail, DateTime.Now.AddMinutes(59));
            }
            return userEmail;
        }

        /// <summary>
        /// Base URL, tenant and environment of the Business Central service, or empty when the
        /// configuration lacks any of them.
        /// </summary>
        public string BuildCompleteNAVUrl()
        {
            if (string.IsNullOrEmpty(GetTenantID()) || string.IsNullOrEmpty(GetBCEnvironment()))
            {
                return string.Empty;
            }
            return GetBaseUrl() + "/" + GetTenantID() + "/" + GetBCEnvironment();
        }

        public bool UpdateTenantIdInConfig(string tenantId)
        {
            return UpdateConfig(new Dictionary<string, object> { { "TenantID", tenantId } });
        }

        public void UpdateTenantInformationInConfig(TenantInformation tenantInformation, string companyId, string companyName)
        {
            // A null argument writes nothing, so companyId and companyName are dropped as well.
            if (tenantInformation == null)
            {
                return;
            }
            // The company name is unescaped before storing, so "My%20Co" is saved as "My Co", and
            // null is saved as "". UpdateCompanyInConfig stores its name as given.
            UpdateConfig(new Dictionary<string, object>
            {
                { "TenantID", tenantInformation.TenantId },
                { "ClientID", tenantInformation.ClientId },
                { "BCEnvironment", tenantInformation.BcEnvironment },
                { "CompanyID", companyId },
                { "CompanyName", Uri.UnescapeDataString(companyName ?? "") }
            });
        }

        public bool UpdateCompanyInConfig(string companyName, string companyId)
        {
            return UpdateConfig(new Dictionary<string, object> { { "CompanyName", companyName }, { "CompanyID", companyId } });
        }

        public void UpdateAutoLoginInConfig(bool autoLogin)
        {
            // Stored as the strings "true" or "false", the form GetAutoLogin compares against.
            UpdateConfig(new Dictionary<string, object> { { "AutoLogin", autoLogin ? "true" : "false" } });
        }

        public void UpdateReplyWindowRegistryInConfig(string enabled)
        {
            UpdateConfig(new Dictionary<string, object> { { "ReplyWindowRegistry", enabled } });
        }
        #endregion

        #region Sign-in
        /// <summary>
        /// A bearer token for Business Central from the configured sign-in authority, kept until
        /// forceRefresh or ClearTokenCache. Empty tenant or client ids mean those of the config.
        /// Returns an empty string when the authority refuses.
        /// </summary>
        public string GetToken(bool forceRefresh = false, string tenantID = "", string clientID = "")
        {
            // A held token is returned without any check of its age. Only forceRefresh or
            // ClearTokenCache leads to a new request. The "token=" prefix written below is
            // stripped when the file is read back.
            if (!forceRefresh)
            {
                if (string.IsNullOrEmpty(cachedToken) && File.Exists(CredentialFilePath))
                {
                    cachedToken = File.ReadAllText(CredentialFilePath).Replace("token=", "").Trim();
                }
                if (!string.IsNullOrEmpty(cachedToken))
                {
                    return cachedToken;
                }
            }

            // The overrides let a caller try ids that are not yet in the configuration.
            string tenant = string.IsNullOrEmpty(tenantID) ? GetTenantID() : tenantID;
            string client = string.IsNullOrEmpty(clientID) ? GetClientID() : clientID;
            try
            {
                var restClient = new RestClient(GetAuthority() + "/" + tenant + "/oauth2/v2.0/token");
                restClient.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddParameter("grant_type", "client_credentials");
                request.AddParameter("client_id", client);
                request.AddParameter("scope", Scope);
                request.AddParameter("username", GetUserEmail());
                IRestResponse response = restClient.Execute(request);
                if (!response.IsSuccessful)
                {
                    // Throwing routes an unsuccessful reply to the catch below. The message is the
                    // response body, or RestSharp's error text when there is no body.
                    throw new Exception(string.IsNullOrEmpty(response.Content) ? response.ErrorMessage : response.Content);
                }
                // A reply without access_token leaves the token empty. That empty value is still
                // written to the file as "token=".
                cachedToken = (string)JObject.Parse(response.Content)["access_token"] ?? "";
                Directory.CreateDirectory(ConfigFolder);
                File.WriteAllText(CredentialFilePath, "token=" + cachedToken);
            }
            catch (Exception ex)
            {
                // On failure the credential file is left as it was. A later call without
                // forceRefresh can therefore read the previously stored token back from it.
                Helpers.Helpers.ErrorMessage(ex.Message, "402", "GetToken", false);
                cachedToken = "";
            }
            return cachedToken;
        }

        public void ClearTokenCache()
        {
            cachedToken = "";
            // NAVService keeps its own copy of the token, which is cleared here too so that it is
            // not used after the cache is emptied.
            NAVService.token = "";
            if (File.Exists(CredentialFilePath))
            {
                File.Delete(CredentialFilePath);
            }
        }

        /// <summary>
        /// Deletes the stored sign-in, so the next start signs in again. True when none is left.
        /// </summary>
        public bool DeleteLoginInfo()
        {
            try
            {
                ClearTokenCache();
                // ClearTokenCache deletes the file. An exception from that deletion lands in the
                // catch and yields false.
                return !File.Exists(CredentialFilePath);
            }
            catch (Exception ex)
            {
                Helpers.Helpers.TrackEvent("Error DeleteLoginInfo", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when a token can be had and Business Central lists the tenant's companies.
        /// </summary>
        public bool ConnectedToBC()
        {
            // A stored token counts here even if it is old. The company request that follows is
            // what shows whether it still works.
            if (string.IsNullOrEmpty(GetToken()))
            {
                return false;
            }
            return GetListOfCompanies(true).Length > 0;
        }
        #endregion

        #region Companies
        public BCCompany[] GetListOfCompanies()
        {
            return GetListOfCompanies(false);
        }

        private BCCompany[] GetListOfCompanies(bool checkConnection)
        {
            var navService = NAVService.Instance;
            string url = NAVService.FillPlaceholders(navService.GetBCCompanyUrl());
            // A null list from NAVService becomes an empty array, so callers can check Length
            // without a null test. checkConnection is only passed through.
            return (navService.GetBCCompanies(url, GetTenantID(), GetClientID(), checkConnection) ?? new List<BCCompany>()).ToArray();
        }

        public bool IsThereMoreThanOneCompany()
        {
            // Each call queries the service again. No company list is kept between calls.
            return GetListOfCompanies().Length > 1;
        }
        #endregion

        #region User setup kept by Business Central
        public OutlookUserSetup GetUserSetup()
        {
            return NAVService.Instance.GetUserSetup();
        }

        public UpdateCompanyResponseFromService SetCompany(string companyName)
        {
            // Only the first message is kept, which is null when the list is empty.
            OperationResult result = NAVService.Instance.SetCompany(GetUserEmail(), companyName);
            return new UpdateCompanyResponseFromService
            {
                Succes = result.Succes,
                Message = result.MessageList.FirstOrDefault()
            };
        }

        public void SetLanguage(string isoLanguageCode)
        {
            // This setter and the other void setters discard the service's result.
            NAVService.Instance.SetLanguage(GetUserEmail(), isoLanguageCode);
        }

        public void SetTaskPaneVisible(bool taskPaneVisible)
        {
            NAVService.Instance.SetTaskPaneVisible(GetUserEmail(), taskPaneVisible);
        }

        public void SetLogEnabled(bool enabled)
        {
            NAVService.Instance.SetLogEnabled(GetUserEmail(), enabled);
        }

        /// <summary>
        /// Stores how the Timer window finds matters: 0 search, 1 favourites (My matters), 2 latest.
        /// </summary>
        public OperationResult SetTimeRegistrationSearchType(int timeRegistrationSearchType)
        {
            // Unlike the other setters, this one hands the service's result back to the caller.
            return NAVService.Instance.SetTimeRegistrationSearchType(GetUserEmail(), timeRegistrationSearchType);
        }

        public void SetTaskPaneWidth(int taskPaneWidth)
        {
            NAVService.Instance.SetTaskPaneWidth(GetUserEmail(), taskPaneWidth);
        }

        public void SetTaskPaneDockPosition(int taskPaneDockPosition)
        {
            NAVService.Instance.SetTaskPaneDockPosition(GetUserEmail(), taskPaneDockPosition);
        }
        #endregion
    }
}
