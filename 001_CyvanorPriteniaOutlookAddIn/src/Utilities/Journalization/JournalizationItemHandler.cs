/*
 * Turns Outlook mails, their attachments and dropped files or folders into JournalizationItem
 * rows, and later hands the included rows to LocalCache for queueing. The builder methods create
 * rows that are then read back from the shared JournalizationRepository.JournalizationItemList.
 * JournalizeSelectedJournalizationItems and JournalizeItemsFromSentMail walk that list and send
 * each included row through JournalizeItem, which dispatches to SaveMail, SaveAttachment or
 * SaveFile. Queue entries go into the JournalizationQueue singleton and are persisted through
 * LocalCache, while the mail's Outlook categories move from createdInPritenia to the in-progress
 * label. Rows marked Asynch are matched to a mail by the SHA-256 value from GetMailHash, so that
 * value must be the same when rows are tagged and when the mail comes back.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Helpers;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;
using Task = System.Threading.Tasks.Task;
namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization
{
    /// <summary>
    /// Handles check in or upload of selected outlook mail items to SharePoint
    /// </summary>
    internal class JournalizationItemHandler
    {
        /// <summary>
        /// Counts JournalizeItem calls made with confirmation messages enabled. The result dialog
        /// appears only once this count reaches the number of included rows, and the counter is
        /// then reset to zero. Example: with three included rows, the first two calls return early
        /// and the third shows the dialog.
        /// </summary>
        private int jourAmount;
        /// <summary>
        /// Flat list of file paths that ExtractFiles rebuilds and FilesToJournalizationItemList
        /// then reads. Because it is instance state, ExtractFiles must run before the loop that
        /// reads it.
        /// </summary>
        private List<string> fileList;
        /// <summary>
        /// Builds one Mail row, unless onlyAttachments is set, plus one row per accepted
        /// attachment. The mail's ItemGuid is given to every attachment as its ParentGuid. When the
        /// mail is too large it shows a message box and returns null instead of a list. The mail
        /// row is always included, while attachment rows are included only when onlyAttachments is
        /// true.
        /// </summary>
        public List<JournalizationItem> EmailToJournalizationItemList(MailItem mail, bool onlyAttachments = false,
            bool deleteAfterJournalizing = false)
        {
            // The size check is in bytes. A mail of 262144000 or more produces no rows at all, not
            // even for its attachments.
            if (mail.Size >= 262144000)
            {
                MessageBox.Show(Language.Language.LargeFileJournalizationError, "Message ID:507");
                return null;
            }

            var pictureHelper = new PictureHelper();
            var journalizationItemList = new List<JournalizationItem>();
            // This single GUID links the mail row to its attachment rows.
            // JournalizeSelectedJournalizationItems later looks up the parent by this value to
            // copy its received time.
            var itemGuid = Guid.NewGuid();

            if (!onlyAttachments)
            {
                var journalizationItem = new JournalizationItem();
                journalizationItem.Description = mail.Subject;
                journalizationItem.OriginalTxt = journalizationItem.Description;
                journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Message.png");
                journalizationItem.Object = mail;
                journalizationItem.Type = JournalizationItem.ItemType.Mail;
                journalizationItem.ItemGuid = itemGuid;
                journalizationItem.Include = true;
                journalizationItem.UndoButtonImage = pictureHelper.LoadBitmapFromResource("ArrowUndo.png");
                // The EntryID is recorded here only when the mail is to be deleted after
                // journalizing. JournalizeItem sets it for every Mail row when the row is saved.
                if (deleteAfterJournalizing)
                    journalizationItem.oMailItemEntryID = mail.EntryID;
                journalizationItemList.Add(journalizationItem);
                // The fallback text is applied after the row was added, which still takes effect
                // because the list holds the same object. OriginalTxt keeps the raw subject, even
                // when it is empty.
                if (String.IsNullOrEmpty(journalizationItem.Description))
                    journalizationItem.Description = Language.Language.MailEmptySubject;
            }

            var attachments = mail.Attachments;
            if (attachments.Count > 0)
            {
                // Each attachment goes through AttachmentToJournalizationItem. That method returns
                // null for attachments that are oversized, or embedded and not a .msg, so null
                // results are filtered out here.
                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
                {
                    var journalizationItem = AttachmentToJournalizationItem(attachment, itemGuid, onlyAttachments);
                    if (journalizationItem != null)
                        journalizationItemList.Add(journalizationItem);
                }
            }

            // Only the local variable is cleared. No COM release is done here.
            attachments = null;
            return journalizationItemList;
        }

        /// <summary>
        /// Converts one attachment into a MailAttachment row linked to parentGuid, or returns null.
        /// A .msg attachment is accepted even when AttachmentNotEmbedded does not confirm it, and
        /// only .msg attachments record their Index. Include takes the value of onlyAttachments, so
        /// attachments of a selected mail start out excluded.
        /// </summary>
        public JournalizationItem AttachmentToJournalizationItem(Microsoft.Office.Interop.Outlook.Attachment attachement,
            Guid parentGuid, bool onlyAttachments = false)
        {
            // Uses the same byte threshold as for whole mails. Each oversized attachment shows its
            // own message box.
            if (attachement.Size >= 262144000)
            {
                MessageBox.Show(Language.Language.LargeFileJournalizationError, "Message ID:505");
                return null;
            }

            Guid itemGuid = Guid.NewGuid();
            PictureHelper pictureHelper = new PictureHelper();
            JournalizationItem journalizationItem = null;
            OutlookUtilies outlookUti = new OutlookUtilies();

            if (Path.GetExtension(attachement.FileName) == ".msg" || outlookUti.AttachmentNotEmbedded(attachement))
            {
                // The constructor flag is true only when a default attachment folder is
                // configured. The same condition picks CbFolder from cbFolders further down.
                journalizationItem = new JournalizationItem(!string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments));
                // Description uses the display name with any path part removed, while OriginalTxt
                // keeps FileName. TrimOrHandleExtension later compares the two after removing
                // illegal characters from both.
                journalizationItem.Description = Path.GetFileName(attachement.DisplayName);
                journalizationItem.OriginalTxt = attachement.FileName;
                journalizationItem.Object = attachement;

                var extension = Path.GetExtension(attachement.FileName);
                // The icon is chosen from the file extension by the shared helper, unlike the
                // fixed switch used for dropped files.
                var resourceFileName = Utilities.GetResourceFileNameForFileExtension(extension);
                journalizationItem.Image = pictureHelper.LoadBitmapFromResource(resourceFileName);

                journalizationItem.Type = JournalizationItem.ItemType.MailAttachment;
                if (Path.GetExtension(attachement.FileName) == ".msg")
                    journalizationItem.AttachmentIndex = attachement.Index;
                journalizationItem.ItemGuid = itemGuid;
                journalizationItem.ParentGuid = parentGuid;
                journalizationItem.Include = onlyAttachments;
                journalizationItem.UndoButtonImage = pictureHelper.LoadBitmapFromResource("ArrowUndo.png");

                if (!string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments))
                {
                    // The configured default matches either the full folder path or the folder
                    // description. FirstOrDefault leaves CbFolder null when no folder matches.
                    journalizationItem.CbFolder = journalizationItem.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
                }

            }

            // Stays null when the attachment was neither a .msg nor reported as not embedded.
            return journalizationItem;
        }

        /// <summary>
        /// Folders are expanded into their files; GetFiles with AllDirectories already flattens
        /// the tree. fileList is reset on every call, so only the files from the current drop
        /// remain.
        /// </summary>
        private void ExtractFiles(string[] draggedFiles)
        {
            fileList = new List<string>();
            foreach (var item in draggedFiles)
            {
                // File.GetAttributes works for files and directories alike. The Directory flag is
                // tested with a mask because other attribute bits can be set at the same time.
                if ((File.GetAttributes(item) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    DirectoryInfo d = new DirectoryInfo(item);
                    // Every file under the folder, at any depth, becomes a full path. The folders
                    // themselves add no entries, so an empty folder contributes nothing.
                    var fileitems = d.GetFiles("*", SearchOption.AllDirectories).Select(x => x.FullName);
                    fileList.AddRange(fileitems);
                }
                else
                {
                    fileList.Add(item);
                }
            }
        }

        /// <summary>
        /// Turns dropped paths into rows. A .msg or .eml file is opened as a mail and expanded
        /// through EmailToJournalizationItemList; any other file, or a mail file that failed to
        /// open, becomes one File row. Oversized files are skipped inside the loop and reported
        /// once at the end. Example: dropping a folder holding a.docx and b.msg gives one File row
        /// for a.docx, plus a Mail row and attachment rows for b.msg.
        /// </summary>
        public List<JournalizationItem> FilesToJournalizationItemList(string[] draggedFiles)
        {
            var fileTooBig = false;
            PictureHelper pictureHelper = new PictureHelper();

            // Fills fileList, which the loop below reads.
            ExtractFiles(draggedFiles);

            var journalizationItemList = new List<JournalizationItem>();

            foreach (var item in fileList)
            {
                var fileInfo = new FileInfo(item);
                // Files of 262144000 bytes or more set the flag and are left out of the result.
                if (fileInfo.Length >= 262144000)
                {
                    fileTooBig = true;
                }
                else
                {
                    // Handle mail as mail if .msg or .eml
                    if (fileInfo.Extension == ".msg" || fileInfo.Extension == ".eml")
                    {
                        try
                        {
                            // A new Application instance is created for each mail file, to reach
                            // Session.OpenSharedItem.
                            var app = new Application();
                            MailItem eMail = null;
                            Utilities _utilities = new Utilities();

                            // The mail file is copied into TempPriteniaMsgDirectory under a new
                            // GUID name, overwriting any file already there. It is opened from
                            // that copy, never from the dropped path.
                            var newFilePath = _utilities.TempPriteniaMsgDirectory + "\\" + Guid.NewGuid().ToString() + fileInfo.Extension;
                            File.Copy(item, newFilePath, true);
                            eMail = app.Session.OpenSharedItem(newFilePath);
                            // onlyAttachments is false here, so the mail row is included and its
                            // attachment rows start out excluded.
                            var jourItemList = EmailToJournalizationItemList(eMail, false, false);
                            foreach (var mailOrAttachment in jourItemList)
                            {
                                journalizationItemList.Add(mailOrAttachment);
                            }
                            // On success the rest of the loop body is skipped. If anything above
                            // throws, the empty catch lets execution fall through, and the same
                            // file is added as a plain File row with IsMailFile set.
                            continue;
                        }
                        catch { }
                    }

                    // Handle mail as mail if .msg or .eml
                    var isMailFile = fileInfo.Extension == ".msg" || fileInfo.Extension == ".eml";
                    // Mail files that reach this point never get the default attachment folder.
                    // Other files get it only when one is configured.
                    var journalizationItem = new JournalizationItem(!isMailFile && !string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments));
                    journalizationItem.Description = fileInfo.Name;
                    journalizationItem.OriginalTxt = fileInfo.Name;
                    // Object holds the full path string here, and SaveFile casts it back to
                    // string.
                    journalizationItem.Object = fileInfo.FullName;
                    journalizationItem.Type = JournalizationItem.ItemType.File;
                    journalizationItem.IsMailFile = isMailFile;
                    journalizationItem.Include = true;
                    journalizationItem.ItemGuid = Guid.NewGuid();
                    journalizationItem.UndoButtonImage = pictureHelper.LoadBitmapFromResource("ArrowUndo.png");
                    if (!isMailFile && !string.IsNullOrEmpty(PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments))
                    {
                        journalizationItem.CbFolder = journalizationItem.cbFolders.FirstOrDefault(i => i.FolderNameAndPath == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments || i.FolderDescription == PriteniaOutlookSetupRepository.PriteniaOutlookSetup.DefaultFolderForAttachments);
                    }

                    // Extensions are matched by exact string, so case matters. A file ending in
                    // .PDF falls through to the default Attachment.png icon.
                    switch (fileInfo.Extension)
                    {
                        case ".docx":
                        case ".doc":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Word.png");
                            break;
                        case ".xlsx":
                        case ".xls":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Excel.png");
                            break;
                        case ".pptx":
                        case ".ppt":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Powerpoint.png");
                            break;
                        case ".mpp":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Project.png");
                            break;
                        case ".one":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("OneNote.png");
                            break;
                        case ".txt":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Notepad.png");
                            break;
                        case ".accdb":
                        case ".mdb":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Access.png");
                            break;
                        case ".pdf":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Acrobat.png");
                            break;
                        case ".msg":
                        case ".eml":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Message.png");
                            break;
                        case ".zip":
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Zip.png");
                            break;
                        default:
                            journalizationItem.Image = pictureHelper.LoadBitmapFromResource("Attachment.png");
                            break;
                    }
                    journalizationItemList.Add(journalizationItem);
                }
            }

            // Reported once, after every other file has been processed.
            if (fileTooBig)
            {
                MessageBox.Show(Language.Language.LargeFileJournalizationError, "Message ID:506");
            }

            return journalizationItemList;
        }

        /// <summary>
        /// Sends every included row in the repository list to the contact currently open in
        /// MainObjectHub.Main. In asynchronous mode each row gets a fresh queue id, goes through
        /// JournalizeItem with useAsynch set, and is recorded as a queue entry whose status
        /// reflects the result; the list is not cleared. Otherwise rows are saved one by one, the
        /// list is cleared, and one summary message shows how many were saved out of how many were
        /// included.
        /// </summary>
        internal void JournalizeSelectedJournalizationItems()
        {
            // Check if synch or asynch upload
            if (PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseAsynchJournalization)
            {
                var operationResultSum = new OperationResult();

                // SaveOnMatter is true when the open contact's type equals the configured job
                // contact type. The comparison is ordinal, and two nulls count as equal.
                bool saveOnMatter = string.Equals(PriteniaSetupRepository.PriteniaSetup.JobContactType, MainObjectHub.Main.ContactType) ? true : false;
                int journalizationItemsCount = 0;

                foreach (var journalizationItem in JournalizationRepository.JournalizationItemList)
                {

                    // To be able to sort journalization items
                    try
                    {
                        // ReceivedDateTime is set on every row, included or not. A mail takes its
                        // own received time in UTC. Any other row copies the value from the row
                        // whose ItemGuid equals its ParentGuid, so it gets the parent's time only
                        // if the parent was visited earlier in this loop.
                        if (journalizationItem.Type == JournalizationItem.ItemType.Mail)
                        {
                            var oMail = (MailItem)journalizationItem.Object;
                            journalizationItem.ReceivedDateTime = oMail.ReceivedTime.ToUniversalTime();
                        }
                        else
                        {
                            // First throws when no row carries that GUID. The catch then uses
                            // DateTime.Now, which is local time rather than UTC.
                            var parentJournalizationItem = JournalizationRepository.JournalizationItemList.First(x => x.ItemGuid == journalizationItem.ParentGuid);
                            journalizationItem.ReceivedDateTime = parentJournalizationItem.ReceivedDateTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        journalizationItem.ReceivedDateTime = DateTime.Now;
                    }


                    if (journalizationItem.Include)
                    {
                        journalizationItemsCount++;
                        journalizationItem.SaveOnMatter = saveOnMatter;
                        journalizationItem.ContactNo = MainObjectHub.Main.ContactNo;
                        // CbFolder must be set on included rows, because its FolderNameAndPath
                        // becomes the folder the item is stored in.
                        journalizationItem.ContactFolder = journalizationItem.CbFolder.FolderNameAndPath;
                        // Both flags start out false for each row. They are passed to ShowResult
                        // whenever a result dialog is shown.
                        journalizationItem.TimeRegistrationDone = false;
                        journalizationItem.TodoCreationDone = false;

                        // The queue id is created first, so the same id reaches LocalCache through
                        // JournalizeItem and the JournalizationQueueItem built below.
                        var queueId = Guid.NewGuid().ToString();
                        var queued = JournalizeItem(journalizationItem, true, true, queueId);

                        // Make sure log are giving description for the postponed item 
                        if (String.IsNullOrEmpty(journalizationItem.Description))
                            journalizationItem.Description = journalizationItem.Subject;
                        // Subject is filled only by asynchronous JournalizeItem for Mail rows, so
                        // it can still be empty here. The localized empty-subject text is the last
                        // fallback.
                        if (String.IsNullOrEmpty(journalizationItem.Description))
                            journalizationItem.Description = Language.Language.MailEmptySubject;

                        var queueItem = new JournalizationQueueItem(journalizationItem, queueId, DateTime.Now, DateTime.Now);
                        // Status becomes Queued or Error depending on JournalizeItem's result, and
                        // the entry is persisted in either case.
                        JournalizationQueueAddItem(queueItem, queued);
                    }
                }
            }
            else
            {
                var operationResultSum = new OperationResult();

                bool saveOnMatter = string.Equals(PriteniaSetupRepository.PriteniaSetup.JobContactType, MainObjectHub.Main.ContactType) ? true : false;
                int saveCountSum = 0;
                int journalizationItemsCount = 0;

                foreach (var journalizationItem in JournalizationRepository.JournalizationItemList)
                {
                    if (journalizationItem.Include)
                    {
                        journalizationItemsCount++;
                        journalizationItem.SaveOnMatter = saveOnMatter;
                        journalizationItem.ContactNo = MainObjectHub.Main.ContactNo;
                        journalizationItem.ContactFolder = journalizationItem.CbFolder.FolderNameAndPath;
                        journalizationItem.TimeRegistrationDone = false;
                        journalizationItem.TodoCreationDone = false;

                        // suppressConfirmationMsg is true and useAsynch is false, so no per-item
                        // dialog appears. The main form refreshes for each saved row that belongs
                        // to the open contact.
                        if (JournalizeItem(journalizationItem, true))
                        {
                            saveCountSum += 1;
                        }
                    }
                }

                // The list is cleared before the summary, and it is cleared even when some rows
                // failed.
                JournalizationRepository.ClearJournalizationList();

                // Example: if two of three included rows were saved, the text is built from 2,
                // main_ErrorMessage40, 3, journalizeHelper_ErrorMessage1 and the contact number.
                MessageBox.Show(saveCountSum + Language.Language.main_ErrorMessage40 + journalizationItemsCount + Language.Language.journalizeHelper_ErrorMessage1 + MainObjectHub.Main.ContactNo + ".", "Message ID:152 " + Language.Language.journalizeHelper_ErrorMessage2, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Resumes queue entries that were waiting for a mail to be saved. Entries that are
        /// postponed and whose stored MailHash equals oMail's hash are removed from the queue and
        /// marked not postponed. Journalization mails are then saved again through SaveMail with
        /// the mail's current folder and EntryID, and each entry is added back with a fresh status.
        /// Any exception in the batch is caught and the method returns without reporting it.
        /// </summary>
        internal void UpdateJournalizationItemsFromSentMail(MailItem oMail)
        {
            var queue = JournalizationQueue.Instance;
            if (queue == null) return;

            try
            {
                var oMailHash = GetMailHash(oMail);

                // ToList takes a snapshot, so entries can be removed from the queue inside the
                // loop without changing the sequence being enumerated.
                var itemsFromJustSavedMail = queue.Where(i => i.PostponeJournalization && oMailHash == i.CurrentItem.MailHash)
                    .ToList();

                foreach (var queueItem in itemsFromJustSavedMail)
                {
                    JournalizationQueue.Instance.Remove(queueItem);

                    queueItem.PostponeJournalization = false;

                    // Entries that are not journalization mails are added back as Queued without
                    // being saved again.
                    var queued = true;

                    if (JournalizationRepository.IsJournalizationMail(queueItem.CurrentItem))
                    {
                        var oParentFolder = oMail.Parent as MAPIFolder;

                        queueItem.CurrentItem.oMAPIFolderEntryID = oParentFolder.EntryID;
                        queueItem.CurrentItem.oMailItemEntryID = oMail.EntryID;
                        queueItem.CurrentItem.Object = oMail;

                        //Save mail
                        try
                        {
                            // queued is reset before SaveMail, so an exception thrown before
                            // SaveMail sets its result leaves it false and the entry is stored
                            // with Error status.
                            queued = false;
                            SaveMail(oMail, queueItem.CurrentItem, out var errorMsg, out queued, queueItem.CurrentItem.Asynch, queueItem.QueueId);
                        }
                        catch
                        {
                        }
                    }


                    JournalizationQueueAddItem(queueItem, queued);
                   
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Given oMail, queues the repository rows prepared for it: rows marked Asynch whose
        /// MailHash equals the mail's hash. Included ones are journalized against oMail itself and
        /// added to the queue. Every matching row is removed from the repository list afterwards,
        /// whether it was included or not.
        /// </summary>
        internal void JournalizeItemsFromSentMail(MailItem oMail)
        {
            var operationResultSum = new OperationResult();

            var itemsFromSentMail = new List<JournalizationItem>();
            var oMailHash = GetMailHash(oMail);

            foreach (var journalizationItem in JournalizationRepository.JournalizationItemList)
            {
                if (journalizationItem.Asynch && oMailHash == journalizationItem.MailHash)
                {
                    if (journalizationItem.Include)
                    {
                        // The received time comes from oMail, not from the row's stored Object.
                        journalizationItem.ReceivedDateTime = oMail.ReceivedTime.ToUniversalTime();
                        var queueId = Guid.NewGuid().ToString();
                        // A separate handler instance is used, so its jourAmount counter is
                        // independent. Because oMail is passed in, JournalizeItem treats the mail
                        // as the caller's and does not release it.
                        var queued = new JournalizationItemHandler().JournalizeItem(journalizationItem, true, true, queueId, oMail, true);

                        // The default main_MAILSDTXT description is cleared, so the subject and
                        // then the empty-subject text can take its place.
                        if (journalizationItem.Description == Language.Language.main_MAILSDTXT)
                            journalizationItem.Description = "";
                        if (string.IsNullOrEmpty(journalizationItem.Description))
                            journalizationItem.Description = journalizationItem.Subject;
                        if (String.IsNullOrEmpty(journalizationItem.Description))
                            journalizationItem.Description = Language.Language.MailEmptySubject;

                        var queueItem = new JournalizationQueueItem(journalizationItem, queueId, DateTime.Now, DateTime.Now, true);
                        JournalizationQueueAddItem(queueItem, queued);
                    }
                    itemsFromSentMail.Add(journalizationItem);
                }
            }

            // Rows are removed after the loop, because removing from a List while enumerating it
            // with foreach throws.
            foreach (var item in itemsFromSentMail)
            {
                JournalizationRepository.JournalizationItemList.Remove(item);
            }
        }

        /// <summary>
        /// Sets the status before anything is stored, so the persisted copy carries it. The entry
        /// is added to the JournalizationQueue singleton, and then LocalCache persists both the
        /// single item and the whole queue.
        /// </summary>
        private void JournalizationQueueAddItem(JournalizationQueueItem qItem, bool queued)
        {
            if (queued)
            {
                qItem.Status = QueueItemStatus.Queued;
            }
            else
            {
                qItem.Status = QueueItemStatus.Error;
            }

            JournalizationQueue.Instance.Add(qItem);
            JournalizationQueue.Instance.HistoryLabel = "something";

            LocalCache.PersistQueueItem(qItem);
            LocalCache.PersistQueue();
        }

        /// <summary>
        /// Returns true when at least one included Asynch row in the repository list has the same
        /// mail hash. It only reads the list and changes nothing.
        /// </summary>
        internal bool ToJournalize(MailItem oMail)
        {
            var oMailHash = GetMailHash(oMail);

            foreach (var journalizationItem in JournalizationRepository.JournalizationItemList)
            {
                if (journalizationItem.Asynch && oMailHash == journalizationItem.MailHash)
                {
                    if (journalizationItem.Include)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the included Asynch rows that match oMail's hash. Matching rows that are not
        /// included stay in the list, unlike in JournalizeItemsFromSentMail.
        /// </summary>
        internal void ClearMailJournalizeItems(MailItem oMail)
        {
            var itemsToRemove = new List<JournalizationItem>();

            var oMailHash = GetMailHash(oMail);

            foreach (var journalizationItem in JournalizationRepository.JournalizationItemList)
            {
                if (journalizationItem.Asynch && oMailHash == journalizationItem.MailHash)
                {
                    if (journalizationItem.Include)
                    {
                        itemsToRemove.Add(journalizationItem);
                    }
                }
            }

            foreach (var item in itemsToRemove)
            {
                JournalizationRepository.JournalizationItemList.Remove(item);
            }
        }

        /// <summary>
        /// Concatenates subject, HTML body and conversation index and hashes the result with
        /// ComputeSha256Hash. A null part contributes an empty string to the concatenation. Any
        /// change to one of these parts between tagging and comparing gives a different hash, so
        /// the rows no longer match.
        /// </summary>
        internal static string GetMailHash(MailItem oMail)
        {
            var subject = oMail.Subject;
            var oMailBody = oMail.HTMLBody;
            var oMailConversationIndex = oMail.ConversationIndex;
            var oMailString = subject + oMailBody + oMailConversationIndex;
            var oMailHash = oMailString.ComputeSha256Hash();

            return oMailHash;
        }

        /// <summary>
        /// Reloads document entries only when the row's contact is the one currently open. The
        /// comparison is ordinal, and two nulls count as equal.
        /// </summary>
        private void UpdateMainForm(JournalizationItem journalizationItem)
        {
            //Update main form list with new journalized items
            if (string.Equals(MainObjectHub.Main.ContactNo, journalizationItem.ContactNo))
            {
                MainObjectHub.Main.Documents.GetContactEntries(journalizationItem.ContactNo);
            }
        }

        /// <summary>
        /// Puts the in-progress category in front of the existing categories unless it is already
        /// present, saves the mail, and releases the COM reference unless skipReleaseObject is set.
        /// Example: categories Red become the in-progress label, a comma and Red. The presence test
        /// is Contains, a substring check, so a longer category name that contains the label also
        /// counts as present.
        /// </summary>
        private void UpdateEmailCategoryInProgress(MailItem oMail, JournalizationItem journalizationItem, bool skipReleaseObject = false)
        {
            if (oMail == null) return;

            var categoryInProgress = Language.Language.CyvanorLegalUploadInProgress;

            if (oMail.Categories == null || oMail.Categories == categoryInProgress)
            {
                oMail.Categories = categoryInProgress;
            }
            else if (!oMail.Categories.Contains(categoryInProgress))
            {
                oMail.Categories = $"{categoryInProgress}, {oMail.Categories}";
            }

            // Errors from saving and releasing are ignored here. Once the release has run, the
            // caller must not use oMail again.
            try
            {
                oMail.Save();

                if (!skipReleaseObject)
                    Marshal.ReleaseComObject(oMail);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Queue-entry overload: it fetches the mail through JournalizationRepository.GetMailItem
        /// and rebuilds the categories from RemoveCategory's result before adding the in-progress
        /// label. Unlike the private overload, an exception from Save reaches the caller.
        /// </summary>
        public void UpdateEmailCategoryInProgress(JournalizationQueueItem journalizationQueueItem, bool skipReleaseObject = false)
        {
            if (!JournalizationRepository.IsJournalizationMail(journalizationQueueItem.CurrentItem))
                return;

            var oMail = JournalizationRepository.GetMailItem(journalizationQueueItem.CurrentItem);
            if (oMail == null) return;

            // RemoveCategory's return value replaces the whole category string, so the checks
            // below start from that cleaned value.
            oMail.Categories = JournalizationRepository.RemoveCategory(oMail);

            var categoryInProgress = Language.Language.CyvanorLegalUploadInProgress;
            if (oMail.Categories == null)
            {
                oMail.Categories = categoryInProgress;
            }
            else if (!oMail.Categories.Contains(categoryInProgress))
            {
                oMail.Categories = $"{categoryInProgress}, {oMail.Categories}";
            }

            oMail.Save();

            if (!skipReleaseObject)
                Marshal.ReleaseComObject(oMail);
        }

        /// <summary>
        /// Same steps as the in-progress update, but with the createdInPritenia category.
        /// </summary>
        private void UpdateEmailCategoryCreatedInPritenia(MailItem oMail, JournalizationItem journalizationItem, bool skipReleaseObject = false)
        {
            if (oMail == null) return;

            var newCategory = Language.Language.createdInPritenia;

            if (oMail.Categories == null || oMail.Categories == newCategory)
            {
                oMail.Categories = newCategory;
            }
            else if (!oMail.Categories.Contains(newCategory))
            {
                oMail.Categories = $"{newCategory}, {oMail.Categories}";
            }

            try
            {
                oMail.Save();

                if (!skipReleaseObject)
                    Marshal.ReleaseComObject(oMail);
            }
            catch { }
        }

        /// <summary>
        /// Queue-entry overload for createdInPritenia. It also writes the entry's ContactNo through
        /// Utilities.SetUserProperty before saving, which the mail-based overload does not do.
        /// </summary>
        public void UpdateEmailCategoryCreatedInPritenia(JournalizationQueueItem journalizationQueueItem, bool skipReleaseObject = false)
        {
            if (!JournalizationRepository.IsJournalizationMail(journalizationQueueItem.CurrentItem))
                return;

            var oMail = JournalizationRepository.GetMailItem(journalizationQueueItem.CurrentItem);
            if (oMail == null) return;

            oMail.Categories = JournalizationRepository.RemoveCategory(oMail);
            var newCategory = Language.Language.createdInPritenia;
            if (oMail.Categories == null)
            {
                oMail.Categories = newCategory;
            }
            else if (!oMail.Categories.Contains(newCategory))
            {
                oMail.Categories = $"{newCategory}, {oMail.Categories}";
            }
            // oMail is passed by ref, so the helper may replace the reference that is saved and
            // released afterwards.
            Utilities.SetUserProperty(ref oMail, journalizationQueueItem.ContactNo);
            try
            {
                oMail.Save();

                if (!skipReleaseObject)
                    Marshal.ReleaseComObject(oMail);
            }
            catch { }
        }

        /// <summary>
        /// Picks a description of at most 248 characters, hands the mail to LocalCache.QueueMail
        /// and sets journalized from its result. The categories change twice: createdInPritenia is
        /// set first, then the mail ends with the in-progress label, even when an exception occurs,
        /// and that exception is rethrown afterwards. Both category calls pass skipReleaseObject as
        /// true, so oMail stays usable. errorMsg remains empty.
        /// </summary>
        private void SaveMail(MailItem oMail, JournalizationItem journalizationItem, out string errorMsg, out bool journalized, bool useAsync = false, string queueId = "")
        {
            errorMsg = string.Empty;
            var mailDescription = "";

            try
            {
                JournalizationRepository.RemoveCategory(oMail, true);
                UpdateEmailCategoryCreatedInPritenia(oMail, journalizationItem, true);

                try
                {
                    // A description the user changed takes priority over the subject, and both are
                    // cut to their first 248 characters. Example: a 300-character description
                    // keeps its first 248 characters.
                    if (oMail.Subject != journalizationItem.Description)
                    {
                        if (journalizationItem.Description.Length > 248)
                        {
                            mailDescription = journalizationItem.Description.Substring(0, 248);
                        }
                        else
                        {
                            mailDescription = journalizationItem.Description;
                        }
                    }
                    else
                    {
                        if (oMail.Subject.Length > 248)
                        {
                            mailDescription = oMail.Subject.Substring(0, 248);
                        }
                        else
                        {
                            mailDescription = oMail.Subject;
                        }
                    }

                    //Subject should not be a default value of description (new/attachment)
                    if (mailDescription == Language.Language.main_MAILSDTXT)
                    {
                        mailDescription = oMail.Subject;
                    }
                }
                catch (Exception ex)
                {
                    // A null Description makes the Length access throw, which lands here and uses
                    // the empty-subject text.
                    mailDescription = Language.Language.MailEmptySubject;
                }

                //Make sure that email subject is set
                if (string.IsNullOrEmpty(mailDescription))
                    mailDescription = Language.Language.MailEmptySubject;

                var operationResult = new OperationResult();
                // QueueMail receives the trimmed description, plus the contact, matter flag,
                // folder and queue id stored on the row.
                operationResult = LocalCache.QueueMail(journalizationItem, oMail, mailDescription, journalizationItem.ContactNo, journalizationItem.SaveOnMatter, journalizationItem.ContactFolder, queueId);

                journalized = operationResult.Succes;

                // RemoveCategory runs again so that the last category step on success adds the
                // in-progress label.
                JournalizationRepository.RemoveCategory(oMail);

                UpdateEmailCategoryInProgress(oMail, journalizationItem, true);
            }
            catch (Exception e)
            {
                // The same category steps run before rethrowing, so a failed queue attempt still
                // leaves the in-progress label on the mail.
                JournalizationRepository.RemoveCategory(oMail);
                UpdateEmailCategoryInProgress(oMail, journalizationItem, true);

                throw e;
            }
        }

        /// <summary>
        /// Queues one file from the path in Object through LocalCache.QueueFile. The name comes
        /// from GetJournalizationItemFilename, and the file's last access time in UTC is passed as
        /// attachmentCreatedOutlook. attachmentCount is 1 and saveCount is 0 or 1, so journalized
        /// is true only when that single call succeeds. On failure errorMsg reads 0, text 40, 1,
        /// text 41, followed by two line breaks.
        /// </summary>
        private void SaveFile(JournalizationItem journalizationItem, out string errorMsg, out bool journalized, bool useAsync = false, string queueId = "")
        {
            var operationResult = new OperationResult();

            journalized = false;
            errorMsg = string.Empty;
            int saveCount = 0;
            int attachmentCount = 0;

            var attachmentExtension = string.Empty;

            Utilities _utilities = new Utilities();
            attachmentExtension = _utilities.GetJournalizationItemFilename(journalizationItem);

            FileInfo fi = new FileInfo((string)journalizationItem.Object);
            var attachmentCreatedOutlook = fi.LastAccessTimeUtc;
            var longExtension = String.Empty;

            attachmentCount++;

            if (LocalCache.QueueFile(journalizationItem, (string)journalizationItem.Object, attachmentExtension,
                journalizationItem.ContactNo, journalizationItem.SaveOnMatter, attachmentCreatedOutlook, journalizationItem.ContactFolder, queueId).Succes)
            {
                saveCount++;
            }

            journalized = saveCount == attachmentCount;

            if (!journalized)
            {
                errorMsg = saveCount + Language.Language.main_ErrorMessage40 + attachmentCount + Language.Language.main_ErrorMessage41 + Environment.NewLine + Environment.NewLine + errorMsg;
            }
        }

        /// <summary>
        /// Creates a task for contactNo through NAVService.CreateTask after mapping Outlook values
        /// to integers, and returns true only on success. Status maps not started to 0, in progress
        /// to 1, complete to 2, deferred to 3 and anything else to 4. Importance maps low to 0,
        /// normal to 1 and anything else to 2. Both success and a returnString of exactly ERROR tag
        /// and save the task with createdInPritenia.
        /// </summary>
        public bool CreateTask(TaskItem objTask, string contactNo)
        {
            var success = false;

            // Check that contactNo has value
            if (String.IsNullOrEmpty(contactNo))
            {
                MessageBox.Show(Language.Language.OutlookNavInteractionErrorMessage4, "Message ID:153 " + Language.Language.msg_error_caption);
                return success;
            }

            string subject;
            var status = 0;
            var importance = 0;

            // Trim subject
            if (objTask.Subject.Length > 80)
            {
                subject = objTask.Subject.Substring(0, 79);
            }
            else
            {
                subject = objTask.Subject;
            }

            // Convert task status
            if (objTask.Status == OlTaskStatus.olTaskNotStarted)
            {
                status = 0;
            }
            else if (objTask.Status == OlTaskStatus.olTaskInProgress)
            {
                status = 1;
            }
            else if (objTask.Status == OlTaskStatus.olTaskComplete)
            {
                status = 2;
            }
            else if (objTask.Status == OlTaskStatus.olTaskDeferred)
            {
                status = 3;
            }
            else
            {
                status = 4;
            }


            // Convert importance
            if (objTask.Importance == OlImportance.olImportanceLow)
            {
                importance = 0;
            }
            else if (objTask.Importance == OlImportance.olImportanceNormal)
            {
                importance = 1;
            }
            else
            {
                importance = 2;
            }

            // Create Task in Pritenia Nav
            try
            {
                string returnString;
                // contactNo is passed by ref, so the service may change the local copy. Both dates
                // go through Utilities.FormatDate, and the Outlook EntryID is sent along.
                if (NAVServiceRepository.NAVService.CreateTask(ref contactNo, subject, status, importance, objTask.Complete, Utilities.FormatDate(objTask.DueDate), Utilities.FormatDate(objTask.DateCompleted), objTask.EntryID, out returnString))
                {
                    var newCategory = Language.Language.createdInPritenia;

                    if (objTask.Categories == null)
                    {
                        objTask.Categories = newCategory;
                    }
                    else if (!objTask.Categories.Contains(newCategory))
                    {
                        objTask.Categories = $"{newCategory}, {objTask.Categories}";
                    }

                    objTask.Save();
                    success = true;
                    return success;
                }

                // A returnString of exactly ERROR still tags the task as created, shows an
                // information message rather than an error, and returns false.
                if (string.Equals(returnString, "ERROR"))
                {
                    var newCategory = Language.Language.createdInPritenia;

                    if (objTask.Categories == null)
                    {
                        objTask.Categories = newCategory;
                    }
                    else if (!objTask.Categories.Contains(newCategory))
                    {
                        objTask.Categories = $"{newCategory}, {objTask.Categories}";
                    }

                    objTask.Save();
                    MessageBox.Show(Language.Language.OutlookNavInteraction_ErrorMessage5, "Message ID:154 " + Language.Language.msg_information_caption);
                    return success;
                }
                // Any other failure is tracked as Error 155, and the returned text is shown to the
                // user.
                Helpers.TrackEvent("Error 155", returnString);
                MessageBox.Show(returnString, "Message ID:155 " + Language.Language.msg_error_caption);
                return success;
            }
            catch (Exception e)
            {
                // Exceptions, including one from Save after a successful call, are tracked as
                // Error 156 and shown to the user. success stays false in that case.
                Helpers.TrackEvent("Error 156", e.Message);
                MessageBox.Show(e.Message, "Message ID:156 " + Language.Language.msg_error_caption);
                return success;
            }
        }

        /// <summary>
        /// Delegates to SharePointAsynch.SaveReport. If creating the client or saving throws, the
        /// OperationResult created at the start is returned.
        /// </summary>
        public OperationResult SaveReport(ReportItem objReport, string contactNo)
        {
            var _result = new OperationResult();

            try
            {
                var client = new SharePointAsynch();
                _result = client.SaveReport(objReport, contactNo);
            }
            catch { }

            return _result;
        }

        /// <summary>
        /// Central save step for one row. For Mail rows it resolves the MailItem and records its
        /// EntryID and folder id. In asynchronous mode it also copies recipients, subject, sender,
        /// received time and attachment count onto the row. It then dispatches by ItemType to
        /// SaveMail, SaveAttachment or SaveFile and returns whether the item was queued. With
        /// suppressConfirmationMsg false, the result dialog appears only on the call that brings
        /// jourAmount up to the number of included rows.
        /// </summary>
        public bool JournalizeItem(JournalizationItem journalizationItem, bool suppressConfirmationMsg, bool useAsynch = false, string queueId = "", MailItem oMail = null, bool postpone = false)
        {
            var errorMsg = string.Empty;
            var attachemnentNotEmbedded = true;
            var journalized = false;

            if (journalizationItem == null) return false;

            // A mail passed in stays the caller's, who reads it again for its next item, so the
            // category update without a dialog leaves it unreleased.
            var callersMail = oMail != null;

            if (journalizationItem.Type == JournalizationItem.ItemType.Mail)
            {
                // When no mail is passed in, the row's own Object is used, and this cast requires
                // a Mail row to hold a MailItem.
                if (oMail == null) oMail = (MailItem)journalizationItem.Object;

                if (oMail != null)
                {
                    journalizationItem.oMailItemEntryID = oMail.EntryID;

                    try
                    {
                        // as gives null when the parent is not a MAPIFolder. The EntryID access
                        // then throws, and the catch leaves oMAPIFolderEntryID unchanged.
                        var oParentFolder = oMail.Parent as MAPIFolder;
                        journalizationItem.oMAPIFolderEntryID = oParentFolder.EntryID;
                    }
                    catch
                    {
                    }
                }

                var outlookUti = new OutlookUtilies();

                if (useAsynch)
                {
                    journalizationItem.NoOfEmailAttachments = outlookUti.NoOfEmailAttachments(oMail);
                    journalizationItem.ReceivedDateTime = oMail.ReceivedTime.ToUniversalTime();
                    journalizationItem.To = oMail.To;
                    journalizationItem.CC = oMail.CC;
                    journalizationItem.BCC = oMail.BCC;
                    journalizationItem.ConversationtionTopic = oMail.ConversationTopic;
                    journalizationItem.Subject = oMail.Subject;
                    journalizationItem.SenderEmailAddress = outlookUti.GetSenderEmailAddress(oMail);

                    // Descriptions longer than 248 characters go through TrimFilePathAndName. An
                    // empty description with a subject longer than 100 characters takes the
                    // subject's first 100 characters. A null Description matches neither of the
                    // later branches, because they test for the empty string.
                    if (journalizationItem.Description != "" && journalizationItem.Description != null && journalizationItem.Description.Length > 248)
                    {
                        var myUtilitie = new Utilities();
                        var desc = journalizationItem.Description;
                        myUtilitie.TrimFilePathAndName(ref desc);
                        journalizationItem.Description = desc;
                    }
                    else if (journalizationItem.Subject != null && journalizationItem.Subject.Length > 100 && journalizationItem.Description == "")
                    {
                        journalizationItem.Description = journalizationItem.Subject.Substring(0, 100);
                    }
                    else if (journalizationItem.Subject == null && journalizationItem.Description == "")
                    {
                        journalizationItem.Description = "";
                    }
                }
            }

            try
            {
                //Save mail
                switch (journalizationItem.Type)
                {
                    case JournalizationItem.ItemType.Mail:
                        SaveMail(oMail, journalizationItem, out errorMsg, out journalized, useAsynch, queueId);
                        break;

                    case JournalizationItem.ItemType.MailAttachment:
                        //Save msg files
                        SaveAttachment(journalizationItem, out errorMsg, out journalized, useAsynch, queueId);
                        break;

                    case JournalizationItem.ItemType.Attachment:
                        //Save regular attachment
                        SaveAttachment(journalizationItem, out errorMsg, out journalized, useAsynch, queueId);
                        break;

                    case JournalizationItem.ItemType.File:
                        //Save regular file
                        SaveFile(journalizationItem, out errorMsg, out journalized, useAsynch, queueId);
                        break;

                }

                // jorCon records whether the dialog branch ran. When it did not, the in-progress
                // category is applied on this thread instead.
                int jorCon = 0;

                //Do not create journalization queue item
                if (errorMsg == "Already Journalized")
                {
                    // Returning here skips the main form refresh, the dialogs and the category
                    // update.
                    return false;
                }

                // The main form is refreshed only after a synchronous save that succeeded.
                if (journalized && !useAsynch)
                {
                    UpdateMainForm(journalizationItem);
                }

                if (!suppressConfirmationMsg)
                {
                    var journalisationResult = new JournalizationResult();
                    // amount is recomputed on every call from the current repository list, so the
                    // counter is compared against the list as it is at that moment.
                    var amount = JournalizationRepository.JournalizationItemList.Where(x => x.Include).Count();

                    jourAmount++;
                    // Example: with three included rows, calls one and two return here with their
                    // own results. The third call resets the counter and shows the dialog for that
                    // last row only.
                    if (jourAmount < amount)
                    {
                        return journalized;
                    }
                    jourAmount = 0;

                    if (!journalized)
                    {
                        errorMsg += " ItemType:" + journalizationItem.Type;

                        if (!String.IsNullOrEmpty(journalizationItem.Description))
                            errorMsg = errorMsg + " Description:" + journalizationItem.Description;

                        if (!String.IsNullOrEmpty(journalizationItem.OriginalTxt))
                            errorMsg = errorMsg + "OriginalTxt: " + journalizationItem.OriginalTxt;
                    }

                    journalisationResult.ShowResult(journalizationItem.ContactNo, journalizationItem.ContactFolder, journalizationItem.TimeRegistrationDone, journalizationItem.TodoCreationDone, attachemnentNotEmbedded, journalized, errorMsg);

                    // The category update runs on a new thread with release enabled, so oMail is
                    // released there after saving. For non-mail rows oMail is usually null, and
                    // the update returns at once.
                    new System.Threading.Thread(() =>
                    {
                        UpdateEmailCategoryInProgress(oMail, journalizationItem);
                    }).Start();

                    jorCon++;
                }

                // Without the dialog branch this is the only category update for the call. The
                // existing callersMail flag controls whether the mail is released.
                if (jorCon == 0)
                    UpdateEmailCategoryInProgress(oMail, journalizationItem, callersMail);
            }
            catch (Exception e)
            {
                // On an exception the dialog, if enabled, shows the exception message, and no
                // category update runs.
                journalized = false;
                errorMsg = e.Message;

                if (!suppressConfirmationMsg)
                {
                    var journalisationResult = new JournalizationResult();
                    journalisationResult.ShowResult(journalizationItem.ContactNo, journalizationItem.ContactFolder, journalizationItem.TimeRegistrationDone, journalizationItem.TodoCreationDone, attachemnentNotEmbedded, journalized, errorMsg);
                }
            }

            return journalized;
        }

        /// <summary>
        /// Handles both MailAttachment and Attachment rows. One LocalCache.QueueAttachement call
        /// with the row and queue id decides journalized, and the failure message is built the same
        /// way as in SaveFile.
        /// </summary>
        private void SaveAttachment(JournalizationItem journalizationItem, out string errorMsg, out bool journalized, bool useAsync = false, string queueId = "")
        {
            var operationResult = new OperationResult();

            journalized = false;
            errorMsg = string.Empty;
            int saveCount = 0;
            int attachmentCount = 0;

            attachmentCount++;

            if (LocalCache.QueueAttachement(journalizationItem, queueId).Succes)
                saveCount++;

            journalized = saveCount == attachmentCount;

            if (!journalized)
            {
                errorMsg = saveCount + Language.Language.main_ErrorMessage40 + attachmentCount + Language.Language.main_ErrorMessage41 + Environment.NewLine + Environment.NewLine + errorMsg;
            }
        }

        /// <summary>
        /// Runs TrimOrHandleExtension on every row in the repository list, included or not, and
        /// that call rewrites descriptions in place. The result is false when any row reports a
        /// failure.
        /// </summary>
        internal bool ValidateGridView()
        {
            var errorCound = 0;

            //Check that all selected email descriptions are valid file names
            foreach (var journalizationItem in JournalizationRepository.JournalizationItemList)
            {
                if (!TrimOrHandleExtension(journalizationItem))
                    errorCound++;
            }

            if (errorCound > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Normalizes a row's description. An empty description is replaced by OriginalTxt. For
        /// attachments, the description is left untouched when it equals OriginalTxt after
        /// RemoveIllegalCharacters is applied to both; otherwise the cleaned text goes through
        /// TrimFilePathAndName. Other rows keep their characters and are only trimmed.
        /// </summary>
        private bool TrimOrHandleExtension(JournalizationItem journalizationItem)
        {
            // mails have empty description
            if (string.IsNullOrEmpty(journalizationItem.Description))
            {
                journalizationItem.Description = journalizationItem.OriginalTxt;
            }

            var description = string.Empty;
            var descriptionExtension = string.Empty;
            var originalExtension = string.Empty;
            var originalString = string.Empty;

            // An Outlook Attachment in Object marks rows built by AttachmentToJournalizationItem.
            // File rows hold a path string and Mail rows hold a MailItem.
            if (journalizationItem.Object is Microsoft.Office.Interop.Outlook.Attachment)
            {
                var utilTemp = new Utilities();

                originalExtension = utilTemp.RemoveIllegalCharacters(journalizationItem.OriginalTxt);
                description = utilTemp.RemoveIllegalCharacters(journalizationItem.Description);

                if (string.Equals(originalExtension, description))
                    return true;

                var util = new Utilities();
                util.TrimFilePathAndName(ref description);
                journalizationItem.Description = description;
            }
            else
            {
                description = journalizationItem.Description;
                var util = new Utilities();
                util.TrimFilePathAndName(ref description);
                journalizationItem.Description = description;
            }

            return true;
        }
    }
}
