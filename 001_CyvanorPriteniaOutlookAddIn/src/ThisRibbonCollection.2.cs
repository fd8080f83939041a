namespace Cyvanor.Pritenia.Outlook.AddIn
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }
        /// <summary>
        /// Returns the ribbons for a single Outlook inspector window. Outlook collections pass the
        /// window itself, not an index.
        /// </summary>
        internal Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection>(inspector);
            }
        }
        /// <summary>
        /// Same lookup as above, for an explorer window, so ribbon code can reach the collection
        /// tied to either window kind.
        /// </summary>
        internal Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<Cyvanor.Pritenia.Outlook.AddIn.ThisRibbonCollection>(explorer);
            }
        }
    }
}
