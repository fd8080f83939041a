/*
 * Binds an inspector to InspectorWrapper and exposes a PostItem that only this class can set. Its
 * write and open handlers have empty bodies.
 */
using Microsoft.Office.Interop.Outlook;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities.Wrappers
{
	class PostItemWrapper : InspectorWrapper
	{
		public PostItemWrapper (Inspector inspector)
			: base (inspector)
		{
		}

		public PostItem Item { get; private set; }

		private void Item_Write (ref bool Cancel)
		{
		}

		private void Item_Open (ref bool Cancel)
		{
		}
	}
}
