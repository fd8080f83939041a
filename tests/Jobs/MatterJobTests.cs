using System;
using System.Linq;
using System.Threading.Tasks;
using Cyvanor.Pritenia.Outlook.AddIn.Repository;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Outlook.Service.Factory;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Cyvanor.Pritenia.Tests.AddIn;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Jobs
{
    /// <summary>
    /// Matter jobs J4–J6. Their screens (ribbon menus, pane, pop-outs) are WPF; each test starts
    /// with what the screen hands on and runs the calls its handler makes, in order.
    /// </summary>
    [Collection("BusinessCentral")]
    public class MatterJobTests
    {
        private readonly Store store;
        private readonly NAVService nav = new NAVService();
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public MatterJobTests(BusinessCentralFixture fixture)
        {
            AddInHost.Start(fixture);
            store = fixture.Server.Store;
        }

        /// <summary>
        /// J4: a mail suggests its matters, a search finds one, and opening it loads its card and puts it
        /// first in the latest matters; an empty number is refused.
        /// </summary>
        [Fact]
        public async Task J04_FindAndOpenAMatter()
        {
            var setup = PriteniaSetupRepository.PriteniaSetup;
            MailItem mail = AddInHost.ReceivedMail("Vedr. 20000-0001 " + id, "ph@modpart.example");

            var suggested = nav.GetMatterListFromEmail(new OutlookUtilies().GetSenderEmailAddress(mail), mail.Subject);
            SearchResult found = nav.SearchMatter("Randersvej", false, setup.JobContactType, setup.ArchivedJobContactType).Single();
            Tuple<OperationResult, string, string> opened = await nav.GetContactCompanyNoAndTypeAsync(found.MatterId);
            ContactItem card = await nav.GetContactItem(found.MatterId, opened.Item3, setup.JobContactType);
            await nav.TouchMatterAsync(found.MatterId, nav.ShortUserId);

            Assert.Equal(new[] { "20000-0001", "10000-0001" }, suggested);
            Assert.Equal("10000-0002", found.MatterId);
            Assert.True(opened.Item1.Succes);
            Assert.Equal("10000", opened.Item2);
            Assert.Equal("SAG", opened.Item3);
            Assert.Equal("Lejekontrakt Randersvej", card.Name);
            Assert.Equal("Nordisk Byg A/S", card.ClientName);
            JObject latest = store.Table("lastMatters").ToList().Where(r => r.Is("userId", "JD")).OrderByDescending(r => r.Str("timeStamp")).First();
            Assert.Equal("10000-0002", latest.Str("matterNo"));
            NAVService.ReloadLastMatters = true;
            Assert.Equal("Nordisk Byg A/S", nav.GetLastMatters().First(m => m.MatterNo == "10000-0002").ClientName);

            string companyNo = "", contactType = "";
            OperationResult empty = nav.GetContactCompanyNoAndType("", ref companyNo, ref contactType);
            Assert.False(empty.Succes);
            Assert.Equal("", contactType);
        }

        /// <summary>
        /// J5: the favourite star puts the open matter on My matters and, pressed again, takes it off.
        /// </summary>
        [Fact]
        public void J05_StarAddsAndRemovesTheMatterFromMyMatters()
        {
            const string matter = "30000-0001";
            Func<bool> onMyMatters = () => store.Table("myMatters").ToList().Any(r => r.Is("userId", "JD") && r.Is("matterNo", matter));
            bool before = onMyMatters();

            PressStar(matter);
            bool afterFirst = onMyMatters();
            bool starShown = nav.IsMatterOnMyMatterList(matter, nav.ShortUserId);
            PressStar(matter);

            Assert.NotEqual(before, afterFirst);
            Assert.Equal(afterFirst, starShown);
            Assert.Equal(before, onMyMatters());
        }

        /// <summary>
        /// J6: the client text is read and saved, the card holds the client's notes, and "E-mail" addresses
        /// a new mail to the contact with its relation's reference.
        /// </summary>
        [Fact]
        public async Task J06_ClientTextNotesAndMailToTheContact()
        {
            string original = nav.GetClientText("10000");
            string text = "Fast klient; faktureres månedligt fra " + id;
            OperationResult saved = nav.SetClientText("10000", text);
            string stored = store.Find("contacts", "no", "10000").Str("clientText");
            string reread = nav.GetClientText("10000");
            nav.SetClientText("10000", original);

            ContactItem client = await nav.GetContactItem("10000", "KLIENT", PriteniaSetupRepository.PriteniaSetup.JobContactType);
            const string address = "ph@modpart.example";
            MailItem mail = AddInHost.Outlook.CreateItem(OlItemType.olMailItem);
            ContactRelations relation = NAVServiceRepository.NAVService.GetRelationsFromContact("10000-0001").Where(c => c.ContactEmail.ToLower() == address).FirstOrDefault();
            new OutlookUtilies().AddRecepient(address, mail, OlMailRecipientType.olTo);

            Assert.True(saved.Succes);
            Assert.Equal(text, stored);
            Assert.Equal(text, reread);
            Assert.Equal("Klienten foretrækker kontakt pr. e-mail.", (string)JArray.Parse(client.Notes)[0]["Note"]);
            Assert.Equal("J.nr. 2024-117", relation.Reference);
            Recipient to = mail.Recipients.Cast<Recipient>().Single();
            Assert.Equal(address, to.Address);
            Assert.Equal((int)OlMailRecipientType.olTo, to.Type);
        }

        /// <summary>
        /// Main.btnFavorite_MouseDown: off the list goes on, on the list comes off.
        /// </summary>
        private void PressStar(string matter)
        {
            if (nav.IsMatterOnMyMatterList(matter, nav.ShortUserId))
            {
                nav.RemoveMatterFromMyMatters(matter, nav.ShortUserId);
            }
            else
            {
                nav.AddMatterToMyMatters(matter, nav.ShortUserId);
            }
        }
    }
}
