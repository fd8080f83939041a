using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// What the filing screens (WPF) hand on to the add-in's filing code, and where the job tests
    /// read the result.
    /// </summary>
    internal static class FilingSteps
    {
        /// <summary>
        /// A row of the filing list as EmailToJournalizationItemList and the panel's folder box
        /// give it for a mail.
        /// </summary>
        public static JournalizationItem Mail(MailItem mail, string folder)
        {
            return new JournalizationItem
            {
                Type = JournalizationItem.ItemType.Mail,
                Object = mail,
                Description = mail.Subject,
                OriginalTxt = mail.Subject,
                Include = true,
                ItemGuid = Guid.NewGuid(),
                CbFolder = Folder(folder)
            };
        }

        /// <summary>
        /// A row for an attachment, as AttachmentToJournalizationItem gives it.
        /// </summary>
        public static JournalizationItem Attachment(Attachment attachment, Guid parentGuid, string folder, JournalizationItem.ItemType type = JournalizationItem.ItemType.MailAttachment)
        {
            return new JournalizationItem
            {
                Type = type,
                Object = attachment,
                Description = Path.GetFileName(attachment.DisplayName),
                OriginalTxt = attachment.FileName,
                Include = true,
                ItemGuid = Guid.NewGuid(),
                ParentGuid = parentGuid,
                CbFolder = Folder(folder)
            };
        }

        public static FolderCbItem Folder(string name)
        {
            return new FolderCbItem { FolderNameAndPath = name, FolderDescription = name, Level = "0" };
        }

        /// <summary>
        /// The pane's OK on the filing list: ValidateGridView, then the loop of
        /// JournalizeSelectedJournalizationItems for the open contact (its body names Main, a WPF
        /// class): each included item saved to the local cache and queued as
        /// JournalizationQueueAddItem does.
        /// </summary>
        public static List<JournalizationQueueItem> FileList(string contactNo)
        {
            JournalizationItemHandler handler = JournalizationRepository.JournalizationItemHandler;
            Assert.True(handler.ValidateGridView());
            var queued = new List<JournalizationQueueItem>();
            foreach (JournalizationItem item in JournalizationRepository.JournalizationItemList.Where(i => i.Include).ToList())
            {
                var mail = item.Object as MailItem;
                item.ReceivedDateTime = mail != null ? mail.ReceivedTime.ToUniversalTime() : DateTime.Now;
                item.SaveOnMatter = true;
                item.ContactNo = contactNo;
                item.ContactFolder = item.CbFolder.FolderNameAndPath;
                string queueId = Guid.NewGuid().ToString();
                bool saved = handler.JournalizeItem(item, true, true, queueId);
                if (string.IsNullOrEmpty(item.Description))
                {
                    item.Description = item.Subject;
                }
                var queueItem = new JournalizationQueueItem(item, queueId, DateTime.Now, DateTime.Now);
                Enqueue(queueItem, saved);
                queued.Add(queueItem);
            }
            return queued;
        }

        /// <summary>
        /// What the private JournalizationQueueAddItem does.
        /// </summary>
        public static void Enqueue(JournalizationQueueItem queueItem, bool saved)
        {
            queueItem.Status = saved ? QueueItemStatus.Queued : QueueItemStatus.Error;
            JournalizationQueue.Instance.Add(queueItem);
            JournalizationQueue.Instance.HistoryLabel = "something";
            LocalCache.PersistQueueItem(queueItem);
            LocalCache.PersistQueue();
        }

        /// <summary>
        /// The filed documents of a contact's folder.
        /// </summary>
        public static List<JObject> Entries(Store store, string contactNo, string folder)
        {
            return store.Table("contactEntries").ToList().Where(e => e.Is("contactNo", contactNo) && e.Is("folderName", folder) && e.Str("url") != "").ToList();
        }

        public static byte[] Bytes(Store store, JObject entry)
        {
            return store.Files[entry.Int("entryNo")];
        }

        /// <summary>
        /// A filed mail document opened again as a mail.
        /// </summary>
        public static MailItem OpenAsMail(byte[] bytes)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            File.WriteAllBytes(path, bytes);
            try
            {
                return (MailItem)new Application().Session.OpenSharedItem(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Business Central out of reach (its BaseUrl on a closed port) until disposed, when the
        /// user config is restored. NAVService keeps the codeunit base URL for the process's life,
        /// so it is dropped both times to be built again from the config.
        /// </summary>
        public static IDisposable BusinessCentralUnreachable()
        {
            string config = File.ReadAllText(UserSetupHandler.ConfigFilePath);
            JObject changed = JObject.Parse(config);
            changed["BaseUrl"] = "http://127.0.0.1:1";
            File.WriteAllText(UserSetupHandler.ConfigFilePath, changed.ToString());
            FieldInfo cachedUrl = typeof(NAVService).GetField("completeNAVUrl", BindingFlags.NonPublic | BindingFlags.Static);
            cachedUrl.SetValue(null, null);
            return new Restore(() =>
            {
                File.WriteAllText(UserSetupHandler.ConfigFilePath, config);
                cachedUrl.SetValue(null, null);
            });
        }

        /// <summary>
        /// The file types a Windows machine with Office knows (HKEY_CLASSES_ROOT), which
        /// Utilities.ExtensionExists looks up; Mono's registry has none. Added keys are removed
        /// when disposed.
        /// </summary>
        public static IDisposable KnownExtensions()
        {
            var added = new List<string>();
            foreach (string extension in new[] { ".pdf", ".docx", ".txt", ".msg" })
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                {
                    if (key == null)
                    {
                        Registry.ClassesRoot.CreateSubKey(extension).Close();
                        added.Add(extension);
                    }
                }
            }
            return new Restore(() => added.ForEach(e => Registry.ClassesRoot.DeleteSubKeyTree(e, false)));
        }

        private sealed class Restore : IDisposable
        {
            private readonly System.Action undo;

            public Restore(System.Action undo)
            {
                this.undo = undo;
            }

            public void Dispose()
            {
                undo();
            }
        }
    }
}
