using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// The Stats tab, the connection test, reports and the ribbon's links to other programs
    /// (J23-J28). Their screens (Main, ShowReport, the ribbon) are WPF; the tests start at the
    /// code beneath them.
    /// </summary>
    [Collection("BusinessCentral")]
    public class ReportJobTests
    {
        private readonly Store store;
        private readonly NAVService service = NAVServiceRepository.NAVService;

        public ReportJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
        }

        /// <summary>
        /// J23: the Stats tab shows a matter's own ledger entries and a client's entries over all
        /// its matters, dated in the user's (Danish) form; an unknown matter has none.
        /// </summary>
        [Fact]
        public async Task J23_LedgerEntriesOfAMatterAndOfItsClient()
        {
            PriteniaSetup setup = PriteniaSetupRepository.PriteniaSetup;

            CustomerLedgerEntries[] matter = await service.GetCustLedgerEntriesAsync("10000-0001", "10000", "SAG", setup.JobContactType, setup.ArchivedJobContactType);
            CustomerLedgerEntries[] client = await service.GetCustLedgerEntriesAsync("10000", "10000", "KLIENT", setup.JobContactType, setup.ArchivedJobContactType);

            Assert.Equal(new[] { "29-02-2024 F24-0101", "31-03-2024 F24-0187" }, matter.Select(e => e.PostingDate + " " + e.DocumentNo).OrderBy(s => s));
            Assert.Equal(new[] { "F24-0101", "F24-0187", "F24-0188" }, client.Select(e => e.DocumentNo).OrderBy(s => s));
            Assert.Empty(await service.GetCustLedgerEntriesAsync("99999-0001", "99999", "SAG", setup.JobContactType, setup.ArchivedJobContactType));
        }

        /// <summary>
        /// J24: the connection test passes against Business Central, and fails for a config whose
        /// environment Business Central does not have.
        /// </summary>
        [Fact]
        public void J24_ConnectionTestPassesAndFailsForAWrongEnvironment()
        {
            Assert.True(service.TestConnection());

            using (var config = new ConfigFile())
            {
                config.Set("BCEnvironment", "Sandbox");
                Assert.False(service.TestConnection());
            }
        }

        /// <summary>
        /// J25: the report list offers BC's reports after a "choose" line; two reports are run
        /// for a matter and period as PDFs, and a period that ends before it starts is refused
        /// with the server's reason.
        /// </summary>
        [Fact]
        public void J25_ReportsAreListedAndRunAsPdf()
        {
            var reports = new ReportRepository(Environment.UserName).ReportList;
            Assert.Equal(new[] { 0, 50100, 50101, 50102 }, reports.Select(r => r.ReportId));

            foreach (int reportId in new[] { 50100, 50102 })
            {
                string validation = "", b64File = "";
                OperationResult result = service.GetReport(reportId, "10000-0001", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "JD", ref validation, ref b64File);
                Assert.True(result.Succes, validation);
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Convert.FromBase64String(b64File)));
            }

            string reason = "", none = "";
            Assert.False(service.GetReport(50100, "10000-0001", new DateTime(2024, 6, 1), new DateTime(2024, 5, 1), "", ref reason, ref none).Succes);
            Assert.Contains("after the to date", reason);
        }

        /// <summary>
        /// J27: the full-text search button and its focus delay come from BC's Outlook setup; the
        /// client is found through its HKLM App Paths entry; without the entry, or with an entry
        /// lacking its Path, there is no program to start.
        /// </summary>
        [Fact]
        public void J27_FullTextSearchClientIsFoundThroughAppPaths()
        {
            PriteniaOutlookSetup setup = PriteniaOutlookSetupRepository.PriteniaOutlookSetup;
            Assert.True(setup.UseFullTextSearch);
            Assert.Equal(store.Table("outlookSetup").Single().Int("appFocusDelay"), setup.AppFocusDelay);
            const string program = "Cyvanor.Pritenia.FullTextSearch.Client.exe";
            const string appPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
            Assert.Null(Registry.LocalMachine.OpenSubKey(appPaths + program));
            try
            {
                Assert.Equal("", Utilities.ProgInstalledPath(program));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(appPaths + program))
                {
                    Assert.Equal("", Utilities.ProgInstalledPath(program));
                    key.SetValue("Path", @"C:\Program Files\Cyvanor\FullTextSearch\");
                }
                Assert.Equal(@"C:\Program Files\Cyvanor\FullTextSearch\", Utilities.ProgInstalledPath(program));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(appPaths + program, false);
            }
        }

        /// <summary>
        /// J28: the ribbon's time registration, CMI, invoice-control and help links are the web client
        /// addresses of BC's Outlook setup, and a new mail's subject prefix is its matter prefix.
        /// </summary>
        [Fact]
        public void J28_RibbonLinksAreTheWebClientsOfTheOutlookSetup()
        {
            JObject outlookSetup = store.Table("outlookSetup").Single();
            PriteniaOutlookSetup setup = PriteniaOutlookSetupRepository.PriteniaOutlookSetup;

            Assert.Equal(new[] { outlookSetup.Str("timeWebClientUrl"), outlookSetup.Str("cmiWebClientUrl"), outlookSetup.Str("icWebClientUrl"), outlookSetup.Str("outlookHelpUrl") }, new[] { setup.timeUrl, setup.cmiURL, setup.icURL, setup.Outlook_Help_URL });
            Assert.All(new[] { setup.timeUrl, setup.cmiURL, setup.icURL, setup.Outlook_Help_URL }, url => Assert.StartsWith(store.BaseAddress + "/web/", url));
            Assert.Equal(outlookSetup.Str("matterPrefixText"), setup.MatterPrefixText);
        }
    }

    /// <summary>
    /// The user config (UserConfig.json) as a test found it, written back when disposed.
    /// </summary>
    internal sealed class ConfigFile : IDisposable
    {
        private readonly string original = File.ReadAllText(UserSetupHandler.ConfigFilePath);

        public JObject Read()
        {
            return JObject.Parse(File.ReadAllText(UserSetupHandler.ConfigFilePath));
        }

        public void Set(string name, string value)
        {
            JObject config = Read();
            config[name] = value;
            File.WriteAllText(UserSetupHandler.ConfigFilePath, config.ToString());
        }

        public void Dispose()
        {
            File.WriteAllText(UserSetupHandler.ConfigFilePath, original);
        }
    }
}
