using System.Linq;
using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Cyvanor.Pritenia.Tests.BusinessCentral;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Rules
{
    /// <summary>
    /// The recipient handling of OutlookUtilies on mails of the in-memory Outlook: recipients are
    /// matched by the SMTP address PropertyAccessor gives (PR_SMTP_ADDRESS) and by type. In the
    /// BusinessCentral collection because OutlookUtilies logs through Utilities.Logging, which
    /// reads the user setup (and so the user config and Business Central).
    /// </summary>
    [Collection("BusinessCentral")]
    public class OutlookUtiliesRulesTests
    {
        private const string SmtpAddressTag = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        private static readonly OlMailRecipientType[] Types = { OlMailRecipientType.olTo, OlMailRecipientType.olCC, OlMailRecipientType.olBCC };
        private readonly OutlookUtilies utilities = new OutlookUtilies();

        public OutlookUtiliesRulesTests(BusinessCentralFixture fixture)
        {
        }

        /// <summary>
        /// One address on To, Cc and Bcc is one recipient each; removing it from one type takes
        /// off exactly that recipient and leaves the other two.
        /// </summary>
        [Theory]
        [InlineData(OlMailRecipientType.olTo)]
        [InlineData(OlMailRecipientType.olCC)]
        [InlineData(OlMailRecipientType.olBCC)]
        public void RemovingAnAddressFromOneTypeLeavesTheOtherTypes(OlMailRecipientType removed)
        {
            var mail = new MailItem();
            foreach (OlMailRecipientType type in Types) utilities.AddRecepient("ph@modpart.example", mail, type);

            utilities.RemoveRecepient("ph@modpart.example", mail, removed);

            Assert.Equal(Types.Where(t => t != removed), mail.Recipients.Cast<Recipient>().Select(r => (OlMailRecipientType)r.Type));
        }

        /// <summary>
        /// An Exchange recipient (X.500 address) is found by the SMTP address its
        /// PropertyAccessor gives, and removed.
        /// </summary>
        [Fact]
        public void ExchangeRecipientIsRemovedByItsSmtpAddress()
        {
            var mail = new MailItem();
            mail.Recipients.Add("Peter Holm </o=ExchangeLabs/ou=Exchange Administrative Group/cn=Recipients/cn=ph>")
                .PropertyAccessor.SetProperty(SmtpAddressTag, "ph@modpart.example");

            utilities.RemoveRecepient("ph@modpart.example", mail, OlMailRecipientType.olTo);

            Assert.Equal(0, mail.Recipients.Count);
        }

        /// <summary>
        /// A recipient whose SMTP address cannot be read (a contact group) ahead of the address
        /// does not keep the address on the mail.
        /// </summary>
        [Fact]
        public void RecipientWithoutSmtpAddressDoesNotStopTheRemoval()
        {
            var mail = new MailItem();
            mail.Recipients.Add("Sagsteam").Address = null;
            utilities.AddRecepient("ph@modpart.example", mail, OlMailRecipientType.olTo);

            utilities.RemoveRecepient("ph@modpart.example", mail, OlMailRecipientType.olTo);

            Assert.Equal(new[] { "Sagsteam" }, mail.Recipients.Cast<Recipient>().Select(r => r.Name));
        }

        /// <summary>
        /// The sender's address: an SMTP sender's own address; for an Exchange sender the SMTP
        /// address read through PropertyAccessor, or its Exchange address when that cannot be read.
        /// </summary>
        [Theory]
        [InlineData("SMTP", "as@hansenholding.example", null, "as@hansenholding.example")]
        [InlineData("EX", "/o=ExchangeLabs/cn=Recipients/cn=as", "as@hansenholding.example", "as@hansenholding.example")]
        [InlineData("EX", "/o=ExchangeLabs/cn=Recipients/cn=as", null, "/o=ExchangeLabs/cn=Recipients/cn=as")]
        public void SenderAddressIsReadAsSmtpAddress(string type, string address, string smtp, string expected)
        {
            var mail = new MailItem { SenderName = "Anders Sørensen", SenderEmailAddress = address, SenderEmailType = type };
            if (smtp != null) mail.Sender.PropertyAccessor.SetProperty(SmtpAddressTag, smtp);

            Assert.Equal(expected, utilities.GetSenderEmailAddress(mail));
        }
    }
}
