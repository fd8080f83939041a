using System;
using System.IO;
using System.Linq;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Cache;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvanor.Pritenia.Tests.BusinessCentral
{
    /// <summary>
    /// One Business Central stand-in for the test assembly, on a free port, and a user config
    /// (in a temporary XDG_CONFIG_HOME, which Mono uses as ApplicationData) that points the
    /// client's BaseUrl and sign-in Authority at it, with the data file's tenant, environment,
    /// client, company and user.
    /// </summary>
    public class BusinessCentralFixture : IDisposable
    {
        public BusinessCentralServer Server { get; private set; }
        public string ConfigHome { get; private set; }

        public BusinessCentralFixture()
        {
            ConfigHome = Path.Combine(Path.GetTempPath(), "pritenia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            if (!UserSetupHandler.ConfigFolder.StartsWith(ConfigHome))
            {
                throw new InvalidOperationException("ApplicationData did not move to " + ConfigHome + "; the tests would use the real user config.");
            }

            Server = new BusinessCentralServer();
            Server.Start(BusinessCentralServer.FindFreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            Store store = Server.Store;
            JObject user = store.Table("outlookUserSetup").First();
            JObject company = store.Table("companies").First();
            var config = new JObject
            {
                ["BaseUrl"] = Server.BaseAddress,
                ["Authority"] = Server.BaseAddress,
                ["TenantID"] = store.TenantId,
                ["BCEnvironment"] = store.Environment,
                ["ClientID"] = store.ClientId,
                ["CompanyID"] = company.Str("id"),
                ["CompanyName"] = company.Str("name"),
                ["UserEmail"] = user.Str("sharePointUserName"),
                ["BCUsername"] = user.Str("userId")
            };
            Directory.CreateDirectory(UserSetupHandler.ConfigFolder);
            File.WriteAllText(UserSetupHandler.ConfigFilePath, config.ToString());
            MemoryCacheForAddin.Instance.Clear();
            new UserSetupHandler().ClearTokenCache();
        }

        public void Dispose()
        {
            Server.Stop();
            try
            {
                Directory.Delete(ConfigHome, true);
            }
            catch (IOException)
            {
                // A log file still open; the temporary folder is left behind.
            }
        }
    }

    [CollectionDefinition("BusinessCentral")]
    public class BusinessCentralCollection : ICollectionFixture<BusinessCentralFixture>
    {
    }
}
