/*
 * Event-handler delegate that receives only a Guid identifier and returns nothing.
 */
using System;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers
{
    internal delegate void InspectorWrapperClosedEventHandler(Guid id);
}
