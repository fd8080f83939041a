using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using Cyvanor.Pritenia.Outlook.AddIn;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;
using Lang = Cyvanor.Pritenia.Outlook.AddIn.Language.Language;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// The matter's documents, mails and templates from the Main pane (J19-J22) and the DMS search
    /// (J26). Their screens are WPF; the tests start at the code beneath them.
    /// </summary>
    [Collection("BusinessCentral")]
    public class DocumentJobTests
    {
        private const string Matter = "10000-0001";
        private readonly Store store;
        private readonly NAVService service = NAVServiceRepository.NAVService;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public DocumentJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
        }

        /// <summary>
        /// J19: the matter's document tree is read whole through the pages of contactEntries, a
        /// folder made in the library outside the add-in appears after RefreshDMS, and filed
        /// documents open from their url (a .msg in the Outlook stand-in); an unknown url fails.
        /// </summary>
        [Fact]
        public async Task J19_DocumentTreeIsReadWholeRefreshedAndDocumentsOpen()
        {
            var letter = new MailItem { Subject = "Syn og skøn " + tag, Body = "Referat af besigtigelsen", SenderEmailAddress = "tl@lund-advokater.example" };
            string saved = Path.Combine(Path.GetTempPath(), tag + ".msg");
            letter.SaveAs(saved, OlSaveAsType.olMSG);
            FileOn(Matter, "Korrespondance", "Referat " + tag + ".msg", File.ReadAllBytes(saved));
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 Tilbud " + tag);
            FileOn(Matter, "Korrespondance", "Tilbud " + tag + ".pdf", pdf);
            store.Table("contFolders").Add(new JObject { ["contactNo"] = Matter, ["name"] = "Syn " + tag }); // made in the library, not by the add-in

            Assert.True(service.GetShowSubFolders());
            Assert.True(service.RefreshDMS(Matter));
            List<ContactEntry> tree = await service.GetContactEntriesAsync(Matter);

            var stored = store.Table("contactEntries").Where(e => e.Is("contactNo", Matter)).Select(e => e.Int("entryNo")).ToList();
            Assert.True(stored.Count > store.PageSize);
            Assert.Equal(stored.OrderBy(n => n), tree.Select(e => e.EntryNo).OrderBy(n => n));
            Assert.Contains(tree, e => e.FolderName == "Syn " + tag && e.Url == "");
            // Documents.OpenFileFromSharePoint (WPF) writes a .msg to the temp folder and hands it
            // to Outlook; the Outlook stand-in opens it.
            string opened = Path.Combine(new Utilities().TempPriteniaMsgDirectory, Guid.NewGuid() + ".msg");
            File.WriteAllBytes(opened, Download(tree.Single(e => e.Description == "Referat " + tag + ".msg").Url));
            Assert.Equal(letter.Subject, ((MailItem)AddInHost.Outlook.Session.OpenSharedItem(opened)).Subject);
            Assert.Equal(pdf, Download(tree.Single(e => e.Description == "Tilbud " + tag + ".pdf").Url));
            Assert.False(service.GetSharePointFile(store.BaseAddress + "/dms/0/Findes ikke.pdf").Succes);
            // Word, Excel and PowerPoint files open through OfficeInteractionFacade, which attaches
            // to the program with Marshal.GetActiveObject / Type.GetTypeFromProgID: COM activation
            // that Mono does not implement, so that step is not run here.
        }

        /// <summary>
        /// J20: a nested folder is created on a matter; two documents of another matter are
        /// copied to the matter (the originals stay), then moved into the new folder (the
        /// originals go); one is renamed keeping its extension and date, then deleted; moving a
        /// document onto itself changes nothing.
        /// </summary>
        [Fact]
        public void J20_FolderIsCreatedAndDocumentsCopiedMovedRenamedAndDeleted()
        {
            const string source = "10000-0002", target = "20000-0001";
            string folder = "Akter/" + tag;
            var transfer = new DocumentTransfer(service);
            string[] names = { "Bilag 1 " + tag + ".pdf", "Bilag 2 " + tag + ".docx" };
            byte[][] contents = names.Select(n => Encoding.UTF8.GetBytes("Indhold af " + n)).ToArray();
            for (int i = 0; i < names.Length; i++) FileOn(source, "Dokumenter", names[i], contents[i]);

            OperationResult created = service.CreateFolderInDMS(target, folder);
            Assert.True(created.Succes, string.Join(" ", created.MessageList));
            Assert.NotNull(store.Table("contFolders").SingleOrDefault(f => f.Is("contactNo", target) && f.Is("name", folder)));

            foreach (string name in names) Assert.True(transfer.Copy(Doc(transfer.FindDocument(source, "Dokumenter", name)), target, "Dokumenter", "", true).Succes);
            foreach (string name in names) Assert.True(transfer.Move(Doc(transfer.FindDocument(source, "Dokumenter", name)), target, folder, "", true).Succes);
            Assert.All(names, n => Assert.Null(transfer.FindDocument(source, "Dokumenter", n)));
            Assert.All(names, n => Assert.NotNull(transfer.FindDocument(target, "Dokumenter", n)));
            Assert.Equal(contents[1], Download(transfer.FindDocument(target, folder, names[1]).Url));

            ContactEntry moved = transfer.FindDocument(target, folder, names[0]);
            Assert.Equal("Svar " + tag + ".pdf", transfer.Rename(Doc(moved), "Svar " + tag).MessageList.Single());
            ContactEntry renamed = transfer.FindDocument(target, folder, "Svar " + tag + ".pdf");
            Assert.Null(transfer.FindDocument(target, folder, names[0]));
            Assert.Equal(moved.CreationTime, renamed.CreationTime);
            int entries = store.Table("contactEntries").Count;
            Assert.True(transfer.Move(Doc(renamed), target, folder, "", true).Succes);
            Assert.Equal(entries, store.Table("contactEntries").Count);

            Assert.True(service.DeleteDocument(renamed.ExternalDocumentId));
            Assert.Null(transfer.FindDocument(target, folder, renamed.Description));
        }

        /// <summary>
        /// J21: a mail made from the pane gets the matter's relations as To, Cc and Bcc (a
        /// relation without an e-mail adds nobody), and a filed Word document chosen "as PDF" is
        /// fetched, copied to the temp folder under its display name and converted.
        /// </summary>
        [Fact]
        public void J21_MailFromThePaneGetsRelationsAsRecipientsAndADocumentAsPdf()
        {
            ContactRelations[] relations = service.GetRelationsFromContact(Matter);
            MailItem mail = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);
            var outlook = new OutlookUtilies();
            outlook.AddRecepient(relations[0].ContactEmail, mail, OlMailRecipientType.olTo);
            outlook.AddRecepient(relations[1].ContactEmail, mail, OlMailRecipientType.olCC);
            outlook.AddRecepient(relations[2].ContactEmail, mail, OlMailRecipientType.olBCC);
            outlook.AddRecepient("", mail, OlMailRecipientType.olTo);

            Assert.Equal(new[] { relations[0].ContactEmail, relations[1].ContactEmail, relations[2].ContactEmail }, new[] { mail.To, mail.CC, mail.BCC });
            Assert.All(mail.Recipients.Cast<Recipient>(), r => Assert.True(r.Resolved));

            byte[] content = Encoding.UTF8.GetBytes("Processkrift " + tag);
            FileOn(Matter, "Dokumenter", "Processkrift " + tag + ".docx", content);
            // Main.getFileFromSharePoint (WPF) writes the fetched document to a temp file.
            string fetched = Path.Combine(Path.GetTempPath(), tag + ".docx");
            File.WriteAllBytes(fetched, Download(service.GetContactEntries(Matter).Single(e => e.Description == "Processkrift " + tag + ".docx").Url));
            OperationResult copy = new Utilities().CopyFileToTempFolder(fetched, "Processkrift til modpart " + tag);
            OperationResult converted = new WordInteraction().SaveWordDocAsPdf(copy.MessageList.Single());
            Assert.True(converted.Succes, string.Join(" ", converted.MessageList));
            Assert.Equal("Processkrift til modpart " + tag + ".pdf", Path.GetFileName(converted.MessageList.Single().Replace('\\', '/')));
            Assert.Equal(content, File.ReadAllBytes(converted.MessageList.Single()));
            // OutlookUtilies.AddAttachmentToMail, which attaches the file, names
            // System.Windows.MessageBox in its body and cannot run under Mono.
        }

        /// <summary>
        /// J22: the New interaction tab lists the templates, none for a merge group that has none
        /// (message 030, shown when none is chosen, has its text); a Word template merged for two recipients is filed as a Word
        /// document in the chosen folder and answered by its url in the document list, an e-mail
        /// template is logged as an interaction, and an empty matter number is refused.
        /// </summary>
        [Fact]
        public async Task J22_TemplatesMakeADocumentAndAMailInteraction()
        {
            InteractionTemplates[] templates = await service.GetInteractionTemplateAsync(null, false, true);
            Assert.Equal(new[] { "BREV", "FULDM", "MAILMP" }, templates.Select(t => t.Code).OrderBy(c => c));
            Assert.Empty(await service.GetInteractionTemplateAsync("PERSON", true, false));
            Assert.Empty(service.GetInteractionTemplate("PERSON", true, false));
            Assert.NotEmpty(Lang.main_ErrorMessage9 ?? "");

            string endFilename, templateFilename, mergeData, lineNo, outTemplate, outMerge;
            service.GetMergeDataDocument(Matter, "BREV", "1;2", "Brev " + tag, "Korrespondance", "JD", out endFilename, out templateFilename, out mergeData, out lineNo);
            ContactEntry document = service.GetContactEntries(Matter).Single(e => e.Url == endFilename);
            Assert.Equal(new[] { "Korrespondance", "Brev " + tag + ".docx" }, new[] { document.FolderName, document.Description });
            using (var package = new ZipArchive(new MemoryStream(Download(document.Url))))
            {
                Assert.Contains("wordprocessingml.document.main+xml", new StreamReader(package.GetEntry("[Content_Types].xml").Open()).ReadToEnd());
                Assert.Contains("Brev " + tag, new StreamReader(package.GetEntry("word/document.xml").Open()).ReadToEnd());
            }

            int entryNo = service.CreateMail(Matter, "MAILMP", "1;2", "Mail " + tag, "JD", out outTemplate, out outMerge);
            JObject logged = store.Table("interactionLog").Single(r => r.Int("entryNo") == entryNo);
            Assert.Equal(new[] { Matter, "MAILMP", "1;2" }, new[] { logged.Str("contactNo"), logged.Str("templateCode"), logged.Str("toContactList") });

            int documents = store.Table("contactEntries").Count;
            Assert.ThrowsAny<System.Exception>(() => service.GetMergeDataDocument("", "BREV", "0", "Brev", "Korrespondance", "JD", out endFilename, out templateFilename, out mergeData, out lineNo));
            Assert.Equal(documents, store.Table("contactEntries").Count);
        }

        /// <summary>
        /// J26: the DMS search finds the documents of every matter whose name holds the word, with
        /// their matter, folder and url; an empty search word starts no search.
        /// </summary>
        [Fact]
        public void J26_DmsSearchListsTheDocumentsOfAllMattersHoldingTheWord()
        {
            FileOn("10000-0002", "Dokumenter", "Lejekontrakt " + tag + ".pdf", Encoding.ASCII.GetBytes("%PDF " + tag));
            FileOn("20000-0001", "Korrespondance", "Svar lejekontrakt " + tag + ".pdf", Encoding.ASCII.GetBytes("%PDF " + tag));

            int searchEntryNo = service.SearchDMS(new SearchDMS { SearchWord = "lejekontrakt " + tag });
            List<DMSSearchLine> lines = service.DMSSearchLines(searchEntryNo);

            Assert.Equal(new[] { "10000-0002 Dokumenter", "20000-0001 Korrespondance" }, lines.Select(l => l.ContactNo + " " + l.FolderName).OrderBy(s => s));
            Assert.All(lines, l => Assert.NotNull(store.Table("contactEntries").SingleOrDefault(e => e.Is("url", l.Url))));
            Assert.Equal(0, service.SearchDMS(new SearchDMS { SearchWord = "" }));
        }

        private void FileOn(string contactNo, string folder, string fileName, byte[] content)
        {
            DateTime created = new DateTime(2024, 3, 1, 10, 0, 0);
            OperationResult filed = service.CreateContactEntryInDMS(contactNo, "jd@cronus-advokater.example", Path.GetFileNameWithoutExtension(fileName), fileName,
                created, folder, created, "", "", "", 0, fileName, Convert.ToBase64String(content), "");
            Assert.True(filed.Succes, string.Join(" ", filed.MessageList));
        }

        private byte[] Download(string url)
        {
            OperationResult file = service.GetSharePointFile(url);
            Assert.True(file.Succes, string.Join(" ", file.MessageList));
            return Convert.FromBase64String(file.MessageList.Single());
        }

        private static DocumentTransfer.Document Doc(ContactEntry entry)
        {
            return new DocumentTransfer.Document { ContactNo = entry.ContactNo, FolderName = entry.FolderName, FileName = entry.Description, Url = entry.Url, ExternalDocumentId = entry.ExternalDocumentId, CreationTime = entry.CreationTime };
        }
    }
}
