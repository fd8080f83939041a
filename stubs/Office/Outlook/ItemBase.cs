// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): what mail, task, post and report items share.
using System;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// An Outlook item held in memory. It has no EntryID until it is stored (saved, sent, moved
    /// or placed in a folder); then <see cref="NameSpace.GetItemFromID"/> finds it.
    /// </summary>
    public abstract class ItemBase : ItemEvents_10_Event
    {
        /// <summary>The value Outlook gives a date that is not set (1 January 4501).</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        internal MAPIFolder Folder;
        private Inspector inspector;
        private string conversationTopic;

        private ItemEvents_10_SendEventHandler send;
        private ItemEvents_10_CloseEventHandler close;

        protected ItemBase(string messageClass)
        {
            MessageClass = messageClass;
            CreationTime = DateTime.Now;
            LastModificationTime = CreationTime;
            Importance = OlImportance.olImportanceNormal;
            ConversationIndex = NewConversationIndex();
            Attachments = new Attachments(this);
            UserProperties = new UserProperties();
            PropertyAccessor = new PropertyAccessor(DefaultProperty);
        }

        public string EntryID { get; internal set; }
        public string MessageClass { get; set; }
        private string categories;

        /// <summary>Comma-separated; null when the item has none (an empty value reads back as null, as from COM).</summary>
        public string Categories
        {
            get { return string.IsNullOrEmpty(categories) ? null : categories; }
            set { categories = value; }
        }
        public OlImportance Importance { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastModificationTime { get; internal set; }
        public bool Saved { get; internal set; }

        public string Subject { get; set; }

        public virtual string Body { get; set; }

        /// <summary>The subject without reply and forward prefixes, unless set explicitly.</summary>
        public string ConversationTopic
        {
            get
            {
                if (conversationTopic != null) return conversationTopic;
                string topic = Subject ?? string.Empty;
                while (true)
                {
                    int colon = topic.IndexOf(':');
                    if (colon <= 0 || colon > 4) break;
                    string prefix = topic.Substring(0, colon).Trim().ToUpperInvariant();
                    if (prefix != "RE" && prefix != "FW" && prefix != "FWD" && prefix != "SV" && prefix != "VS" && prefix != "AW") break;
                    topic = topic.Substring(colon + 1).TrimStart();
                }
                return topic;
            }
            set { conversationTopic = value; }
        }

        /// <summary>44 hex digits for a new conversation; replies carry longer values.</summary>
        public string ConversationIndex { get; set; }

        public Attachments Attachments { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        /// <summary>The folder holding the item (a new mail's is Drafts), or null.</summary>
        public dynamic Parent
        {
            get { return Folder; }
        }

        /// <summary>Bodies plus attachments, in bytes.</summary>
        public virtual int Size
        {
            get
            {
                int size = Encoding.UTF8.GetByteCount(Subject ?? string.Empty) + Encoding.UTF8.GetByteCount(Body ?? string.Empty);
                foreach (Attachment attachment in Attachments) size += attachment.Size;
                return size;
            }
        }

        /// <summary>The item's inspector; it joins Application.Inspectors only once displayed.</summary>
        public Inspector GetInspector
        {
            get { return inspector ?? (inspector = new Inspector(this)); }
        }

        /// <summary>Raises Write (Cancel stops the save), then stores the item: a new mail goes into its folder (Drafts).</summary>
        public void Save()
        {
            bool cancel = false;
            Write?.Invoke(ref cancel);
            if (cancel) return;
            LastModificationTime = DateTime.Now;
            Saved = true;
            if (Folder != null && !Folder.Contains(this)) Folder.Insert(this);
            else (Folder != null ? Folder.Session : OutlookSession.Current).Register(this);
        }

        /// <summary>
        /// Writes the item to a file. olTXT writes Body, olHTML the HTML body; anything else
        /// (olMSG, missing) writes the stand-in's item file, which OpenSharedItem reads back.
        /// </summary>
        public void SaveAs(string Path, object Type = null)
        {
            OlSaveAsType type;
            if (Type is OlSaveAsType) type = (OlSaveAsType)Type;
            else if (Type is int) type = (OlSaveAsType)(int)Type;
            else
            {
                string ext = System.IO.Path.GetExtension(Path ?? string.Empty).ToLowerInvariant();
                type = ext == ".txt" ? OlSaveAsType.olTXT : ext == ".htm" || ext == ".html" ? OlSaveAsType.olHTML : OlSaveAsType.olMSG;
            }
            if (type == OlSaveAsType.olTXT) File.WriteAllText(Path, Body ?? string.Empty);
            else if (type == OlSaveAsType.olHTML) File.WriteAllText(Path, HtmlText());
            else File.WriteAllBytes(Path, ItemFile.Write(this));
        }

        /// <summary>Moves the item into DestFldr and returns it (the same object, EntryID kept).</summary>
        public dynamic Move(MAPIFolder DestFldr)
        {
            if (DestFldr == null) throw new ArgumentNullException("DestFldr");
            PlaceIn(DestFldr);
            return this;
        }

        /// <summary>Moves the item to Deleted Items; deleting it there (or unstored) removes it for good.</summary>
        public void Delete()
        {
            var session = Folder != null ? Folder.Session : OutlookSession.Current;
            bool inFolder = Folder != null && Folder.Contains(this);
            if (!inFolder || Folder.Kind == OlDefaultFolders.olFolderDeletedItems)
            {
                if (Folder != null) Folder.Take(this);
                session.Unregister(this);
                Folder = null;
                return;
            }
            PlaceIn(session.NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems));
        }

        /// <summary>Opens the item's inspector (raising NewInspector and then Open), as Outlook shows an item.</summary>
        public void Display(object Modal = null)
        {
            OutlookSession.Current.Inspectors.Add(this);
        }

        internal void PlaceIn(MAPIFolder folder)
        {
            if (Folder != null && Folder != folder) Folder.Take(this);
            Folder = folder;
            folder.Insert(this);
        }

        /// <summary>Raises Open; returns false when a handler cancelled.</summary>
        internal bool RaiseOpen()
        {
            bool cancel = false;
            Open?.Invoke(ref cancel);
            return !cancel;
        }

        internal bool RaiseSend()
        {
            bool cancel = false;
            send?.Invoke(ref cancel);
            return !cancel;
        }

        internal bool RaiseClose()
        {
            bool cancel = false;
            close?.Invoke(ref cancel);
            return !cancel;
        }

        internal void RaiseAttachmentAdd(Attachment attachment)
        {
            AttachmentAdd?.Invoke(attachment);
        }

        internal void RaiseAttachmentRemove(Attachment attachment)
        {
            AttachmentRemove?.Invoke(attachment);
        }

        internal virtual string HtmlText()
        {
            return "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(Body ?? string.Empty) + "</pre></body></html>";
        }

        /// <summary>Values PropertyAccessor returns for tags nobody set; null means "not found".</summary>
        internal virtual object DefaultProperty(string tag)
        {
            if (tag == PropTags.Subject) return Subject;
            if (tag == PropTags.MessageClass) return MessageClass;
            return null;
        }

        private static string NewConversationIndex()
        {
            var bytes = new byte[22];
            bytes[0] = 1;
            Array.Copy(BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()), 3, bytes, 1, 5);
            Guid.NewGuid().ToByteArray().CopyTo(bytes, 6);
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_OpenEventHandler Open;
        public event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        public event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { send += value; }
            remove { send -= value; }
        }

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }
    }
}
