namespace Cyvanor.Pritenia.Outlook.AddIn
{
    /// <summary>
    /// The add-in's host item: VSTO creates it with its factory, initializes it and raises
    /// Startup and Shutdown.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        /// <summary>
        /// Creates the add-in; called by the VSTO runtime, which passes its factory.
        /// </summary>
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, global::System.IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        /// <summary>
        /// Sets Outlook's Application and the task panes, and makes this the add-in of Globals.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Globals.ThisAddIn = this;
        }

        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;

        private static Microsoft.Office.Tools.Outlook.Factory _factory;

        private static ThisRibbonCollection _ThisRibbonCollection;
    }
}
