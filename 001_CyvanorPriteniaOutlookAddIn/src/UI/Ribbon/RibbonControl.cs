using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Cyvanor.Pritenia.Outlook.AddIn.Apps.PriteniaSearch;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Exception = System.Exception;
using Timer = Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows.Timer;
using System.Threading;
using System.Windows.Threading;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.Ribbon
{
    /// <summary>
    /// COM-visible so Office can create the object and call the ribbon callback methods named in
    /// the ribbon XML by their exact names.
    /// </summary>
    [ComVisible(true)]
    public class RibbonControl : IRibbonExtensibility
    {

        Cyvanor.Pritenia.Outlook.Service.NAVService RibbonService = new Cyvanor.Pritenia.Outlook.Service.NAVService();
        /// <summary>
        /// Set only by Ribbon_Load, and only when the user is logged in. Every Invalidate call
        /// below needs it to be set, so those handlers assume Ribbon_Load has already run.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// Matter strings found for the single selected mail. GetVisibleGetMatter replaces this
        /// list on every call, and the Get matter menu and the single-mail journalize callbacks
        /// read it afterwards. It stays null until GetVisibleGetMatter has run once.
        /// </summary>
        private List<string> fetchMatters;
        /// <summary>
        /// The matter strings offered by whichever journalize menu was last made visible. Each
        /// GetVisibleJournalize* callback replaces it, either with a copy of fetchMatters or with
        /// the main window's current contact. The Build*Menu methods read whatever was stored last.
        /// </summary>
        private List<string> journalizeOnMatters;
        /// <summary>
        /// Each of these window fields holds at most one instance of its window. The open handlers
        /// reuse it while it is loaded and replace it after it has been closed.
        /// </summary>
        private ShowReport showReport;
        private PartCreation partCreationWin;
        /// <summary>
        /// Timer is aliased at the top of the file to the pop-out window class, not to a timer
        /// component.
        /// </summary>
        private Timer timer;
        private DMSSearch dmsSearch;

        #region Constructors

        public RibbonControl(Microsoft.Office.Interop.Outlook.Application oApplicationIn)
        {
        }

        public RibbonControl()
        {
        }

        #endregion

        #region IRibbonExtensibility Members

        /// <summary>
        /// Office asks for ribbon XML once per ribbon type. Only the main explorer window gets the
        /// embedded XML. Every other ribbon ID, such as an inspector, gets null and so shows no
        /// custom controls.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            if (ribbonID == "Microsoft.Outlook.Explorer")
            {
                return GetResourceText("Cyvanor.Pritenia.Outlook.AddIn.UI.Ribbon.RibbonControl.xml");
            }
            return null;
        }

        #endregion

        #region Ribbon Callbacks

        /// <summary>
        /// When nobody is logged in, Outlook is closed and the ribbon reference is never stored.
        /// Callbacks that call ribbon.Invalidate therefore depend on the logged-in path having run.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {

            if (!Globals.ThisAddIn.LoggedIn)
            {
                //Only on crash
                ((_Application)Globals.ThisAddIn.Application).Quit();
                return;
            }

            this.ribbon = ribbonUI;
        }

        /// <summary>
        /// A new search window is created on every click. Topmost keeps it above Outlook's own
        /// window.
        /// </summary>
        public void OnOpenSearchButton(IRibbonControl control)
        {
            new Apps.PriteniaSearch.Search { Topmost = true }.Show();
        }

        /// <summary>
        /// Same reuse pattern as the other pop-outs. When no window exists, a new one is created
        /// and shown. When the stored window is no longer loaded (it was closed), it is replaced by
        /// a new one. Otherwise the open window is minimized, shown and set back to Normal, which
        /// restores it and brings it forward.
        /// </summary>
        public void OnOpenPartyEditor(IRibbonControl control)
        {

            // The preview pane is refreshed before the window opens; see SetPreviewPaneVisiblity.
            SetPreviewPaneVisiblity();

            if (partCreationWin == null)
            {
                partCreationWin = new PartCreation();
                partCreationWin.Show();

            }
            else if (partCreationWin.IsLoaded == false)
            {
                partCreationWin = null;
                partCreationWin = new PartCreation();
                partCreationWin.Show();

            }
            else
            {

                // Going through Minimized before Normal also restores a window the user had
                // minimized, not only one that sits behind Outlook.
                partCreationWin.WindowState = System.Windows.WindowState.Minimized;
                partCreationWin.Show();
                partCreationWin.WindowState = System.Windows.WindowState.Normal;
            }
        }

        public void OnOpenTimeRegistration(IRibbonControl control)
        {
            // Starts the configured time-registration address with the shell. GetVisible hides
            // this button when that setting is empty.
            Process.Start(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.timeUrl);
        }

        /// <summary>
        /// Uses the same create, recreate-after-close or restore pattern as OnOpenPartyEditor, here
        /// for the timer pop-out window.
        /// </summary>
        public void OnOpenTimer(IRibbonControl control)
        {
            SetPreviewPaneVisiblity();

            if (timer == null)
            {
                timer = new Timer();
                timer.Show();

            }
            else if (timer.IsLoaded == false)
            {
                timer = null;
                timer = new Timer();
                timer.Show();

            }
            else
            {

                timer.WindowState = System.Windows.WindowState.Minimized;
                timer.Show();
                timer.WindowState = System.Windows.WindowState.Normal;

            }
        }

        /// <summary>
        /// Does something only when Outlook's major version is 14 or 15 and the preview pane is
        /// currently shown. In that case the pane is hidden, shown again with its earlier state,
        /// and the explorer's selection is cleared. For any other version, or with the pane hidden,
        /// the call does nothing.
        /// </summary>
        private void SetPreviewPaneVisiblity()
        {

            // Application.Version is a dotted string; System.Version parses it so that only the
            // Major part is compared.
            var version = new Version(Globals.ThisAddIn.Application.Version);

            if (version.Major == 14 || version.Major == 15)
            {
                var explorer = Globals.ThisAddIn.Application.ActiveExplorer();
                //Hide and Show pane to fix crash issue
                bool panevisible = explorer.IsPaneVisible(OlPane.olPreview);
                if (panevisible)
                {
                    explorer.ShowPane(OlPane.olPreview, false);
                    // panevisible is always true at this point, so this call shows the pane again.
                    explorer.ShowPane(OlPane.olPreview, panevisible);
                    Globals.ThisAddIn.Application.ActiveExplorer().ClearSelection();
                }
            }
        }

        /// <summary>
        /// Opens the report window with the same reuse pattern, after the same preview-pane
        /// refresh.
        /// </summary>
        public void OnOpenShowReport(IRibbonControl control)
        {
            SetPreviewPaneVisiblity();

            if (showReport == null)
            {
                showReport = new ShowReport();
                showReport.Show();

            }
            else if (showReport.IsLoaded == false)
            {
                showReport = null;
                showReport = new ShowReport();
                showReport.Show();

            }
            else
            {

                showReport.WindowState = System.Windows.WindowState.Minimized;
                showReport.Show();
                showReport.WindowState = System.Windows.WindowState.Normal;

            }
        }

        /// <summary>
        /// Flips the task pane's visibility and saves the new state in the user setup. The saved
        /// value is read back from the pane itself, so it matches what is now on screen.
        /// </summary>
        public void OnShowHideActionPane(IRibbonControl control)
        {
            if (Globals.ThisAddIn.TaskPane.Visible)
            {
                Globals.ThisAddIn.TaskPane.Visible = false;
            }
            else
            {
                Globals.ThisAddIn.TaskPane.Visible = true;
            }

            UserSetupRepository.UserSetupHandler.SetTaskPaneVisible(Globals.ThisAddIn.TaskPane.Visible);

            // Invalidate makes Office ask GetCustomImage and GetLabelText again, so the button
            // switches between its collapse and expand image and label.
            this.ribbon.Invalidate();
        }

        /// <summary>
        /// These handlers open the invoice and CMI addresses from the setup. GetVisible shows the
        /// buttons only when these addresses are set.
        /// </summary>
        public void OnOpenIC(IRibbonControl control)
        {
            Process.Start(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.icURL);
        }

        public void OnOpenCMI(IRibbonControl control)
        {
            Process.Start(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.cmiURL);
        }

        /// <summary>
        /// Runs once: the timer stops itself on its first tick. It then looks for a running "CMI
        /// Client" process. If one is found, its main window is restored when minimized and brought
        /// to the front. If none is running, nothing happens.
        /// </summary>
        private void cmiTimer_Tick(object sender, EventArgs e)
        {
            int pid = 0;
            ((System.Windows.Forms.Timer)sender).Stop();
            // ProgramIsRunning returns the process ID through pid. The ID is then used to get that
            // process's main window handle.
            if (Utilities.Utilities.ProgramIsRunning("CMI Client", out pid))
            {
                var hWp = Process.GetProcessById(pid).MainWindowHandle;
                if (IsIconic(hWp))
                {
                    ShowWindowAsync(hWp, 9);
                }
                SetForegroundWindow(hWp);
            }
        }

        /// <summary>
        /// One-shot tick started by OnOpenFullTextSearch after it launches the search client. By
        /// then the new process has had the configured delay to create its window, which is
        /// restored if minimized and brought to the front.
        /// </summary>
        private void fullTextTimer_Tick(object sender, EventArgs e)
        {
            int pid = 0;
            ((System.Windows.Forms.Timer)sender).Stop();
            if (Utilities.Utilities.ProgramIsRunning("Cyvanor.Pritenia.FullTextSearch.Client", out pid))
            {
                var hWp = Process.GetProcessById(pid).MainWindowHandle;
                if (IsIconic(hWp))
                {
                    ShowWindowAsync(hWp, 9);
                }
                SetForegroundWindow(hWp);
            }
        }

        /// <summary>
        /// Win32 imports used to bring an external program's window to the front.
        /// </summary>
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);


        /// <summary>
        /// Opens the matter pop-out with its parameterless constructor. Any exception from building
        /// or showing the window is swallowed, so a failure shows nothing to the user.
        /// </summary>
        public void OnOpenMatterBtn(IRibbonControl control)
        {
            try
            {
                var openMatterWindow = new OpenMatterPopOut();
                openMatterWindow.Show();
            }
            catch { }
        }

        /// <summary>
        /// Same reuse pattern as the other pop-outs, but without the preview-pane refresh first.
        /// </summary>
        public void OnOpenDMSSearch(IRibbonControl control)
        {
            if (dmsSearch == null)
            {
                dmsSearch = new DMSSearch();
                dmsSearch.Show();
            }
            else if (dmsSearch.IsLoaded == false)
            {
                dmsSearch = null;
                dmsSearch = new DMSSearch();
                dmsSearch.Show();
            }
            else
            {
                dmsSearch.WindowState = System.Windows.WindowState.Minimized;
                dmsSearch.Show();
                dmsSearch.WindowState = System.Windows.WindowState.Normal;
            }
        }



        /// <summary>
        /// Mail filing is blocked while ThisAddIn.QueueLoaded is false: a warning is shown and
        /// nothing else happens. Otherwise the matter pop-out opens with false, while the
        /// attachments variant below passes true.
        /// </summary>
        public void OnJournalizeMails(IRibbonControl control)
        {

            if (!ThisAddIn.QueueLoaded)
            {
                System.Windows.MessageBox.Show(Language.Language.QueueIsLoading, "Message ID:513", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // As in OnOpenMatterBtn, exceptions while opening the pop-out are swallowed.
                var openMatterWindow = new OpenMatterPopOut(false);
                openMatterWindow.Show();
            }
            catch { }
        }

        public void OnJournalizeAttachments(IRibbonControl control)
        {
            if (!ThisAddIn.QueueLoaded)
            {
                System.Windows.MessageBox.Show(Language.Language.QueueIsLoading, "Message ID:513", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var openMatterWindow = new OpenMatterPopOut(true);
                openMatterWindow.Show();
            }
            catch { }
        }

        /// <summary>
        /// Opens the configured help address; GetVisible hides the button when it is empty.
        /// </summary>
        public void OnOpenHelp(IRibbonControl control)
        {
            Process.Start(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.Outlook_Help_URL);
            
        }

        /// <summary>
        /// One-shot tick like cmiTimer_Tick, looking for the "Pritenia Invoice Client" process
        /// instead.
        /// </summary>
        private void icTimer_Tick(object sender, EventArgs e)
        {
            int pid = 0;
            ((System.Windows.Forms.Timer)sender).Stop();
            if (Utilities.Utilities.ProgramIsRunning("Pritenia Invoice Client", out pid))
            {
                var hWp = Process.GetProcessById(pid).MainWindowHandle;
                if (IsIconic(hWp))
                {
                    ShowWindowAsync(hWp, 9);
                }
                SetForegroundWindow(hWp);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Compares the requested name with each embedded resource name, ignoring case. It returns
        /// the full text of the first match, read as a stream, or null when no resource matches.
        /// For example, a request for "...ribbon.ribboncontrol.xml" still finds
        /// "...Ribbon.RibbonControl.xml".
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// getImage callback returning a System.Drawing.Bitmap per control ID. IDs not listed,
        /// including those served by GetCustomImage, get null.
        /// </summary>
        public Bitmap GetImage(IRibbonControl control)
        {
            var ph = new PictureHelper();

            switch (control.Id)
            {
                case "OpenSearchButton":

                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("Edit_Find.png"));

                case "OpenPartyEditor":
                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("Edit_Find.png"));

                case "PriteniaSettings":
                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("Settings.png"));
                case "OpenTimeRegistration":
                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("TimeRegSmall.png"));
                case "OpenTimer":
                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("TimerSmall.png"));
                case "OpenShowReport":
                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("ShowReport.png"));
                case "OpenHelp":
                    return ph.BitmapImage2Bitmap(ph.LoadBitmapFromResource("Edit_Find.png"));
            }
            return null;
        }

        /// <summary>
        /// Image callback that Office receives as an IPictureDisp. It gives nothing while logged
        /// out. For the task-pane button the image follows the pane's current visibility, and when
        /// the pane does not exist the switch breaks out and null is returned.
        /// </summary>
        public stdole.IPictureDisp GetCustomImage(IRibbonControl control)
        {

            if (!Globals.ThisAddIn.LoggedIn)
            {
                return null;
            }

            var ph = new PictureHelper();

            switch (control.Id)
            {
                case "OpenPartyEditor":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("UsersSmall.png"));

                case "OpenTimeRegistration":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("TimeRegSmall.png"));

                case "OpenTimer":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("TimerSmall.png"));

                case "OpenShowReport":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("ShowReport.png"));

                case "ShowHideActionPane":
                    if (Globals.ThisAddIn.TaskPane != null)
                    {
                        if (Globals.ThisAddIn.TaskPane.Visible == true)
                        {
                            return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("Collapse.png"));
                        }
                        return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("Expand.png"));
                    }
                    break;
                case "OpenCMI":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("CMIicon.png"));
                case "OpenIC":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("Invoice.png"));

                case "OpenHelp":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("Help.png"));

                case "OpenFullTextSearch":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("Edit_Find.png"));

                case "OpenMatterBtn":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("Edit_Find.png"));
                case "DMSSearch":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("SearchDocument.png"));
                case "JournalizeMails":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("create_copy.png"));
                case "JournalizeAttachments":
                    return PictureConverter.ImageToPictureDisp(ph.LoadImageFromResource("create_copy.png"));
            }
            return null;
        }

        /// <summary>
        /// Only the settings control gets a title; every other ID gets null.
        /// </summary>
        public String GetTitleText(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "PriteniaSettings":
                    return Language.Language.Pritenia;
            }
            return null;
        }
        /// <summary>
        /// Starts the full-text search client, or focuses it when it is already running. The focus
        /// timer is only started after a fresh launch. When the program is already running,
        /// focusing happens at once and the timer is never started.
        /// </summary>
        public void OnOpenFullTextSearch(IRibbonControl control)
        {
            string appPath = Utilities.Utilities.ProgInstalledPath("Cyvanor.Pritenia.FullTextSearch.Client.exe");
            int pid = 0;
            System.Windows.Forms.Timer fullTextTimer = new System.Windows.Forms.Timer();
            fullTextTimer.Tick += new EventHandler(this.fullTextTimer_Tick);

            // An AppFocusDelay of 0 means no delay is configured and the default of 2500 ms is
            // used. For example, a setting of 4000 waits 4 seconds before the focus tick runs.
            if (PriteniaOutlookSetupRepository.PriteniaOutlookSetup.AppFocusDelay == 0)
            {
                fullTextTimer.Interval = 2500;
            }
            else
            {
                fullTextTimer.Interval = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.AppFocusDelay;
            }
            // An empty install path means the client was not found, so the user gets an
            // information message instead of a launch.
            if (!String.IsNullOrEmpty(appPath))
            {
                if (Utilities.Utilities.ProgramIsRunning("Cyvanor.Pritenia.FullTextSearch.Client", out pid))
                {
                    var hWp = Process.GetProcessById(pid).MainWindowHandle;
                    if (IsIconic(hWp))
                    {
                        ShowWindowAsync(hWp, 9);
                    }
                    SetForegroundWindow(hWp);
                    return;
                }
                Process actual = Process.Start(appPath);
                fullTextTimer.Start();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(Language.Language.ribbonErrorMessage1,
                                                     "Message ID:144 " +
                                                     Language.Language.msg_information_caption,
                                                     MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Short screen tip per button. IDs that are not listed, such as the journalize buttons,
        /// get null and show no tip.
        /// </summary>
        public string GetScreenTip(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "OpenIC":
                    return Language.Language.OpenInvoiceControlling;
                case "OpenCMI":
                    return Language.Language.ribbonControl_Label7;
                case "OpenShowReport":
                    return Language.Language.ShowReport_Title;
                case "OpenTimeRegistration":
                    return Language.Language.RegistrerTime;
                case "OpenTimer":
                    return Language.Language.Timer_Ribbon;
                case "OpenPartyEditor":
                    return Language.Language.ribbonControl_Label8;
                case "OpenFullTextSearch":
                    return Language.Language.openDocumentSearch;
            }
            return null;
        }

        /// <summary>
        /// Longer super tip. Some IDs share their text with GetScreenTip, while the report, time
        /// registration and party editor buttons have separate descriptions.
        /// </summary>
        public string GetSupertip(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "OpenIC":
                    return Language.Language.OpenInvoiceControlling;
                case "OpenCMI":
                    return Language.Language.ribbonControl_Label7;
                case "OpenShowReport":
                    return Language.Language.OpenShowReport;
                case "OpenTimeRegistration":
                    return Language.Language.OpenTimeRegistration;
                case "OpenTimer":
                    return Language.Language.Timer_Ribbon;
                case "OpenPartyEditor":
                    return Language.Language.OpenPartyEditor;
                case "OpenFullTextSearch":
                    return Language.Language.openDocumentSearch;
                case "OpenHelp":
                    return Language.Language.RibbonControl_Label9;
            }
            return null;
        }

        /// <summary>
        /// State of the "reply in new window" checkbox, read from the user setup. It is true only
        /// for a non-empty value other than "false" in any casing: "true" gives true, while
        /// "FALSE", an empty string or null give false.
        /// </summary>
        public bool GetReplyWindowRegistryEnabled(IRibbonControl control)
        {
            string ReplyInNewWindow = new UserSetupHandler().GetReplyWindowRegistry();
            if (!String.IsNullOrEmpty(ReplyInNewWindow) && ReplyInNewWindow.ToLower() == "false")
            {
                return false;
            }
            else if (String.IsNullOrEmpty(ReplyInNewWindow))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Labels for all localized controls. While logged out every label is an empty string.
        /// Unknown IDs get null, and so does the task-pane button when the pane does not exist.
        /// </summary>
        public string GetLabelText(IRibbonControl control)
        {

            if (!Globals.ThisAddIn.LoggedIn)
            {
                return "";
            }

            // The resource culture is reset on every call from the current culture's IETF tag,
            // with user overrides off, so labels follow a language change after the ribbon is
            // invalidated.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag, false);

            Language.Language.Culture = culture;

            switch (control.Id)
            {
                case ("chbReplyWindowRegistry"):
                    return Language.Language.ReplyInNewWindowRegistry;
                case ("WebServiceUrl"):
                    return Language.Language.RibbonControl_Labe1;
                case ("lbOutlookAddInVersion"):
                    return Language.Language.RibbonControl_Label2;
                case ("LanguageGroup"):
                    return Language.Language.RibbonControl_Label3;
                case ("LogTraces"):
                    return Language.Language.RibbonControl_Label4;
                case ("cbLogTraces"):
                    return Language.Language.RibbonControl_Label4;
                case "ShowHideActionPane":
                    if (Globals.ThisAddIn.TaskPane != null)
                    {
                        if (Globals.ThisAddIn.TaskPane.Visible == true)
                        {
                            return Language.Language.RibbonControl_Label5;
                        }
                        return Language.Language.RibbonControl_Label6;
                    }
                    break;
                case "sendLogsButton":
                    return Language.Language.SendLogs;
                case "OpenFullTextSearch":
                    return Language.Language.openDocumentSearch;
                case "OpenIC":
                    return Language.Language.FakturaControlling;
                case "PromptBehaviorGrp":
                    return Language.Language.PromptBehaviorGrp;
                case "UserEmailGrp":
                    return Language.Language.UserEmailGrp;
                case "TenanIdGrp":
                    return Language.Language.TenanIdGrp;
                case "ChangeEmailButton":
                    return Language.Language.ChangeEmail;
                case "ChangeTenantIdButton":
                    return Language.Language.ChangeTenantId;
                case "OpenCMI":
                    return Language.Language.buttonLabel1;
                case "OpenShowReport":
                    return Language.Language.ShowReport_Title;
                case "OpenTimeRegistration":
                    return Language.Language.RegistrerTime;
                case "OpenTimer":
                    return Language.Language.Timer_Ribbon;
                case "OpenPartyEditor":
                    return Language.Language.PartyEditor;
                case "OpenHelp":
                    return Language.Language.RibbonControl_Label9;
                case "SelectCompanyButton":
                    return Language.Language.CompanyChoice;
                case "ClearUserInfoButton":
                    return Language.Language.ClearUserInfo;
                case "SelectServiceButton":
                    return Language.Language.ServiceChoice;
                case "VersionGrp":
                    return Language.Language.VersionGroup;
                case "SettingsGrp":
                    return Language.Language.SettingsGroup;
                case "CompanyGrp":
                    return Language.Language.CompanyGroup;
                case "LogInGrp":
                    return Language.Language.ChangeLoginInfo;
                case "ServiceGrp":
                    return Language.Language.ServiceGroup;
                // The leading ampersand is the Office label marker for a menu access key on the
                // first letter of the text.
                case "dynGetMatterMenuSingle":
                    return "&" + Language.Language.MenuItemGetMatter;
                case "dynJournalizeMenuSingle":
                    return "&" + Language.Language.MenuItemJournalizeOnMatter;
                case "dynJournalizeWithMoveMenuSingle":
                    return Language.Language.MenuItemJournalizeOnMatterAndMove;
                case "dynJournalizeOnlyAttachmentsMenuSingle":
                    return Language.Language.MenuItemJournalizeOnMatterOnlyAmpAttachments;
                case "dynJournalizeOnlyAttachmentsMenuMultiple":
                    return Language.Language.MenuItemJournalizeOnMatterOnlyAmpAttachments;
                case "dynJournalizeWithMoveMenuMultiple":
                    return Language.Language.MenuItemJournalizeOnMatterAndMove;
                case "dynJournalizeMenuMultiple":
                    return "&" + Language.Language.MenuItemJournalizeOnMatter;
                case "ContentGroup":
                    return Language.Language.Pritenia;
                case "OpenMatterBtn":
                    return Language.Language.MenuItemGetMatter;
                case "DMSSearch":
                    return Language.Language.DMSSearch;
                case "JournalizeMails":
                    return Language.Language.MenuItemJournalizeOnMatter;
                case "JournalizeAttachments":
                    return Language.Language.MenuItemJournAttachments;

            }
            return null;
        }
        /// <summary>
        /// Supplies the add-in version text for the version hyperlink; other IDs get null.
        /// </summary>
        public string GetText(IRibbonControl control)
        {
            switch (control.Id)
            {
                case ("hlOutlookAddInVersion"):
                    return Utilities.Utilities.GetVersion();
            }
            return null;
        }

        /// <summary>
        /// Text-change callback. The entered text is not stored: for the WebServiceUrl ID it only
        /// calls GetText, whose result is discarded.
        /// </summary>
        public void WebServiceUrlChange(IRibbonControl control, String text)
        {
            switch (control.Id)
            {
                case ("WebServiceUrl"):
                    GetText(control); break;
            }
        }

        /// <summary>
        /// Fixed hyperlink target for the version label; every other ID gets null.
        /// </summary>
        public string GetTarget(IRibbonControl control)
        {
            switch (control.Id)
            {
                case ("hlOutlookAddInVersion"):
                    return "http://product.example";
            }
            return null;
        }
        /// <summary>
        /// The company count is queried on every call, even for IDs that do not use it. "Send logs"
        /// follows the logging setting, "Select company" is enabled only with two or more
        /// companies, and every other control is enabled.
        /// </summary>
        public Boolean getEnabled(IRibbonControl control)
        {
            var hasMoreThanOneCompany = UserSetupRepository.UserSetupHandler.IsThereMoreThanOneCompany();
            switch (control.Id)
            {
                case "sendLogsButton":
                    return UserSetupRepository.UserSetup.LogEnabled;
                case "SelectCompanyButton":
                    if (hasMoreThanOneCompany)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Returns the position of the available language whose ISO code equals the current culture
        /// name, such as "da-DK". With three languages and a match at position 1 it returns 1. With
        /// no match the loop finishes and returns the list count, here 3.
        /// </summary>
        public int GetLangaugeSelectedItem(IRibbonControl control)
        {
            int index = 0;
            foreach (OutlookAvailableLanguages lang in NAVServiceRepository.AvailableLanguages)
            {
                if (lang.IsoLanguageCode == System.Globalization.CultureInfo.CurrentCulture.Name)
                {
                    return index;
                }
                index++;
            }
            return index;
        }

        /// <summary>
        /// These three callbacks fill the language dropdown from the same AvailableLanguages list.
        /// The count decides how many index values Office asks for, and each index selects the
        /// label and the item ID.
        /// </summary>
        public int GetLanguageCount(IRibbonControl control)
        {
            return NAVServiceRepository.AvailableLanguages.Count;
        }

        public string GetLanguageLabel(IRibbonControl control, int index)
        {
            return NAVServiceRepository.AvailableLanguages[index].Description;
        }

        public string GetLanguageItemId(IRibbonControl control, int index)
        {
            return NAVServiceRepository.AvailableLanguages[index].IsoLanguageCode;
        }

        /// <summary>
        /// itemId is the ISO code supplied by GetLanguageItemId. The ribbon is invalidated only
        /// when the main window reports false from SetLanguage.
        /// </summary>
        public void SetLanguage(IRibbonControl control, string itemId, int index)
        {
            if (!MainObjectHub.Main.SetLanguage(new System.Globalization.CultureInfo(itemId)))
            {
                ribbon.Invalidate();
            }
        }

        /// <summary>
        /// Creates a new support mail with the add-in log files for today and yesterday attached
        /// when they exist, then shows it for the user to send.
        /// </summary>
        public void SendLoggingClick(IRibbonControl control)
        {
            Microsoft.Office.Interop.Outlook.MailItem mail = (MailItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);
            mail.To = "support@vendor.example";
            mail.Subject = @"Logs";

            // targetDate keeps today's time of day, but only its date is used in the file name, so
            // it names the same file as today's date would.
            DateTime targetDate = DateTime.Now;
            DateTime now = DateTime.Now.Date;
            DateTime yesterday = now.AddDays(-1);

            // File names use the ddMMyyyy pattern under the roaming application data folder, so
            // the day comes first, then the month, then the four-digit year.
            var LogFileName = string.Format("{0}\\Cyvanor\\PriteniaOutlookAddIn\\PriteniaLogFile{1}.log",
                                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                  targetDate.ToString("ddMMyyyy"));

            var LogFileNameYesterday = string.Format("{0}\\Cyvanor\\PriteniaOutlookAddIn\\PriteniaLogFile{1}.log",
                                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                  yesterday.ToString("ddMMyyyy"));

            // Each file is checked separately, so one, two or no attachments are added. Missing
            // files are skipped without any message.
            if (File.Exists(LogFileName))
            {
                mail.Attachments.Add(LogFileName, Type.Missing, Type.Missing, Type.Missing);
            }
            if (File.Exists(LogFileNameYesterday))
            {
                mail.Attachments.Add(LogFileNameYesterday, Type.Missing, Type.Missing, Type.Missing);
            }

            mail.Display();
        }

        /// <summary>
        /// Opens the company picker. getEnabled leaves this button enabled only when the user has
        /// more than one company.
        /// </summary>
        public void SelectCompanyButtonClick(IRibbonControl control)
        {
            CompanySelector selector = new CompanySelector();
            selector.Show();
        }

        /// <summary>
        /// Turns auto-login off first, which also saves the setting and invalidates the ribbon. It
        /// then deletes the stored login info and reports success or failure. Either way the add-in
        /// is flagged to restart, but Outlook is not closed here.
        /// </summary>
        public void ClearUserInfoButtonClick(IRibbonControl control)
        {
            //Call autologin to false
            SetAutoLogin(control, false);

            if (new UserSetupHandler().DeleteLoginInfo())
            {
                System.Windows.MessageBox.Show(Language.Language.SuccessDelLoginInfo, "Message ID:291", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show(Language.Language.FailedToDeleteLoginInfo, "Message ID:292", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            NAVService.AddInShouldRestart = true;
        }

        /// <summary>
        /// Shows a modal input dialog. Only a true DialogResult saves anything: the tenant
        /// information, the company ID and the URL-escaped company name go into the config, and the
        /// company is set in the user setup.
        /// </summary>
        public void ChangeBcKey(IRibbonControl control)
        {
            UserSetupHandler userSetUp = new UserSetupHandler();
            UserBcKeyInput form = new UserBcKeyInput();
            form.ShowDialog();
            if (form.DialogResult == true)
            {
                // The company name is URL-escaped before being saved to the config, while
                // SetCompany receives the unescaped name.
                userSetUp.UpdateTenantInformationInConfig(form.TenantInformation, form.CompanyID, Uri.EscapeDataString(form.CompanyName));
                UserSetupRepository.UserSetupHandler.SetCompany(form.CompanyName);

                // The restart prompt appears only when both the tenant information and the company
                // name are non-null. Confirming it flags the restart and closes Outlook.
                if (form.TenantInformation != null && form.CompanyName != null)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show(Language.Language.RestartRequiredCaption, "Message ID:092 " + Language.Language.RestartRequiredCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                    {
                        NAVService.AddInShouldRestart = true;
                        Globals.ThisAddIn.Quit();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the checkbox state to the config as "true" or "false". From major version 15 on,
        /// it also writes disablereadingpanecompose under the current user's Office policy key for
        /// that version, as DWORD 1 when checked and 0 when cleared. For example, version 16 writes
        /// to "...\\office\\16.0\\Outlook\\Message".
        /// </summary>
        public void ChangeReplyWindowRegistry(IRibbonControl control, Boolean isPressed)
        {
            if (control.Id == "chbReplyWindowRegistry")
            {
                UserSetupHandler userSetup = new UserSetupHandler();
                if (isPressed)
                {
                    userSetup.UpdateReplyWindowRegistryInConfig("true");
                    var version = new Version(Globals.ThisAddIn.Application.Version);
                    if (version.Major >= 15)
                    {
                        RegistryKey commonOutlookMessage = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\office\\" + version.Major + ".0\\Outlook\\Message", true);
                        // OpenSubKey returns null when the key does not exist. The key is then
                        // created and opened again with write access, because SetValue needs a
                        // writable handle.
                        if (commonOutlookMessage == null)
                        {
                            Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\office\\" + version.Major + ".0\\Outlook\\Message");
                            commonOutlookMessage = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\office\\" + version.Major + ".0\\Outlook\\Message", true);
                        }
                        commonOutlookMessage.SetValue("disablereadingpanecompose", 1, RegistryValueKind.DWord);
                    }

                }
                else
                {
                    userSetup.UpdateReplyWindowRegistryInConfig("false");
                    var version = new Version(Globals.ThisAddIn.Application.Version);
                    if (version.Major >= 15)
                    {
                        RegistryKey commonOutlookMessage = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\office\\" + version.Major + ".0\\Outlook\\Message", true);
                        if (commonOutlookMessage == null)
                        {
                            Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\office\\" + version.Major + ".0\\Outlook\\Message");
                            commonOutlookMessage = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\office\\" + version.Major + ".0\\Outlook\\Message", true);
                        }
                        commonOutlookMessage.SetValue("disablereadingpanecompose", 0, RegistryValueKind.DWord);
                    }
                }

                // Both branches end in the same restart prompt. Confirming it flags the restart
                // and closes Outlook, so the changed setting takes effect in the next session.
                MessageBoxResult result = System.Windows.MessageBox.Show(Language.Language.RestartRequiredCheckbox, "Message ID:092 " + Language.Language.RestartRequiredCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                {
                    NAVService.AddInShouldRestart = true;
                    Globals.ThisAddIn.Quit();
                }

            }
        }

        /// <summary>
        /// Turns off auto-login and clears cached tokens, then asks UserSetupHandler for a token
        /// with true and two empty strings. Only when a non-empty token comes back is the warning
        /// shown and Outlook closed.
        /// </summary>
        public void ChangeUserEmailButtonClick(IRibbonControl control)
        {
            UserSetupHandler userSetup = new UserSetupHandler();

            //Call autologin to false
            SetAutoLogin(control, false);
            userSetup.ClearTokenCache();

            if (!String.IsNullOrEmpty(userSetup.GetToken(true, "", "")))
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Language.Language.ChangeUserWarning, "Message ID:092 " + Language.Language.RestartRequiredCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                {
                    Globals.ThisAddIn.Quit();
                }
            }
        }

        /// <summary>
        /// Pressed state of the auto-login checkbox, read from a static flag on NAVService that
        /// SetAutoLogin keeps up to date.
        /// </summary>
        public bool AutoLoginChecked(IRibbonControl control)
        {
            return NAVService.AutoLoginChecked;
        }

        /// <summary>
        /// Updates the static flag and the saved config, then invalidates the ribbon so
        /// AutoLoginChecked is read again. The other handlers also call this to turn auto-login off
        /// in code.
        /// </summary>
        public void SetAutoLogin(IRibbonControl control, bool isChecked)
        {
            UserSetupHandler userSetup = new UserSetupHandler();
            NAVService.AutoLoginChecked = isChecked;
            userSetup.UpdateAutoLoginInConfig(isChecked);
            ribbon.Invalidate();
        }

        /// <summary>
        /// Pressed state for controls bound to getPressed, which reflects the logging flag in the
        /// loaded user setup.
        /// </summary>
        public Boolean getPressed(IRibbonControl control)
        {
            return UserSetupRepository.UserSetup.LogEnabled;
        }

        public void SetLogEnabled(IRibbonControl control, bool isChecked)
        {
            // The choice is saved to user setup and set on the loaded setup, which getPressed,
            // Send logs and Logging read; Invalidate then redraws the checkbox and Send logs.
            UserSetupRepository.UserSetupHandler.SetLogEnabled(isChecked);
            UserSetupRepository.UserSetup.LogEnabled = isChecked;
            ribbon.Invalidate();
        }

        /// <summary>
        /// Key tips for the four main buttons. Every other control gets an empty key tip.
        /// </summary>
        public string GetKeyTip(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "OpenMatterBtn":
                    return "Y4";
                case "JournalizeMails":
                    return "Y5";
                case "JournalizeAttachments":
                    return "Y6";
                case "DMSSearch":
                    return "Y7";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Nothing is visible while logged out. After login, the URL-backed buttons appear only
        /// when their setting is non-empty, some buttons follow setup flags, and any ID not listed
        /// is hidden.
        /// </summary>
        public Boolean GetVisible(IRibbonControl control)
        {
            if (!Globals.ThisAddIn.LoggedIn)
            {
                return false;
            }

            switch (control.Id)
            {
                case "OpenTimeRegistration":
                    return (!String.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.timeUrl));
                case "ShowHideActionPane":
                    return PriteniaOutlookSetupRepository.PriteniaOutlookSetup.ShowHideActionPaneActive;
                case "OpenCMI":
                    return (!String.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.cmiURL));
                case "OpenIC":
                    return (!String.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.icURL));
                case "OpenTimer":
                    return true;
                case "OpenFullTextSearch":
                    return PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseFullTextSearch;
                case "OpenHelp":
                    if (!String.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.Outlook_Help_URL))
                    {
                        return true;
                    }
                    return false;
                case "OpenMatterBtn":
                    return true;
                case "JournalizeMails":
                    return true;
                case "JournalizeAttachments":
                    return true;
                case "DMSSearch":
                    return UserSetupRepository.UserSetup.DMSSearchVisible;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Visibility callback for the Get matter menu. It also fills fetchMatters, which the menu
        /// content and the single-mail journalize callbacks reuse. Only a single selection counts:
        /// a single mail item is matched to matters by its sender address and subject. The result
        /// is true only when that lookup finds at least one match.
        /// </summary>
        public bool GetVisibleGetMatter(IRibbonControl control)
        {

            Selection selectedItems = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
            MailItem item = null;
            // The list is reset first, so a multi-selection or a single item that is not a mail
            // leaves it empty rather than keeping the previous mail's matters.
            fetchMatters = new List<string>();

            Cyvanor.Pritenia.Outlook.Service.NAVService Service = new Cyvanor.Pritenia.Outlook.Service.NAVService();

            if (selectedItems.Count == 1)
            {
                // Outlook collections are 1-based, so index 1 is the first and here the only
                // selected item. A selected item that is not a MailItem yields null and is
                // skipped.
                item = selectedItems[1] as MailItem;
                if (item != null)
                {
                    OutlookUtilies Ou = new OutlookUtilies();
                    string senderEmailAddress = Ou.GetSenderEmailAddress(item);
                    string subject = item.Subject;

                    fetchMatters = Service.GetMatterListFromEmail(senderEmailAddress, subject);

                }
            }
            else
            {
                return false;
            }
            if (fetchMatters.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Content callback for the Get matter dynamic menu, built from the current fetchMatters.
        /// Each matter becomes a button whose id holds its position, whose tag holds the matter
        /// number and whose label holds the full text. An empty list produces an empty string.
        /// </summary>
        public string BuildGetMatterMenu(IRibbonControl control)
        {
            StringBuilder menuBuilder = new StringBuilder();
            if (fetchMatters.Count > 0)
            {
                //open menu
                menuBuilder.Append(@"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" >");
                int index = 0;
                foreach (string item in fetchMatters)
                {
                    //create button
                    menuBuilder.Append(String.Format(@"<button id=""btnGetMatter{0}"" tag=""{1}"" label=""{2}"" onAction=""GetMatter"" imageMso=""GetExternalDataFromText"" />", index, SecurityElement.Escape(GetMatterNoFromString(item)), SecurityElement.Escape(item)));
                    index++;
                }

                //close menu
                menuBuilder.Append("</menu>");
            }
            return menuBuilder.ToString();
        }

        /// <summary>
        /// Click handler for the generated Get matter buttons. The tag holds the matter number that
        /// was split off by GetMatterNoFromString. A failed lookup shows its first message. A
        /// missing company number or contact type then shows a warning. Only when both values are
        /// present is the search box cleared and the panes loaded for that matter.
        /// </summary>
        public async void GetMatter(IRibbonControl control)
        {
            NAVService Service = new NAVService();
            string matterNo = control.Tag;
            string companyNo = String.Empty;
            string contactType = String.Empty;

            // The company number and contact type come back through the ref parameters. A failed
            // lookup does not return early, so the emptiness check below runs and can show a
            // second message.
            OperationResult result = Service.GetContactCompanyNoAndType(matterNo, ref companyNo, ref contactType);
            if (!result.Succes)
            {
                System.Windows.Forms.MessageBox.Show(result.MessageList.First(), @"Message ID:145 " + Language.Language.msg_error_caption);
            }

            if (string.IsNullOrEmpty(contactType) || string.IsNullOrEmpty(companyNo))
            {
                System.Windows.Forms.MessageBox.Show(Language.Language.Sagsnr + matterNo + Language.Language.RibbonControl_ErrorMessage3, @"Message ID:146 " + Language.Language.msg_error_caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            else
            {
                MainObjectHub.Main.txtSearch.Text = string.Empty;

                // Dispatcher.Invoke with an async lambda returns the lambda's Task, and awaiting
                // that Task waits until LoadPanes has finished.
                await System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(async () => { await MainObjectHub.Main.LoadPanes(matterNo, contactType, companyNo); });

            }
        }

        /// <summary>
        /// Makes the single-mail journalize menu show the same matters as Get matter by copying
        /// fetchMatters. It needs GetVisibleGetMatter to have filled that list first.
        /// </summary>
        public Boolean GetVisibleJournalize(IRibbonControl control)
        {
            journalizeOnMatters = new List<string>(fetchMatters);
            if (journalizeOnMatters.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when one mail is selected, it has at least one attachment, and fetchMatters
        /// holds at least one matter. In that case the matters are copied into journalizeOnMatters
        /// for the attachments menu.
        /// </summary>
        public bool GetVisibleJournalizeOnlyAttachments(IRibbonControl control)
        {
            Selection selectedItems = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
            MailItem item = null;

            //Gets the selected mail item
            if (selectedItems.Count == 1)
            {
                item = selectedItems[1] as MailItem;
                if (item != null)
                {
                    OutlookUtilies Ou = new OutlookUtilies();

                    if (item.Attachments.Count == 0)
                    {
                        return false;
                    }
                    journalizeOnMatters = new List<string>(fetchMatters);
                    if (journalizeOnMatters.Count > 0)
                    {
                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// For a multi-selection, the menu appears when any selected mail has at least one
        /// attachment and the main window currently shows a contact. Its single entry is that
        /// contact, formatted as "ContactNo: MatterRegarding (ClientName)".
        /// </summary>
        public bool GetVisibleJournalizeOnlyAttachmentsMultiple(IRibbonControl control)
        {
            Selection selectedItems = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
            MailItem item = null;

            //Its Multiselect journalizing we only want one or more attachments
            OutlookUtilies Ou = new OutlookUtilies();
            var numSelected = selectedItems.Count;
            bool atleastOneHasAttachment = false;
            // Selection is indexed from 1 to Count inclusive, and the loop stops at the first mail
            // with attachments. Items that are not mail are skipped.
            for (var i = 1; i <= numSelected; i++)
            {
                item = selectedItems[i] as MailItem;
                if (item != null && item.Attachments.Count > 0)
                {
                    atleastOneHasAttachment = true;
                    break;
                }
            }
            if (atleastOneHasAttachment)
            {
                journalizeOnMatters = new List<string>();

                if (!String.IsNullOrEmpty(MainObjectHub.Main.ContactNo))
                {
                    journalizeOnMatters.Add(MainObjectHub.Main.ContactNo + ": " + MainObjectHub.Main.ContactInfoPanel.MatterRegarding + " (" + MainObjectHub.Main.ContactInfoPanel.ClientName + ")");
                }
                if (journalizeOnMatters.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The multi-selection journalize menu does not look at the selection. It offers only the
        /// contact currently open in the main window, in the same "number: regarding (client)"
        /// form, and is hidden when no contact is open.
        /// </summary>
        public Boolean GetVisibleJournalizeMultiple(IRibbonControl control)
        {
            journalizeOnMatters = new List<string>();

            if (!String.IsNullOrEmpty(MainObjectHub.Main.ContactNo))
            {
                journalizeOnMatters.Add(MainObjectHub.Main.ContactNo + ": " + MainObjectHub.Main.ContactInfoPanel.MatterRegarding + " (" + MainObjectHub.Main.ContactInfoPanel.ClientName + ")");
            }
            if (journalizeOnMatters.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same XML shape as BuildGetMatterMenu, built from journalizeOnMatters, with buttons that
        /// call Journalize. Button IDs restart at 0 on every build.
        /// </summary>
        public string BuildJournalizeMenu(IRibbonControl control)
        {
            StringBuilder menuBuilder = new StringBuilder();
            if (journalizeOnMatters.Count > 0)
            {
                //open menu
                menuBuilder.Append(@"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" >");
                int index = 0;
                foreach (string item in journalizeOnMatters)
                {
                    //create button
                    menuBuilder.Append(String.Format(@"<button id=""btnJournalize{0}"" tag=""{1}"" label=""{2}"" onAction=""Journalize"" imageMso=""SaveSentItemsMenu"" />", index, SecurityElement.Escape(GetMatterNoFromString(item)), SecurityElement.Escape(item)));
                    index++;
                }

                //close menu
                menuBuilder.Append("</menu>");
            }
            return menuBuilder.ToString();
        }

        /// <summary>
        /// Same as BuildJournalizeMenu except that the buttons call JournalizeOnlyAttachments. Both
        /// menus use the btnJournalize ID prefix.
        /// </summary>
        public string BuildJournalizeOnlyAttachmentsMenu(IRibbonControl control)
        {

            StringBuilder menuBuilder = new StringBuilder();
            if (journalizeOnMatters.Count > 0)
            {
                //open menu
                menuBuilder.Append(@"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" >");
                int index = 0;
                foreach (string item in journalizeOnMatters)
                {
                    //create button
                    menuBuilder.Append(String.Format(@"<button id=""btnJournalize{0}"" tag=""{1}"" label=""{2}"" onAction=""JournalizeOnlyAttachments"" imageMso=""SaveSentItemsMenu"" />", index, SecurityElement.Escape(GetMatterNoFromString(item)), SecurityElement.Escape(item)));
                    index++;
                }

                //close menu
                menuBuilder.Append("</menu>");
            }
            return menuBuilder.ToString();
        }

        /// <summary>
        /// Returns the text before the first colon, or the whole text when there is none. For
        /// example, "12345: Lease (Client A)" gives "12345", while "12345" stays "12345". The
        /// result becomes a button tag, which GetMatter and the journalize handlers compare with
        /// ContactNo.
        /// </summary>
        private string GetMatterNoFromString(string matterText)
        {
            String matterNo = String.Empty;
            if (matterText.IndexOf(':') != -1)
            {
                matterNo = matterText.Substring(0, matterText.IndexOf(':'));
            }
            else
            {
                matterNo = matterText;
            }
            return matterNo;
        }

        /// <summary>
        /// Checks that the queue has loaded, then hands over to JournalizeAndMove.
        /// </summary>
        public void Journalize(IRibbonControl control)
        {
            if (!ThisAddIn.QueueLoaded)
            {
                System.Windows.MessageBox.Show(Language.Language.QueueIsLoading, "Message ID:513", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            JournalizeAndMove(control);
        }

        /// <summary>
        /// When the tagged matter is not the contact already open, the matter is looked up
        /// asynchronously and the panes are reloaded before filing. When it is the open contact,
        /// the lookup and reload are skipped. An empty tag does nothing.
        /// </summary>
        public async void JournalizeAndMove(IRibbonControl control)
        {
            NAVService Service = new NAVService();
            string matterNo = control.Tag;
            string companyNo = String.Empty;
            string contactType = String.Empty;

            if (!String.IsNullOrEmpty(matterNo))
            {
                if (MainObjectHub.Main.ContactNo != matterNo)
                {
                    // The async lookup returns the result, the company number and the contact type
                    // as a tuple, in that order.
                    var results = await Service.GetContactCompanyNoAndTypeAsync(matterNo);
                    OperationResult result = results.Item1;
                    companyNo = results.Item2;
                    contactType = results.Item3;

                    if (!result.Succes)
                    {
                        System.Windows.Forms.MessageBox.Show(result.MessageList.First(), @"Message ID:147 " + Language.Language.msg_error_caption);
                    }

                    if (string.IsNullOrEmpty(contactType) || string.IsNullOrEmpty(companyNo))
                    {
                        System.Windows.MessageBox.Show(Language.Language.Sagsnr + matterNo + Language.Language.RibbonControl_ErrorMessage3, @"Message ID:148 " + Language.Language.msg_error_caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    else
                    {
                        await System.Windows.Application.Current.Dispatcher.Invoke(async () => { await MainObjectHub.Main.LoadPanes(matterNo, contactType, companyNo); });
                    }
                }
                // Filing runs after the optional reload; when the lookup gives no type or company
                // the method returns before filing.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { MainObjectHub.Main.HandleOutlookItems(null, true); });
                System.Windows.Application.Current.Dispatcher.Invoke(() => { MainObjectHub.Main.SwitchContactInfoExpander(); });
            }
        }

        /// <summary>
        /// Same flow as JournalizeAndMove, with the queue check done here because these menu
        /// buttons call it directly. Filing goes through HandleOutlookItemsOnlyAttachments instead
        /// of HandleOutlookItems.
        /// </summary>
        public async void JournalizeOnlyAttachments(IRibbonControl control)
        {
            NAVService Service = new NAVService();
            string matterNo = control.Tag;
            string companyNo = String.Empty;
            string contactType = String.Empty;

            if (!ThisAddIn.QueueLoaded)
            {
                System.Windows.MessageBox.Show(Language.Language.QueueIsLoading, "Message ID:513", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!String.IsNullOrEmpty(matterNo))
            {
                if (MainObjectHub.Main.ContactNo != matterNo)
                {
                    var results = await Service.GetContactCompanyNoAndTypeAsync(matterNo);
                    OperationResult result = results.Item1;
                    companyNo = results.Item2;
                    contactType = results.Item3;

                    if (!result.Succes)
                    {
                        System.Windows.Forms.MessageBox.Show(result.MessageList.First(), @"Message ID:147 " + Language.Language.msg_error_caption);
                    }

                    if (string.IsNullOrEmpty(contactType) || string.IsNullOrEmpty(companyNo))
                    {
                        System.Windows.MessageBox.Show(Language.Language.Sagsnr + matterNo + Language.Language.RibbonControl_ErrorMessage3, @"Message ID:148 " + Language.Language.msg_error_caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    else
                    {
                        await System.Windows.Application.Current.Dispatcher.Invoke(async () => { await MainObjectHub.Main.LoadPanes(matterNo, contactType, companyNo); });
                    }
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() => { MainObjectHub.Main.HandleOutlookItemsOnlyAttachments(null); });
                System.Windows.Application.Current.Dispatcher.Invoke(() => { MainObjectHub.Main.SwitchContactInfoExpander(); });
            }
        }

        /// <summary>
        /// Its first parameter is this class rather than IRibbonControl, and the body is empty, so
        /// the call has no effect.
        /// </summary>
        public void OnChange(RibbonControl control, String text)
        {
        }

        /// <summary>
        /// Derives from AxHost only to reach its protected static picture conversion helpers. The
        /// private constructor means no instance is ever created here.
        /// </summary>
        internal class PictureConverter : AxHost
        {
            private PictureConverter() : base(String.Empty) { }

            /// <summary>
            /// Converts a System.Drawing image into the COM IPictureDisp that Office ribbon image
            /// callbacks return.
            /// </summary>
            static public stdole.IPictureDisp ImageToPictureDisp(Image image)
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }

            /// <summary>
            /// Converts the icon to a bitmap first, then reuses ImageToPictureDisp.
            /// </summary>
            static public stdole.IPictureDisp IconToPictureDisp(Icon icon)
            {
                return ImageToPictureDisp(icon.ToBitmap());
            }

            static public Image PictureDispToImage(stdole.IPictureDisp picture)
            {
                return GetPictureFromIPicture(picture);
            }

        }
    }
}
