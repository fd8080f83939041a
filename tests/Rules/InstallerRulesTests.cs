using Cyvanor.Pritenia.Tests.Jobs;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Rules
{
    /// <summary>
    /// The installer's choice of what to uninstall (CustomInstaller.UninstallPreviousVersions):
    /// Pritenia or Cyvanor Legal add-in entries below 8.1.6 go; 8.1.6 and above, versions that
    /// do not parse and other products stay.
    /// </summary>
    [Collection("Installer")]
    public class InstallerRulesTests
    {
        [Theory]
        [InlineData("Pritenia Outlook AddIn", "8.1.5", true)]
        [InlineData("Cyvanor Legal Outlook AddIn", "7.12.40", true)]
        [InlineData("CYVANOR PRITENIA OUTLOOK ADDIN (x64)", "8.1.5.999", true)]
        [InlineData("Pritenia Outlook AddIn", "8.1.6", false)]
        [InlineData("Pritenia Outlook AddIn", "8.1.6.0", false)]
        [InlineData("Pritenia Outlook AddIn", "10.0", false)]
        [InlineData("Pritenia Outlook AddIn", "8.1.x", false)]
        [InlineData("Contoso Outlook AddIn", "1.0", false)]
        public void EntryIsUninstalledOnlyWhenItIsThisProductBelow816(string displayName, string version, bool uninstalled)
        {
            using (var entries = new UninstallEntries())
            using (var cmd = new FakeCmd())
            {
                string entry = entries.Add(displayName, version);
                // Always uninstalled; once its call is in, the scan has started every call it makes.
                string sentinel = entries.Add("Pritenia Outlook AddIn", "1.0");

                UninstallEntries.RunInstaller("UninstallPreviousVersions");

                Assert.True(cmd.WaitFor(sentinel));
                Assert.Equal(uninstalled, cmd.WaitFor(entry, uninstalled ? 10000 : 300));
            }
        }
    }
}
