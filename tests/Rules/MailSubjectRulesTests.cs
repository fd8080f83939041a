using Cyvanor.Pritenia.Outlook.AddIn.Utilities;
using Xunit;

namespace Cyvanor.Pritenia.Tests.Rules
{
    /// <summary>
    /// The matter number a mail subject carries as "Matter no: …", which the compose form
    /// region searches for to preselect the matter (FormRegion.InitVars).
    /// </summary>
    public class MailSubjectRulesTests
    {
        /// <summary>
        /// The number after "Matter no:" (any case, with or without a dot or space before the
        /// colon) up to a space, comma, semicolon or closing bracket; empty when the subject has
        /// none.
        /// </summary>
        [Theory]
        [InlineData("Svar på processkrift, Matter no: 10000-0001", "10000-0001")]
        [InlineData("SV: MATTER NO.:20000-0001; frist", "20000-0001")]
        [InlineData("Lejekontrakt (Matter no: 10000-0002)", "10000-0002")]
        [InlineData("Matter no: , se vedhæftede", "")]
        [InlineData("Lejekontrakt Randersvej", "")]
        [InlineData(null, "")]
        public void MatterNumberIsReadFromTheSubject(string subject, string expected)
        {
            Assert.Equal(expected, WPFutil.GetMatterNoFromMailSubject(subject));
        }
    }
}
