/*
 * Binds an inspector to InspectorWrapper and exposes a TaskItem that only this class can set. Its
 * write and open handlers have empty bodies.
 */
using Microsoft.Office.Interop.Outlook;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers
{
	class TaskItemWrapper : InspectorWrapper
	{
		public TaskItemWrapper (Inspector inspector)
			: base (inspector)
		{
		}

		public TaskItem Item { get; private set; }

		private void Item_Write (ref bool Cancel)
		{
		}

		private void Item_Open (ref bool Cancel)
		{
		}
	}
}
