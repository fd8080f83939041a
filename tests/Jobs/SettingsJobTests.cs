using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// The ribbon's settings and account groups (J29-J35). The ribbon class and the windows it
    /// opens (CompanySelector, UserBcKeyInput) are WPF; the tests start at the code beneath them
    /// with what those hand on, and leave the user's settings and config as they found them.
    /// </summary>
    [Collection("BusinessCentral")]
    public class SettingsJobTests
    {
        private readonly Store store;
        private readonly UserSetupHandler handler = UserSetupRepository.UserSetupHandler;
        private readonly JObject user;

        public SettingsJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
            user = store.FindUser(handler.GetUserEmail());
        }

        /// <summary>
        /// J29: hiding the task pane, its width and dock position, and the log checkbox's choice
        /// are kept in the user's outlookUserSetup row and read back by the next start; a width BC
        /// refuses is not kept.
        /// </summary>
        [Fact]
        public void J29_TaskPaneVisibilityWidthAndDockAreKeptForTheUser()
        {
            int width = user.Int("taskPaneWidth"), dock = user.Int("taskPaneDockPosition");
            bool logEnabled = user.Bool("logEnabled");
            try
            {
                handler.SetTaskPaneVisible(false);
                handler.SetTaskPaneWidth(560);
                handler.SetTaskPaneDockPosition(1);
                handler.SetTaskPaneWidth(20);
                handler.SetLogEnabled(!logEnabled);

                OutlookUserSetup next = handler.GetUserSetup();
                Assert.Equal(new object[] { false, 560, 1, !logEnabled }, new object[] { user.Bool("taskPaneVisible"), user.Int("taskPaneWidth"), user.Int("taskPaneDockPosition"), user.Bool("logEnabled") });
                Assert.Equal(new object[] { false, 560, 1, !logEnabled }, new object[] { next.TaskPaneVisible, next.TaskPaneWidth, next.TaskPaneDockPosition, next.LogEnabled });
            }
            finally
            {
                handler.SetLogEnabled(logEnabled);
                handler.SetTaskPaneVisible(true);
                handler.SetTaskPaneWidth(width);
                handler.SetTaskPaneDockPosition(dock);
            }
        }

        /// <summary>
        /// J30: the language list comes from BC; the chosen language is stored for the user and
        /// read by the next start; a language BC does not offer is refused and changes nothing. The
        /// start sets the user's language as the culture the ribbon's language list selects by.
        /// </summary>
        [Fact]
        public void J30_ChosenLanguageIsStoredForTheUser()
        {
            Assert.Equal(new[] { "da-DK", "en-US", "de-DE" }, NAVServiceRepository.AvailableLanguages.Select(l => l.IsoLanguageCode));
            string before = user.Str("language");
            CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                handler.SetLanguage(new CultureInfo("en-US").IetfLanguageTag);
                Assert.Equal("en-US", user.Str("language"));
                Assert.Equal("en-US", handler.GetUserSetup().Language);

                Assert.ThrowsAny<Exception>(() => handler.SetLanguage("fr-FR"));
                Assert.Equal("en-US", user.Str("language"));

                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                ThisAddIn.ApplyUserLanguage();
                Assert.Equal(UserSetupRepository.UserSetup.Language, CultureInfo.CurrentCulture.Name);
            }
            finally
            {
                handler.SetLanguage(before);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// J31: the company selector lists BC's companies; the chosen one is stored for the user
        /// and its name and id in the config; a company BC does not know is refused.
        /// </summary>
        [Fact]
        public void J31_ChosenCompanyIsStoredForTheUserAndInTheConfig()
        {
            string before = user.Str("company");
            using (var config = new ConfigFile())
            {
                try
                {
                    BCCompany[] companies = handler.GetListOfCompanies();
                    Assert.True(handler.IsThereMoreThanOneCompany());
                    BCCompany chosen = companies.Single(c => c.Name != before);

                    UpdateCompanyResponseFromService set = handler.SetCompany(chosen.Name);
                    Assert.True(set.Succes, set.Message);
                    Assert.True(handler.UpdateCompanyInConfig(chosen.Name, chosen.Id));
                    Assert.Equal(chosen.Name, user.Str("company"));
                    Assert.Equal(new[] { chosen.Name, chosen.Id }, new[] { (string)config.Read()["CompanyName"], handler.GetBCCompanyID() });

                    UpdateCompanyResponseFromService refused = handler.SetCompany("CRONUS Findes Ikke");
                    Assert.False(refused.Succes);
                    Assert.Contains("does not exist", refused.Message);
                    Assert.Equal(chosen.Name, user.Str("company"));
                }
                finally
                {
                    handler.SetCompany(before);
                }
            }
        }

        /// <summary>
        /// J32: on a config without tenant, a BC key gives tenant, client and environment; BC
        /// lists that tenant's companies; the choice goes to the config (escaped name kept
        /// readable) and to the user. An unknown key gives no tenant, so no companies are asked.
        /// </summary>
        [Fact]
        public void J32_BcKeySetsTenantAndCompanyInTheConfig()
        {
            string before = user.Str("company");
            using (var config = new ConfigFile())
            {
                try
                {
                    foreach (string field in new[] { "TenantID", "ClientID", "BCEnvironment" }) config.Set(field, "");
                    var navService = new NAVService();

                    Assert.Null(navService.GetTenantInfoFromDatabaseWithUserBcKey("CYV-UKENDT-0000").TenantId);
                    TenantInformation tenant = navService.GetTenantInfoFromDatabaseWithUserBcKey("CYV-PRITENIA-7Q4K-2M9X");
                    string url = navService.GetBCCompanyUrl().Replace("{TenantID}", tenant.TenantId).Replace("{BCEnvironment}", tenant.BcEnvironment);
                    BCCompany chosen = navService.GetBCCompanies(url, tenant.TenantId, tenant.ClientId, false, true).Single(c => c.Name == "CRONUS Test");
                    new UserSetupHandler().UpdateTenantInformationInConfig(tenant, chosen.Id, Uri.EscapeDataString(chosen.Name));
                    Assert.True(handler.SetCompany(chosen.Name).Succes);

                    JObject written = config.Read();
                    Assert.Equal(new[] { store.TenantId, store.ClientId, store.Environment, chosen.Id, "CRONUS Test" },
                        new[] { "TenantID", "ClientID", "BCEnvironment", "CompanyID", "CompanyName" }.Select(f => (string)written[f]));
                    Assert.Equal("CRONUS Test", user.Str("company"));
                }
                finally
                {
                    handler.SetCompany(before);
                }
            }
        }

        /// <summary>
        /// J33: re-login: auto-login off is kept in the config; after the token cache is cleared
        /// a new sign-in stores a token BC accepts (an unknown tenant gives none); deleting the
        /// login info removes the stored sign-in.
        /// </summary>
        [Fact]
        public void J33_ReLoginRenewsAndDeletesTheStoredSignIn()
        {
            string credential = Path.Combine(UserSetupHandler.ConfigFolder, "credential.properties");
            bool autoLogin = NAVService.AutoLoginChecked;
            using (var config = new ConfigFile())
            {
                try
                {
                    NAVService.AutoLoginChecked = false;
                    handler.UpdateAutoLoginInConfig(false);
                    Assert.Equal("false", (string)config.Read()["AutoLogin"]);
                    Assert.False(new UserSetupHandler().GetAutoLogin());

                    handler.ClearTokenCache();
                    Assert.False(File.Exists(credential));
                    Assert.Equal("", handler.GetToken(true, Guid.NewGuid().ToString()));
                    string token = handler.GetToken(true);
                    Assert.NotEmpty(token);
                    Assert.Contains(token, File.ReadAllText(credential));
                    Assert.Equal(store.Service.Int("globalLanguage"), NAVService.Instance.GetNavLanguageId());

                    Assert.True(handler.DeleteLoginInfo());
                    Assert.False(File.Exists(credential));
                }
                finally
                {
                    NAVService.AutoLoginChecked = autoLogin;
                    NAVService.token = handler.GetToken();
                }
            }
        }

        /// <summary>
        /// J34: "reply in new window" on and off is kept in the config and read back for the
        /// ribbon's check box.
        /// </summary>
        [Fact]
        public void J34_ReplyInNewWindowIsKeptInTheConfig()
        {
            using (var config = new ConfigFile())
            {
                foreach (string enabled in new[] { "true", "false" })
                {
                    handler.UpdateReplyWindowRegistryInConfig(enabled);
                    Assert.Equal(enabled, (string)config.Read()["ReplyWindowRegistry"]);
                    Assert.Equal(enabled, new UserSetupHandler().GetReplyWindowRegistry());
                }
            }
            // The HKCU policy disablereadingpanecompose is written by the ribbon callback
            // (RibbonControl.ChangeReplyWindowRegistry) itself, and the ribbon class, which holds
            // WPF window fields, cannot load under Mono; the installer's write of the same policy
            // is checked in J2.
        }

        /// <summary>
        /// J35: what the add-in logs (Helpers.TrackEvent through the add-in's NLog.config) lands
        /// in today's PriteniaLogFile&lt;ddMMyyyy&gt;.log beside the config, under the name "Send
        /// logs" attaches; the log checkbox, which enables "Send logs", has its callback.
        /// </summary>
        [Fact]
        public void J35_LoggedEventsLandInTheLogFileThatSendLogsAttaches()
        {
            string marker = "J35 " + Guid.NewGuid();
            Helpers.TrackEvent("SendLogs", marker);
            NLog.LogManager.Flush();

            string logFile = string.Format("{0}\\Cyvanor\\PriteniaOutlookAddIn\\PriteniaLogFile{1}.log",
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DateTime.Now.ToString("ddMMyyyy"));
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("SendLogs: " + marker, reader.ReadToEnd());
            }

            // The ribbon class cannot load under Mono, so SendLoggingClick, which puts this file on
            // a mail to support, cannot run here; the log checkbox's callback (its save is checked
            // in J29) is looked up by name on the class, as Office looks it up.
            string resource = "Cyvanor.Pritenia.Outlook.AddIn.UI.Ribbon.RibbonControl.xml";
            using (var reader = new StreamReader(typeof(ThisAddIn).Assembly.GetManifestResourceStream(resource)))
            {
                XElement checkBox = XDocument.Parse(reader.ReadToEnd()).Descendants().Single(e => (string)e.Attribute("id") == "cbLogTraces");
                Type ribbon = typeof(ThisAddIn).Assembly.GetType("Cyvanor.Pritenia.Outlook.AddIn.UI.Ribbon.RibbonControl");
                Assert.NotNull(ribbon.GetMethod((string)checkBox.Attribute("onAction") ?? "", new[] { typeof(IRibbonControl), typeof(bool) }));
            }
        }
    }
}
