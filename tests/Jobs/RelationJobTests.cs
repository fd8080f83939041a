/*
 * Runs the party-and-relation job against the Business Central stub: the test makes the NAVService
 * calls that the party editor and the Relations tab make, in their order, and checks each effect
 * in the stub's Store tables. Each step feeds the next. The created party's number is used for its
 * contact persons, the first person's number for the relation, and the stored relation's number
 * for its update and delete. The party name gets a random suffix, so each run creates a party with
 * its own name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// Sharing this collection with the other Business Central tests keeps xUnit from running them
    /// in parallel against the same stub.
    /// </summary>
    [Collection("BusinessCentral")]
    public class RelationJobTests
    {
        /// <summary>
        /// The matter is contact1 of the relation, and it is also passed to both relation listings.
        /// </summary>
        private const string Matter = "10000-0001";
        private readonly Store store;

        public RelationJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
        }

        /// <summary>
        /// J18: as the party editor (PartCreation) and the Relations tab hand it on, a search
        /// finds a party; a new party is created, then edited; it gets two contact persons (a third,
        /// added and deleted in the same pass, is gone), is
        /// related to the matter (a second, identical relation is refused), the relation is
        /// changed, listed and deleted, and a contact person is deleted.
        /// </summary>
        [Fact]
        public async Task J18_PartyWithPersonsIsRelatedToTheMatterChangedListedAndRemoved()
        {
            NAVService service = NAVServiceRepository.NAVService;
            string error;
            Assert.Contains(service.GetRelationTypes(), t => t.Code == "MODADV");
            Assert.Contains(service.SearchContact("Modpart Entreprise", 0), c => c.ContactNo == "K00100");

            string name = "Byggerådgivning " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var party = new ContactSearch { UserId = service.OutlookUserId, ContactName = name, Address = "Vestergade 4", PostCode = "8000", City = "Aarhus C", CountryCode = "DK", Email = "post@bygraad.example" };
            // The party goes by ref, and its ContactNo is read right after, so the call is what
            // fills in the new number.
            Assert.True(service.CreatePartyInformation(ref party, out error), error);
            Assert.Equal(name, store.Contact(party.ContactNo).Str("name"));

            ContactSearch edited = service.GetContactSearch(party.ContactNo);
            edited.City = "Risskov";
            // The line number passed back comes from the record that GetContactSearch read.
            Assert.True(service.UpdatePartyInformation(edited, edited.LineNo, out error), error);
            Assert.Equal("Risskov", store.Contact(party.ContactNo).Str("city"));

            // The third person is both New and Delete, so it is added and removed in one
            // HandleContactPersons pass.
            var persons = new ObservableCollection<ContactPerson>
            {
                new ContactPerson { New = true, CompanyNo = party.ContactNo, Name = "Karen Vinther", Email = "kv@bygraad.example" },
                new ContactPerson { New = true, CompanyNo = party.ContactNo, Name = "Ole Brandt", Email = "ob@bygraad.example" },
                new ContactPerson { New = true, Delete = true, CompanyNo = party.ContactNo, Name = "Ole Brant" }
            };
            bool changed;
            // The list goes by ref, and persons[0].ContactNo is used later, so this call gives the
            // new persons their numbers.
            Assert.True(service.HandleContactPersons(ref persons, out changed, out error), error);
            Assert.Equal(new[] { "Karen Vinther", "Ole Brandt" }, service.GetContactPersons(party.ContactNo).Select(p => p.Name).OrderBy(n => n));
            ContactPersons second = service.GetContactPersons(party.ContactNo).Single(p => p.Name == "Ole Brandt");

            Assert.True(service.CreateContactRelation(Matter, party.ContactNo, persons[0].ContactNo, "MODPART", out error), error);
            // The same matter, party, person and type a second time must be refused with an
            // "already exists" error.
            Assert.False(service.CreateContactRelation(Matter, party.ContactNo, persons[0].ContactNo, "MODPART", out error));
            Assert.Contains("already exists", error);
            JObject relation = store.Table("contactRelations").Single(r => r.Is("contact1", Matter) && r.Is("contact2", party.ContactNo));

            Assert.True(service.UpdateContactRelation(Matter, edited.CompanyNo, second.ContactNo, "MODADV", relation.Int("relationNo"), out error), error);
            // The relation row read before the update is checked after it, so these asserts rely
            // on the store handing back its live rows.
            Assert.Equal(new[] { "MODADV", second.ContactNo, "ob@bygraad.example" }, new[] { relation.Str("relation"), relation.Str("attentionNo"), relation.Str("contactEmail") });
            var listed = await service.GetRelationWithContactsAsync(Matter, "10000", Matter, "SAG", "SAG");
            Assert.Contains(listed.Item1, r => r.RelationNo == relation.Int("relationNo"));
            // Item2 holds the display rows, and their description ends with the person and the
            // relation type's description in parentheses.
            Assert.Contains(listed.Item2, r => r.Contact2 == party.ContactNo && r.DmDescription.EndsWith("Ole Brandt (Modpartens advokat)"));

            Assert.True(service.DeleteRelation(relation.Int("relationNo")).Succes);
            Assert.DoesNotContain((await service.GetRelationWithContactsAsync(Matter, "10000", Matter, "SAG", "SAG")).Item1, r => r.Contact2 == party.ContactNo);
            // Only Id and ContactNo are set, and that is enough for the contacts row to be gone.
            Assert.True(service.DeleteContactPerson(new ContactPerson { Id = second.Id, ContactNo = second.ContactNo }, out error), error);
            Assert.Null(store.Find("contacts", "no", second.ContactNo));
        }
    }
}
