// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): an in-memory Outlook.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem
    {
        public string Subject { get; set; }
        public DateTime ReceivedTime { get; set; }
    }
}
