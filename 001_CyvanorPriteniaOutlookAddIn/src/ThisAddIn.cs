using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI;
using Cyvanor.Pritenia.Outlook.AddIn.UI.PopOutWindows;
using Cyvanor.Pritenia.Outlook.AddIn.UI.Ribbon;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
namespace Cyvanor.Pritenia.Outlook.AddIn
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The add-in as Outlook loads it: signs in, hangs the ribbon, the task pane and the compose
    /// inspectors' wrappers on Outlook, files mails that reach Sent Items, and uploads the
    /// journalization queue in the background.
    /// </summary>
    public partial class ThisAddIn
    {
        /// <summary>
        /// Set once the queue file has been read, so the panes may show it and filing may start.
        /// </summary>
        internal static bool QueueLoaded;

        /// <summary>
        /// Set by the startup before the queue is first read; JournalizationQueue reads queue.xml
        /// only after it.
        /// </summary>
        internal static bool startUpCompleted;

        /// <summary>
        /// Makes JournalizationQueue read queue.xml again on its next use.
        /// </summary>
        internal static bool ForceLoad { get; set; }

        /// <summary>
        /// Released when the queue has gone idle, which wakes the Documents tab's reload thread.
        /// </summary>
        internal static Semaphore ReloadDocumentList = new Semaphore(0, int.MaxValue);

        private const int QueueInterval = 5000;
        private static readonly object uploadLock = new object();

        private readonly Dictionary<Guid, InspectorWrapper> wrappedInspectors = new Dictionary<Guid, InspectorWrapper>();
        private Outlook.Inspectors inspectors;
        private Outlook.Items sentItems;
        private Thread queueWorker;
        private readonly ManualResetEvent stopQueueWorker = new ManualResetEvent(false);

        internal bool LoggedIn { get; private set; }

        internal CustomTaskPane TaskPane { get; private set; }

        internal Outlook.Application AddinApplication
        {
            get { return Application; }
        }

        internal Outlook.NameSpace AddinNamespace
        {
            get { return Application.GetNamespace("MAPI"); }
        }

        /// <summary>
        /// Where filed mails go when they are filed "and moved".
        /// </summary>
        internal Outlook.MAPIFolder DeletedMailsFolder
        {
            get { return AddinNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems); }
        }

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // Every exception thrown in the add-in is written to C:\ErrorCatch as it happens.
            AppDomain.CurrentDomain.FirstChanceException += Error.Catch.FirstChanceExceptions;

            LoggedIn = LogIn();
            if (!LoggedIn)
            {
                Helpers.TrackEvent("Startup", "Not logged in to Business Central; the ribbon closes Outlook.");
                return;
            }
            ApplyUserLanguage();

            try
            {
                TaskPane = CreateTaskPane();
            }
            catch (Exception ex)
            {
                Helpers.TrackEvent("Error 901", "The task pane could not be created: " + ex.Message);
            }

            inspectors = Application.Inspectors;
            inspectors.NewInspector += WrapNewInspector;

            sentItems = AddinNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail).Items;
            sentItems.ItemAdd += SentItems_ItemAdd;

            startUpCompleted = true;
            LocalCache.ClearTempFolders(JournalizationQueue.Instance.ToList());
            QueueLoaded = true;

            queueWorker = new Thread(QueueWorker) { IsBackground = true, Name = "Journalization queue" };
            queueWorker.Start();
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            stopQueueWorker.Set();
            if (queueWorker != null)
            {
                queueWorker.Join();
            }
            if (inspectors != null)
            {
                inspectors.NewInspector -= WrapNewInspector;
            }
            if (sentItems != null)
            {
                sentItems.ItemAdd -= SentItems_ItemAdd;
            }
            if (QueueLoaded)
            {
                LocalCache.PersistQueue();
            }
            AppDomain.CurrentDomain.FirstChanceException -= Error.Catch.FirstChanceExceptions;

            if (NAVService.AddInShouldRestart)
            {
                RestartOutlook();
            }
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new RibbonControl(Application);
        }

        /// <summary>
        /// Closes Outlook, as a change of user, company, tenant or language needs.
        /// </summary>
        internal void Quit()
        {
            ((Outlook._Application)Application).Quit();
        }

        #region Sign-in
        /// <summary>
        /// Signs in to Business Central. A configuration without tenant, or without company, is
        /// completed first through the dialog that sets it; with auto-login off the stored sign-in
        /// is not reused.
        /// </summary>
        private bool LogIn()
        {
            var userSetup = new UserSetupHandler();
            try
            {
                if (string.IsNullOrEmpty(userSetup.GetClientID()) || string.IsNullOrEmpty(userSetup.GetBCEnvironment()))
                {
                    if (!AskForTenantInformation(userSetup))
                    {
                        return false;
                    }
                }
                else if (string.IsNullOrEmpty(userSetup.GetTenantID()))
                {
                    AskForTenantId();
                    return false;
                }

                if (string.IsNullOrEmpty(userSetup.GetToken(!NAVService.AutoLoginChecked)))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(userSetup.GetBCCompanyID()) && !ChooseCompany(userSetup))
                {
                    return false;
                }

                return userSetup.ConnectedToBC();
            }
            catch (Exception ex)
            {
                Helpers.ErrorMessage(ex.Message, "902", "LogIn");
                return false;
            }
        }

        /// <summary>
        /// A BC key (registered for the add-in or typed) gives tenant, client and environment;
        /// without one, they are typed in the OAuth configuration dialog.
        /// </summary>
        private static bool AskForTenantInformation(UserSetupHandler userSetup)
        {
            if (HasRegisteredBcKey())
            {
                var keyInput = new UserBcKeyInput();
                if (keyInput.ShowDialog() == true && keyInput.TenantInformation != null)
                {
                    userSetup.UpdateTenantInformationInConfig(keyInput.TenantInformation, keyInput.CompanyID, Uri.EscapeDataString(keyInput.CompanyName ?? ""));
                    return true;
                }
                return false;
            }

            var config = new ConfigOAuth();
            if (config.ShowDialog() == true)
            {
                var tenantInformation = new TenantInformation { TenantId = config.TenantID, ClientId = config.ClientID, BcEnvironment = config.BCEnvironment };
                userSetup.UpdateTenantInformationInConfig(tenantInformation, config.CompanyID, Uri.EscapeDataString(config.CompanyName ?? ""));
                return true;
            }
            return false;
        }

        private static bool HasRegisteredBcKey()
        {
            const string addinKey = @"SOFTWARE\Microsoft\Office\Outlook\Addins\Cyvanor.PriteniaOutlookAddin";
            using (RegistryKey user = Registry.CurrentUser.OpenSubKey(addinKey), machine = Registry.LocalMachine.OpenSubKey(addinKey))
            {
                return (user != null && user.GetValue("BCkey") != null) || (machine != null && machine.GetValue("BCkey") != null);
            }
        }

        /// <summary>
        /// The tenant dialog saves the tenant and closes Outlook, so the next start signs in with it.
        /// </summary>
        private static void AskForTenantId()
        {
            new ChangeTenantId().ShowDialog();
        }

        /// <summary>
        /// The only company is taken as it is; among several the user chooses, and the selector
        /// saves the choice and closes Outlook.
        /// </summary>
        private static bool ChooseCompany(UserSetupHandler userSetup)
        {
            BCCompany[] companies = userSetup.GetListOfCompanies();
            if (companies.Length == 1)
            {
                return userSetup.SetCompany(companies[0].Name).Succes && userSetup.UpdateCompanyInConfig(companies[0].Name, companies[0].Id);
            }
            if (companies.Length > 1)
            {
                ShowCompanySelector();
            }
            return false;
        }

        private static void ShowCompanySelector()
        {
            new CompanySelector().ShowDialog();
        }

        /// <summary>
        /// The user's language from the user setup, for the add-in's texts and for the ribbon,
        /// which reads the current culture.
        /// </summary>
        internal static void ApplyUserLanguage()
        {
            var culture = new CultureInfo(UserSetupRepository.UserSetup.Language);
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Language.Language.Culture = culture;
        }
        #endregion

        #region Task pane
        /// <summary>
        /// The Pritenia pane with the visibility, width and dock position of the user setup; the
        /// user's changes are saved back to it.
        /// </summary>
        private CustomTaskPane CreateTaskPane()
        {
            var userSetup = UserSetupRepository.UserSetup;
            CustomTaskPane taskPane = CustomTaskPanes.Add(new WpfHost(), Language.Language.Pritenia);
            taskPane.DockPosition = (MsoCTPDockPosition)userSetup.TaskPaneDockPosition;
            if (userSetup.TaskPaneWidth > 0)
            {
                taskPane.Width = userSetup.TaskPaneWidth;
            }
            taskPane.Visible = userSetup.TaskPaneVisible;

            taskPane.VisibleChanged += TaskPane_VisibleChanged;
            taskPane.DockPositionChanged += TaskPane_DockPositionChanged;
            taskPane.Control.SizeChanged += TaskPane_SizeChanged;
            return taskPane;
        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            UserSetupRepository.UserSetupHandler.SetTaskPaneVisible(TaskPane.Visible);
        }

        private void TaskPane_DockPositionChanged(object sender, EventArgs e)
        {
            UserSetupRepository.UserSetupHandler.SetTaskPaneDockPosition((int)TaskPane.DockPosition);
        }

        private void TaskPane_SizeChanged(object sender, EventArgs e)
        {
            if (TaskPane != null && TaskPane.Visible)
            {
                UserSetupRepository.UserSetupHandler.SetTaskPaneWidth(TaskPane.Width);
            }
        }
        #endregion

        #region Inspectors and sent mails
        /// <summary>
        /// Wraps a newly opened mail, post or task inspector, so its item's events reach the add-in.
        /// </summary>
        internal void WrapNewInspector(Outlook.Inspector inspector)
        {
            object item = inspector.CurrentItem;
            InspectorWrapper wrapper = null;
            if (item is Outlook.MailItem)
            {
                wrapper = new MailItemWrapper(inspector);
            }
            else if (item is Outlook.PostItem)
            {
                wrapper = new PostItemWrapper(inspector);
            }
            else if (item is Outlook.TaskItem)
            {
                wrapper = new TaskItemWrapper(inspector);
            }

            if (wrapper != null)
            {
                wrapper.Closed += InspectorWrapper_Closed;
                wrappedInspectors[wrapper.Id] = wrapper;
            }
        }

        /// <summary>
        /// The wrapper of this inspector, or null when it has none.
        /// </summary>
        internal InspectorWrapper GetWrappedInspector(Outlook.Inspector inspector)
        {
            return wrappedInspectors.Values.FirstOrDefault(w => ReferenceEquals(w.Inspector, inspector));
        }

        private void InspectorWrapper_Closed(Guid id)
        {
            wrappedInspectors.Remove(id);
        }

        /// <summary>
        /// A sent mail whose filing the compose form region prepared is filed now that it is in
        /// Sent Items; queue items that waited for it are released.
        /// </summary>
        private void SentItems_ItemAdd(object item)
        {
            var mail = item as Outlook.MailItem;
            if (mail == null)
            {
                return;
            }
            try
            {
                JournalizationItemHandler handler = OutlookToNavRepository.journalizationItemHandler;
                if (handler.ToJournalize(mail))
                {
                    handler.JournalizeItemsFromSentMail(mail);
                }
                handler.UpdateJournalizationItemsFromSentMail(mail);
            }
            catch (Exception ex)
            {
                Helpers.TrackEvent("Error 903", ex.Message);
            }
        }
        #endregion

        #region Journalization queue
        private void QueueWorker()
        {
            do
            {
                try
                {
                    UploadQueue();
                }
                catch (Exception ex)
                {
                    // The queue changes under the worker (filing, retry); the next pass picks up.
                    Helpers.TrackEvent("Error 906", ex.Message);
                }
            }
            while (!stopQueueWorker.WaitOne(QueueInterval));
        }

        /// <summary>
        /// Uploads each queued item that waits for nothing: Transferred (and the mail categorised
        /// as filed) on success, Error otherwise, each persisted as it ends. One pass at a time.
        /// </summary>
        internal static void UploadQueue()
        {
            lock (uploadLock)
            {
                UploadQueuedItems();
            }
        }

        private static void UploadQueuedItems()
        {
            var queue = JournalizationQueue.Instance;
            foreach (Utilities.Journalization.JournalizationQueueItem queueItem in queue.Where(i => i.Status == QueueItemStatus.Queued && !i.PostponeJournalization).ToList())
            {
                queueItem.Status = QueueItemStatus.Processing;
                var result = LocalCache.SaveFromQueue(queueItem);
                queueItem.Modified = DateTime.Now;
                if (result.Succes)
                {
                    queueItem.Status = QueueItemStatus.Transferred;
                    queueItem.Transferred = DateTime.Now;
                    new JournalizationItemHandler().UpdateEmailCategoryCreatedInPritenia(queueItem);
                }
                else
                {
                    queueItem.Status = QueueItemStatus.Error;
                    queueItem.Errored = DateTime.Now;
                    Helpers.TrackEvent("Error 904", queueItem.FileName + ": " + string.Join(" ", result.MessageList));
                }
                LocalCache.PersistQueueItem(queueItem);
                LocalCache.PersistQueue();
            }
            // Reading the label releases ReloadDocumentList once the queue has gone idle.
            queue.HistoryLabel = queue.HistoryLabel;
        }
        #endregion

        /// <summary>
        /// Starts Outlook again after a change that needs a new start of the add-in.
        /// </summary>
        private static void RestartOutlook()
        {
            try
            {
                Process.Start(Path.Combine(Utilities.Utilities.ProgInstalledPath("OUTLOOK.EXE"), "OUTLOOK.EXE"));
            }
            catch (Exception ex)
            {
                Helpers.TrackEvent("Error 905", "Outlook could not be restarted: " + ex.Message);
            }
        }

        #region VSTO generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        #endregion
    }
}
