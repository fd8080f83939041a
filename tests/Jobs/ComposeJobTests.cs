using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities.OfficeInteraction;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// The compose form region's dialogs, J12 and J13. The region (WinForms hosting WPF) and its
    /// dialogs cannot load under Mono; the tests start with the documents or relations the dialog
    /// hands on and run the code beneath FormRegion.AddAttachement and Add_RemoveMailRecepient.
    /// </summary>
    [Collection("BusinessCentral")]
    public class ComposeJobTests
    {
        private const string Matter = "10000-0001";

        public ComposeJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
        }

        /// <summary>
        /// J12: two matter documents are downloaded for the draft and the Word one converted to PDF (the
        /// attaching itself names WPF).
        /// </summary>
        [Fact]
        public async Task J12_MatterDocumentsAreFetchedAndConvertedForTheDraft()
        {
            List<ContactEntry> documents = await NAVService.Instance.GetContactEntriesAsync(Matter);
            ContactEntry letter = documents.First(d => d.Description == "Brev til klient 04.docx");
            ContactEntry pleading = documents.First(d => d.Description == "Processkrift 02.pdf");
            var utilities = new Utilities();

            // OutlookUtilies.AddAttachmentToMail names System.Windows.MessageBox (WPF) and cannot
            // run under Mono; its steps before Attachments.Add are run here, up to the files it
            // would attach.
            byte[] letterBytes;
            string letterFile = Download(letter, out letterBytes);
            byte[] pleadingBytes;
            string pleadingFile = Download(pleading, out pleadingBytes);
            OperationResult letterCopy = utilities.CopyFileToTempFolder(letterFile, letter.Description);
            OperationResult letterPdf = new WordInteraction().SaveWordDocAsPdf(letterCopy.MessageList.First());
            OperationResult pleadingCopy = utilities.CopyFileToTempFolder(pleadingFile, pleading.Description);

            Assert.True(letterPdf.Succes, string.Join(" ", letterPdf.MessageList));
            Assert.Equal("Brev til klient 04.pdf", FileName(letterPdf.MessageList.First()));
            Assert.Equal(letterBytes, File.ReadAllBytes(letterPdf.MessageList.First()));
            Assert.Equal("Processkrift 02.pdf", FileName(pleadingCopy.MessageList.First()));
            Assert.Equal(pleadingBytes, File.ReadAllBytes(pleadingCopy.MessageList.First()));
        }

        /// <summary>
        /// Main.getFileFromSharePoint (in Main, a WPF class): the document, downloaded as base64,
        /// written to a new folder of the Pritenia temp directory.
        /// </summary>
        private static string Download(ContactEntry document, out byte[] bytes)
        {
            OperationResult download = NAVService.Instance.GetSharePointFile(document.Url);
            Assert.True(download.Succes, string.Join(" ", download.MessageList));
            string folder = new Utilities().GetTempPriteniaDirectory() + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(folder);
            string file = folder + "\\" + document.Description;
            bytes = Convert.FromBase64String(download.MessageList.First());
            File.WriteAllBytes(file, bytes);
            return file;
        }

        private static string FileName(string path)
        {
            return path.Split('\\', '/').Last();
        }

        /// <summary>
        /// J13: matter relations become To and Cc recipients of the draft and one is taken off again; an
        /// empty address adds nothing.
        /// </summary>
        [Fact]
        public void J13_AddAndRemoveMatterRelationsAsRecipients()
        {
            ContactRelations[] relations = NAVService.Instance.GetRelationsFromContact(Matter);
            string counterparty = relations.Single(r => r.Contact2 == "K00100").ContactEmail;
            string opposingLawyer = relations.Single(r => r.Contact2 == "K00200").ContactEmail;
            string client = relations.Single(r => r.Contact2 == "10000").ContactEmail;
            MailItem draft = AddInHost.Outlook.CreateItem(OlItemType.olMailItem);
            var outlook = new OutlookUtilies();

            outlook.AddRecepient(counterparty, draft, OlMailRecipientType.olTo);
            outlook.AddRecepient(opposingLawyer, draft, OlMailRecipientType.olCC);
            outlook.AddRecepient(client, draft, OlMailRecipientType.olCC);
            outlook.AddRecepient("", draft, OlMailRecipientType.olCC);
            outlook.RemoveRecepient(counterparty, draft, OlMailRecipientType.olCC);
            outlook.RemoveRecepient(opposingLawyer, draft, OlMailRecipientType.olCC);

            var recipients = draft.Recipients.Cast<Recipient>().Select(r => r.Address + "/" + (OlMailRecipientType)r.Type).ToList();
            Assert.Equal(new[] { counterparty + "/olTo", client + "/olCC" }, recipients);
        }
    }
}
