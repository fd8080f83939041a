// Stands in for Business Central's document (DMS / SharePoint) functions; it is not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// Filing, chunked uploads, downloads, folders and generated documents. A filed document is a
    /// contactEntries row in its folder (folders also have a header row, Indentation = depth) with
    /// a url on this server; its bytes are kept in Store.Files.
    /// </summary>
    public static class Documents
    {
        public static void Register(Router router)
        {
            const string ws = "GetPriteniaFunctionsWS";
            router.Codeunit(ws, "GetSharePoint", SharePointPath);
            router.Codeunit(ws, "RefreshDMS", RefreshDms);
            router.Codeunit(ws, "CreateContEntryInDMS", CreateEntry);
            router.Codeunit(ws, "CreateContEntryInDMSwithID", CreateEntry);
            router.Codeunit(ws, "GetUploadId", UploadId);
            router.Codeunit(ws, "UploadChunk", UploadChunk);
            router.Codeunit(ws, "CreateLargeContEntryInDMS", CreateLargeEntry);
            router.Codeunit(ws, "GetSharePointFile", SharePointFile);
            router.Codeunit(ws, "DeleteDocument", DeleteDocument);
            router.Codeunit(ws, "CreateFolderInDMS", CreateFolder);
            router.Codeunit(ws, "CreateDocument", CreateDocument);
            router.Codeunit(ws, "CreateNewMail", CreateNewMail);
        }

        /// <summary>
        /// "siteUrl;siteRelativePath;folderRelativePath" of a matter's document library.
        /// </summary>
        private static JToken SharePointPath(BcRequest request)
        {
            string matterNo = request.Store.Contact(request.Required("MatterId")).Str("no");
            return request.Store.BaseAddress + "/dms;/sites/pritenia;Matters/" + matterNo;
        }

        /// <summary>
        /// Makes sure every folder of the contact has its header entry; true when done.
        /// </summary>
        private static JToken RefreshDms(BcRequest request)
        {
            string contactNo = request.Store.Contact(request.Required("ContactNo")).Str("no");
            foreach (JObject folder in request.Store.Table("contFolders").Where(f => f.Is("contactNo", contactNo)).ToList())
            {
                EnsureFolder(request.Store, contactNo, folder.Str("name"));
            }
            return true;
        }

        private static JToken CreateEntry(BcRequest request)
        {
            byte[] content = Decode(request.Required("ContentB64"));
            return StoreDocument(request, content).Str("description");
        }

        private static JToken UploadId(BcRequest request)
        {
            long id = request.Store.Uploads.Keys.DefaultIfEmpty(0).Max() + 1;
            request.Store.Uploads[id] = new StringBuilder();
            return id;
        }

        /// <summary>
        /// Appends one base64 chunk to the upload, in the order received.
        /// </summary>
        private static JToken UploadChunk(BcRequest request)
        {
            StringBuilder upload = Upload(request);
            upload.Append(request.Required("NewChunk"));
            return "true";
        }

        /// <summary>
        /// Files the joined chunks of an upload as one document.
        /// </summary>
        private static JToken CreateLargeEntry(BcRequest request)
        {
            StringBuilder upload = Upload(request);
            JObject entry = StoreDocument(request, Decode(upload.ToString()));
            request.Store.Uploads.Remove(long.Parse(request.Required("UploadId")));
            return entry.Str("description");
        }

        /// <summary>
        /// A filed document, given by its url, as base64.
        /// </summary>
        private static JToken SharePointFile(BcRequest request)
        {
            return Convert.ToBase64String(Content(request.Store, EntryByUrl(request.Store, request.Required("FileUrl"))));
        }

        private static JToken DeleteDocument(BcRequest request)
        {
            string id = request.Required("ExternalDocumentId");
            JObject entry = request.Store.Find("contactEntries", "externalDocumentId", id);
            if (entry == null)
            {
                throw BcException.NotFound("The document '" + id + "' does not exist.");
            }
            request.Store.Table("contactEntries").Remove(entry);
            request.Store.Files.Remove(entry.Int("entryNo"));
            return true;
        }

        /// <summary>
        /// Creates a folder (a/b/c creates the missing levels too) and answers with its path.
        /// </summary>
        private static JToken CreateFolder(BcRequest request)
        {
            string contactNo = request.Store.Contact(request.Required("ContactNo")).Str("no");
            string path = FolderPath(request.Str("FolderPath"));
            if (request.Store.Table("contFolders").Any(f => f.Is("contactNo", contactNo) && f.Is("name", path)))
            {
                throw BcException.BadRequest("The folder '" + path + "' already exists on " + contactNo + ".");
            }
            EnsureFolder(request.Store, contactNo, path);
            return path;
        }

        /// <summary>
        /// Merges a template for a contact into a new document filed in the folder, in the
        /// template's format (Excel: .xlsx, otherwise Word: .docx); the answer is its url as the
        /// document list gives it.
        /// </summary>
        private static JToken CreateDocument(BcRequest request)
        {
            Store store = request.Store;
            JObject contact = store.Contact(request.Required("ContactNo"));
            JObject template = Template(store, request.Required("TemplateCode"));
            string folder = request.Str("FolderName") == "" ? template.Str("defaultFolder") : request.Str("FolderName");
            string description = request.Str("Desc") == "" ? template.Str("description") : request.Str("Desc");
            string[] lines = { template.Str("dmDescription"), contact.Str("no") + " " + contact.Str("name"), "Til: " + request.Str("ToContactList"), "Underskriver: " + request.Str("Signer"), description };
            bool excel = template.Is("fileType", "Excel");
            JObject entry = AddDocument(store, contact.Str("no"), folder, description + (excel ? ".xlsx" : ".docx"), Package(lines, excel), DateTime.UtcNow);
            return entry.Str("url");
        }

        /// <summary>
        /// Logs a mail interaction from a template and answers with its entry number.
        /// </summary>
        private static JToken CreateNewMail(BcRequest request)
        {
            Store store = request.Store;
            JObject contact = store.Contact(request.Required("AboutContactNo"));
            JObject template = Template(store, request.Required("TemplateCode"));
            int entryNo = store.NextNo("interactionLog", "entryNo");
            store.Table("interactionLog").Add(new JObject
            {
                ["entryNo"] = entryNo,
                ["contactNo"] = contact.Str("no"),
                ["templateCode"] = template.Str("code"),
                ["toContactList"] = request.Str("ToContactList"),
                ["description"] = request.Str("Desc"),
                ["signer"] = request.Str("Signer"),
                ["userId"] = request.UserId
            });
            return entryNo;
        }

        /// <summary>
        /// GET /dms/{entryNo}/{name}: the document's bytes.
        /// </summary>
        public static BcResponse File(BcRequest request, string entryNo)
        {
            JObject entry = request.Store.Find("contactEntries", "entryNo", entryNo);
            if (entry == null || entry.Str("url") == "")
            {
                throw BcException.NotFound("The document " + entryNo + " does not exist.");
            }
            return BcResponse.Bytes(Content(request.Store, entry), "application/octet-stream");
        }

        private static JObject StoreDocument(BcRequest request, byte[] content)
        {
            string fileName = Path.GetFileName(request.Required("EmailFileName").Replace('\\', '/'));
            DateTime created;
            if (!DateTime.TryParse(request.Str("EmailCreatedDate"), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out created))
            {
                throw BcException.BadRequest("'" + request.Str("EmailCreatedDate") + "' is not a valid date and time.");
            }
            JObject entry = AddDocument(request.Store, request.Required("MatterId"), request.Str("FolderName"), fileName, content, created);
            entry.Put("emailFrom", request.Str("EmailFrom"));
            entry.Put("emailSubject", request.Str("EmailSubject"));
            entry.Put("emailTo", request.Str("EmailTo"));
            entry.Put("emailCC", request.Str("EmailCC"));
            entry.Put("emailBCC", request.Str("EmailBCC"));
            entry.Put("internetMessageId", request.Str("InternetMessageId"));
            return entry;
        }

        /// <summary>
        /// A new contact entry holding the bytes, in the folder (created when missing). A name
        /// already used in the folder gets " (2)", " (3)", … before its extension.
        /// </summary>
        public static JObject AddDocument(Store store, string contactNo, string folderPath, string fileName, byte[] content, DateTime created)
        {
            contactNo = store.Contact(contactNo).Str("no");
            string folder = FolderPath(folderPath);
            EnsureFolder(store, contactNo, folder);
            string name = fileName;
            for (int n = 2; store.Table("contactEntries").Any(e => e.Is("contactNo", contactNo) && e.Is("folderName", folder) && e.Is("description", name) && e.Str("url") != ""); n++)
            {
                name = Path.GetFileNameWithoutExtension(fileName) + " (" + n + ")" + Path.GetExtension(fileName);
            }
            int entryNo = store.NextNo("contactEntries", "entryNo");
            var entry = new JObject
            {
                ["entryNo"] = entryNo,
                ["contactNo"] = contactNo,
                ["folderName"] = folder,
                ["indentation"] = folder.Count(c => c == '/') + 1,
                ["description"] = name,
                ["creationTime"] = created.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["url"] = store.BaseAddress + "/dms/" + entryNo + "/" + Uri.EscapeDataString(name),
                ["dataSourceFile"] = "",
                ["externalDocumentId"] = Guid.NewGuid().ToString(),
                ["toolTip"] = name
            };
            store.Table("contactEntries").Add(entry);
            store.Files[entryNo] = content;
            return entry;
        }

        /// <summary>
        /// Adds the contFolders rows and header entries a folder path lacks, level by level.
        /// </summary>
        private static void EnsureFolder(Store store, string contactNo, string path)
        {
            string[] parts = path.Split('/');
            for (int level = 0; level < parts.Length; level++)
            {
                string prefix = string.Join("/", parts.Take(level + 1));
                if (!store.Table("contFolders").Any(f => f.Is("contactNo", contactNo) && f.Is("name", prefix)))
                {
                    store.Table("contFolders").Add(new JObject { ["contactNo"] = contactNo, ["name"] = prefix });
                }
                if (!store.Table("contactEntries").Any(e => e.Is("contactNo", contactNo) && e.Is("folderName", prefix) && e.Str("url") == ""))
                {
                    store.Table("contactEntries").Add(new JObject
                    {
                        ["entryNo"] = store.NextNo("contactEntries", "entryNo"),
                        ["contactNo"] = contactNo,
                        ["folderName"] = prefix,
                        ["indentation"] = level,
                        ["description"] = parts[level],
                        ["creationTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        ["url"] = "",
                        ["dataSourceFile"] = "",
                        ["externalDocumentId"] = "",
                        ["toolTip"] = parts[level]
                    });
                }
            }
        }

        /// <summary>
        /// A folder path without empty levels; 400 when nothing is left.
        /// </summary>
        private static string FolderPath(string path)
        {
            string clean = string.Join("/", (path ?? "").Replace('\\', '/').Split('/').Select(p => p.Trim()).Where(p => p != ""));
            if (clean == "")
            {
                throw BcException.BadRequest("The folder name must not be empty.");
            }
            return clean;
        }

        private static JObject EntryByUrl(Store store, string url)
        {
            JObject entry = store.Table("contactEntries").FirstOrDefault(e => e.Str("url") != "" && (e.Is("url", url) || Uri.UnescapeDataString(e.Str("url")).Equals(Uri.UnescapeDataString(url), StringComparison.OrdinalIgnoreCase)));
            if (entry == null)
            {
                throw BcException.NotFound("The file '" + url + "' was not found in the document library.");
            }
            return entry;
        }

        /// <summary>
        /// The bytes filed for an entry; an entry of the data file has none, so a PDF is made from
        /// its fields.
        /// </summary>
        private static byte[] Content(Store store, JObject entry)
        {
            byte[] bytes;
            if (store.Files.TryGetValue(entry.Int("entryNo"), out bytes))
            {
                return bytes;
            }
            return Pdf.FromLines(entry.Str("description"), new[]
            {
                "Sag: " + entry.Str("contactNo"),
                "Mappe: " + entry.Str("folderName"),
                "Oprettet: " + entry.Str("creationTime")
            });
        }

        private static StringBuilder Upload(BcRequest request)
        {
            long id;
            long.TryParse(request.Required("UploadId"), out id);
            StringBuilder upload;
            if (!request.Store.Uploads.TryGetValue(id, out upload))
            {
                throw BcException.NotFound("The upload " + id + " does not exist.");
            }
            return upload;
        }

        private static byte[] Decode(string base64)
        {
            try
            {
                return Convert.FromBase64String(base64);
            }
            catch (FormatException)
            {
                throw BcException.BadRequest("The content is not valid base64.");
            }
        }

        private static JObject Template(Store store, string code)
        {
            JObject template = store.Find("interactionTemplates", "code", code);
            if (template == null)
            {
                throw BcException.NotFound("The interaction template '" + code + "' does not exist.");
            }
            return template;
        }

        /// <summary>
        /// A minimal Office Open XML package of the lines: a Word document with a paragraph per
        /// line, or an Excel workbook with a cell per line in column A.
        /// </summary>
        private static byte[] Package(string[] lines, bool excel)
        {
            const string schemas = "http://schemas.openxmlformats.org/", office = "application/vnd.openxmlformats-officedocument.";
            const string relationships = "<Relationships xmlns=\"" + schemas + "package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + schemas + "officeDocument/2006/relationships/{0}\" Target=\"{1}\"/></Relationships>";
            var parts = new List<string[]>(); // name, content type (none for relationships), XML
            if (excel)
            {
                parts.Add(new[] { "xl/workbook.xml", office + "spreadsheetml.sheet.main+xml", "<workbook xmlns=\"" + schemas + "spreadsheetml/2006/main\" xmlns:r=\"" + schemas + "officeDocument/2006/relationships\"><sheets><sheet name=\"Ark1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>" });
                parts.Add(new[] { "xl/_rels/workbook.xml.rels", null, string.Format(relationships, "worksheet", "worksheets/sheet1.xml") });
                parts.Add(new[] { "xl/worksheets/sheet1.xml", office + "spreadsheetml.worksheet+xml", "<worksheet xmlns=\"" + schemas + "spreadsheetml/2006/main\"><sheetData>" +
                    string.Concat(lines.Select((line, i) => "<row r=\"" + (i + 1) + "\"><c r=\"A" + (i + 1) + "\" t=\"inlineStr\"><is><t>" + SecurityElement.Escape(line) + "</t></is></c></row>")) + "</sheetData></worksheet>" });
            }
            else
            {
                parts.Add(new[] { "word/document.xml", office + "wordprocessingml.document.main+xml", "<w:document xmlns:w=\"" + schemas + "wordprocessingml/2006/main\"><w:body>" +
                    string.Concat(lines.Select(line => "<w:p><w:r><w:t xml:space=\"preserve\">" + SecurityElement.Escape(line) + "</w:t></w:r></w:p>")) + "</w:body></w:document>" });
            }
            parts.Add(new[] { "_rels/.rels", null, string.Format(relationships, "officeDocument", parts[0][0]) });
            parts.Add(new[] { "[Content_Types].xml", null, "<Types xmlns=\"" + schemas + "package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                string.Concat(parts.Where(part => part[1] != null).Select(part => "<Override PartName=\"/" + part[0] + "\" ContentType=\"" + part[1] + "\"/>")) + "</Types>" });
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (string[] part in parts)
                    {
                        using (var writer = new StreamWriter(zip.CreateEntry(part[0]).Open(), new UTF8Encoding(false)))
                        {
                            writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + part[2]);
                        }
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
