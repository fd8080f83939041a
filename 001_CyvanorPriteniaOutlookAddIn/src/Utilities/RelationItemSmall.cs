/*
 * Extends ContactRelations with a single BitmapImage and adds no behavior.
 */
using Cyvanor.Pritenia.Shared.Data.Model;
using System.Windows.Media.Imaging;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{

    public class RelationItemSmall:ContactRelations
    {
        public BitmapImage Image { get; set; }

    }

   
}
