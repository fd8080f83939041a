/*
 * Setup installer for the Outlook add-in. Install, Rollback and Uninstall only defer to the base
 * Installer, and Commit does the extra work. After the base commit, Commit launches the uninstall
 * commands of older registered copies of the add-in, then sets a per-user Outlook policy value
 * under HKCU. The two steps share no state. The removal step runs unguarded, while the policy step
 * sits inside a catch-all.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using Microsoft.Win32;



namespace Cyvanor.Pritenia.Outlook.AddIn
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find and run this class from the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class CustomInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        public CustomInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
           
            base.Install(stateSaver);


        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            // This runs outside the try below. An exception here, such as from a matching entry
            // with no UninstallString, escapes Commit, and SetStartUpRegistry is not reached.
            UninstallPreviousVersions();

            // Any failure while writing the policy value, including a missing CurVer value, is
            // swallowed so that Commit still completes.
            try
            {

                SetStartUpRegistry();


            }
            catch
            {

            }

        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

        }

        /// <summary>
        /// Applies only to Outlook major version 15 or later. The installer runs outside Outlook, so
        /// the version is that of Outlook's registration: for "Outlook.Application.16" the key is
        /// Software\Policies\Microsoft\office\16.0\Outlook\Message under HKCU.
        /// </summary>
        private void SetStartUpRegistry()
        {




            // If the CurVer default value is missing, GetValue returns null and Split throws; that
            // exception reaches the catch in Commit.
            Version vers = new Version(((string)Registry.GetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", "", null)).Split('.')[2] + ".0");

            if (vers.Major >= 15)
            {

                RegistryKey key;

                key = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\office\" + vers.Major + ".0\\Outlook\\Message", true);

                // When the policy key path does not exist yet, it is created and then reopened
                // writable, so key is non-null before SetValue.
                if (key == null)
                {
                    Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\office\" + vers.Major + ".0\\Outlook\\Message");

                    key = Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\office\" + vers.Major + ".0\\Outlook\\Message", true);

                }
                key.SetValue("disablereadingpanecompose", 1, RegistryValueKind.DWord);
            }
        }


        /// <summary>
        /// Scans the 64-bit HKLM Uninstall list for entries whose lowercased DisplayName contains
        /// either product string. For each one older than indstallingversion, it launches the
        /// uninstall command through a hidden cmd.exe /C and does not wait for it to finish.
        /// </summary>
        public void UninstallPreviousVersions()
        {
            //only uninstall if greater than specific version

            string displayname;

            RegistryKey uninstallkey;
            RegistryKey key;

            Version indstallingversion = new Version("8.1.6");

            key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            uninstallkey = key.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            string[] subkeys = uninstallkey.GetSubKeyNames();


            foreach (string subkey in subkeys)
            {
                 key = uninstallkey.OpenSubKey(subkey);
                 displayname = key.GetValue("DisplayName") as string;

                if (displayname != null)
                {
                    if (displayname.ToLower().Contains("cyvanor legal outlook addin") || displayname.ToLower().Contains("pritenia outlook addin"))
                    {
                        string param = "/C " + key.GetValue("UninstallString").ToString();

                        Version displayversion = new Version();


                        // If DisplayVersion is absent, ToString throws before TryParse runs, so
                        // displayversion keeps its 0.0 default, which compares as older and
                        // triggers uninstall. An unparseable string makes TryParse set it to null,
                        // which the check below skips.
                        try
                        {
                            Version.TryParse(key.GetValue("DisplayVersion").ToString(), out displayversion);
                        }
                        catch
                        {

                        }


                        Process process = new Process();
                        // Configure the process using the StartInfo properties.

                        if (!string.IsNullOrEmpty(param) && displayversion != null && indstallingversion.CompareTo(displayversion) > 0 && indstallingversion != displayversion)
                        {
                            // Reached only for strictly older entries. DisplayVersion 8.1.5 gives
                            // CompareTo greater than 0 and is uninstalled, while 8.1.6 or 9.0 is
                            // left alone.
                            Process cmd = new Process();
                            ProcessStartInfo cmdStartInfo = new ProcessStartInfo();
                            cmdStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            cmdStartInfo.FileName = "cmd.exe";
                            cmdStartInfo.Arguments = param;
                            cmd.StartInfo = cmdStartInfo;
                            cmd.Start();

                        }
                    }
                }

            }


        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

        }

        #endregion
    }
}
