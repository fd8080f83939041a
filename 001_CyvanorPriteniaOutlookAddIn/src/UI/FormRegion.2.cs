/*
 * Shows a WPF control (FormRegionMain) inside an adjoining Outlook form region on mail items, and
 * works out a matter number for the open mail each time the region is shown. InitVars fills the
 * control's journalization grid from the mail. It then tries, in order, a subject starting with
 * '#', the subject as parsed by WPFutil, a single attachment's file name and a configured subject
 * keyword, and hands the result to the control. Other methods add attachments and add or remove
 * recipients through OutlookUtilies. The nested factory decides per item whether the region
 * appears, using the user's FormRegionVisible setting and the static timestamp cRunDate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegionParts;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Microsoft.Office.Tools.Outlook;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Form = System.Windows.Forms.Form;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    [ToolboxItem(false)]
    internal partial class FormRegion : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        /// <summary>
        /// Static, so one value is shared by every factory and every call; MinValue means no
        /// display decision has been made yet, and FormRegionFactory_FormRegionInitializing is the
        /// only code here that writes it.
        /// </summary>
        private static DateTime cRunDate = DateTime.MinValue;
        private static DateTime cDate = DateTime.Now;

        /// <summary>
        /// Wired to FormRegionShowing in InitializeComponent, so the matter lookup runs again every
        /// time the region is shown.
        /// </summary>
        private void FormRegion_FormRegionShowing(object sender, EventArgs e)
        {
            InitVars();
        }
        /// <summary>
        /// Any exception from the steps below is tracked as "Error 513" and logged, so showing the
        /// region still goes ahead without a matter.
        /// </summary>
        internal void InitVars()
        {
            try
            {
                // Items that are not mail items leave the region and the control untouched.
                var mail = OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;
                if (mail == null) return;
                // When this mail's inspector has no wrapper yet, every open inspector whose
                // CurrentItem is the same object reference as OutlookItem is wrapped.
                if (Globals.ThisAddIn.GetWrappedInspector(mail.GetInspector) == null)
                    if (Globals.ThisAddIn.Application.Inspectors != null)
                        foreach (Microsoft.Office.Interop.Outlook.Inspector item in Globals.ThisAddIn.Application.Inspectors)
                            if (ReferenceEquals(OutlookItem, item.CurrentItem))
                                Globals.ThisAddIn.WrapNewInspector(item);

                // Empty means no matter was found; later steps overwrite it, so a later success
                // replaces an earlier one.
                var tmpMatter = string.Empty;

                // check if a matter has been assinged to the e-mail
                if (mail != null)
                {
                    // Items built from the mail are appended to the control's existing list, not
                    // swapped in, before the grid is refreshed with the control's current matter
                    // number.
                    var utiltimies =new Utilities.Journalization.JournalizationItemHandler();
                    foreach (var item in utiltimies.EmailToJournalizationItemList(mail, false, false))
                        formRegionMain1.MyJournalize._journalizationItemList.Add(item);
                    formRegionMain1.MyJournalize.RefreshGridView(formRegionMain1.GetMatterNo(), true);


                    // The '#' prefix, WPFutil and attachment lookups run only when
                    // MainObjectHub.Main.MailMatterNo holds no matter yet; the keyword lookup
                    // further down runs either way.
                    if (string.IsNullOrEmpty(MainObjectHub.Main.MailMatterNo))
                    {


                        if (mail.Subject != null)
                        {
                            try
                            {
                                if (mail.Subject.StartsWith("#"))
                                {
                                    // Takes the text between '#' and the first space: "#M1234
                                    // Contract" gives "M1234". With no space, IndexOf returns -1,
                                    // so the length is -2, Substring throws and the catch leaves
                                    // tmpMatter empty.
                                    tmpMatter = mail.Subject.Substring(1, mail.Subject.IndexOf(" ") - 1);
                                }
                                else
                                    tmpMatter = string.Empty;
                            }
                            catch
                            {
                                tmpMatter = string.Empty;
                            }
                        }

                        var subject = mail.Subject;
                        // The WPFutil result replaces the '#' result only when SearchMatter finds
                        // exactly one matter; zero or several matches keep the earlier value.
                        if (!string.IsNullOrEmpty(WPFutil.GetMatterNoFromMailSubject(subject)))
                        {
                            var tmp = WPFutil.GetMatterNoFromMailSubject(subject);
                            var infomatter = NAVServiceRepository.NAVService.SearchMatter(tmp, true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                            if (infomatter.Count() == 1)
                                tmpMatter = infomatter[0].MatterId;
                        }
                        Utilities.Logging.Info("checking if only one attachement");
                        // Only tried when nothing was found so far and the mail has exactly one
                        // attachment; Outlook collections start at 1, so Attachments[1] is that
                        // attachment.
                        if (string.IsNullOrEmpty(tmpMatter))
                            try
                            {
                                if (mail.Attachments.Count == 1)
                                {
                                    Attachment att = mail.Attachments[1];
                                    tmpMatter = NAVServiceRepository.NAVService.GetMatterNoFromFileName(att.FileName);
                                    // Releases the attachment's COM reference straight away
                                    // instead of waiting for garbage collection.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(att);
                                }
                            }
                            catch
                            {
                                tmpMatter = string.Empty;
                            }
                    }
                }
                //Check if mails subject contains Pritenia Email Subject
                var subjectmail = mail.Subject;
                // Holds the word that follows the configured keyword in the subject.
                var subjectsidemail = "";
                try
                {
                    if (!string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.EmailSubject))
                    {
                        // The keyword is the setup subject up to the first '%', trimmed: a setup
                        // value "Matter %1" gives "Matter".
                        var varSubject = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.EmailSubject.Split('%')[0].Trim();

                        // Contains is case-sensitive while the word test below ignores case, so
                        // the keyword must appear in its configured case somewhere in the subject.
                        if (subjectmail.Contains(varSubject))
                        {
                            // Example: "Re: Matter 4711 draft" splits into "Re:", "Matter",
                            // "4711", "draft"; "Matter" is at index 1, so "4711" is searched.
                            string[] pieces = subjectmail.Split(' ');

                            for (var i = 0; i < pieces.Length; i++)
                            {
                                if (pieces[i].ToLower() == varSubject.ToLower())
                                {
                                    subjectsidemail = pieces[i + 1];
                                    var infomatter = NAVServiceRepository.NAVService.SearchMatter(subjectsidemail, true, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType);
                                    
                                    // A single match overrides whatever the earlier steps found,
                                    // including a matter found while MailMatterNo was set.
                                    if (infomatter.Count() == 1)
                                        tmpMatter = infomatter[0].MatterId;
                                    // Only the first word that equals the keyword is used.
                                    break;
                                }
                            }
                        }
                    }
                }
                catch { }
                // Both branches call CheckMatterNoSelected(true); only a found matter is written
                // into cbMatterNo first.
                if (!string.IsNullOrEmpty(tmpMatter))
                {
                    formRegionMain1.cbMatterNo.Text = tmpMatter;
                    formRegionMain1.CheckMatterNoSelected(true);
                }
                else
                {
                    formRegionMain1.CheckMatterNoSelected(true);
                }
            }
            catch (Exception ex)
            {
                Helpers.TrackEvent("Error 513", ex.Message);
                Logging.Error("Error on showing the MailFormRegion:" + ex.Message);
            }
        }
        /// <summary>
        /// Hands the file to OutlookUtilies.AddAttachmentToMail; non-mail items do nothing, and
        /// errors are tracked as "Error -202" and shown in a message box ending in " -002".
        /// </summary>
        internal void AddAttachement(string fileName, string displayName, bool convertToPdf)
        {
            try
            {
                var oMail = OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;

                if (oMail == null) return;
                var outlookUtilities = new OutlookUtilies();



                outlookUtilities.AddAttachmentToMail(oMail, fileName, displayName, convertToPdf);
                oMail = null;
            }
            catch (Exception ex)
            {
                Helpers.TrackEvent("Error -202", ex.Message);
                MessageBox.Show(ex.Message + @" -002");
            }
        }
        /// <summary>
        /// Returns mailList, the addresses added through this method. An empty address, or one
        /// already in mailList, returns the list unchanged whether remove is true or false.
        /// </summary>
        internal List<string> Add_RemoveMailRecepient(string mailAddress, Utilities.Utilities.MailDestination destination, bool remove, List<string> mailList)
        {
            if (string.IsNullOrEmpty(mailAddress)) return mailList;
            if (mailList != null && mailList.Contains(mailAddress)) return mailList;

            var oMailitem = OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;


            // To, CC and BCC are mapped below; any other destination keeps olOriginator.
            Microsoft.Office.Interop.Outlook.OlMailRecipientType oRecepientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olOriginator;
            switch (destination)
            {
                case Utilities.Utilities.MailDestination.To:
                    oRecepientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo;
                    break;
                case Utilities.Utilities.MailDestination.CC:
                    oRecepientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC;
                    break;
                case Utilities.Utilities.MailDestination.BCC:
                    oRecepientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC;
                    break;
            }

            var util = new OutlookUtilies();
            if (remove)
            {
                util.RemoveRecepient(mailAddress, oMailitem, oRecepientType);
            }
            else
            {
                // The address is added to mailList before AddRecepient, which can skip the Outlook
                // add, so the list can gain an address the mail already had.
                mailList.Add(mailAddress);
                AddRecepient(mailAddress, oMailitem, oRecepientType);
            }
            return mailList;
        }
        /// <summary>
        /// Adds through OutlookUtilies only when MailAddressExist finds no recipient of the same
        /// type with this address.
        /// </summary>
        private void AddRecepient(string mailAddress, Microsoft.Office.Interop.Outlook.MailItem oMail, Microsoft.Office.Interop.Outlook.OlMailRecipientType oRecepientType)
        {
            if (MailAddressExist(mailAddress, oRecepientType)) return;
            var util = new OutlookUtilies();
            util.AddRecepient(mailAddress, oMail, oRecepientType);
        }
        /// <summary>
        /// Reads each recipient's SMTP address through PropertyAccessor and returns true on the
        /// first recipient whose address equals mailAddress exactly, case included, and whose Type
        /// equals the requested recipient type as an int.
        /// </summary>
        internal bool MailAddressExist(string mailAddress, Microsoft.Office.Interop.Outlook.OlMailRecipientType oRecepientType)
        {
            var oMailitem = OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;
            const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            var tmpAddress = string.Empty;
            foreach (Microsoft.Office.Interop.Outlook.Recipient item in oMailitem.Recipients)
            {
                try
                {
                    tmpAddress = (string)item.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS);
                    if (string.Equals(mailAddress, tmpAddress) & (int)oRecepientType == item.Type)
                        return true;
                }
                catch
                {
                    // An exception on any recipient ends the scan with false, even if a later
                    // recipient would match.
                    return false;
                }
            }
            return false;
        }


        #region Overrides
        #region Constructors and Destructor

        /// <summary>
        /// Passes the shared Globals.Factory and Outlook's region to the base class, then builds
        /// the controls.
        /// </summary>
        public FormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {

            InitializeComponent();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose, never from a finalizer call.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code




        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            formRegionMain1 = new FormRegionMain();
            SuspendLayout();
            // 
            // elementHost1
            // 
            elementHost1.Dock = DockStyle.Fill;
            elementHost1.Location = new System.Drawing.Point(0, 0);
            elementHost1.Name = "elementHost1";

            elementHost1.Size = new System.Drawing.Size(900, 260);
            elementHost1.TabIndex = 0;
            elementHost1.Text = "elementHost1";
            elementHost1.Child = formRegionMain1;
            // 
            // FormRegion
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(elementHost1);
            Name = "FormRegion";

            Size = new System.Drawing.Size(900, 260);

            FormRegionShowing += FormRegion_FormRegionShowing;

            ResumeLayout(false);
        }
        #endregion

        #region Form Region Factory

        [global::Microsoft.Office.Tools.Outlook.FormRegionMessageClassAttribute("IPM.Note")]
        [global::Microsoft.Office.Tools.Outlook.FormRegionNameAttribute("Cyvanor.Pritenia.Outlook.AddIn.FormRegion")]
        public partial class FormRegionFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {


            /// <summary>
            /// Raised only by IsDisplayedForItem; the constructor subscribes
            /// FormRegionFactory_FormRegionInitializing, so that handler makes the display
            /// decision.
            /// </summary>
            public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;

            #region Initialization

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FormRegionFactory()
            {
                // The reading pane and read-mode inspector flags are set to false here and again
                // in InitializeManifest, which also sets the region's name, type, title and
                // version.
                _Manifest = global::Cyvanor.Pritenia.Outlook.AddIn.Globals.Factory.CreateFormRegionManifest();
                _Manifest.ShowReadingPane = false;
                _Manifest.ShowInspectorRead = false;
                FormRegion.InitializeManifest(this._Manifest, global::Cyvanor.Pritenia.Outlook.AddIn.Globals.Factory);
                this.FormRegionInitializing += FormRegionFactory_FormRegionInitializing;
            }

            /// <summary>
            /// Occurs before the form region is initialized. 
            /// </summary>
            /// <remarks>
            /// To prevent the form region from appearing, set e.Cancel to true. 
            /// Use e.OutlookItem to get a reference to the current Outlook item, and e.FormRegionMode to get
            /// the edit mode of the form region.
            /// </remarks>
            private void FormRegionFactory_FormRegionInitializing(object sender, FormRegionInitializingEventArgs e)
            {
                // Outlook asks IsDisplayedForItem, which raises this event, to decide whether to
                // show the region. Repeated calls within 2 seconds of cRunDate take the same
                // decision.
                if (cRunDate == DateTime.MinValue)
                {


                    //First runtime is only exit if FomRegionVisible = true 
                    Thread.Sleep(1000);
                    // Cancel is always the inverse of FormRegionVisible. The three branches give
                    // the same answer and differ only in the one-second sleep on this first call
                    // and in what they write to cRunDate.
                    e.Cancel = !Repository.UserSetupRepository.UserSetup.FormRegionVisible;
                    cRunDate = DateTime.Now;
                }
                else
                { //second and more runtimes 

                    if (cRunDate.AddSeconds(2) <= DateTime.Now)
                    {
                        //if last call is more than 2 sec ago -> exit if FomRegionVisible = true  (NOT closed)
                        e.Cancel = !Repository.UserSetupRepository.UserSetup.FormRegionVisible;
                        // Setting cRunDate one second back shortens the two-second window. For
                        // example, a call at t=10 sets cRunDate to 9, so a call at 10.5 (9 + 2 =
                        // 11 > 10.5) takes the second branch, while one at 11 does not.
                        cRunDate = DateTime.Now.AddSeconds(-1);
                    }
                    else //second call within 2 sec
                    {
                        // Within the window the region is also cancelled when FormRegionVisible
                        // is false.
                        e.Cancel = !Repository.UserSetupRepository.UserSetup.FormRegionVisible;
                        // Resetting cRunDate to now means calls spaced less than two seconds apart
                        // keep extending the window.
                        cRunDate = DateTime.Now;
                    }
                }
            }

            #endregion

            #region Region Manifest

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get
                {
                    // Returns the manifest built in the constructor.
                    return this._Manifest;
                }
            }

            #endregion

            #region Region Factory Implementation

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                // A new FormRegion is made for each Outlook region and given this factory.
                FormRegion form = new FormRegion(formRegion);
                form.Factory = this;
                return form;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                // Region storage is not provided; calling this throws NotSupportedException.
                throw new System.NotSupportedException();
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                // With no subscriber the region is always shown; otherwise the result is the
                // inverse of the Cancel flag set by the handlers.
                if ((this.FormRegionInitializing != null))
                {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = global::Cyvanor.Pritenia.Outlook.AddIn.Globals.Factory.CreateFormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !(cancelArgs.Cancel);
                }
                else
                {
                    return true;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    // Reports the region as a Windows Forms region, matching the ElementHost-based
                    // UserControl.
                    return Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms ;
                }
            }


            #endregion
        }
        #endregion

        #region Form Region Manifest

        /// <summary>
        /// Name and title both come from the Language.Pritenia resource, and Adjoining places the
        /// region alongside the standard mail form rather than replacing it.
        /// </summary>
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Pritenia;
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
            manifest.ShowInspectorRead = false;
            manifest.ShowReadingPane = false;
            manifest.Title = global::Cyvanor.Pritenia.Outlook.AddIn.Language.Language.Pritenia;
            manifest.Version = "1.1";
        }

        #endregion
        #endregion
    }
}
