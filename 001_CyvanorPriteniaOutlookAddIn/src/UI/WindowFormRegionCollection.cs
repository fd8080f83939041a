/*
 * Finds the first region in the collection whose exact runtime type is FormRegion, so subclasses
 * don't match, and returns null when there is none.
 */
using System.Collections;
using Cyvanor.Pritenia.Outlook.AddIn.UI;

namespace Cyvanor.Pritenia.Outlook.AddIn
{
    internal partial class WindowFormRegionCollection
    {
        internal FormRegion FormRegion
        {
            get
            {
                foreach (var formRegion in this)
                {
                    if (formRegion.GetType() == typeof(FormRegion))
                    {
                        return (FormRegion)formRegion;
                    }
                }
                return null;
            }
        }
    }
}
