using System.Collections;
using System.Collections.Generic;

namespace Cyvanor.Pritenia.Outlook.AddIn.UI
{
    internal class WindowFormRegionCollection
    {
        /// <summary>
        /// Returns the first element whose exact runtime type is FormRegion, so subclasses are
        /// skipped. Returns null if there is none.
        /// </summary>
        internal FormRegion FormRegion
        {
            get
            {
                // If this object does not implement IEnumerable<FormRegion>, the cast gives null
                // and the loop throws.
                foreach (FormRegion formRegion in this as IEnumerable<FormRegion>)
                {
                    if (formRegion.GetType() == typeof(FormRegion))
                    {
                        return formRegion;
                    }
                }
                return null;
            }
        }
    }
}
