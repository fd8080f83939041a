// Example host: does Outlook's and VSTO's part with the in-memory Outlook of stubs/Office. It
// creates a mailbox, loads the add-in as VSTO does, asks for its ribbon, raises the events
// Outlook raises, files mails the way the filing panel hands them on, and shuts the add-in down.
// Steps that need WPF (which does not run under Mono) say so and the host goes on.
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.Journalization;
using Cyvanor.Pritenia.Shared.Data.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Exception = System.Exception;

namespace OutlookHost
{
    /// <summary>
    /// Drives the add-in through one scripted Outlook session. Each stage runs inside Step, which
    /// prints any exception and swallows it, so a failing stage never stops the later ones. The
    /// process returns 1 only when the add-in is not logged in after loading, and 0 otherwise, even
    /// when some stages failed.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// This matter number appears in the attachment's text and in the second mail's subject,
        /// and every mail is filed on it as ContactNo.
        /// </summary>
        private const string MatterNo = "10000-0001";
        /// <summary>
        /// The same name is used as the filing folder and as the combo item's path and description,
        /// so all three agree.
        /// </summary>
        private const string Folder = "Korrespondance";

        private static int Main(string[] args)
        {
            Step("Outlook starts with a mailbox", CreateMailbox);

            var addIn = new ThisAddIn(new DefaultFactory(), null);
            // The add-in is driven through IEntryPoint, whose methods the loader calls, rather
            // than through its own members.
            var entryPoint = (IEntryPoint)addIn;
            Step("VSTO loads the add-in (Initialize, Startup)", () =>
            {
                // These three are called in this order before any property of the add-in is read.
                // The task pane line below allows for a null pane.
                entryPoint.Initialize(null);
                entryPoint.InitializeDataBindings();
                entryPoint.FinishInitialization();
                Console.WriteLine("  logged in to Business Central: " + addIn.LoggedIn);
                Console.WriteLine("  task pane: " + (addIn.TaskPane == null ? "not created (its WPF pane needs WPF)" : "created, visible " + addIn.TaskPane.Visible));
                Console.WriteLine("  queue loaded: " + ThisAddIn.QueueLoaded + ", " + QueueSummary());
            });
            // If the load stage threw, this still reads whatever state the add-in was left in.
            // OnShutdown is called here outside Step, so an exception from it ends the program.
            if (!addIn.LoggedIn)
            {
                Console.WriteLine("The add-in is not logged in; Outlook closes as the ribbon's load would make it.");
                entryPoint.OnShutdown();
                return 1;
            }

            Step("Outlook asks for the ribbon", () => LoadRibbon(addIn));
            // This runs before anything is filed in this session, so it waits only on items that
            // are already in JournalizationQueue.Instance after loading.
            Step("The upload of items left queued by an earlier run", () => WaitForUploads(addIn));
            Step("The user opens a new mail (NewInspector, form regions)", () => OpenComposeInspector(addIn));
            Step("A mail of the Inbox is filed on matter " + MatterNo + " and uploaded", () =>
            {
                // Filing must come first: WaitForUploads takes a snapshot of the queue, so an item
                // added after the snapshot would not be waited on.
                FileOnMatter(InboxMail(0));
                WaitForUploads(addIn);
            });
            // No WaitForUploads follows this filing, so the summary printed after OnShutdown shows
            // the item as still queued unless the worker finished it first.
            Step("A second mail is filed just before Outlook closes; the next run uploads it", () => FileOnMatter(InboxMail(1)));

            Step("Outlook closes (Shutdown)", () =>
            {
                entryPoint.OnShutdown();
                Console.WriteLine("  " + QueueSummary());
            });
            return 0;
        }

        /// <summary>
        /// Prints the stage name and runs the action. Any exception is caught and reported on one
        /// line, as either a missing-WPF case or a failure with its type and message.
        /// </summary>
        private static void Step(string name, Action action)
        {
            Console.WriteLine("* " + name);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Reflection calls such as the Invoke of Ribbon_Load wrap the real exception in a
                // TargetInvocationException. One level is unwrapped so the report names the actual
                // type and message.
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine(NeedsWpf(inner)
                    ? "  needs WPF, which does not run here (" + inner.GetType().Name + ")"
                    : "  failed: " + inner.GetType().Name + ": " + inner.Message);
            }
        }

        /// <summary>
        /// Returns true when any exception in the InnerException chain, starting with ex itself, is
        /// a type-load, file-not-found or type-initializer failure whose message names one of the
        /// listed assemblies. Both tests must hold on the same exception. A FileNotFoundException
        /// naming PresentationCore gives true. One naming another assembly gives false, and so does
        /// an InvalidOperationException that mentions Presentation.
        /// </summary>
        private static bool NeedsWpf(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if ((e is TypeLoadException || e is FileNotFoundException || e is TypeInitializationException)
                    && (e.Message.Contains("Presentation") || e.Message.Contains("WindowsBase") || e.Message.Contains("System.Xaml")
                        || e.Message.Contains("WindowsFormsIntegration") || e.Message.Contains("System.Windows.Forms")))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ResetSession is called before any Application is made. Three mails are then added to the
        /// Inbox, received 3, 2 and 1 hours before now, and only the first one carries the
        /// attachment.
        /// </summary>
        private static void CreateMailbox()
        {
            Application.ResetSession();
            var app = new Application();
            MAPIFolder inbox = app.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            // The file is rewritten in the temp folder on every run, so its text always names the
            // current MatterNo.
            string attachment = Path.Combine(Path.GetTempPath(), "Stævning.txt");
            File.WriteAllText(attachment, "Stævning i sag " + MatterNo);

            var first = NewMail("Stævning modtaget", "Hansen Entreprise A/S", "post@hansen-entreprise.example", DateTime.Now.AddHours(-3));
            first.Attachments.Add(attachment);
            inbox.AddItem(first);
            inbox.AddItem(NewMail("Svar på processkrift, Matter no: " + MatterNo, "Advokat Jensen", "jensen@advokat.example", DateTime.Now.AddHours(-2)));
            inbox.AddItem(NewMail("Lejekontrakt Randersvej", "Jytte Madsen", "jm@ejendom.example", DateTime.Now.AddHours(-1)));
            Console.WriteLine("  Inbox: " + inbox.Items.Count + " mails");
        }

        private static MailItem NewMail(string subject, string senderName, string senderAddress, DateTime received)
        {
            // SentOn is set equal to ReceivedTime. The single recipient is fixed, and the body
            // repeats the subject.
            var mail = new MailItem { Subject = subject, SenderName = senderName, SenderEmailAddress = senderAddress, ReceivedTime = received, SentOn = received };
            mail.Recipients.Add("jd@cronus-advokater.example");
            mail.Body = subject;
            return mail;
        }

        private static MailItem InboxMail(int index)
        {
            var inbox = new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            // index is zero-based while Outlook's Items collection is one-based, hence the +1:
            // InboxMail(0) reads Items[1]. The cast throws InvalidCastException when that item is
            // not a MailItem.
            return (MailItem)inbox.Items[index + 1];
        }

        /// <summary>
        /// What Outlook does with an add-in's ribbon: asks for it, reads the Explorer's XML and
        /// hands it the ribbon UI.
        /// </summary>
        private static void LoadRibbon(ThisAddIn addIn)
        {
            // Only failures that NeedsWpf recognises are handled here, by reading the ribbon XML
            // from the resource instead. Any other exception goes on to Step.
            try
            {
                // The ribbon is requested by the GUID of IRibbonExtensibility, as Office requests
                // an add-in's ribbon. The cast throws when the returned object does not implement
                // that interface.
                var ribbon = (IRibbonExtensibility)addIn.RequestService(typeof(IRibbonExtensibility).GUID);
                string xml = ribbon.GetCustomUI("Microsoft.Outlook.Explorer");
                Console.WriteLine("  ribbon XML: " + xml.Length + " characters");
                // Ribbon_Load is not part of IRibbonExtensibility, so it is found by name and
                // called by reflection. Its exceptions arrive wrapped, which is why NeedsWpf walks
                // the inner chain.
                ribbon.GetType().GetMethod("Ribbon_Load").Invoke(ribbon, new object[] { new HostRibbonUI() });
                Console.WriteLine("  Ribbon_Load done");
            }
            catch (Exception ex) when (NeedsWpf(ex))
            {
                // The ribbon class holds the add-in's WPF windows; its XML is a resource of the add-in.
                string name = "Cyvanor.Pritenia.Outlook.AddIn.UI.Ribbon.RibbonControl.xml";
                // GetManifestResourceStream gives null for an unknown name, and the StreamReader
                // constructor then throws ArgumentNullException, which Step reports.
                using (var reader = new StreamReader(typeof(ThisAddIn).Assembly.GetManifestResourceStream(name)))
                {
                    var customUi = System.Xml.Linq.XDocument.Parse(reader.ReadToEnd());
                    // Counts every element at any depth that carries an id attribute, whatever its
                    // kind.
                    int controls = customUi.Descendants().Count(e => e.Attribute("id") != null);
                    Console.WriteLine("  the ribbon class needs WPF; its XML resource holds " + controls + " controls");
                }
            }
        }

        /// <summary>
        /// Opens a compose window and checks how the add-in tracks it: whether the inspector is
        /// wrapped right after Inspectors.Add, how many form regions are shown, and whether the
        /// wrapper is gone after the close.
        /// </summary>
        private static void OpenComposeInspector(ThisAddIn addIn)
        {
            var app = new Application();
            MailItem draft = app.CreateItem(OlItemType.olMailItem);
            draft.Subject = "Ny mail";
            Inspector inspector = app.Inspectors.Add(draft);
            Console.WriteLine("  inspector wrapped by the add-in: " + (addIn.GetWrappedInspector(inspector) != null));
            // The finally block closes the inspector even when ShowFormRegions throws, so the
            // check after the close still runs before Step reports the failure.
            try
            {
                Console.WriteLine("  form regions shown: " + addIn.ShowFormRegions(inspector).Count);
            }
            finally
            {
                inspector.Close(OlInspectorClose.olDiscard);
                Console.WriteLine("  inspector closed; still wrapped: " + (addIn.GetWrappedInspector(inspector) != null));
            }
        }

        /// <summary>
        /// Files a mail on the matter in its e-mail folder, as the filing panel hands it on to the
        /// add-in's filing code: saved to the local cache and queued for upload.
        /// </summary>
        private static void FileOnMatter(MailItem mail)
        {
            // ItemGuid is new on each call, so filing the same mail twice gives two separate
            // items. ReceivedDateTime is the mail's local received time converted to UTC.
            var item = new JournalizationItem
            {
                Type = JournalizationItem.ItemType.Mail,
                Object = mail,
                Description = mail.Subject,
                OriginalTxt = mail.Subject,
                Include = true,
                ItemGuid = Guid.NewGuid(),
                ContactNo = MatterNo,
                ContactFolder = Folder,
                CbFolder = new FolderCbItem { FolderNameAndPath = Folder, FolderDescription = Folder, Level = "0" },
                SaveOnMatter = true,
                ReceivedDateTime = mail.ReceivedTime.ToUniversalTime()
            };
            // One id is given to both JournalizeItem and the queue item, so both refer to the same
            // queue entry.
            string queueId = Guid.NewGuid().ToString();
            // The result sets the status: true gives Queued and false gives Error. An exception
            // skips the queue entirely and is reported by Step.
            bool queued = new JournalizationItemHandler().JournalizeItem(item, true, true, queueId);
            var queueItem = new JournalizationQueueItem(item, queueId, DateTime.Now, DateTime.Now) { Status = queued ? QueueItemStatus.Queued : QueueItemStatus.Error };
            // The item is added to the in-memory queue before it is persisted. WaitForUploads and
            // QueueSummary read only JournalizationQueue.Instance.
            JournalizationQueue.Instance.Add(queueItem);
            LocalCache.PersistQueueItem(queueItem);
            LocalCache.PersistQueue();
            // Categories is printed after filing to show what the filing code left on the mail.
            Console.WriteLine("  \"" + mail.Subject + "\": " + queueItem.Status + "; categories: " + mail.Categories);
        }

        /// <summary>
        /// Waits while the add-in's queue worker uploads what is queued, then prints where each
        /// item went.
        /// </summary>
        private static void WaitForUploads(ThisAddIn addIn)
        {
            var queue = JournalizationQueue.Instance;
            // The snapshot holds the items that are Queued or Processing right now. Items added
            // later are neither waited on nor printed, while the statuses of these same objects
            // are re-read as the worker changes them.
            var waiting = queue.Where(i => i.Status == QueueItemStatus.Queued || i.Status == QueueItemStatus.Processing).ToList();
            // Polling every 250 ms against a 30-second deadline gives about 120 checks. The loop
            // ends early once no snapshot item is Queued or Processing. On timeout, the remaining
            // items are printed with whatever status they have.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (waiting.Any(i => i.Status == QueueItemStatus.Queued || i.Status == QueueItemStatus.Processing) && DateTime.Now < until)
            {
                Thread.Sleep(250);
            }
            foreach (var item in waiting)
            {
                // Only Transferred items show their matter, folder and destination.
                Console.WriteLine(item.Status == QueueItemStatus.Transferred
                    ? "  uploaded \"" + item.FileName + "\" to " + item.ContactNo + "/" + item.ContactFolder + " as " + item.CurrentItem.Destination
                    : "  \"" + item.FileName + "\": " + item.Status);
            }
            Console.WriteLine("  " + QueueSummary());
        }

        /// <summary>
        /// Counts only Queued, Transferred and Error, so Processing items appear in no count. For
        /// example, one queued item and one transferred item give "queue: 1 queued, 1 transferred,
        /// 0 failed".
        /// </summary>
        private static string QueueSummary()
        {
            var queue = JournalizationQueue.Instance;
            return "queue: " + queue.Count(i => i.Status == QueueItemStatus.Queued) + " queued, "
                + queue.Count(i => i.Status == QueueItemStatus.Transferred) + " transferred, "
                + queue.Count(i => i.Status == QueueItemStatus.Error) + " failed";
        }
    }
}
