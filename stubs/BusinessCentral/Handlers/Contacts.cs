// Stands in for Business Central's contact functions (PriteniaWSContactFunctions); it is not the real service.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral.Handlers
{
    /// <summary>
    /// Relations, contact persons and the party editor: contactSearches and contactPersons rows are
    /// staging rows that UpdateContact and UpdateContPerson turn into contacts.
    /// </summary>
    public static class Contacts
    {
        private static readonly string[] ContactFields = { "address", "address2", "postCode", "city", "phoneNo", "mobilePhoneNo", "email", "vatNo", "civilRegistrationNo", "countryCode", "kobNo" };
        private static readonly string[] PersonFields = { "name", "name2", "address", "address2", "city", "phoneNo", "postCode", "email", "mobilePhoneNo" };

        public static void Register(Router router)
        {
            const string ws = "PriteniaWSContactFunctions";
            router.Codeunit(ws, "DeleteRelation", DeleteRelation);
            router.Codeunit(ws, "BuildContactPersons", BuildContactPersons);
            router.Codeunit(ws, "DeleteContactPerson", DeleteContactPerson);
            router.Codeunit(ws, "UpdateContact", UpdateContact);
            router.Codeunit(ws, "UpdateContPerson", UpdateContPerson);
            router.Codeunit(ws, "GetContactSearch", GetContactSearch);
            router.Codeunit(ws, "CreateRelation", CreateRelation);
            router.Codeunit(ws, "UpdateRelation", UpdateRelation);
        }

        private static JToken DeleteRelation(BcRequest request)
        {
            request.Store.Table("contactRelations").Remove(Relation(request.Store, request.Int("RelationNo")));
            return null;
        }

        /// <summary>
        /// Rebuilds the contactPersons rows of a company (or of a person's company) from its
        /// person contacts.
        /// </summary>
        private static JToken BuildContactPersons(BcRequest request)
        {
            Store store = request.Store;
            JObject contact = store.Contact(request.Required("ContactNo"));
            string companyNo = contact.Str("companyNo") == "" ? contact.Str("no") : contact.Str("companyNo");
            store.Table("contactPersons").RemoveAll(p => p.Is("companyNo", companyNo));
            foreach (JObject person in store.Table("contacts").Where(c => c.Is("contactType", "PERSON") && c.Is("companyNo", companyNo)))
            {
                var row = new JObject { ["id"] = Guid.NewGuid().ToString(), ["contactNo"] = person.Str("no"), ["companyNo"] = companyNo };
                foreach (string field in PersonFields)
                {
                    row[field] = person.Str(field);
                }
                row["countryRegionCode"] = person.Str("countryCode");
                store.Table("contactPersons").Add(row);
            }
            return null;
        }

        private static JToken DeleteContactPerson(BcRequest request)
        {
            Store store = request.Store;
            JObject person = store.Contact(request.Required("ContactPersonNo"));
            if (!person.Is("contactType", "PERSON"))
            {
                throw BcException.BadRequest("The contact '" + person.Str("no") + "' is not a contact person.");
            }
            store.Table("contacts").Remove(person);
            foreach (JObject relation in store.Table("contactRelations").Where(r => r.Is("attentionNo", person.Str("no"))))
            {
                relation.Put("attentionNo", "");
                relation.Put("attention", "");
            }
            return null;
        }

        /// <summary>
        /// Turns the user's contactSearches row into a contact (new, or the one it names) and
        /// answers with the contact's number. Line 0 means the user's only row.
        /// </summary>
        private static JToken UpdateContact(BcRequest request)
        {
            Store store = request.Store;
            int lineNo = request.Int("SearchLineNo");
            var rows = store.Table("contactSearches").Where(r => r.Is("userId", request.UserId)).ToList();
            JObject row = rows.FirstOrDefault(r => r.Int("lineNo") == lineNo) ?? (lineNo == 0 && rows.Count == 1 ? rows[0] : null);
            if (row == null)
            {
                throw BcException.NotFound("The search line " + lineNo + " does not exist.");
            }
            if (row.Str("contactName") == "")
            {
                throw BcException.BadRequest("The contact must have a name.");
            }
            JObject contact = row.Str("contactNo") == "" ? null : store.Contact(row.Str("contactNo"));
            if (contact == null)
            {
                string type = row.Str("contactType") == "" ? "VIRKSOMHED" : row.Str("contactType").ToUpperInvariant();
                string no = type == "PERSON" ? store.NextCode("contacts", "no", "KP", 4) : store.NextCode("contacts", "no", "K", 5);
                contact = new JObject
                {
                    ["no"] = no,
                    ["contactType"] = type,
                    ["contactTypeDesc"] = type == "PERSON" ? "Person" : "Virksomhed",
                    ["companyNo"] = type == "PERSON" && row.Str("companyNo") != "" ? row.Str("companyNo") : no
                };
                store.Table("contacts").Add(contact);
            }
            contact.Put("name", row.Str("contactName"));
            contact.Put("name2", row.Str("contactName2"));
            foreach (string field in ContactFields)
            {
                contact.Put(field, row.Str(field));
            }
            row.Put("contactNo", contact.Str("no"));
            return contact.Str("no");
        }

        /// <summary>
        /// Turns a contactPersons row into a person contact of the company: with no ContactNo the
        /// company's new row (without a contact) becomes a new contact, else the named contact
        /// gets the row's fields. Answers with the person's contact number.
        /// </summary>
        private static JToken UpdateContPerson(BcRequest request)
        {
            Store store = request.Store;
            string companyNo = store.Contact(request.Required("CompanyNo")).Str("no");
            string contactNo = request.Str("ContactNo");
            JObject row = store.Table("contactPersons").LastOrDefault(p => p.Is("companyNo", companyNo) && p.Is("contactNo", contactNo));
            if (row == null)
            {
                throw BcException.NotFound(contactNo == "" ? "The company '" + companyNo + "' has no new contact person." : "The contact person '" + contactNo + "' does not exist.");
            }
            JObject person;
            if (contactNo == "")
            {
                person = new JObject { ["no"] = store.NextCode("contacts", "no", "KP", 4), ["contactType"] = "PERSON", ["contactTypeDesc"] = "Person", ["companyNo"] = companyNo };
                store.Table("contacts").Add(person);
                row.Put("contactNo", person.Str("no"));
            }
            else
            {
                person = store.Contact(contactNo);
            }
            foreach (string field in PersonFields)
            {
                person.Put(field, row.Str(field));
            }
            person.Put("countryCode", row.Str("countryRegionCode"));
            return person.Str("no");
        }

        /// <summary>
        /// Puts a contact into a new contactSearches row of the user (for editing) and answers
        /// with its line number.
        /// </summary>
        private static JToken GetContactSearch(BcRequest request)
        {
            Store store = request.Store;
            JObject contact = store.Contact(request.Required("ContactNo"));
            var rows = store.Table("contactSearches");
            rows.RemoveAll(r => r.Is("userId", request.UserId) && r.Is("contactNo", contact.Str("no")));
            JObject row = Search.ContactSearchRow(contact, store.Find("contacts", "no", contact.Str("companyNo")));
            int lineNo = rows.Where(r => r.Is("userId", request.UserId)).Select(r => r.Int("lineNo")).DefaultIfEmpty(0).Max() + 10000;
            row.Put("id", Guid.NewGuid().ToString());
            row.Put("lineNo", lineNo);
            row.Put("userId", request.UserId);
            rows.Add(row);
            return lineNo;
        }

        /// <summary>
        /// Relates a contact (and, optionally, one of its persons) to a matter; answers with the
        /// new relation number.
        /// </summary>
        private static JToken CreateRelation(BcRequest request)
        {
            Store store = request.Store;
            string matterNo = store.Contact(request.Required("MatterNo")).Str("no");
            JObject contact = store.Contact(request.Required("ContactNo"));
            string type = RelationType(store, request.Required("RelationType")).Str("code");
            if (store.Table("contactRelations").Any(r => r.Is("contact1", matterNo) && r.Is("contact2", contact.Str("no")) && r.Is("relation", type) && r.Is("attentionNo", request.Str("ContactPersonNo"))))
            {
                throw BcException.BadRequest("The relation already exists on " + matterNo + ".");
            }
            var relation = new JObject { ["relationNo"] = store.NextNo("contactRelations", "relationNo"), ["contact1"] = matterNo, ["vmCaseId"] = matterNo, ["reference"] = "" };
            Fill(store, relation, contact, request.Str("ContactPersonNo"), type);
            store.Table("contactRelations").Add(relation);
            return relation.Int("relationNo");
        }

        private static JToken UpdateRelation(BcRequest request)
        {
            Store store = request.Store;
            JObject relation = Relation(store, request.Int("RelationNo"));
            if (!relation.Is("contact1", request.Required("MatterNo")))
            {
                throw BcException.BadRequest("The relation " + relation.Str("relationNo") + " does not belong to " + request.Str("MatterNo") + ".");
            }
            JObject contact = store.Contact(request.Str("ContactNo") == "" ? relation.Str("contact2") : request.Str("ContactNo"));
            Fill(store, relation, contact, request.Str("ContactPersonNo"), RelationType(store, request.Required("RelationType")).Str("code"));
            return true;
        }

        private static void Fill(Store store, JObject relation, JObject contact, string personNo, string type)
        {
            JObject person = personNo == "" ? null : store.Contact(personNo);
            relation.Put("contact2", contact.Str("no"));
            relation.Put("contact2name", contact.Str("name"));
            relation.Put("contact2companyName", (store.Find("contacts", "no", contact.Str("companyNo")) ?? contact).Str("name"));
            relation.Put("contactType", contact.Str("contactType"));
            relation.Put("relation", type);
            relation.Put("relationDescription", RelationType(store, type).Str("description").ToUpperInvariant());
            relation.Put("attentionNo", person == null ? "" : person.Str("no"));
            relation.Put("attention", person == null ? "" : person.Str("name"));
            relation.Put("dmDescription", contact.Str("no") + " : " + contact.Str("name"));
            relation.Put("contactEmail", person == null ? contact.Str("email") : person.Str("email"));
        }

        private static JObject Relation(Store store, int relationNo)
        {
            JObject relation = store.Table("contactRelations").FirstOrDefault(r => r.Int("relationNo") == relationNo);
            if (relation == null)
            {
                throw BcException.NotFound("The relation " + relationNo + " does not exist.");
            }
            return relation;
        }

        private static JObject RelationType(Store store, string code)
        {
            JObject type = store.Find("relationTypes", "code", code);
            if (type == null)
            {
                throw BcException.NotFound("The relation type '" + code + "' does not exist.");
            }
            return type;
        }
    }
}
