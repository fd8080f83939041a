// Stands in for Business Central's search functions; it is not the real service.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// Matter, contact and DMS searches: each fills the user's result rows from the store and
    /// answers with its status; the client then reads the rows from the page.
    /// </summary>
    public static class Search
    {
        public static void Register(Router router)
        {
            router.Codeunit("GetPriteniaFunctionsWS", "DoSearch", DoSearch);
            router.Codeunit("GetPriteniaFunctionsWS", "GetMatterListFromEmail_996172203", MatterListFromEmail);
            router.Codeunit("GetPriteniaFunctionsWS", "GetCaseNoFromDocumentFileName", CaseNoFromFileName);
            router.Codeunit("GetPriteniaFunctionsWS", "SearchDMS", SearchDms);
            router.Codeunit("PriteniaWSContactFunctions", "DoSearch", DoContactSearch);
        }

        /// <summary>
        /// Matters and clients whose number or name holds the search word, as the user's
        /// searchResults rows (myUserId).
        /// </summary>
        private static JToken DoSearch(BcRequest request)
        {
            string word = request.Required("SearchWord").Trim();
            Store store = request.Store;
            List<JObject> results = store.Table("searchResults");
            results.RemoveAll(r => r.Is("myUserId", request.UserId));

            foreach (JObject job in store.Table("jobs").Where(j => Holds(word, j.Str("no"), j.Str("description"), j.Str("billToCustomerNo"), j.Str("clientName"))))
            {
                JObject contact = store.Find("contacts", "no", job.Str("no"));
                results.Add(Result(request.UserId, job.Str("no"), job.Str("description"), job.Str("billToCustomerNo"), job.Str("clientName"),
                    contact == null ? store.LegalSetup.Str("jobContactType") : contact.Str("contactType"), job.Bool("blocked")));
            }
            string clientType = store.LegalSetup.Str("clientContactType");
            foreach (JObject client in store.Table("contacts").Where(c => c.Is("contactType", clientType) && Holds(word, c.Str("no"), c.Str("name"))))
            {
                results.Add(Result(request.UserId, client.Str("no"), client.Str("name"), client.Str("no"), client.Str("name"), clientType, false));
            }
            return "SearchDone";
        }

        private static JObject Result(string userId, string matterId, string matterName, string clientNo, string clientName, string contactType, bool blocked)
        {
            return new JObject
            {
                ["myUserId"] = userId,
                ["matterId"] = matterId,
                ["matterName"] = matterName,
                ["clientNo"] = clientNo,
                ["clientName"] = clientName,
                ["contactType"] = contactType,
                ["blocked"] = blocked
            };
        }

        /// <summary>
        /// Open matters a mail is about: matter numbers in the subject, then the matters of the
        /// client or related party the sender belongs to; joined by ¤.
        /// </summary>
        private static JToken MatterListFromEmail(BcRequest request)
        {
            Store store = request.Store;
            string email = request.Str("Email");
            string subject = request.Str("EmailSubject");
            string archived = store.LegalSetup.Str("archiveJobContactType");
            var open = store.Table("jobs").Where(j => !j.Bool("blocked") && !(store.Find("contacts", "no", j.Str("no")) ?? new JObject()).Is("contactType", archived)).ToList();

            var matters = open.Where(j => subject.IndexOf(j.Str("no"), StringComparison.OrdinalIgnoreCase) >= 0).Select(j => j.Str("no")).ToList();
            if (email != "")
            {
                var senders = store.Table("contacts").Where(c => c.Is("email", email)).ToList();
                var companies = senders.Select(c => c.Str("companyNo")).ToList();
                matters.AddRange(open.Where(j => companies.Contains(j.Str("billToCustomerNo"))).Select(j => j.Str("no")));
                matters.AddRange(store.Table("contactRelations")
                    .Where(r => r.Is("contactEmail", email) || senders.Any(s => r.Is("contact2", s.Str("no")) || r.Is("attentionNo", s.Str("no"))))
                    .Select(r => r.Str("contact1")).Where(no => open.Any(j => j.Is("no", no))));
            }
            return string.Join("¤", matters.Distinct());
        }

        /// <summary>
        /// The matter a document file name starts with, e.g. "10000-0001 Brev" gives 10000-0001;
        /// empty when none does.
        /// </summary>
        private static JToken CaseNoFromFileName(BcRequest request)
        {
            string fileName = request.Required("FileName");
            JObject job = request.Store.Table("jobs").OrderByDescending(j => j.Str("no").Length)
                .FirstOrDefault(j => fileName.StartsWith(j.Str("no"), StringComparison.OrdinalIgnoreCase));
            return job == null ? "" : job.Str("no");
        }

        /// <summary>
        /// Filed documents whose name holds the word, as dmsSearchLines rows under a new search
        /// entry number, which is the answer.
        /// </summary>
        private static JToken SearchDms(BcRequest request)
        {
            string word = request.Required("SearchWord");
            Store store = request.Store;
            int searchEntryNo = store.NextNo("dmsSearchLines", "searchEntryNo");
            int lineNo = 0;
            foreach (JObject entry in store.Table("contactEntries").Where(e => e.Str("url") != "" && Holds(word, e.Str("description"))))
            {
                lineNo += 10000;
                store.Table("dmsSearchLines").Add(new JObject
                {
                    ["searchEntryNo"] = searchEntryNo,
                    ["lineNo"] = lineNo,
                    ["contactNo"] = entry.Str("contactNo"),
                    ["description"] = entry.Str("description"),
                    ["folderName"] = entry.Str("folderName"),
                    ["url"] = entry.Str("url")
                });
            }
            return searchEntryNo;
        }

        /// <summary>
        /// Party search: SearchType 0 own contacts, 1 the DataWatch register, 2 employees. The hits
        /// become the user's contactSearches rows.
        /// </summary>
        private static JToken DoContactSearch(BcRequest request)
        {
            string word = request.Required("SearchWord").Trim();
            int searchType = request.Int("SearchType");
            Store store = request.Store;
            List<JObject> rows = store.Table("contactSearches");
            rows.RemoveAll(r => r.Is("userId", request.UserId));
            var hits = new List<JObject>();
            if (searchType == 0)
            {
                var jobTypes = new[] { store.LegalSetup.Str("jobContactType"), store.LegalSetup.Str("archiveJobContactType") };
                foreach (JObject c in store.Table("contacts").Where(c => !jobTypes.Contains(c.Str("contactType")) && Holds(word, c.Str("no"), c.Str("name"), c.Str("email"), c.Str("phoneNo"))))
                {
                    JObject company = store.Find("contacts", "no", c.Str("companyNo"));
                    hits.Add(ContactSearchRow(c, company));
                }
            }
            else if (searchType == 1)
            {
                foreach (JObject d in store.Table("dataWatch").Where(d => Holds(word, d.Str("contactName"), d.Str("vatNo"), d.Str("kobNo"))))
                {
                    var row = (JObject)d.DeepClone();
                    row.Put("contactType", "VIRKSOMHED");
                    row.Put("dataWatch", true);
                    hits.Add(row);
                }
            }
            else if (searchType == 2)
            {
                foreach (JObject e in store.Table("employees").Where(e => Holds(word, e.Str("no"), e.Str("empFullName"))))
                {
                    hits.Add(new JObject { ["contactName"] = e.Str("empFullName"), ["contactType"] = "PERSON", ["companyName"] = store.Table("companies").First().Str("displayName") });
                }
            }
            else
            {
                throw BcException.BadRequest("The search type " + searchType + " is not known.");
            }
            int lineNo = 0;
            foreach (JObject hit in hits)
            {
                lineNo += 10000;
                hit.Put("id", Guid.NewGuid().ToString());
                hit.Put("lineNo", lineNo);
                hit.Put("userId", request.UserId);
                hit.Put("emphasize", hit.Str("contactName").StartsWith(word, StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                rows.Add(hit);
            }
            return "SearchDone";
        }

        /// <summary>
        /// A contactSearches row holding the fields of a contact (and of its company).
        /// </summary>
        public static JObject ContactSearchRow(JObject contact, JObject company)
        {
            return new JObject
            {
                ["contactNo"] = contact.Str("no"),
                ["contactName"] = contact.Str("name"),
                ["contactName2"] = contact.Str("name2"),
                ["contactType"] = contact.Str("contactType"),
                ["address"] = contact.Str("address"),
                ["address2"] = contact.Str("address2"),
                ["postCode"] = contact.Str("postCode"),
                ["city"] = contact.Str("city"),
                ["companyNo"] = contact.Str("companyNo"),
                ["companyName"] = company == null ? "" : company.Str("name"),
                ["vatNo"] = contact.Str("vatNo"),
                ["civilRegistrationNo"] = contact.Str("civilRegistrationNo"),
                ["countryCode"] = contact.Str("countryCode") == "" ? "DK" : contact.Str("countryCode"),
                ["kobNo"] = contact.Str("kobNo"),
                ["email"] = contact.Str("email"),
                ["mobilePhoneNo"] = contact.Str("mobilePhoneNo"),
                ["emphasize"] = 0,
                ["dataWatch"] = false,
                ["phoneNo"] = contact.Str("phoneNo")
            };
        }

        /// <summary>
        /// True when any of the values holds the word (case ignored).
        /// </summary>
        public static bool Holds(string word, params string[] values)
        {
            return values.Any(v => (v ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
