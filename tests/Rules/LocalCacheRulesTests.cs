using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Cyvanor.Pritenia.Tests.Jobs;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Rules
{
    /// <summary>
    /// The local cache: each filed item in its own folder %APPDATA%\Pritenia\&lt;queueId&gt;\,
    /// under a cleaned name, and which folders the start-up clean-up keeps.
    /// </summary>
    [Collection("BusinessCentral")]
    public class LocalCacheRulesTests
    {
        private const string Subject = "Møde 1/3 om sagen";

        public LocalCacheRulesTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
        }

        private static string QueueFolder(string queueId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pritenia", queueId);
        }

        /// <summary>
        /// A mail is saved alone in its queue folder under its description with illegal
        /// characters replaced and trailing dots dropped, or under its subject, cleaned the same
        /// way, when the description is empty. (Whether the name ends in .msg is J7's check.)
        /// </summary>
        [Theory]
        [InlineData("Svar (2), Hansen/Holding", "Svar _2__ Hansen_Holding")]
        [InlineData("Tilbud på syn og skøn...", "Tilbud på syn og skøn")]
        [InlineData("", "Møde 1_3 om sagen")]
        public void MailIsSavedInItsQueueFolderUnderItsCleanedDescription(string description, string expected)
        {
            var mail = new MailItem { Subject = Subject, Body = "Indhold" };
            var item = new JournalizationItem { Type = JournalizationItem.ItemType.Mail, Object = mail };
            string queueId = Guid.NewGuid().ToString();

            Assert.True(LocalCache.QueueMail(item, mail, description, "10000-0001", true, "Korrespondance", queueId).Succes);

            string saved = Directory.GetFiles(QueueFolder(queueId)).Single();
            Assert.Equal(expected, Path.GetFileNameWithoutExtension(saved));
        }

        /// <summary>
        /// An attachment or a dropped file is saved alone in its queue folder under its
        /// description with illegal characters replaced, given the original's extension when the
        /// description has no known one, or under its own name without description.
        /// </summary>
        [Theory]
        [InlineData(JournalizationItem.ItemType.MailAttachment, "Stævning i sagen", "Stævning.pdf", "Stævning i sagen.pdf")]
        [InlineData(JournalizationItem.ItemType.MailAttachment, "Syn og skøn (udkast), v2", "Syn.pdf", "Syn og skøn _udkast__ v2.pdf")]
        [InlineData(JournalizationItem.ItemType.MailAttachment, "Notat.txt", "Notat.docx", "Notat.txt")]
        [InlineData(JournalizationItem.ItemType.MailAttachment, "", "Bilag 3.pdf", "Bilag 3.pdf")]
        [InlineData(JournalizationItem.ItemType.File, "Referat 12.03, udkast", "Referat.docx", "Referat 12.03_ udkast.docx")]
        [InlineData(JournalizationItem.ItemType.File, "Kontrakt.pdf", "Kontrakt.pdf", "Kontrakt.pdf")]
        public void AttachmentOrFileIsSavedInItsQueueFolderUnderItsCleanedName(JournalizationItem.ItemType type, string description, string original, string expected)
        {
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), original);
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "indhold");
            object file = source;
            if (type == JournalizationItem.ItemType.MailAttachment)
            {
                file = new MailItem().Attachments.Add(source);
            }
            var item = new JournalizationItem { Type = type, Object = file, Description = description, OriginalTxt = original, Include = true, ContactNo = "10000-0001", ContactFolder = "Bilag" };
            string queueId = Guid.NewGuid().ToString();

            using (FilingSteps.KnownExtensions())
            {
                Assert.True(new JournalizationItemHandler().JournalizeItem(item, true, true, queueId));
            }

            string saved = Directory.GetFiles(QueueFolder(queueId)).Single();
            Assert.Equal(expected, Path.GetFileName(saved));
            Assert.Equal("indhold", File.ReadAllText(saved));
        }

        /// <summary>
        /// The start-up clean-up keeps the folders of items still queued or failed (to retry)
        /// and removes those of transferred items and folders no item refers to.
        /// </summary>
        [Fact]
        public void ClearTempFoldersKeepsTheFoldersOfItemsNotYetTransferred()
        {
            var items = JournalizationQueue.Instance.ToList();
            var folders = new Dictionary<string, bool>();
            foreach (QueueItemStatus status in new[] { QueueItemStatus.Queued, QueueItemStatus.Error, QueueItemStatus.Transferred })
            {
                var queueItem = new JournalizationQueueItem(new JournalizationItem { Description = status.ToString() }, Guid.NewGuid().ToString(), DateTime.Now, DateTime.Now) { Status = status };
                items.Add(queueItem);
                folders[QueueFolder(queueItem.QueueId)] = status != QueueItemStatus.Transferred;
            }
            folders[QueueFolder(Guid.NewGuid().ToString())] = false;
            foreach (string folder in folders.Keys)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "qitem.xml"), "<JournalizationQueueItem />");
            }

            LocalCache.ClearTempFolders(items);

            foreach (var folder in folders)
            {
                Assert.Equal(folder.Value, Directory.Exists(folder.Key));
                if (folder.Value)
                {
                    Directory.Delete(folder.Key, true);
                }
            }
        }
    }
}
