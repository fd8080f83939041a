// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): the MAPI NameSpace of the in-memory Outlook.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _NameSpace
    {
        string Type { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null);
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);
        dynamic OpenSharedItem(string Path);
    }

    /// <summary>The one mailbox store: Inbox, Sent Items, Deleted Items and Drafts.</summary>
    public class NameSpace : _NameSpace
    {
        private readonly OutlookSession session;

        internal NameSpace(OutlookSession session)
        {
            this.session = session;
        }

        public string Type
        {
            get { return "MAPI"; }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            foreach (MAPIFolder folder in session.Folders)
                if (folder.Kind == FolderType) return folder;
            throw new COMException("The default folder " + FolderType + " does not exist.");
        }

        /// <summary>A stored item (in a folder or saved); throws COMException when there is none.</summary>
        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            ItemBase item;
            lock (session.Sync)
            {
                if (!string.IsNullOrEmpty(EntryIDItem) && session.Stored.TryGetValue(EntryIDItem, out item))
                    return item;
            }
            throw new COMException("The item with EntryID '" + EntryIDItem + "' could not be found.");
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            foreach (MAPIFolder folder in session.Folders)
                if (string.Equals(folder.EntryID, EntryIDFolder, StringComparison.OrdinalIgnoreCase)) return folder;
            throw new COMException("The folder with EntryID '" + EntryIDFolder + "' could not be found.");
        }

        /// <summary>
        /// Reads a file written by SaveAs (or a plain RFC 822 .eml) into a new, unsaved item that
        /// belongs to no folder.
        /// </summary>
        public dynamic OpenSharedItem(string Path)
        {
            if (!File.Exists(Path))
                throw new COMException("Cannot open file: " + Path);
            return ItemFile.Read(File.ReadAllBytes(Path));
        }
    }
}
