/*
 * Supplies an Outlook form region for mail items that hosts a WPF panel and fills it from the
 * message being shown. The nested factory builds the manifest in code. It decides for each item
 * whether the region appears by raising its own initializing event, and it creates a FormRegion
 * bound to each Outlook region. When a region is showing, InitVars makes sure the item's inspector
 * is wrapped and loads journalization items into the panel. It then tries several sources in turn
 * to suggest a matter number before asking the panel to check the selection. Other members let the
 * panel attach files and add or remove recipients on the same MailItem, doing the changes through
 * OutlookUtilies.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Cyvanor.Pritenia.Shared.Data.Model;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataHelpers = Cyvanor.Pritenia.Shared.Data.Helpers.Helpers;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    [System.ComponentModel.ToolboxItem(false)]
    internal partial class FormRegion : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        /// <summary>
        /// Static, so one timestamp is shared by every factory and region instance in the add-in;
        /// MinValue marks that no initializing check has run yet.
        /// </summary>
        private static DateTime cRunDate = DateTime.MinValue;
        private static DateTime cDate = DateTime.Now;

        [Microsoft.Office.Tools.Outlook.FormRegionMessageClassAttribute("IPM.Note")]
        [Microsoft.Office.Tools.Outlook.FormRegionNameAttribute("Cyvanor.Pritenia.Outlook.AddIn.FormRegion")]
        public partial class FormRegionFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            // Occurs before the form region is initialized.
            // To prevent the form region from appearing, set e.Cancel to true.
            // Use e.OutlookItem to get a reference to the current Outlook item.
            private void FormRegionFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
            {
                // The very first check waits one second before reading the user setup, then
                // records the time, so later calls skip the wait.
                if (cRunDate == DateTime.MinValue)
                {
                    System.Threading.Thread.Sleep(1000);
                    e.Cancel = !UserSetupRepository.UserSetup.FormRegionVisible;
                    cRunDate = DateTime.Now;
                }
                else
                {
                    // When at least two seconds have passed since the stored time, the stamp is
                    // set one second in the past: with 10:00:00 stored, a call at 10:00:03 stores
                    // 10:00:02, so a further call at 10:00:04 lands in this branch again. Cancel
                    // is decided the same way in every branch; only the stored time differs.
                    if (cRunDate.AddSeconds(2) <= DateTime.Now)
                    {
                        e.Cancel = !UserSetupRepository.UserSetup.FormRegionVisible;
                        cRunDate = DateTime.Now.AddSeconds(-1);
                    }
                    else
                    {
                        // A call within two seconds of the stored time gets the same result:
                        // the panel is cancelled when FormRegionVisible is false.
                        e.Cancel = !UserSetupRepository.UserSetup.FormRegionVisible;
                        cRunDate = DateTime.Now;
                    }
                }
            }
            #region Form Region Factory 

            /// <summary>
            /// Raised by IsDisplayedForItem; the constructor subscribes
            /// FormRegionFactory_FormRegionInitializing to it, so the user setup decides
            /// visibility.
            /// </summary>
            public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;

            [System.Diagnostics.DebuggerNonUserCode()]
            public FormRegionFactory()
            {
                // The reading pane and read inspector are switched off here and again in
                // InitializeManifest, which also sets the name, title, type and version before the
                // handler is wired.
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                this._Manifest.ShowReadingPane = false;
                this._Manifest.ShowInspectorRead = false;
                FormRegion.InitializeManifest(this._Manifest, Globals.Factory);
                this.FormRegionInitializing += new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler(this.FormRegionFactory_FormRegionInitializing);
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get
                {
                    return this._Manifest;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                // Each Outlook region gets its own new FormRegion, which keeps a reference to this
                // factory in its Factory property.
                FormRegion form = new FormRegion(formRegion);
                form.Factory = this;
                return form;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                // Stored layouts are not supported; Kind reports WindowsForms, and the layout
                // comes from InitializeComponent instead.
                throw new System.NotSupportedException();
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                // Outlook asks this for each item, mode and size. Handlers get args with Cancel
                // set to false, and a handler setting Cancel hides the region; with no subscribers
                // the region is always shown.
                if ((this.FormRegionInitializing != null))
                {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = Globals.Factory.CreateFormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !(cancelArgs.Cancel);
                }
                else
                {
                    return true;
                }
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    return Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms;
                }
            }
            #endregion
        }

        // Occurs before the form region is displayed.
        // Use FormRegionUI to get a reference to the form 
        // and FormRegionOutlookItem to get a reference
        // to the current Outlook item.
        private void FormRegion_FormRegionShowing(object sender, System.EventArgs e)
        {
            

            // Runs on every showing, so the panel is refilled from whichever item is open.
            InitVars();

        }

        internal void InitVars()
        {

            // One outer try around the whole method means any failure is tracked and logged
            // instead of escaping into Outlook; a non-mail item leaves the panel untouched.
            try
            {
                MailItem oMailItem = this.OutlookItem as MailItem;
                if (oMailItem == null)
                {
                    return;
                }

                // If the add-in has no wrapper for this item's inspector, every open inspector
                // whose current item is this same COM object, matched by reference, gets wrapped.
                if (!(Globals.ThisAddIn.GetWrappedInspector(oMailItem.GetInspector) != null))
                {
                    if (!(Globals.ThisAddIn.Application.Inspectors == null))
                    {
                        foreach (Inspector inspector in Globals.ThisAddIn.Application.Inspectors)
                        {
                            if (ReferenceEquals(this.OutlookItem, inspector.CurrentItem))
                            {
                                Globals.ThisAddIn.WrapNewInspector(inspector);
                            }
                        }
                    }
                }

                string sMatterNo = string.Empty;
                // A conversation index longer than 44 characters, which in Outlook's hex form
                // means entries after the root header as in replies, combined with the
                // DisableMatterSuggestion setting, turns off both detection and prefilling.
                bool bDisableMatterNo = oMailItem.ConversationIndex != null && oMailItem.ConversationIndex.Length > 44 && UserSetupRepository.UserSetup.DisableMatterSuggestion;

                #region conversation

                if (oMailItem != null)
                {
                    // Journalization entries derived from the mail are appended to the panel's
                    // list, and the grid is then refreshed against the matter number the panel
                    // already holds.
                    JournalizationItemHandler _handler = new JournalizationItemHandler();
                    foreach (JournalizationItem item in _handler.EmailToJournalizationItemList(oMailItem, false, false))
                    {
                        formRegionMain1.MyJournalize._journalizationItemList.Add(item);
                    }
                    formRegionMain1.MyJournalize.RefreshGridView(formRegionMain1.GetMatterNo(), true);

                    // Detection runs only when no matter number is set on the main object. Later
                    // sources override earlier ones: the '#' prefix, then the subject pattern,
                    // then the single attachment only if still empty, then the configured subject
                    // marker.
                    if (String.IsNullOrEmpty(MainObjectHub.Main.MailMatterNo) && !bDisableMatterNo)
                    {
                        #region Detect Matter
                        if (oMailItem.Subject != null)
                        {
                            try
                            {
                                string subject = oMailItem.Subject;
                                if (subject.StartsWith("#"))
                                {
                                    // For "#12345 Contract", IndexOf(" ") is 6, so Substring(1, 5)
                                    // yields "12345"; a subject with no space gives a negative
                                    // length, which throws and leaves the number empty.
                                    sMatterNo = oMailItem.Subject.Substring(1, subject.IndexOf(" ") - 1);
                                }
                            }
                            catch
                            {
                                sMatterNo = string.Empty;
                            }
                        }

                        string content = oMailItem.Subject;
                        // check if subject contains "matter No:{matterno}"
                        if (!String.IsNullOrEmpty(WPFutil.GetMatterNoFromMailSubject(content)))
                        {
                            string matterno = WPFutil.GetMatterNoFromMailSubject(content);
                            SearchResult[] results = NAVServiceRepository.NAVService.SearchMatter(matterno,
                                true,
                                PriteniaSetupRepository.PriteniaSetup.JobContactType,
                                PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                            // Only an unambiguous search counts: zero or several matches leave any
                            // earlier value in place.
                            if ((results.Count()) == 1)
                            {
                                sMatterNo = results[0].MatterId;
                            }
                        }


                        Logging.Info("checking if only one attachement");
                        if (String.IsNullOrEmpty(sMatterNo))
                        {
                            try
                            {
                                // Outlook collections start at index 1, so item 1 is the only
                                // attachment. Its file name is passed to the service to look up a
                                // number, and any error clears it.
                                if (oMailItem.Attachments.Count == 1)
                                {
                                    Microsoft.Office.Interop.Outlook.Attachment attachment = oMailItem.Attachments[1];
                                    sMatterNo = NAVServiceRepository.NAVService.GetMatterNoFromFileName(attachment.FileName);
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(attachment);
                                }
                            }
                            catch
                            {
                                sMatterNo = String.Empty;
                            }
                        }


                        string mailSubject = oMailItem.Subject;
                        try
                        {
                            if (!string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.EmailSubject) && !string.IsNullOrEmpty(mailSubject))
                            {
                                // Only the text before the first '%' is used as the marker: a
                                // setup value of "Matter: %1" gives "Matter:".
                                string subjectMarker = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.EmailSubject.Split('%')[0].Trim();
                                if (mailSubject.Contains(subjectMarker))
                                {
                                    string[] subjectWords = mailSubject.Split(' ');
                                    for (int i = 0; i < subjectWords.Length; i++)
                                    {
                                        // Words are compared case-insensitively, and the word
                                        // after the marker is searched. A marker that is the last
                                        // word makes the next index throw, which the empty catch
                                        // absorbs; the break means only the first matching word is
                                        // tried.
                                        if (subjectWords[i].ToLower() == subjectMarker.ToLower())
                                        {
                                            string matternoFromSubject = subjectWords[i + 1];
                                            SearchResult[] results = NAVServiceRepository.NAVService.SearchMatter(matternoFromSubject,
                                                true,
                                                PriteniaSetupRepository.PriteniaSetup.JobContactType,
                                                PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                                            if ((results.Count()) == 1)
                                            {
                                                sMatterNo = results[0].MatterId;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        #endregion
                    }
                }
                #endregion
                // Both branches call CheckMatterNoSelected(true); the combo text is filled only
                // when a number was found and suggestion is allowed.
                if (!String.IsNullOrEmpty(sMatterNo) && !bDisableMatterNo)
                {
                    formRegionMain1.cbMatterNo.Text = sMatterNo;
                    formRegionMain1.CheckMatterNoSelected(true);
                }
                else
                {
                    formRegionMain1.CheckMatterNoSelected(true);
                }
            }
            catch (System.Exception ex)
            {
                // The error is both sent to event tracking and written to the log, and then
                // swallowed.
                DataHelpers.TrackEvent("Error 513", ex.Message);
                Utilities.Logging.Error("Error on showing the MailFormRegion:" + ex.Message);

            }
        }

        /// <summary>
        /// A non-mail item is ignored. The file is attached through OutlookUtilies with
        /// convertToPdf passed through, and failures are tracked and shown to the user with a
        /// "-002" suffix.
        /// </summary>
        internal void AddAttachement(string fileName, string displayName, bool convertToPdf)
        {
            try
            {
                MailItem oMailItem = this.OutlookItem as MailItem;
                if (oMailItem == null)
                {
                    return;
                }
                OutlookUtilies m_Utilities = new OutlookUtilies();
                m_Utilities.AddAttachmentToMail(oMailItem, fileName, displayName, convertToPdf);
                oMailItem = null;
            }
            catch (System.Exception ex) {
                DataHelpers.TrackEvent("Error -202", ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message + " -002");
            }
            
        }
    
        /// <summary>
        /// An empty address returns the list as given. An address already in mailList also returns
        /// the list untouched, whether remove is set or not, so the list tracks addresses this
        /// method has added.
        /// </summary>
        internal List<string> Add_RemoveMailRecepient(string mailAddress, Utilities.Utilities.MailDestination destination, bool remove, List<string> mailList)
        {
            if (string.IsNullOrEmpty(mailAddress))
            {
                return mailList;
            }
            if ((mailList != null) && mailList.Contains(mailAddress))
            {
                return mailList;
            }
            MailItem oMail = this.OutlookItem as MailItem;
            // olOriginator remains the type when destination is none of To, CC or BCC.
            OlMailRecipientType oRecepientType = OlMailRecipientType.olOriginator;
            switch (destination)
            {
                case Utilities.Utilities.MailDestination.To:
                    oRecepientType = OlMailRecipientType.olTo;
                    break;
                case Utilities.Utilities.MailDestination.CC:
                    oRecepientType = OlMailRecipientType.olCC;
                    break;
                case Utilities.Utilities.MailDestination.BCC:
                    oRecepientType = OlMailRecipientType.olBCC;
                    break;
            }
            OutlookUtilies m_Utilities = new OutlookUtilies();
            // Removing changes only the mail item; mailList is extended only when adding, before
            // the recipient is placed on the mail.
            if (remove)
            {
                m_Utilities.RemoveRecepient(mailAddress, oMail, oRecepientType);
            }
            else
            {
                mailList.Add(mailAddress);
                AddRecepient(mailAddress, oMail, oRecepientType);
            }
            return mailList;
        }

        private void AddRecepient(string mailAddress, MailItem oMail, OlMailRecipientType oRecepientType)
        {
            // An address already present with the same recipient type is not added twice.
            if (this.MailAddressExist(mailAddress, oRecepientType))
            {
                return;
            }
            OutlookUtilies m_Utilities = new OutlookUtilies();
            m_Utilities.AddRecepient(mailAddress, oMail, oRecepientType);
        }

        internal bool MailAddressExist(string mailAddress, OlMailRecipientType oRecepientType)
        {
            MailItem oMail = this.OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;
            string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            string address = String.Empty;
            // Each recipient's SMTP address is read through PropertyAccessor using the schema
            // property held in PR_SMTP_ADDRESS, rather than the display address.
            foreach (Recipient recepient in oMail.Recipients)
            {
                try
                {
                    address = (string)recepient.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS);
                    // String.Equals is an ordinal, case-sensitive match, and the recipient type
                    // must match too, so the same address under CC does not count as existing
                    // under To.
                    if (String.Equals(mailAddress, address) & (int)oRecepientType==recepient.Type)
                    {
                        return true;
                    }
                }
                catch
                {
                    // A recipient whose property cannot be read ends the whole search with false,
                    // even if a later recipient would match.
                    return false;
                }
            }
            return false;
        }

        public FormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            // Called from the factory's CreateFormRegion, and it builds the hosted WPF panel
            // before Outlook raises FormRegionShowing.
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hosts the WPF FormRegionMain panel in an ElementHost that fills the 900 by 260 region,
        /// and wires FormRegionShowing so that InitVars runs whenever the region is displayed.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.formRegionMain1 = new FormRegionMain();
            this.SuspendLayout();
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(900, 260);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.formRegionMain1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Name = "FormRegion";
            this.Size = new System.Drawing.Size(900, 260);
            this.FormRegionShowing += new System.EventHandler(this.FormRegion_FormRegionShowing);
            this.ResumeLayout(false);
        }

        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = Language.Language.Pritenia;
            // The Adjoining type adds the region to the standard message form instead of replacing
            // it; the name and title both come from the localized Language.Pritenia string.
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
            manifest.ShowInspectorRead = false;
            manifest.ShowReadingPane = false;
            manifest.Title = Language.Language.Pritenia;
            manifest.Version = "1.1";
        }

        static FormRegion()
        {
            // Runs once before the type is first used, so the shared timestamp starts at MinValue
            // and the first initializing check takes the one-second wait.
            cRunDate = DateTime.MinValue;
            cDate = DateTime.Now;
        }
    }
}
