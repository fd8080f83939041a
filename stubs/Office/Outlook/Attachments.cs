// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): attachments held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>An item's attachments. Index is 1-based; Add and Remove raise the item's AttachmentAdd/AttachmentRemove.</summary>
    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> list = new List<Attachment>();
        private readonly ItemBase owner;

        internal Attachments(ItemBase owner)
        {
            this.owner = owner;
        }

        public dynamic Parent
        {
            get { return owner; }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public Attachment this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > list.Count) throw new IndexOutOfRangeException("Index " + i + " is outside 1.." + list.Count + ".");
                return list[i - 1];
            }
        }

        /// <summary>
        /// Source is a file path (its bytes are read now) or an item (attached as an embedded
        /// .msg). Type is an <see cref="OlAttachmentType"/> (default olByValue, olEmbeddeditem for
        /// items); DisplayName defaults to the file name; Position is ignored.
        /// </summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            Attachment attachment;
            var item = Source as ItemBase;
            if (item != null)
            {
                string name = (string.IsNullOrEmpty(item.Subject) ? "Untitled" : item.Subject) + ".msg";
                attachment = new Attachment(this, name, ItemFile.Write(item), OlAttachmentType.olEmbeddeditem);
            }
            else
            {
                string path = Source as string;
                if (string.IsNullOrEmpty(path)) throw new ArgumentException("Source must be a file path or an item.", "Source");
                attachment = new Attachment(this, System.IO.Path.GetFileName(path.Replace('\\', '/')), File.ReadAllBytes(path), OlAttachmentType.olByValue);
            }
            if (Type is OlAttachmentType) attachment.Type = (OlAttachmentType)Type;
            else if (Type is int) attachment.Type = (OlAttachmentType)(int)Type;
            if (DisplayName is string && ((string)DisplayName).Length > 0) attachment.DisplayName = (string)DisplayName;
            list.Add(attachment);
            owner.RaiseAttachmentAdd(attachment);
            return attachment;
        }

        public void Remove(int Index)
        {
            var attachment = this[Index];
            list.Remove(attachment);
            owner.RaiseAttachmentRemove(attachment);
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }

        internal int IndexOf(Attachment attachment)
        {
            return list.IndexOf(attachment) + 1;
        }

        internal void Delete(Attachment attachment)
        {
            int index = IndexOf(attachment);
            if (index > 0) Remove(index);
        }

        /// <summary>Adds a restored attachment without raising AttachmentAdd (used when reading an item file).</summary>
        internal void Restore(Attachment attachment)
        {
            list.Add(attachment);
        }
    }

    /// <summary>
    /// An attachment with its bytes. PropertyAccessor gives PR_ATTACH_METHOD (1 by value, 5
    /// embedded item, 6 OLE), PR_ATTACH_CONTENT_ID ("") and PR_ATTACHMENT_FLAGS (0) unless set,
    /// so a host marks an inline image by setting a content id.
    /// </summary>
    public class Attachment
    {
        private readonly Attachments owner;

        internal Attachment(Attachments owner, string fileName, byte[] data, OlAttachmentType type)
        {
            this.owner = owner;
            FileName = fileName;
            DisplayName = fileName;
            Data = data ?? new byte[0];
            Type = type;
            PropertyAccessor = new PropertyAccessor(DefaultProperty);
        }

        internal byte[] Data;

        public string DisplayName { get; set; }
        public string FileName { get; internal set; }
        public OlAttachmentType Type { get; internal set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        public int Index
        {
            get { return owner.IndexOf(this); }
        }

        public int Size
        {
            get { return Data.Length; }
        }

        public dynamic Parent
        {
            get { return owner.Parent; }
        }

        /// <summary>Writes the attachment's bytes (an embedded item as an item file) to Path.</summary>
        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Data);
        }

        public void Delete()
        {
            owner.Delete(this);
        }

        private object DefaultProperty(string tag)
        {
            if (tag == PropTags.AttachMethod)
                return Type == OlAttachmentType.olEmbeddeditem ? 5 : Type == OlAttachmentType.olOLE ? 6 : Type == OlAttachmentType.olByReference ? 4 : 1;
            if (tag == PropTags.AttachContentId) return string.Empty;
            if (tag == PropTags.AttachmentFlags) return 0;
            if (tag == PropTags.DisplayName) return DisplayName;
            return null;
        }
    }
}
