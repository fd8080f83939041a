// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): the state of the one running in-memory Outlook.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Everything an Outlook process holds: one store with its default folders, the explorer,
    /// the open inspectors and every stored item by EntryID. All <see cref="Application"/>
    /// objects share the current session, as every COM client reaches the same Outlook.
    /// </summary>
    internal sealed class OutlookSession
    {
        private static readonly object CurrentLock = new object();
        private static OutlookSession current = new OutlookSession();

        internal static OutlookSession Current
        {
            get { lock (CurrentLock) { return current; } }
        }

        internal static void Reset()
        {
            lock (CurrentLock) { current = new OutlookSession(); }
        }

        internal readonly object Sync = new object();
        internal readonly string StoreID = NewId();
        internal readonly Dictionary<string, ItemBase> Stored = new Dictionary<string, ItemBase>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<MAPIFolder> Folders = new List<MAPIFolder>();
        internal readonly NameSpace NameSpace;
        internal readonly Explorer Explorer;
        internal readonly Inspectors Inspectors;

        internal string Version = "16.0.0.0";
        internal bool HasQuit;
        internal ApplicationEvents_11_QuitEventHandler Quit;
        internal ApplicationEvents_11_ItemSendEventHandler ItemSend;

        private OutlookSession()
        {
            Folders.Add(new MAPIFolder(this, "Inbox", OlDefaultFolders.olFolderInbox));
            Folders.Add(new MAPIFolder(this, "Sent Items", OlDefaultFolders.olFolderSentMail));
            Folders.Add(new MAPIFolder(this, "Deleted Items", OlDefaultFolders.olFolderDeletedItems));
            Folders.Add(new MAPIFolder(this, "Drafts", OlDefaultFolders.olFolderDrafts));
            NameSpace = new NameSpace(this);
            Explorer = new Explorer(NameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            Inspectors = new Inspectors();
        }

        /// <summary>A 48-digit hex identifier, shaped like an Outlook EntryID.</summary>
        internal static string NewId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant() + DateTime.UtcNow.Ticks.ToString("X8").Substring(0, 8);
        }

        /// <summary>Gives the item an EntryID when it has none and records it as stored.</summary>
        internal void Register(ItemBase item)
        {
            lock (Sync)
            {
                if (string.IsNullOrEmpty(item.EntryID)) item.EntryID = NewId();
                Stored[item.EntryID] = item;
            }
        }

        internal void Unregister(ItemBase item)
        {
            lock (Sync)
            {
                if (!string.IsNullOrEmpty(item.EntryID)) Stored.Remove(item.EntryID);
            }
        }
    }
}
