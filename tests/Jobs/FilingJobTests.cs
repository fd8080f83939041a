using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;
using AddInUtilities = Cyvanor.Pritenia.Outlook.AddIn.Utilities.Utilities;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// Filing ("journalization") jobs J7–J11: from the mail, attachment or file the filing screens
    /// hand on, through the local cache, the queue and its upload, to the documents in the
    /// matter's folders on the server and the mail's state in Outlook.
    /// </summary>
    [Collection("BusinessCentral")]
    public class FilingJobTests
    {
        /// <summary>
        /// This is the matter on which every test files its items.
        /// </summary>
        private const string Matter = "10000-0001";
        /// <summary>
        /// Mail rows go to this folder; FilingSteps.Entries filters by it when the results are read
        /// back.
        /// </summary>
        private const string MailFolder = "Korrespondance";
        /// <summary>
        /// Attachments and dropped files go to this folder.
        /// </summary>
        private const string AttachmentFolder = "Bilag";

        private readonly Store store;
        /// <summary>
        /// The suffix is made once per instance, so the subjects and file names of one test are
        /// told apart from other runs sharing the store.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public FilingJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
        }

        /// <summary>
        /// J7: two Inbox mails filed with "OK and move" become .msg documents of the e-mail folder with
        /// their Message-ID (also from a header spelt Message-Id) and recipients (To, CC, BCC),
        /// categorised and in Deleted Items; a cleared
        /// description falls back to the subject.
        /// </summary>
        [Fact]
        public void J07_FileMailsOnAMatterAndMoveThem()
        {
            MailItem reply = AddInHost.ReceivedMail("Svar på processkrift " + id);
            MailItem survey = AddInHost.ReceivedMail("Syn og skøn " + id);
            reply.CC = "as@hansenholding.example";
            reply.BCC = "kl@cronus-advokater.example";
            // The reply's raw headers carry its Message-ID under the spelling "Message-Id",
            // wrapped in angle brackets. The loop below still expects internetMessageId to equal
            // the bare id returned by MessageId.
            reply.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E", "Subject: " + reply.Subject + "\r\nMessage-Id: <" + MessageId(reply) + ">\r\n");
            JournalizationItem cleared = FilingSteps.Mail(survey, MailFolder);
            // The description is emptied so the loop's check that it equals Subject + ".msg" shows
            // the fallback to the subject.
            cleared.Description = "";
            JournalizationRepository.AddItemToJournalizationItemList(FilingSteps.Mail(reply, MailFolder));
            JournalizationRepository.AddItemToJournalizationItemList(cleared);
            List<JournalizationQueueItem> queued;
            try
            {
                // DeleteMailItems runs while the rows are still listed, before the finally block
                // clears them. The Deleted Items check below depends on it.
                queued = FilingSteps.FileList(Matter);
                JournalizationRepository.DeleteMailItems();
            }
            finally
            {
                // The list is cleared even when FileList throws.
                JournalizationRepository.ClearJournalizationList();
            }

            // The upload runs after the list is cleared, so it works only from the queue items
            // FileList returned.
            ThisAddIn.UploadQueue();

            // The status is read on the same objects FileList returned, so the upload updates them
            // in place.
            Assert.All(queued, q => Assert.Equal(QueueItemStatus.Transferred, q.Status));
            string deletedItems = AddInHost.Folder(OlDefaultFolders.olFolderDeletedItems).EntryID;
            foreach (MailItem mail in new[] { reply, survey })
            {
                // Single relies on the id suffix making each subject unique in the folder.
                JObject entry = FilingSteps.Entries(store, Matter, MailFolder).Single(e => e.Str("emailSubject") == mail.Subject);
                // The stored bytes are reopened as a mail, and the body is compared to prove the
                // whole .msg round-trips.
                Assert.Equal(mail.Body, FilingSteps.OpenAsMail(FilingSteps.Bytes(store, entry)).Body);
                Assert.Equal(Lang.createdInPritenia, mail.Categories);
                Assert.Equal(Matter, (string)mail.UserProperties[Lang.Sagsnr].Value);
                Assert.Equal(deletedItems, ((MAPIFolder)mail.Parent).EntryID);
                Assert.Equal(mail.Subject + ".msg", entry.Str("description"));
                Assert.Equal(MessageId(mail), entry.Str("internetMessageId"));
                // To, CC and BCC are compared together as one ordered triple.
                Assert.Equal(new[] { mail.To, mail.CC, mail.BCC }, new[] { entry.Str("emailTo"), entry.Str("emailCC"), entry.Str("emailBCC") });
            }
        }

        /// <summary>
        /// J8: a mail's attachments filed alone become documents of the attachment folder with their bytes;
        /// a description typed without extension keeps the file's.
        /// </summary>
        [Fact]
        public void J08_FileOnlyTheAttachmentsOfAMail()
        {
            MailItem mail = AddInHost.ReceivedMail("Stævning modtaget " + id);
            string summonsFile = TempFile("Stævning " + id + ".pdf", "%PDF-1.4 stævning");
            string appendixFile = TempFile("Bilag 1 " + id + ".docx", "PK bilag 1");
            Attachment summons = mail.Attachments.Add(summonsFile);
            Attachment appendix = mail.Attachments.Add(appendixFile);
            // One parent Guid is shared by both attachments.
            Guid parent = Guid.NewGuid();
            JournalizationItem renamed = FilingSteps.Attachment(summons, parent, AttachmentFolder);
            // The description is typed without an extension, and the lookup below expects ".pdf"
            // to be added from the file.
            renamed.Description = "Stævning i sagen " + id;
            JournalizationRepository.AddItemToJournalizationItemList(renamed);
            JournalizationRepository.AddItemToJournalizationItemList(FilingSteps.Attachment(appendix, parent, AttachmentFolder, JournalizationItem.ItemType.Attachment));
            List<JournalizationQueueItem> queued;
            // Both FileList and UploadQueue run inside the KnownExtensions scope, which is
            // disposed only after the upload.
            using (FilingSteps.KnownExtensions())
            {
                try
                {
                    queued = FilingSteps.FileList(Matter);
                }
                finally
                {
                    JournalizationRepository.ClearJournalizationList();
                }
                ThisAddIn.UploadQueue();
            }

            Assert.All(queued, q => Assert.Equal(QueueItemStatus.Transferred, q.Status));
            List<JObject> filed = FilingSteps.Entries(store, Matter, AttachmentFolder);
            // Byte equality with the source file shows the attachment was uploaded unchanged.
            Assert.Equal(File.ReadAllBytes(summonsFile), FilingSteps.Bytes(store, filed.Single(e => e.Str("description") == "Stævning i sagen " + id + ".pdf")));
            Assert.Equal(File.ReadAllBytes(appendixFile), FilingSteps.Bytes(store, filed.Single(e => e.Str("description") == "Bilag 1 " + id + ".docx")));
        }

        /// <summary>
        /// J9: dropped files are filed in the attachment folder with their bytes under a cleaned name, and
        /// stay where they were.
        /// </summary>
        [Fact]
        public void J09_FileDroppedFiles()
        {
            string report = TempFile("Syn og skøn " + id + ".pdf", "%PDF-1.4 syn og skøn");
            // The parentheses and comma must be replaced: "Referat (udkast), x.txt" is expected
            // back as "Referat _udkast__ x.txt", with each of "(", ")" and "," becoming "_" and
            // the spaces kept.
            string minutes = TempFile("Referat (udkast), " + id + ".txt", "Referat af møde");
            foreach (string file in new[] { report, minutes })
            {
                // The rows are built by hand with Type File and Object set to the path on disk.
                JournalizationRepository.AddItemToJournalizationItemList(new JournalizationItem
                {
                    Type = JournalizationItem.ItemType.File,
                    Object = file,
                    Description = Path.GetFileName(file),
                    OriginalTxt = Path.GetFileName(file),
                    Include = true,
                    ItemGuid = Guid.NewGuid(),
                    CbFolder = FilingSteps.Folder(AttachmentFolder)
                });
            }
            List<JournalizationQueueItem> queued;
            using (FilingSteps.KnownExtensions())
            {
                try
                {
                    queued = FilingSteps.FileList(Matter);
                }
                finally
                {
                    JournalizationRepository.ClearJournalizationList();
                }
                ThisAddIn.UploadQueue();
            }

            Assert.All(queued, q => Assert.Equal(QueueItemStatus.Transferred, q.Status));
            List<JObject> filed = FilingSteps.Entries(store, Matter, AttachmentFolder);
            // This name has none of the replaced characters, so it is filed unchanged. Reading the
            // original path afterwards also shows the file stayed where it was.
            Assert.Equal(File.ReadAllBytes(report), FilingSteps.Bytes(store, filed.Single(e => e.Str("description") == Path.GetFileName(report))));
            Assert.Equal(File.ReadAllBytes(minutes), FilingSteps.Bytes(store, filed.Single(e => e.Str("description") == "Referat _udkast__ " + id + ".txt")));
        }

        /// <summary>
        /// J10: an upload failed while Business Central is out of reach is stored as failed, retried and
        /// uploaded by the queue worker; undo clears the categories and moves the mail back.
        /// </summary>
        [Fact]
        public void J10_FailedUploadIsRetriedByTheWorkerAndUndoMovesTheMailBack()
        {
            MailItem mail = AddInHost.ReceivedMail("Forligsudkast " + id);
            JournalizationRepository.AddItemToJournalizationItemList(FilingSteps.Mail(mail, MailFolder));
            JournalizationQueueItem queueItem;
            // The unreachable scope covers both FileList and UploadQueue, so the upload fails and
            // is then left for the worker.
            using (FilingSteps.BusinessCentralUnreachable())
            {
                try
                {
                    queueItem = FilingSteps.FileList(Matter).Single();
                }
                finally
                {
                    JournalizationRepository.ClearJournalizationList();
                }
                ThisAddIn.UploadQueue();
            }
            Assert.Equal(QueueItemStatus.Error, queueItem.Status);
            // Both the in-memory item and its persisted qitem.xml must record the failure.
            Assert.Equal(QueueItemStatus.Error, StoredQueueItem(queueItem.QueueId).Status);

            // The history strip's Retry button.
            queueItem.Status = QueueItemStatus.Queued;
            JournalizationQueue.Instance.HistoryLabel = "something";
            // The queue is persisted with the item set back to Queued. No UploadQueue call
            // follows, so only the queue worker can complete it.
            LocalCache.PersistQueue();
            // The loop polls every 200 ms for up to 30 seconds, about 150 checks. On a timeout the
            // Transferred assertion below fails.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (queueItem.Status != QueueItemStatus.Transferred && DateTime.Now < until)
            {
                Thread.Sleep(200);
            }

            Assert.Equal(QueueItemStatus.Transferred, queueItem.Status);
            Assert.Single(FilingSteps.Entries(store, Matter, MailFolder), e => e.Str("emailSubject") == mail.Subject);
            Assert.Equal(Lang.createdInPritenia, mail.Categories);

            // The mail is moved to Deleted Items by hand because this filing ran no
            // DeleteMailItems step. Undo is then expected to bring it back to the Inbox.
            mail.Move(AddInHost.Folder(OlDefaultFolders.olFolderDeletedItems));
            try
            {
                JournalizationRepository.UndoJournalization(queueItem);
            }
            catch (ArgumentException)
            {
                // Its last step, Marshal.ReleaseComObject, refuses the stand-in's mail.
            }

            Assert.Null(mail.Categories);
            Assert.Equal(AddInHost.Folder(OlDefaultFolders.olFolderInbox).EntryID, ((MAPIFolder)mail.Parent).EntryID);
        }

        /// <summary>
        /// J11: at send the time entry and short task are made and the filing list stamped; from Sent Items
        /// the mail and the ticked attachment are filed, the unticked one dropped.
        /// </summary>
        [Fact]
        public void J11_SentMailIsFiledWithItsTimeEntryAndTask()
        {
            MailItem draft = AddInHost.Outlook.CreateItem(OlItemType.olMailItem);
            draft.Subject = "Svar til modpart " + id;
            draft.Body = "Vedlagt vores tilbud.";
            draft.To = "ph@modpart.example";
            Attachment offer = draft.Attachments.Add(TempFile("Tilbud " + id + ".pdf", "%PDF-1.4 tilbud"));
            Attachment logo = draft.Attachments.Add(TempFile("logo " + id + ".png", "PNG"));
            // The region's filing list for the matter, with its folders (Journalize.RefreshGridView).
            var mailRow = new JournalizationItem { Type = JournalizationItem.ItemType.Mail, Object = draft, Description = draft.Subject, OriginalTxt = draft.Subject, Include = true, ItemGuid = Guid.NewGuid() };
            // The mail row gets its folders with false, and the attachment rows with true.
            mailRow.SetItemFolders(Matter, false);
            JournalizationItem offerRow = FilingSteps.Attachment(offer, mailRow.ItemGuid, null);
            offerRow.SetItemFolders(Matter, true);
            JournalizationItem logoRow = FilingSteps.Attachment(logo, mailRow.ItemGuid, null);
            logoRow.SetItemFolders(Matter, true);
            // The logo is unticked, so it must leave no entry and add no queue item; two are
            // expected.
            logoRow.Include = false;

            // MailItemWrapper.m_Mail_Send (its form region is WinForms with WPF inside).
            var nav = NAVServiceRepository.NAVService;
            // Day 20 exists in every month, and AddMonths rolls a December run into January of the
            // next year.
            DateTime due = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 20).AddMonths(1);
            // The "15" here is checked as 15 minutes in timeEntries at the end.
            Assert.True(nav.CreateJobJournalLine("JD", DateTime.Today, Matter, "FAKT", "KORR", draft.Subject, "0", "15").Succes);
            string matterNo = Matter;
            // matterNo is passed by ref, and the rows below take it afterwards, so any value
            // CreateShortTask returns is what gets filed.
            Assert.True(nav.CreateShortTask(ref matterNo, "JD", "Opfølgning på tilbud " + id, AddInUtilities.FormatDate(due)));
            foreach (JournalizationItem row in new[] { mailRow, offerRow, logoRow })
            {
                row.Asynch = PriteniaOutlookSetupRepository.PriteniaOutlookSetup.UseAsynchJournalization;
                // The hash is taken from the draft before Send. The rows and the queue items are
                // later found by this value.
                row.MailHash = JournalizationItemHandler.GetMailHash(draft);
                row.SaveOnMatter = true;
                row.ContactNo = matterNo;
                row.ContactFolder = row.CbFolderFR.FolderNameAndPath;
                row.TimeRegistrationDone = true;
                row.TodoCreationDone = true;
                row.SentOn = DateTime.Now;
                // This is true only for rows with an empty ParentGuid. The mail row qualifies
                // because its ParentGuid is never set.
                row.ToAssignCategory = row.ParentGuid == Guid.Empty;
                JournalizationRepository.AddItemToJournalizationItemList(row);
            }
            string hash = mailRow.MailHash;
            using (FilingSteps.KnownExtensions())
            {
                draft.Send();
                ThisAddIn.UploadQueue();
            }

            Assert.Equal(AddInHost.Folder(OlDefaultFolders.olFolderSentMail).EntryID, ((MAPIFolder)draft.Parent).EntryID);
            // After the send, no listed row may still carry the hash.
            Assert.DoesNotContain(JournalizationRepository.JournalizationItemList, i => i.MailHash == hash);
            var queued = JournalizationQueue.Instance.Where(q => q.CurrentItem.MailHash == hash).ToList();
            Assert.Equal(2, queued.Count);
            Assert.All(queued, q => Assert.Equal(QueueItemStatus.Transferred, q.Status));
            Assert.Single(FilingSteps.Entries(store, Matter, MailFolder), e => e.Str("emailSubject") == draft.Subject);
            JObject offerEntry = FilingSteps.Entries(store, Matter, AttachmentFolder).Single(e => e.Str("description").Contains(id));
            Assert.Equal("Tilbud " + id + ".pdf", offerEntry.Str("description"));
            Assert.DoesNotContain(store.Table("contactEntries").ToList(), e => e.Str("description").StartsWith("logo " + id));
            Assert.Equal(Lang.createdInPritenia, draft.Categories);
            Assert.Equal(15, store.Table("timeEntries").Single(t => t.Str("description") == draft.Subject).Int("minutes"));
            JObject todo = store.Table("todo").Single(t => t.Str("description") == "Opfølgning på tilbud " + id);
            Assert.Equal(Matter, todo.Str("contactNo"));
            // The task date must match the due date in this format, with a zero time.
            Assert.Equal(due.ToString("yyyy-MM-ddT00:00:00"), todo.Str("date"));
        }

        private static string MessageId(MailItem mail)
        {
            // The id is returned without its angle brackets, for comparison with
            // internetMessageId.
            return ((string)mail.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001E")).Trim('<', '>');
        }

        private static JournalizationQueueItem StoredQueueItem(string queueId)
        {
            // This reads the copy of the item persisted under the local cache, not the in-memory
            // one.
            using (var stream = File.OpenRead(LocalCache.LocalCacheDirectory + "\\" + queueId + "\\qitem.xml"))
            {
                return (JournalizationQueueItem)new XmlSerializer(typeof(JournalizationQueueItem)).Deserialize(stream);
            }
        }

        /// <summary>
        /// A file as it lies on the user's disk (or is attached from it).
        /// </summary>
        private static string TempFile(string name, string content)
        {
            // Each file gets its own fresh folder, so the file keeps the exact name given.
            string folder = Path.Combine(Path.GetTempPath(), "pritenia-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
