/*
 * The test writes a hand-built journalization queue to queue.xml, makes the add-in reload it, and
 * checks which items survive, that the file matches the loaded queue, and whether the probe's
 * cache folder remains. Item builds the entries, and Write and Read serialize the file with
 * XmlSerializer. The file's prior content is captured first and restored in finally, followed by
 * another forced reload, so later tests see the earlier queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Rules
{
    /// <summary>
    /// The journalization queue read again from queue.xml (ThisAddIn.ForceLoad): which items its
    /// purge drops, and that the trimmed queue is written back.
    /// </summary>
    [Collection("BusinessCentral")]
    public class QueueRulesTests
    {
        /// <summary>
        /// The file sits in a Pritenia folder under the roaming application data folder; each test
        /// overwrites it and must restore it.
        /// </summary>
        private static string QueueFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pritenia", "queue.xml"); }
        }

        public QueueRulesTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
        }

        /// <summary>
        /// Reloading the queue drops a Transferred item older than 15 days while fewer than 100
        /// are Transferred, and one transferred on an earlier calendar day when 100 or more are
        /// (a second before midnight counts as yesterday; those transferred today stay); failed
        /// and processing items stay at any age. The trimmed queue is
        /// written back to queue.xml and a dropped item's cache folder is removed.
        /// </summary>
        [Theory]
        [InlineData(0, QueueItemStatus.Transferred, 15 * 24 + 1, false, false)]
        [InlineData(0, QueueItemStatus.Transferred, 14 * 24 + 23, false, true)]
        [InlineData(0, QueueItemStatus.Error, 30 * 24, false, true)]
        [InlineData(100, QueueItemStatus.Transferred, 48, false, false)]
        [InlineData(100, QueueItemStatus.Transferred, 1.0 / 3600, true, false)]
        [InlineData(100, QueueItemStatus.Transferred, 1.0 / 3600, false, true)]
        [InlineData(100, QueueItemStatus.Error, 30 * 24, false, true)]
        [InlineData(100, QueueItemStatus.Processing, 30 * 24, false, true)]
        public void ReloadPurgesOldTransferredItemsAndPersistsTheRest(int transferredToday, QueueItemStatus status, double hoursAgo, bool beforeMidnight, bool kept)
        {
            // The live queue is persisted before the snapshot is taken, because finally writes
            // that snapshot back.
            LocalCache.PersistQueue();
            string original = File.ReadAllText(QueueFile);
            // With hoursAgo = 1/3600 and beforeMidnight true, this is Today minus one second,
            // 23:59:59 yesterday; with false it is one second ago, still today. 15 * 24 + 1 gives
            // 361 hours, fifteen days and one hour back.
            DateTime when = (beforeMidnight ? DateTime.Today : DateTime.Now).AddHours(-hoursAgo);
            JournalizationQueueItem probe = Item(status, when);
            var written = new JournalizationQueue { probe };
            // These transferredToday items, all dated now, raise the Transferred count to the 100
            // threshold, and every one of them must survive the reload.
            for (int i = 0; i < transferredToday; i++)
            {
                written.Add(Item(QueueItemStatus.Transferred, DateTime.Now));
            }
            // The probe's cache folder is named by its QueueId beside queue.xml and is created
            // empty, so its removal can be observed.
            string probeFolder = Path.Combine(Path.GetDirectoryName(QueueFile), probe.QueueId);
            Directory.CreateDirectory(probeFolder);
            try
            {
                Write(written);

                ThisAddIn.ForceLoad = true;
                JournalizationQueue loaded = JournalizationQueue.Instance;

                Assert.Equal(kept, loaded.Any(q => q.QueueId == probe.QueueId));
                Assert.Equal(transferredToday, loaded.Count(q => q.QueueId != probe.QueueId));
                // Assert.Equal on sequences also compares order, so the rewritten file must list
                // the items in the same order.
                Assert.Equal(loaded.Select(q => q.QueueId), Read().Select(q => q.QueueId));
                Assert.Equal(kept, Directory.Exists(probeFolder));
            }
            finally
            {
                File.WriteAllText(QueueFile, original);
                // Reading Instance again reloads the restored file, so the in-memory queue matches
                // it; reloaded itself is never used.
                ThisAddIn.ForceLoad = true;
                JournalizationQueue reloaded = JournalizationQueue.Instance;
                if (Directory.Exists(probeFolder))
                {
                    // A non-recursive delete is enough here because the folder was created empty.
                    Directory.Delete(probeFolder);
                }
            }
        }

        /// <summary>
        /// Transferred and Errored get a date only for their matching status, so a Processing item
        /// carries neither date.
        /// </summary>
        private static JournalizationQueueItem Item(QueueItemStatus status, DateTime when)
        {
            var item = new JournalizationItem { Type = JournalizationItem.ItemType.Mail, Description = "Mail " + status, ContactNo = "10000-0001", ContactFolder = "Korrespondance" };
            return new JournalizationQueueItem(item, Guid.NewGuid().ToString(), when, when)
            {
                Status = status,
                Transferred = status == QueueItemStatus.Transferred ? when : default(DateTime),
                Errored = status == QueueItemStatus.Error ? when : default(DateTime)
            };
        }

        private static void Write(JournalizationQueue queue)
        {
            // File.Create truncates any existing queue.xml, so only the given items remain in it.
            using (var stream = File.Create(QueueFile))
            {
                new XmlSerializer(typeof(JournalizationQueue)).Serialize(stream, queue);
            }
        }

        private static JournalizationQueue Read()
        {
            using (var stream = File.OpenRead(QueueFile))
            {
                return (JournalizationQueue)new XmlSerializer(typeof(JournalizationQueue)).Deserialize(stream);
            }
        }
    }
}
