/*
 * Each test drives the shared NAVService.Instance against the fixture's running server, changes
 * server state (revoked tokens, a count of sign-in refusals) and checks the result against the
 * server's Store data. The server, its store and NAVService's static token are shared by every
 * test in the collection. AddInHost's assembly attribute turns off parallel tests, so one test's
 * server changes never overlap another's. Any test that changes server state puts it back before
 * it ends.
 */
using System;
using System.Linq;
using Cyvanor.Pritenia.Outlook.Service;
using Cyvanor.Pritenia.Shared.Data;
using Cyvanor.Pritenia.Shared.Data.Model;
using Cyvanor.Pritenia.Shared.Data.User;
using Cyvanor.Pritenia.Stubs.BusinessCentral;
using Xunit;

namespace Cyvanor.Pritenia.Tests.BusinessCentral
{
    /// <summary>
    /// The rules every job rests on, through NAVService against the running stand-in: 401 and a
    /// new token, paging through @odata.nextLink, error bodies as messages, chunked uploads.
    /// </summary>
    [Collection("BusinessCentral")]
    public class NAVServiceRulesTests
    {
        private readonly BusinessCentralFixture fixture;

        public NAVServiceRulesTests(BusinessCentralFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void MissingOrExpiredTokenGets401ThenANewTokenAndTheCallSucceeds()
        {
            // With the cache cleared, the language read has to sign in first, so first holds a
            // token fetched by this test.
            new UserSetupHandler().ClearTokenCache();
            Assert.Equal(fixture.Server.Store.Service.Int("globalLanguage"), NAVService.Instance.GetNavLanguageId());
            string first = NAVService.token;
            Assert.NotEmpty(first);

            // NAVService still holds first, so the next call meets a 401; a different token
            // afterwards shows it signed in again and retried.
            fixture.Server.RevokeAllTokens();
            Contacts client = NAVService.Instance.GetContacts("10000").Single();

            Assert.Equal("Nordisk Byg A/S", client.Name);
            Assert.NotEqual(first, NAVService.token);
        }

        [Fact]
        public void TokenRefusedEvenWhenNewIsRenewedOnceAndTheCallFails()
        {
            // 50 is far more than the test uses, so every sign-in attempt is refused, and the
            // counter's drop counts the attempts: 50 to 47 means 3.
            const int refusals = 50;
            fixture.Server.SignIn.RefuseNextCalls = refusals;
            try
            {
                Assert.Empty(NAVService.Instance.GetContacts("10000"));
                // The page read and its one re-send with a new token, then GetContacts once more,
                // whose page read no longer renews.
                Assert.Equal(3, refusals - fixture.Server.SignIn.RefuseNextCalls);

                // A time entry whose one retry is refused as well is reported as not made.
                fixture.Server.SignIn.RefuseNextCalls = 2;
                Assert.False(NAVService.Instance.CreateJobJournalLine("JD", DateTime.Today, "10000-0001", "FAKT", "MOEDE", "Afvist", "1", "0").Succes);
            }
            finally
            {
                // The finally block puts the counter back so later tests on the shared server can
                // sign in.
                fixture.Server.SignIn.RefuseNextCalls = 0;
            }
        }

        [Fact]
        public void ListLongerThanOnePageIsReadWholeThroughNextLink()
        {
            Store store = fixture.Server.Store;
            var expected = store.Table("contactEntries").Where(e => e.Is("contactNo", "10000-0001")).Select(e => e.Int("entryNo")).OrderBy(n => n).ToList();
            // Without more than one page of data, the test would pass even if nextLink were never
            // followed.
            Assert.True(expected.Count > store.PageSize);

            var entries = NAVService.Instance.GetContactEntries("10000-0001");

            // Both sides are sorted so the order in which pages arrive doesn't matter.
            Assert.Equal(expected, entries.Select(e => e.EntryNo).OrderBy(n => n));
        }

        [Theory]
        [InlineData("99999-9999", "Korrespondance", "'99999-9999' does not exist")]
        [InlineData("10000-0001", " / ", "folder name must not be empty")]
        public void ErrorBodyReachesTheCallerAsItsMessage(string contactNo, string folder, string message)
        {
            OperationResult result = NAVService.Instance.CreateFolderInDMS(contactNo, folder);

            Assert.False(result.Succes);
            Assert.Contains(message, result.MessageList.Single());
        }

        [Fact]
        public void FileOver800000BytesGoesUpInChunksAndComesBackWhole()
        {
            // 1900000 bytes is 800000 + 800000 + 300000, so 800000-byte chunks give three, the
            // last one partial. Seed 17 makes the bytes repeatable.
            var content = new byte[1900000];
            new Random(17).NextBytes(content);
            string fileName = "Syn og skøn " + Guid.NewGuid().ToString("N") + ".pdf";

            OperationResult filed = NAVService.Instance.CreateContactEntryInDMS("20000-0001", "as@hansenholding.example", "Syn og skøn", fileName,
                DateTime.Now, "Dokumenter", DateTime.Now, "jd@cronus-advokater.example", "", "", 1, "Syn og skøn", Convert.ToBase64String(content), "<syn@hansenholding.example>");
            Assert.True(filed.Succes, string.Join(" ", filed.MessageList));
            // The entry is found by its Description, which must equal the single message the
            // filing returned.
            ContactEntry entry = NAVService.Instance.GetContactEntries("20000-0001").Single(e => e.Description == filed.MessageList.Single());
            OperationResult file = NAVService.Instance.GetSharePointFile(entry.Url);

            Assert.True(file.Succes, string.Join(" ", file.MessageList));
            Assert.Equal(content, Convert.FromBase64String(file.MessageList.Single()));
        }
    }
}
