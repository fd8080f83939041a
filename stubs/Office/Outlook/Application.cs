// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): Application, the entry point of the in-memory Outlook.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        NameSpace Session { get; }
        Inspectors Inspectors { get; }
        string Version { get; }
        NameSpace GetNamespace(string Type);
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        dynamic CreateItem(OlItemType ItemType);
        void Quit();
    }

    /// <summary>
    /// The running Outlook. As with COM, every instance reaches the same session: the same
    /// folders, items, explorer and inspectors. <see cref="ResetSession"/> starts an empty one.
    /// </summary>
    public class Application : _Application, ApplicationEvents_11_Event
    {
        private OutlookSession S { get { return OutlookSession.Current; } }

        /// <summary>Host/test hook: replaces the running Outlook with an empty one.</summary>
        public static void ResetSession()
        {
            OutlookSession.Reset();
        }

        /// <summary>Host/test hook: true once <see cref="Quit"/> was called on the current session.</summary>
        public static bool HasQuit
        {
            get { return OutlookSession.Current.HasQuit; }
        }

        public NameSpace Session
        {
            get { return S.NameSpace; }
        }

        public Inspectors Inspectors
        {
            get { return S.Inspectors; }
        }

        /// <summary>"16.0.0.0" unless a host sets another version.</summary>
        public string Version
        {
            get { return S.Version; }
            set { S.Version = value; }
        }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Only the MAPI namespace exists.", "Type");
            return S.NameSpace;
        }

        public Explorer ActiveExplorer()
        {
            return S.Explorer;
        }

        /// <summary>The most recently opened inspector, or null.</summary>
        public Inspector ActiveInspector()
        {
            var inspectors = S.Inspectors;
            return inspectors.Count == 0 ? null : inspectors[inspectors.Count];
        }

        /// <summary>A new unsaved item; a mail's Parent is Drafts until it is saved, sent or moved.</summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new MailItem { Folder = S.NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts) };
                case OlItemType.olTaskItem:
                    return new TaskItem();
                case OlItemType.olPostItem:
                    return new PostItem();
                default:
                    throw new ArgumentException("Unsupported item type.", "ItemType");
            }
        }

        /// <summary>Closes the open inspectors, marks the session as quit and raises the Quit event.</summary>
        public void Quit()
        {
            var s = S;
            foreach (Inspector inspector in s.Inspectors.Snapshot())
                inspector.Close(OlInspectorClose.olDiscard);
            s.HasQuit = true;
            s.Quit?.Invoke();
        }

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { S.Quit += value; }
            remove { S.Quit -= value; }
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend
        {
            add { S.ItemSend += value; }
            remove { S.ItemSend -= value; }
        }

        /// <summary>Raises ItemSend for <see cref="MailItem.Send"/>; returns true when a handler cancelled.</summary>
        internal static bool RaiseItemSend(object item)
        {
            bool cancel = false;
            OutlookSession.Current.ItemSend?.Invoke(item, ref cancel);
            return cancel;
        }
    }
}
