/*
 * Plain data holder for one mail-related list entry. It carries an icon, a PDF flag, a description
 * and URL, a destination, visibility and read-only flags, an undo image and a rename-before-attach
 * flag, and has no behavior.
 */
using System.Windows.Media.Imaging;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
   public class MailDataItem
    {

        public BitmapImage Icon { get; set; }
        public bool ToPdf { get; set; }
        public string Description { get; set; }
        public string URL { get; set; }
        public Utilities.MailDestination Destination { get; set; }
        public bool CheckboxVisible { get; set; }
        public bool ResetButtonVisible { get; set; }
        public string OrigDescription { get; set; }
        public BitmapImage UndoButtonImage { get; set; }
        public bool IsReadOnly { get; set; }

        public bool RenameFileBeforeAttaching { get; set; }
    }
}
