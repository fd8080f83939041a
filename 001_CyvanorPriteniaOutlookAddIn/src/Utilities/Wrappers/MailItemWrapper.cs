/*
 * Hooks an Outlook mail inspector so the form region can act on the mail it shows. Initialize
 * subscribes to Send, AttachmentAdd and AttachmentRemove on the inspector's current mail, and
 * Close removes the same handlers, so Close expects Initialize to have run. On send, the matter
 * number is checked against the NAV service. The handler may then create a job journal line, a
 * short task and journalization entries, setting cancel to stop the send when a step fails. The
 * attachment handlers keep the region's journalization list and grid in step with the mail's
 * attachments. Fields carry state between these events.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.UI;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FormRegion = Cyvanor.Pritenia.Outlook.AddIn.UI.FormRegion;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers
{
	class MailItemWrapper : InspectorWrapper
	{
		public MailItemWrapper(Inspector inspector)
			: base(inspector)
		{
		}

		protected override void Initialize()
		{
			// The cast to ItemEvents_10_Event exposes the Send event, whose name clashes with
			// MailItem's Send method in the interop interface.
			item = (MailItem)Inspector.CurrentItem;
			events = (ItemEvents_10_Event)item;
			events.Send += m_Mail_Send;
			events.AttachmentAdd += mail_AttachmentAdd;
			events.AttachmentRemove += mail_AttachmentRemove;
		}

		protected override void Close()
		{
			events.Send -= m_Mail_Send;
			events.AttachmentAdd -= mail_AttachmentAdd;
			events.AttachmentRemove -= mail_AttachmentRemove;
		}

		/// <summary>
		/// Kept so that Close can detach the same handlers from the same event source.
		/// </summary>
		private ItemEvents_10_Event events;

		private MailItem item;

		/// <summary>
		/// Set true once a job journal line has been created during a send, and copied into every
		/// queued journalization item. Nothing here resets it, so it stays true for this wrapper
		/// afterwards.
		/// </summary>
		private bool createTimeRegistration;

		public string mailHTMLBody
		{
			get { return mailBody; }
		}

		private string mailBody = string.Empty;

		/// <summary>
		/// MinValue makes the first attachment event always fall outside the 2500 ms repeat window
		/// below.
		/// </summary>
		private DateTime lastAttachmentTime = DateTime.MinValue;

		/// <summary>
		/// Name of the last attachment handled. Paired with lastAttachmentTime, it drops a repeated
		/// add event.
		/// </summary>
		private string lastAttachmentFilename = "";

		public MailItem Item
		{
			get { return item; }
		}

		/// <summary>
		/// Setting cancel to true stops the send. The steps run in order: matter check, time
		/// registration, task, then journalization. A cancel in a later step leaves the service
		/// calls of earlier steps already made.
		/// </summary>
		private void m_Mail_Send (ref bool cancel)
		{
			try
			{
                // With no inspector, or with the form region hidden, the send goes ahead
                // untouched.
                if (Inspector == null) { return; }

                if (!UserSetupRepository.UserSetup.FormRegionVisible) { return; }

                bool isActiveExplorer = false;
                // The active explorer's form region is tried first. When isActiveExplorer turns
                // true, the inspector's own region is used instead below.
                var istance = Globals.FormRegions[Globals.ThisAddIn.Application.ActiveExplorer()];

                if (istance == null) { return; }

                FormRegion formReg = null;
                try
                {
                    // The index or cast throws when the explorer has no usable region. That catch,
                    // or a disabled expander, marks the inspector's region as the one to use.
                    formReg = ((FormRegion)istance.Base[0]);
                    Logging.Info("Form Region is not NULL.");

                    if (!formReg.formRegionMain1.ExpandersEnabled) { isActiveExplorer = true; }
                }
                catch
                {
                    isActiveExplorer = true;
                }

                if (isActiveExplorer)
                {
                    // On this path a missing region, a missing base form or disabled expanders
                    // each let the send proceed with no further steps.
                    istance = Globals.FormRegions[Inspector];

                    if (istance == null) { return; }

                    try
                    {
                        formReg = ((FormRegion)istance.Base[0]);
                    }
                    catch { }

                    if (formReg == null) { return; }

                    // Off the form region's dispatcher thread the handler is run on that thread
                    // and its cancel value is passed back.
                    if (!formReg.formRegionMain1.Dispatcher.CheckAccess())
                    {
                        // A lambda cannot capture a ref parameter, so cancel is copied into a
                        // local. The whole handler is then rerun on the dispatcher thread, and the
                        // local's final value is copied back.
                        bool dispatchedCancel = cancel;
                        formReg.formRegionMain1.Dispatcher.Invoke(new System.Action(() => m_Mail_Send(ref dispatchedCancel)));
                        cancel = dispatchedCancel;
                        return;
                    }

                    Logging.Info("Form Region is not NULL.");

                    if (!formReg.formRegionMain1.ExpandersEnabled) { return; }
                }

                // formReg is non-null here, because the explorer branch only skips the inspector
                // lookup after its cast succeeded and its expanders were read.
                if (string.IsNullOrEmpty(formReg.formRegionMain1.cbMatterNo.Text))
                {
                    System.Windows.Forms.MessageBox.Show(Language.Language.MailItemWrapper_ErrorMessage1, "Message ID:182 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    cancel = true;
                    return;
                }

                string MatterNo = formReg.formRegionMain1.GetMatterNo();

                // The asynchronous lookup is waited on synchronously, so the send blocks until the
                // service answers. An exception from it reaches the outer catch, which leaves
                // cancel unchanged.
                Service.Factory.ContactItem matter = NAVServiceRepository.NAVService.GetContactItem(MatterNo, PriteniaSetupRepository.PriteniaSetup.JobContactType, PriteniaSetupRepository.PriteniaSetup.JobContactType).GetAwaiter().GetResult();
                // An empty No on the returned contact is taken to mean that the matter was not
                // found.
                if (string.IsNullOrEmpty(matter.No))
                {
                    System.Windows.Forms.MessageBox.Show(Language.Language.Sagnr + MatterNo + Language.Language.MailItemWrapper_ErrorMessage2, "Message ID:183 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    cancel = true;
                    return;
                }

                try
                {
                    // RegisterTime decides whether the time step runs at all. When it does, every
                    // control must validate before anything is sent to the service.
                    if (formReg.formRegionMain1.MyTimeRegistration.RegisterTime())
                    {
                        //Validate all textboxes
                        if (!formReg.formRegionMain1.MyTimeRegistration.AllControlsValidated())
                        {
                            System.Windows.Forms.MessageBox.Show(Language.Language.formRegionMain_ErrorMessage3, "Message ID:184 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            cancel = true;
                            return;
                        }

                        string resNo = string.Empty;
                        // Each lookup prefers the combo box's SelectedValue and falls back to its
                        // typed text. A value typed without picking a list entry (SelectedValue
                        // null, Text "ABC") is therefore still sent as "ABC".
                        if (formReg.formRegionMain1.MyTimeRegistration.cbResNo.SelectedValue != null) { resNo = formReg.formRegionMain1.MyTimeRegistration.cbResNo.SelectedValue.ToString(); }
                        if (string.IsNullOrEmpty(resNo) & !string.IsNullOrEmpty(formReg.formRegionMain1.MyTimeRegistration.cbResNo.Text))
                        {
                            resNo = formReg.formRegionMain1.MyTimeRegistration.cbResNo.Text;
                        }

                        //Usageparameter setup
                        string usageCatNo = string.Empty;
                        if (formReg.formRegionMain1.MyTimeRegistration.cbUsageCategory.SelectedValue != null) { usageCatNo = formReg.formRegionMain1.MyTimeRegistration.cbUsageCategory.SelectedValue.ToString(); }
                        if (string.IsNullOrEmpty(usageCatNo) & !string.IsNullOrEmpty(formReg.formRegionMain1.MyTimeRegistration.cbUsageCategory.Text))
                        {
                            usageCatNo = formReg.formRegionMain1.MyTimeRegistration.cbUsageCategory.Text;
                        }

                        string workType = string.Empty;
                        if (formReg.formRegionMain1.MyTimeRegistration.cbWorkType.SelectedValue != null) { workType = formReg.formRegionMain1.MyTimeRegistration.cbWorkType.SelectedValue.ToString(); }
                        if (string.IsNullOrEmpty(workType) & !string.IsNullOrEmpty(formReg.formRegionMain1.MyTimeRegistration.cbWorkType.Text))
                        {
                            workType = formReg.formRegionMain1.MyTimeRegistration.cbWorkType.Text;
                        }

                        // Index 0 is sent as an empty dimension value; any other index sends the
                        // selected value.
                        string dimVaule = formReg.formRegionMain1.MyTimeRegistration.cbDimensionValue.SelectedIndex == 0 ? "" : formReg.formRegionMain1.MyTimeRegistration.cbDimensionValue.SelectedValue.ToString();

                        // Blank hour or minute fields are sent as "0". For example, hours "1" with
                        // minutes blank become "1" and "0".
                        string hour = formReg.formRegionMain1.MyTimeRegistration.txtHours.Text;
                        if (string.IsNullOrEmpty(hour)) { hour = "0"; }
                        string minutes = formReg.formRegionMain1.MyTimeRegistration.txtMinutes.Text;
                        if (string.IsNullOrEmpty(minutes)) { minutes = "0"; }
                        // SelectedDate.Value throws when no date is picked. Like any exception in
                        // this block, it is caught below and cancels the send.
                        DateTime postingDate = formReg.formRegionMain1.MyTimeRegistration.dpPostingDate.SelectedDate.Value;
                        var res = NAVServiceRepository.NAVService.CreateJobJournalLine(resNo, postingDate, MatterNo, usageCatNo, workType, formReg.formRegionMain1.MyTimeRegistration.txtDescription.Text, hour, minutes, dimVaule);
                        if (!res.Succes)
                        {
                            System.Windows.Forms.MessageBox.Show(Language.Language.MailItemWrapper_ErrorMessage3 + System.Environment.NewLine + res.MessageList.First(), "Message ID:185 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            cancel = true;
                            return;
                        }
                        createTimeRegistration = true;
                    }

                }
                catch (System.Exception ex)
                {
                    Helpers.TrackEvent("Error 186", ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:186 " + Language.Language.MailItemWrapper_ErrorMessage4, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    cancel = true;
                    return;
                }

                // Records whether a task was made, so that the queued items and the result dialog
                // can report it.
                bool isToDoCreated = false;

                try
                {
                    if (formReg.formRegionMain1.MyTasks.CreateTask())
                    {
                        //Validate all textboxes
                        if (!formReg.formRegionMain1.MyTasks.AllControlsValidated())
                        {
                            System.Windows.Forms.MessageBox.Show(Language.Language.formRefionMain_ErrorMessage4, "Message ID:187 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            cancel = true;
                            return;
                        }

                        // Contact types are compared case-insensitively through ToUpper. An
                        // archived matter blocks task creation and cancels the send.
                        if (PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType.ToUpper() == matter.Type.ToUpper())
                        {
                            System.Windows.Forms.MessageBox.Show(Language.Language.ArchivedMatterErrorTask, "Message ID:188 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            cancel = true;
                            return;
                        }

                        Logging.Info("Creating a task.");
                        string salesPersonPurchaser = string.Empty;
                        if (formReg.formRegionMain1.MyTasks.cbSalesPerson.SelectedValue != null) { salesPersonPurchaser = formReg.formRegionMain1.MyTasks.cbSalesPerson.SelectedValue.ToString(); }
                        if (string.IsNullOrEmpty(salesPersonPurchaser) & !string.IsNullOrEmpty(formReg.formRegionMain1.MyTasks.cbSalesPerson.Text)) { salesPersonPurchaser = formReg.formRegionMain1.MyTasks.cbSalesPerson.Text; }

                        // MatterNo is passed by ref, so whatever the service leaves in it is the
                        // number used by the journalization items and the result dialog below.
                        if (!NAVServiceRepository.NAVService.CreateShortTask(ref MatterNo, salesPersonPurchaser, formReg.formRegionMain1.MyTasks.txtDescription.Text, Utilities.FormatDate(((Telerik.Windows.Controls.RadDateTimePicker)formReg.formRegionMain1.MyTasks.dpDate).SelectedDate.Value)))
                        {
                            System.Windows.Forms.MessageBox.Show(Language.Language.MailItemWrapper_ErrorMessage5, "Message ID:189 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            cancel = true;
                            return;
                        }
                        isToDoCreated = true;
                        Logging.Info("Creating a task end.");

                    }
                }
                catch (System.Exception ex)
                {
                    Helpers.TrackEvent("Error 190", ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:190 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    cancel = true;
                    return;
                }

                bool journalized = false;

                if (formReg.formRegionMain1.MyJournalize.JournalizeItems())
                {
                    // Journalizing on an archived matter is allowed only when
                    // JournalizeOnArchivedMatters is on. Otherwise the send is cancelled, even
                    // though a journal line or task may already exist from the steps above.
                    if (PriteniaSetupRepository.PriteniaSetup.ArchivedJobContactType.ToUpper() == matter.Type.ToUpper() && !PriteniaOutlookSetupRepository.PriteniaOutlookSetup.JournalizeOnArchivedMatters)
                    {
                        System.Windows.Forms.MessageBox.Show(Language.Language.ArchivedMatterErrorJournalization, "Message ID:191 " + Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        cancel = true;
                        return;
                    }

                    journalized = true;
                    bool asynchProcess = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseAsynchJournalization;

                    // Each item in the region's list is stamped with the mail hash, matter, chosen
                    // folder, the flags from the earlier steps and the send time, then queued in
                    // JournalizationRepository.
                    foreach (var items in formReg.formRegionMain1.MyJournalize._journalizationItemList)
                    {
                        items.Asynch = asynchProcess;
                        items.MailHash = JournalizationItemHandler.GetMailHash(Item);
                        items.SaveOnMatter = true;
                        items.ContactNo = MatterNo;
                        items.ContactFolder = items.CbFolderFR.FolderNameAndPath;
                        items.TimeRegistrationDone = createTimeRegistration ? true : false;
                        items.TodoCreationDone = isToDoCreated ? true : false;
                        items.SentOn = DateTime.Now;

                        // Items with no parent GUID are flagged for category assignment.
                        // Attachments added while the list had no Mail-type item get Guid.Empty.
                        if (items.ParentGuid == Guid.Empty) { items.ToAssignCategory = true; }

                        JournalizationRepository.AddItemToJournalizationItemList(items);
                    }
                }

                // The result dialog and the to-do refresh run here only when nothing was queued
                // for journalization.
                if (!journalized)
                {
                    JournalizationResult journalRes = new JournalizationResult();
                    journalRes.ShowResult(MatterNo, string.Empty, createTimeRegistration, isToDoCreated, false, false, null);
                    MainObjectHub.Main.GetTodoContent(MainObjectHub.Main.ContactNo);
                }


            }
            catch (System.Exception ex)
            {
                Helpers.TrackEvent("Error 78352", ex.Message);
                System.Windows.Forms.MessageBox.Show(Language.Language.MailItemWrapper_ErrorMessage6 + ex.Message + " Error: 78352", Language.Language.priteniaErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}

        private void mail_AttachmentAdd(Attachment attachement)
        {
            try
            {
                if (!UserSetupRepository.UserSetup.FormRegionVisible) { return; }


                //Launch mail_AttachmentAdd only once per attachment
                TimeSpan timeFromLastAttachmentJournalization = DateTime.Now - lastAttachmentTime;
                // A repeat add event for the same file name within 2500 ms of the last handled one
                // is ignored. Example: "a.pdf" handled at 10:00:00.000 and raised again at
                // 10:00:01.200 gives 1200 ms, so the second event is dropped. Time and name are
                // updated only for handled events.
                if (timeFromLastAttachmentJournalization.TotalMilliseconds < 2500 && lastAttachmentFilename == attachement.FileName) { return; }
                lastAttachmentTime = DateTime.Now;
                lastAttachmentFilename = attachement.FileName;

                Logging.Info("mail_AttachmentAdd");
                var istance = Globals.FormRegions[Inspector];
                // With no region, or an empty Base, the attachment is left out of the
                // journalization list.
                if (istance == null || istance.Base.Count == 0) { return; }

                FormRegion formReg = (FormRegion)istance.Base[0];
                if (formReg == null) { Logging.Info("Can't find form region!"); return; }

                string MatterNo = formReg.formRegionMain1.GetMatterNo();
                Attachment att = attachement;
                MailItem mail = this.Item;
                // When the new attachment now shares its display name with exactly one other, it
                // gets a numbered display name before being turned into a list item.
                if (mail != null && isMailHasDuplicateAttachmentDisplayName(mail, att.DisplayName))
                {
                    makeAttachmentDisplayNameUnique(att, mail.Attachments);
                }

                // The first Mail-type item in the list becomes the attachment's parent. With none,
                // Guid.Empty is used.
                var parentMailGuids = formReg.formRegionMain1.MyJournalize._journalizationItemList
                    .Where(items => items.Type == JournalizationItem.ItemType.Mail)
                    .Select(items => items.ItemGuid);

                Guid parentMailGuid = Guid.Empty;
                if (parentMailGuids.Count() > 0)
                {
                    parentMailGuid = parentMailGuids.First();
                }

                var jiHandler = new JournalizationItemHandler();
                // A null result adds nothing, but the grid is still refreshed.
                JournalizationItem jItem = jiHandler.AttachmentToJournalizationItem(att, parentMailGuid, false);
                if (jItem != null)
                {
                    jItem.SetItemFolders(MatterNo, true);
                    formReg.formRegionMain1.MyJournalize._journalizationItemList.Add(jItem);
                }

                formReg.formRegionMain1.MyJournalize.RefreshGridView(formReg.formRegionMain1.GetMatterNo(), false);
                Logging.Info("Attachement inserted into list control.");
            }
            catch (System.Exception ex)
            {
                Helpers.TrackEvent("Error 193", ex.Message);
                Logging.Error("ERROR:mail_AttachementAdd:" + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Message ID:193");
            }
        }

        /// <summary>
        /// Makes mail attachment DisplayName unique by appending (2).
        /// This function prevents the inspector body from having a preview of an attachment
        /// when an attachment's DisplayName is different from its FileName
        /// </summary>
        /// <param name="attachmentToChange">Attachment</param>
        /// <param name="allAttachments">Attachments</param>
        private void makeAttachmentDisplayNameUnique(Attachment attachmentToChange, Attachments allAttachments)
        {
            string attachmentFileName = attachmentToChange.FileName;
            string displayNameToChange = attachmentToChange.DisplayName;

            // Example: display name "report.pdf" first tries "report(2).pdf". If any attachment
            // already has that name, the index rises to 3 and the scan starts over. The base name
            // comes from DisplayName and the extension from FileName.
            int copyIndex = 2;
            bool displayNameIsUnique = false;

            while (!displayNameIsUnique)
            {
                displayNameIsUnique = true;
                string newNameToProvide = String.Format(
                    "{0}({1}){2}",
                    Path.GetFileNameWithoutExtension(displayNameToChange),
                    copyIndex,
                    Path.GetExtension(attachmentFileName)
                    );
                foreach (Attachment attached in allAttachments)
                {
                    if (attached.DisplayName == newNameToProvide)
                    {
                        copyIndex++;
                        displayNameIsUnique = false;
                        break;
                    }
                }
                if (displayNameIsUnique)
                {
                    attachmentToChange.DisplayName = newNameToProvide;
                }
            }
        }

        /// <summary>
        /// This function checks if a mail has a duplicate
        /// attachment with a specified DisplayName
        /// </summary>
        /// <returns>Returns true if exactly two attachments share the DisplayName, otherwise false</returns>
        private bool isMailHasDuplicateAttachmentDisplayName(MailItem currentMail, string displayNameToCheck)
        {
            int numberOfDuplicateAttachments = 0;
            foreach (Attachment attachment in currentMail.Attachments)
            {
                if (attachment.DisplayName == displayNameToCheck)
                {
                    numberOfDuplicateAttachments++;
                }
            }
            // The count includes the attachment just added. Three or more matches also return
            // false.
            if (numberOfDuplicateAttachments == 2)
            //We expect exactly two attachments in case the DisplayName is duplicating since the second mail_AttachmentAdd comes from outlook
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes from the region's list the first item whose Description equals the removed
        /// attachment's display name, then rebinds and refreshes the grid. Errors are only logged
        /// and tracked, with no message box.
        /// </summary>
        private void mail_AttachmentRemove(Attachment attachment)
        {
            try
            {
                if (!UserSetupRepository.UserSetup.FormRegionVisible) { return; }

                var istance = Globals.FormRegions[Inspector];
                if (istance == null) { return; }

                FormRegion formReg = (FormRegion)istance.Base[0];
                if (formReg == null) { return; }

                BindingList<JournalizationItem> itemsToJournalize = formReg.formRegionMain1.MyJournalize._journalizationItemList;
                
                foreach (JournalizationItem items in itemsToJournalize)
                {
                    if (items.Description == attachment.DisplayName)
                    {
                        itemsToJournalize.Remove(items);
                        // Stopping after the removal is needed, because continuing a foreach over
                        // a BindingList changed inside the loop throws.
                        break;
                    }
                }

                formReg.formRegionMain1.MyJournalize.dgJournalizeMails.ItemsSource = itemsToJournalize;
                formReg.formRegionMain1.MyJournalize.RefreshGridView(formReg.formRegionMain1.GetMatterNo(), true);
            }
            catch (System.Exception ex)
            {
                Helpers.TrackEvent("Error 543", ex.Message);
                Logging.Error("ERROR:mail_AttachementRemove:" + ex.Message);
            }
        }
    }
}
