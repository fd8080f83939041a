using System;
using System.IO;
using System.Linq;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using NAVService = Cyvanor.Pritenia.Outlook.Service.NAVService;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    /// <summary>
    /// Copies, moves and renames filed documents. The back end has no call of its own for these,
    /// so each is built from the calls it has: the document is fetched (GetSharePointFile), filed
    /// again on the target contact and folder under the target name (CreateContactEntryInDMS), and
    /// for a move or rename the original is deleted (DeleteDocument). Used by Main's copy, move
    /// and rename panels; it names no WPF type.
    /// </summary>
    public class DocumentTransfer
    {
        private readonly NAVService _navService;

        public DocumentTransfer() : this(new NAVService())
        {
        }

        public DocumentTransfer(NAVService navService)
        {
            _navService = navService;
        }

        /// <summary>
        /// A filed document as the document tree knows it.
        /// </summary>
        public class Document
        {
            /// <summary>
            /// Contact (matter or client) the document is filed on.
            /// </summary>
            public string ContactNo { get; set; }

            /// <summary>
            /// Folder path, e.g. "Correspondence" or "Correspondence/2024".
            /// </summary>
            public string FolderName { get; set; }

            /// <summary>
            /// File name with extension (the entry's description).
            /// </summary>
            public string FileName { get; set; }

            /// <summary>
            /// The document's url (ContactEntry.Url), which GetSharePointFile reads.
            /// </summary>
            public string Url { get; set; }

            /// <summary>
            /// The id DeleteDocument takes (ContactEntry.ExternalDocumentId).
            /// </summary>
            public string ExternalDocumentId { get; set; }

            public DateTime CreationTime { get; set; }
        }

        /// <summary>
        /// Files a copy of the document on the target contact and folder. newFileName empty keeps
        /// the name; a new name without the document's extension gets it. keepDate keeps the
        /// creation time, otherwise the copy is dated now. On success MessageList[0] is the name
        /// the copy was filed under (the service may add " (2)" when the folder has the name).
        /// </summary>
        public OperationResult Copy(Document document, string targetContactNo, string targetFolder, string newFileName, bool keepDate)
        {
            var file = _navService.GetSharePointFile(document.Url);
            if (!file.Succes)
            {
                return file;
            }

            var fileName = TargetFileName(document.FileName, newFileName);
            var date = keepDate ? document.CreationTime.ToUniversalTime() : DateTime.UtcNow;

            return _navService.CreateContactEntryInDMS(targetContactNo, string.Empty, Path.GetFileNameWithoutExtension(fileName), fileName,
                date, targetFolder, date, string.Empty, string.Empty, string.Empty, 0, string.Empty, file.MessageList.First(), string.Empty);
        }

        /// <summary>
        /// Copies the document to the target contact and folder, then deletes the original. When
        /// the original cannot be deleted the copy stays and the result says so. Moving a document
        /// onto itself under its own name changes nothing.
        /// </summary>
        public OperationResult Move(Document document, string targetContactNo, string targetFolder, string newFileName, bool keepDate)
        {
            var fileName = TargetFileName(document.FileName, newFileName);
            if (string.Equals(document.ContactNo, targetContactNo, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(document.FolderName, targetFolder, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(document.FileName, fileName, StringComparison.Ordinal))
            {
                var unchanged = new OperationResult();
                unchanged.AddMessage(document.FileName);
                return unchanged;
            }

            var result = Copy(document, targetContactNo, targetFolder, newFileName, keepDate);
            if (!result.Succes)
            {
                return result;
            }

            if (!_navService.DeleteDocument(document.ExternalDocumentId))
            {
                result.Succes = false;
                result.AddMessage("The document was filed as '" + result.MessageList.First() + "', but the original '" +
                                  document.FileName + "' could not be deleted.");
            }

            return result;
        }

        /// <summary>
        /// Gives the document a new name in its own folder; its date is kept.
        /// </summary>
        public OperationResult Rename(Document document, string newFileName)
        {
            return Move(document, document.ContactNo, document.FolderName, newFileName, true);
        }

        /// <summary>
        /// The filed document of that name in that folder of the contact, or null.
        /// </summary>
        public ContactEntry FindDocument(string contactNo, string folderName, string fileName)
        {
            return _navService.GetContactEntries(contactNo)
                .LastOrDefault(e => !string.IsNullOrEmpty(e.Url) &&
                                    string.Equals(e.FolderName, folderName, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(e.Description, fileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The name a document is filed under: the current name when no new one is given,
        /// otherwise the new name cleaned of characters not allowed in file names and ending in
        /// the current extension (Utilities.GetNewFileName), e.g. "Letter.docx" + "Reply" gives
        /// "Reply.docx".
        /// </summary>
        public static string TargetFileName(string currentFileName, string newFileName)
        {
            if (string.IsNullOrWhiteSpace(newFileName))
            {
                return currentFileName;
            }

            return new Utilities().GetNewFileName(currentFileName, newFileName.Trim());
        }
    }
}
