// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): the file format of SaveAs/OpenSharedItem (JSON, not real .msg).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Writes an item with its fields, recipients, properties and attachments as JSON and reads
    /// it back. A file that is not JSON is read as a plain RFC 822 message (.eml).
    /// </summary>
    internal static class ItemFile
    {
        internal static byte[] Write(ItemBase item)
        {
            var data = new ItemData
            {
                Kind = item.GetType().Name,
                MessageClass = item.MessageClass,
                Subject = item.Subject,
                Body = item.Body,
                Categories = item.Categories,
                Importance = (int)item.Importance,
                CreationTime = Date(item.CreationTime),
                ConversationTopic = item.ConversationTopic,
                ConversationIndex = item.ConversationIndex,
                Properties = Props(item.PropertyAccessor),
                UserProperties = item.UserProperties.Cast<UserProperty>()
                    .Select(p => { object v = p.Value; return new PropData { Name = p.Name, Value = v == null ? null : v.ToString() }; }).ToList(),
                Attachments = item.Attachments.Cast<Attachment>().Select(a => new AttachmentData
                {
                    FileName = a.FileName,
                    DisplayName = a.DisplayName,
                    Type = (int)a.Type,
                    Content = Convert.ToBase64String(a.Data),
                    Properties = Props(a.PropertyAccessor)
                }).ToList()
            };
            var mail = item as MailItem;
            if (mail != null)
            {
                data.HTMLBody = mail.ExplicitHtmlBody;
                data.SenderName = mail.SenderName;
                data.SenderEmailAddress = mail.SenderEmailAddress;
                data.SenderEmailType = mail.SenderEmailType;
                data.SenderProperties = mail.Sender == null ? null : Props(mail.Sender.PropertyAccessor);
                data.ReceivedTime = Date(mail.ReceivedTime);
                data.SentOn = Date(mail.SentOn);
                data.Sent = mail.Sent;
                data.Recipients = mail.Recipients.Cast<Recipient>()
                    .Select(r => new RecipientData { Name = r.Name, Address = r.Address, Type = r.Type }).ToList();
            }
            var task = item as TaskItem;
            if (task != null)
            {
                data.Status = (int)task.Status;
                data.DueDate = Date(task.DueDate);
                data.DateCompleted = Date(task.DateCompleted);
                data.Complete = task.Complete;
            }
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(ItemData)).WriteObject(stream, data);
                return stream.ToArray();
            }
        }

        internal static ItemBase Read(byte[] bytes)
        {
            string text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            // Only text starting with "{" is read as this stub's JSON. Anything else goes to
            // ReadEml and comes back as a MailItem, including an .ics or .vcf file. Outlook's
            // OpenSharedItem would open such a file as an appointment or contact item.
            if (!text.StartsWith("{")) return ReadEml(text);
            ItemData data;
            using (var stream = new MemoryStream(bytes))
                data = (ItemData)new DataContractJsonSerializer(typeof(ItemData)).ReadObject(stream);

            ItemBase item;
            switch (data.Kind)
            {
                case "TaskItem": item = new TaskItem(); break;
                case "PostItem": item = new PostItem(); break;
                case "ReportItem": item = new ReportItem(); break;
                default: item = new MailItem(); break;
            }
            item.MessageClass = data.MessageClass ?? item.MessageClass;
            item.Subject = data.Subject;
            item.Body = data.Body;
            item.Categories = data.Categories;
            item.Importance = (OlImportance)data.Importance;
            item.CreationTime = Date(data.CreationTime, item.CreationTime);
            item.ConversationTopic = data.ConversationTopic;
            item.ConversationIndex = data.ConversationIndex ?? item.ConversationIndex;
            Restore(item.PropertyAccessor, data.Properties);
            // Each user property is rebuilt as olText, holding the string that Write made from its
            // value. A number, date or yes/no property therefore reads back as text, whereas a
            // .msg file keeps each property's type.
            foreach (var p in data.UserProperties ?? new List<PropData>())
                item.UserProperties.Add(p.Name, OlUserPropertyType.olText).Value = p.Value;
            foreach (var a in data.Attachments ?? new List<AttachmentData>())
            {
                var attachment = new Attachment(item.Attachments, a.FileName, Convert.FromBase64String(a.Content ?? string.Empty), (OlAttachmentType)a.Type);
                attachment.DisplayName = a.DisplayName;
                Restore(attachment.PropertyAccessor, a.Properties);
                item.Attachments.Restore(attachment);
            }
            var mail = item as MailItem;
            if (mail != null)
            {
                mail.SetBodies(data.Body, data.HTMLBody);
                mail.SenderName = data.SenderName;
                mail.SenderEmailAddress = data.SenderEmailAddress;
                mail.SenderEmailType = data.SenderEmailType ?? "SMTP";
                Restore(mail.Sender.PropertyAccessor, data.SenderProperties);
                mail.ReceivedTime = Date(data.ReceivedTime, ItemBase.NoDate);
                mail.SentOn = Date(data.SentOn, ItemBase.NoDate);
                mail.Sent = data.Sent;
                foreach (var r in data.Recipients ?? new List<RecipientData>())
                {
                    var recipient = mail.Recipients.Add(r.Name);
                    recipient.Address = r.Address;
                    recipient.Type = r.Type;
                    recipient.Resolve();
                }
            }
            var task = item as TaskItem;
            if (task != null)
            {
                task.Status = (OlTaskStatus)data.Status;
                task.DueDate = Date(data.DueDate, ItemBase.NoDate);
                task.DateCompleted = Date(data.DateCompleted, ItemBase.NoDate);
                if (data.Complete) task.Complete = true;
            }
            item.Saved = true;
            return item;
        }

        /// <summary>Headers (Subject, From, To, Cc, Date, Message-ID) and the text after the blank line.</summary>
        private static MailItem ReadEml(string text)
        {
            var mail = new MailItem();
            string[] parts = text.Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string last = null;
            foreach (string line in parts[0].Split('\n'))
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && last != null) { headers[last] += " " + line.Trim(); continue; }
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                last = line.Substring(0, colon).Trim();
                headers[last] = line.Substring(colon + 1).Trim();
            }
            string value;
            if (headers.TryGetValue("Subject", out value)) mail.Subject = value;
            if (headers.TryGetValue("From", out value))
            {
                string name, address;
                AddressEntry.Split(value, out name, out address);
                mail.SenderName = name;
                mail.SenderEmailAddress = address;
            }
            if (headers.TryGetValue("To", out value)) mail.To = value;
            if (headers.TryGetValue("Cc", out value)) mail.CC = value;
            DateTime date;
            if (headers.TryGetValue("Date", out value) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                mail.SentOn = date;
                mail.ReceivedTime = date;
                mail.Sent = true;
            }
            if (headers.TryGetValue("Message-ID", out value)) mail.PropertyAccessor.SetProperty(PropTags.InternetMessageId, value);
            mail.PropertyAccessor.SetProperty(PropTags.TransportMessageHeaders, parts[0].Replace("\n", "\r\n") + "\r\n");
            mail.Body = parts.Length > 1 ? parts[1] : string.Empty;
            mail.Saved = true;
            return mail;
        }

        private static List<PropData> Props(PropertyAccessor accessor)
        {
            return accessor.Properties.Select(p => new PropData
            {
                Name = p.Key,
                Kind = p.Value is int ? "int" : p.Value is bool ? "bool" : p.Value is DateTime ? "date" : "string",
                Value = p.Value is DateTime ? Date((DateTime)p.Value) : Convert.ToString(p.Value, CultureInfo.InvariantCulture)
            }).ToList();
        }

        private static void Restore(PropertyAccessor accessor, List<PropData> props)
        {
            foreach (var p in props ?? new List<PropData>())
            {
                object value = p.Value;
                if (p.Kind == "int") value = int.Parse(p.Value, CultureInfo.InvariantCulture);
                else if (p.Kind == "bool") value = bool.Parse(p.Value);
                else if (p.Kind == "date") value = Date(p.Value, DateTime.MinValue);
                accessor.SetProperty(p.Name, value);
            }
        }

        private static string Date(DateTime value)
        {
            return value.ToString("o", CultureInfo.InvariantCulture);
        }

        private static DateTime Date(string value, DateTime fallback)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : fallback;
        }

        [DataContract]
        internal sealed class ItemData
        {
            [DataMember] public string Kind;
            [DataMember] public string MessageClass;
            [DataMember] public string Subject;
            [DataMember] public string Body;
            [DataMember] public string HTMLBody;
            [DataMember] public string Categories;
            [DataMember] public int Importance;
            [DataMember] public string CreationTime;
            [DataMember] public string ConversationTopic;
            [DataMember] public string ConversationIndex;
            [DataMember] public string SenderName;
            [DataMember] public string SenderEmailAddress;
            [DataMember] public string SenderEmailType;
            [DataMember] public List<PropData> SenderProperties;
            [DataMember] public string ReceivedTime;
            [DataMember] public string SentOn;
            [DataMember] public bool Sent;
            [DataMember] public List<RecipientData> Recipients;
            [DataMember] public int Status;
            [DataMember] public string DueDate;
            [DataMember] public string DateCompleted;
            [DataMember] public bool Complete;
            [DataMember] public List<PropData> Properties;
            [DataMember] public List<PropData> UserProperties;
            [DataMember] public List<AttachmentData> Attachments;
        }

        [DataContract]
        internal sealed class RecipientData
        {
            [DataMember] public string Name;
            [DataMember] public string Address;
            [DataMember] public int Type;
        }

        [DataContract]
        internal sealed class AttachmentData
        {
            [DataMember] public string FileName;
            [DataMember] public string DisplayName;
            [DataMember] public int Type;
            [DataMember] public string Content;
            [DataMember] public List<PropData> Properties;
        }

        [DataContract]
        internal sealed class PropData
        {
            [DataMember] public string Name;
            [DataMember] public string Kind;
            [DataMember] public string Value;
        }
    }
}
