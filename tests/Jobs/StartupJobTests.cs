/*
 * Tests that starting the add-in against the shared Business Central fixture leaves it signed in,
 * with its queue and both setups loaded, and that a compose inspector Outlook opens is wrapped
 * while open and no longer found once closed.
 */
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, never in parallel, and they share
    /// the one BusinessCentralFixture.
    /// </summary>
    [Collection("BusinessCentral")]
    public class StartupJobTests
    {
        private readonly ThisAddIn addIn;

        public StartupJobTests(BusinessCentralFixture fixture)
        {
            // The started add-in is kept so the test can ask it for wrapped inspectors.
            addIn = AddInHost.Start(fixture);
        }

        /// <summary>
        /// J1: VSTO's start signs the add-in in, loads the queue and the setups, and wraps the
        /// compose inspectors that Outlook opens.
        /// </summary>
        [Fact]
        public void J1_StartupSignsInLoadsQueueAndSetupsAndWrapsNewInspectors()
        {
            Assert.True(addIn.LoggedIn);
            Assert.True(ThisAddIn.QueueLoaded);
            Assert.Equal("SAG", PriteniaSetupRepository.PriteniaSetup.JobContactType);
            Assert.Equal("Korrespondance", PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultEmailfolder);

            MailItem draft = AddInHost.Outlook.CreateItem(OlItemType.olMailItem);
            Inspector inspector = AddInHost.Outlook.Inspectors.Add(draft);

            Assert.IsType<MailItemWrapper>(addIn.GetWrappedInspector(inspector));
            inspector.Close(OlInspectorClose.olDiscard);
            // Closing with discard must also drop the wrapper, so the lookup gives null.
            Assert.Null(addIn.GetWrappedInspector(inspector));
        }
    }
}
