namespace Cyvanor.Pritenia.Outlook.AddIn
{
	using Microsoft.Office.Core;
	using Microsoft.Office.Tools.Ribbon;
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
	{
		
		internal ThisRibbonCollection(RibbonFactory factory) : 
				base(factory)
		{
		}
		
		internal Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
		{
			get
			{
				return this.GetRibbonContextCollection<Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection>(inspector);
			}
		}
		
		internal Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
		{
			get
			{
				return this.GetRibbonContextCollection<Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection>(explorer);
			}
		}
	}
}
