/*
 * Defines a WPF tree node type that carries file, document and contact details alongside its
 * visual content, and a handler class that so far has only an empty constructor.
 */
using Cyvanor.Pritenia.Outlook.AddIn.Language;
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI.Helpers
{
    /// <summary>
    /// Subclasses TreeViewItem so each node carries these values directly; this class only stores
    /// them and never reads or checks them.
    /// </summary>
    public class AbaTreeViewItem : TreeViewItem
    {
        public string DataSourceFile { get; set; }
        public string FullPathAndName { get; set; }
        public string FolderFullPathAndName { get; set; }
        public string ExternalDocumentId { get; set; }
        public string DisplayName { get; set; }
        public string ShortSafeFileName { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Nullable, so a node can have no date, unlike Version, which defaults to 0.
        /// </summary>
        public DateTime? Date { get; set; }
        public bool IsSelectableNode { get; set; }

        /// <summary>
        /// Null means no document number is set.
        /// </summary>
        public int? DocumentNumber { get; set; }
        public int? ContactEntryNo { get; set; }
        public string OrigDisplayName { get; set; }
        public int Version { get; set; }
    }

    /// <summary>
    /// Has no state or behavior beyond its empty constructor.
    /// </summary>
    public class AbaTreeViewItemHandler
    {
        public AbaTreeViewItemHandler()
        {
            
        }
    }
}
