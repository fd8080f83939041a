using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Cyvanor.Pritenia.Outlook.AddIn;
using Microsoft.Win32;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    // With the installer rules: both put their cmd.exe first on PATH and scan the same HKLM list.
    [Collection("Installer")]
    public class InstallerJobTests
    {
        /// <summary>
        /// J2: the MSI's Install and Commit uninstall the older Pritenia entry of the HKLM
        /// Uninstall list through a hidden cmd /C and keep the newer one, and write the
        /// reading-pane policy for the Outlook version registered on the machine (here Outlook
        /// 2013, whatever add-in the test run has loaded).
        /// </summary>
        [Fact]
        public void J2_CommitUninstallsOlderVersionsAndKeepsNewerOnes()
        {
            const string curVer = @"HKEY_CLASSES_ROOT\Outlook.Application\CurVer";
            const string policyKey = @"Software\Policies\Microsoft\office\15.0\Outlook\Message";
            object curVerBefore = Registry.GetValue(curVer, "", null);
            object policyBefore = Registry.GetValue(@"HKEY_CURRENT_USER\" + policyKey, "disablereadingpanecompose", null);
            using (var entries = new UninstallEntries())
            using (var cmd = new FakeCmd())
            {
                string older = entries.Add("Pritenia Outlook AddIn", "8.0.3");
                string newer = entries.Add("Pritenia Outlook AddIn", "8.2.0");
                try
                {
                    Registry.SetValue(curVer, "", "Outlook.Application.15");
                    var state = new Hashtable();
                    UninstallEntries.RunInstaller("Install", state);
                    UninstallEntries.RunInstaller("Commit", state);

                    Assert.True(cmd.WaitFor(older), "no cmd /C call for the older version");
                    Assert.False(cmd.WaitFor(newer, 500), "the newer version was uninstalled");
                    Assert.Equal(1, Registry.GetValue(@"HKEY_CURRENT_USER\" + policyKey, "disablereadingpanecompose", null));
                }
                finally
                {
                    if (curVerBefore == null) Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application", false);
                    else Registry.SetValue(curVer, "", curVerBefore);
                    using (var key = Registry.CurrentUser.CreateSubKey(policyKey))
                    {
                        if (policyBefore == null) key.DeleteValue("disablereadingpanecompose", false);
                        else key.SetValue("disablereadingpanecompose", policyBefore, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entries of the HKLM Uninstall list made for one test and removed afterwards.
    /// </summary>
    internal sealed class UninstallEntries : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly List<string> names = new List<string>();

        /// <summary>
        /// Adds an entry (version null: no DisplayVersion) and returns its UninstallString.
        /// </summary>
        public string Add(string displayName, string version)
        {
            string name = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            string uninstall = "MsiExec.exe /X" + name;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + name))
            {
                key.SetValue("DisplayName", displayName);
                if (version != null) key.SetValue("DisplayVersion", version);
                key.SetValue("UninstallString", uninstall);
            }
            names.Add(name);
            return uninstall;
        }

        /// <summary>
        /// Calls a method of a new CustomInstaller as the MSI does (the tests do not reference
        /// System.Configuration.Install, which declares its base class).
        /// </summary>
        public static void RunInstaller(string method, params object[] arguments)
        {
            object installer = Activator.CreateInstance(typeof(CustomInstaller));
            try
            {
                installer.GetType().GetMethods().Single(m => m.Name == method && m.GetParameters().Length == arguments.Length).Invoke(installer, arguments);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
            {
                foreach (string name in names) key.DeleteSubKeyTree(name, false);
            }
        }
    }

    /// <summary>
    /// A "cmd.exe" first on PATH (there is none under Mono) that writes its arguments to a file,
    /// one line a call.
    /// </summary>
    internal sealed class FakeCmd : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fakecmd-" + Guid.NewGuid().ToString("N"));
        private readonly string oldPath = Environment.GetEnvironmentVariable("PATH");

        public FakeCmd()
        {
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "cmd.exe");
            File.WriteAllText(script, "#!/bin/sh\necho \"$*\" >> '" + Path.Combine(folder, "calls.txt") + "'\n");
            Process.Start(new ProcessStartInfo("chmod", "+x '" + script + "'") { UseShellExecute = false }).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + oldPath);
        }

        /// <summary>
        /// True once a call with "/C " + uninstallString has been recorded, within the timeout.
        /// </summary>
        public bool WaitFor(string uninstallString, int timeoutMs = 10000)
        {
            string file = Path.Combine(folder, "calls.txt");
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < timeoutMs; Thread.Sleep(50))
            {
                if (File.Exists(file) && File.ReadAllLines(file).Contains("/C " + uninstallString)) return true;
            }
            return false;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Directory.Delete(folder, true);
        }
    }
}
