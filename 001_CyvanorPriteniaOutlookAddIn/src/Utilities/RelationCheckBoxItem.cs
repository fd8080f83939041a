/*
 * A WPF CheckBox that also carries AttentionNo and RelationType strings.
 */
using System.Windows.Controls;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    public class RelationCheckBoxItem:CheckBox
    {
        public string AttentionNo { get; set; }
        public string RelationType { get; set; }

    }

}
