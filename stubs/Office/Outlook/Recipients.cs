// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): recipients and address entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>A mail's recipients; the mail's To, CC and BCC strings are built from them. Index is 1-based.</summary>
    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> list = new List<Recipient>();

        internal Recipients(MailItem parent)
        {
            Parent = parent;
        }

        public MailItem Parent { get; private set; }

        public int Count
        {
            get { return list.Count; }
        }

        public Recipient this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > list.Count) throw new IndexOutOfRangeException("Index " + i + " is outside 1.." + list.Count + ".");
                return list[i - 1];
            }
        }

        /// <summary>Adds an unresolved To recipient; Name may be "address" or "Display Name &lt;address&gt;".</summary>
        public Recipient Add(string Name)
        {
            var recipient = new Recipient(this, Name);
            list.Add(recipient);
            return recipient;
        }

        public void Remove(int Index)
        {
            list.Remove(this[Index]);
        }

        public bool ResolveAll()
        {
            bool all = true;
            foreach (var recipient in list.ToList()) all &= recipient.Resolve();
            return all;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }

        internal void Delete(Recipient recipient)
        {
            list.Remove(recipient);
        }

        internal int IndexOf(Recipient recipient)
        {
            return list.IndexOf(recipient) + 1;
        }

        internal string Join(OlMailRecipientType type)
        {
            return string.Join("; ", list.Where(r => r.Type == (int)type).Select(r => r.Name));
        }

        internal string Addresses(OlMailRecipientType type)
        {
            return string.Join(", ", list.Where(r => r.Type == (int)type).Select(r => r.Address));
        }

        /// <summary>Replaces the recipients of one type by the ';'- or ','-separated entries of value.</summary>
        internal void Replace(OlMailRecipientType type, string value)
        {
            list.RemoveAll(r => r.Type == (int)type);
            foreach (string entry in (value ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (entry.Trim().Length == 0) continue;
                var recipient = Add(entry.Trim());
                recipient.Type = (int)type;
                recipient.Resolve();
            }
        }
    }

    /// <summary>A recipient; its SMTP address is read through PropertyAccessor (PR_SMTP_ADDRESS).</summary>
    public class Recipient
    {
        private readonly Recipients owner;

        internal Recipient(Recipients owner, string text)
        {
            this.owner = owner;
            string name, address;
            AddressEntry.Split(text, out name, out address);
            Name = name;
            Address = address;
            Type = (int)OlMailRecipientType.olTo;
            PropertyAccessor = new PropertyAccessor(tag => tag == PropTags.SmtpAddress ? Address : tag == PropTags.DisplayName ? Name : null);
        }

        public string Name { get; set; }
        public string Address { get; set; }

        /// <summary>An <see cref="OlMailRecipientType"/> value.</summary>
        public int Type { get; set; }

        public bool Resolved { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        public int Index
        {
            get { return owner.IndexOf(this); }
        }

        /// <summary>Resolves when the address looks like an e-mail address.</summary>
        public bool Resolve()
        {
            Resolved = !string.IsNullOrEmpty(Address) && Address.IndexOf('@') > 0;
            return Resolved;
        }

        public void Delete()
        {
            owner.Delete(this);
        }
    }

    /// <summary>
    /// A sender or other address. For Type "SMTP" PropertyAccessor gives Address as
    /// PR_SMTP_ADDRESS; for "EX" entries a host sets that property to the SMTP address.
    /// </summary>
    public class AddressEntry
    {
        public AddressEntry() : this(null, null, "SMTP")
        {
        }

        public AddressEntry(string name, string address, string type = "SMTP")
        {
            Name = name;
            Address = address;
            Type = type;
            PropertyAccessor = new PropertyAccessor(tag =>
                tag == PropTags.SmtpAddress && !string.Equals(Type, "EX", StringComparison.OrdinalIgnoreCase) ? Address :
                tag == PropTags.DisplayName ? Name : null);
        }

        public string Name { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        internal string SmtpAddress()
        {
            object smtp;
            return PropertyAccessor.TryGet(PropTags.SmtpAddress, out smtp) ? smtp as string : Address;
        }

        /// <summary>"Name &lt;a@b&gt;" gives Name and a@b; a bare text is both name and address.</summary>
        internal static void Split(string text, out string name, out string address)
        {
            text = (text ?? string.Empty).Trim();
            int lt = text.LastIndexOf('<');
            if (lt >= 0 && text.EndsWith(">"))
            {
                address = text.Substring(lt + 1, text.Length - lt - 2).Trim();
                name = text.Substring(0, lt).Trim().Trim('"');
                if (name.Length == 0) name = address;
            }
            else
            {
                name = text;
                address = text;
            }
        }
    }
}
