// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): mail items of the in-memory Outlook.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A mail. To, CC and BCC are views of <see cref="Recipients"/>; Body and HTMLBody follow
    /// each other. <see cref="Send"/> raises Send and ItemSend and files the mail in Sent Items.
    /// </summary>
    public class MailItem : ItemBase
    {
        private string body;
        private string htmlBody;

        public MailItem() : base("IPM.Note")
        {
            Recipients = new Recipients(this);
            Sender = new AddressEntry();
            SenderEmailType = "SMTP";
            ReceivedTime = NoDate;
            SentOn = NoDate;
            PropertyAccessor.SetProperty(PropTags.InternetMessageId, "<" + Guid.NewGuid().ToString("N") + "@outlook.local>");
        }

        public Recipients Recipients { get; private set; }

        /// <summary>The sender's address entry; SenderName, SenderEmailAddress and SenderEmailType are its fields.</summary>
        public AddressEntry Sender { get; set; }

        public string SenderName
        {
            get { return Sender == null ? null : Sender.Name; }
            set { EnsureSender().Name = value; }
        }

        /// <summary>An SMTP address, or for "EX" senders the Exchange address (the SMTP one is then read through Sender.PropertyAccessor).</summary>
        public string SenderEmailAddress
        {
            get { return Sender == null ? null : Sender.Address; }
            set { EnsureSender().Address = value; }
        }

        public string SenderEmailType
        {
            get { return Sender == null ? null : Sender.Type; }
            set { EnsureSender().Type = value; }
        }

        public string To
        {
            get { return Recipients.Join(OlMailRecipientType.olTo); }
            set { Recipients.Replace(OlMailRecipientType.olTo, value); }
        }

        public string CC
        {
            get { return Recipients.Join(OlMailRecipientType.olCC); }
            set { Recipients.Replace(OlMailRecipientType.olCC, value); }
        }

        public string BCC
        {
            get { return Recipients.Join(OlMailRecipientType.olBCC); }
            set { Recipients.Replace(OlMailRecipientType.olBCC, value); }
        }

        public override string Body
        {
            get { return body; }
            set { body = value; htmlBody = null; }
        }

        /// <summary>Setting it also sets Body to its text without tags.</summary>
        public string HTMLBody
        {
            get { return htmlBody ?? HtmlText(); }
            set
            {
                htmlBody = value;
                string text = Regex.Replace(value ?? string.Empty, @"<(br|/p|/div|/tr)\s*/?>", "\r\n", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<head.*?</head>|<style.*?</style>|<[^>]+>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                body = System.Net.WebUtility.HtmlDecode(text).Trim();
            }
        }

        public DateTime ReceivedTime { get; set; }
        public DateTime SentOn { get; set; }
        public bool Sent { get; set; }

        public override int Size
        {
            get { return base.Size + Encoding.UTF8.GetByteCount(htmlBody ?? string.Empty); }
        }

        /// <summary>
        /// Raises the item's Send event and then Application.ItemSend (either may cancel); a mail
        /// not cancelled is marked sent, leaves its folder and its inspector, and lands in Sent
        /// Items, which raises that folder's Items.ItemAdd. Returns nothing, as Outlook does.
        /// </summary>
        public void Send()
        {
            if (!RaiseSend()) return;
            if (Application.RaiseItemSend(this)) return;
            var session = Folder != null ? Folder.Session : OutlookSession.Current;
            Sent = true;
            SentOn = DateTime.Now;
            ReceivedTime = SentOn;
            Saved = true;
            var inspector = GetInspector;
            if (session.Inspectors.Contains(inspector)) inspector.Close(OlInspectorClose.olDiscard);
            PlaceIn(session.NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        /// <summary>The HTML body when one was set, else null.</summary>
        internal string ExplicitHtmlBody
        {
            get { return htmlBody; }
        }

        internal void SetBodies(string text, string html)
        {
            body = text;
            htmlBody = html;
        }

        internal override string HtmlText()
        {
            return htmlBody ?? base.HtmlText();
        }

        internal override object DefaultProperty(string tag)
        {
            if (tag == PropTags.TransportMessageHeaders) return Headers();
            if (tag == PropTags.SenderName) return SenderName;
            if (tag == PropTags.SenderEmailAddress) return SenderEmailAddress;
            return base.DefaultProperty(tag);
        }

        private AddressEntry EnsureSender()
        {
            return Sender ?? (Sender = new AddressEntry());
        }

        /// <summary>RFC 822 headers built from the mail's fields, with its Internet message id.</summary>
        private string Headers()
        {
            var sb = new StringBuilder();
            string from = SenderEmailType == "EX" ? Sender.SmtpAddress() : SenderEmailAddress;
            sb.Append("From: ").Append(string.IsNullOrEmpty(SenderName) ? from : SenderName + " <" + from + ">").Append("\r\n");
            if (!string.IsNullOrEmpty(To)) sb.Append("To: ").Append(Recipients.Addresses(OlMailRecipientType.olTo)).Append("\r\n");
            if (!string.IsNullOrEmpty(CC)) sb.Append("Cc: ").Append(Recipients.Addresses(OlMailRecipientType.olCC)).Append("\r\n");
            sb.Append("Subject: ").Append(Subject).Append("\r\n");
            DateTime date = SentOn != NoDate ? SentOn : ReceivedTime != NoDate ? ReceivedTime : CreationTime;
            sb.Append("Date: ").Append(date.ToUniversalTime().ToString("r")).Append("\r\n");
            object messageId;
            PropertyAccessor.TryGet(PropTags.InternetMessageId, out messageId);
            sb.Append("Message-ID: ").Append(messageId).Append("\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            return sb.ToString();
        }
    }

    /// <summary>A post in a folder; the add-in only tells it apart from mails.</summary>
    public class PostItem : ItemBase
    {
        public PostItem() : base("IPM.Post")
        {
        }
    }

    /// <summary>A delivery or read report.</summary>
    public class ReportItem : ItemBase
    {
        public ReportItem() : base("REPORT.IPM.Note.NDR")
        {
        }
    }

    /// <summary>A task. Setting Complete to true marks it complete and stamps DateCompleted.</summary>
    public class TaskItem : ItemBase
    {
        private bool complete;

        public TaskItem() : base("IPM.Task")
        {
            DueDate = NoDate;
            DateCompleted = NoDate;
            Status = OlTaskStatus.olTaskNotStarted;
        }

        public OlTaskStatus Status { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime DateCompleted { get; set; }

        public bool Complete
        {
            get { return complete || Status == OlTaskStatus.olTaskComplete; }
            set
            {
                complete = value;
                if (value)
                {
                    Status = OlTaskStatus.olTaskComplete;
                    if (DateCompleted == NoDate) DateCompleted = DateTime.Today;
                }
                else if (Status == OlTaskStatus.olTaskComplete)
                {
                    Status = OlTaskStatus.olTaskNotStarted;
                    DateCompleted = NoDate;
                }
            }
        }
    }
}
