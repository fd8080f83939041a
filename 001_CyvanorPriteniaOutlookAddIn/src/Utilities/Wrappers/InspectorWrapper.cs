using Microsoft.Office.Interop.Outlook;
using System;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers
{
    /// <summary>
    /// Base of the wrappers that ThisAddIn keeps for each open inspector: it gives the wrapper an
    /// id, lets the subclass hook its item's events in Initialize, and reports the inspector's
    /// close through Closed.
    /// </summary>
    internal abstract class InspectorWrapper
    {
        public event InspectorWrapperClosedEventHandler Closed;

        public Guid Id { get; private set; }

        public Inspector Inspector { get; private set; }

        protected InspectorWrapper(Inspector inspector)
        {
            Id = Guid.NewGuid();
            Inspector = inspector;
            ((InspectorEvents_10_Event)Inspector).Close += Inspector_Close;
            Initialize();
        }

        /// <summary>
        /// Hooks the events of the inspector's item.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Unhooks what Initialize hooked.
        /// </summary>
        protected virtual void Close()
        {
        }

        private void Inspector_Close()
        {
            Close();
            ((InspectorEvents_10_Event)Inspector).Close -= Inspector_Close;
            Inspector = null;
            Closed?.Invoke(Id);
        }
    }
}
