namespace Cyvanor.Pritenia.Outlook.AddIn
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Office.Tools.Outlook;
    using Outlook = Microsoft.Office.Interop.Outlook;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed partial class Globals
    {
        private static ThisFormRegionCollection _ThisFormRegionCollection;
        
        /// <summary>
        /// Hides the default constructor to prevent consumers from creating an instance of this global class.
        /// </summary>
        private Globals()
        {
        }
        
        /// <summary>
        /// Initializes the <see cref="Globals.ThisAddIn"/> instance. This method should only be called by 
        /// the designer-generated code.
        /// </summary>
        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                if ((_ThisAddIn == null))
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        /// <summary>
        /// Initializes the <see cref="Globals.Factory"/> instance. This factory:
        /// <list type="table">
        /// <listheader>
        /// <term>Item</term>
        /// <description>Developer calls?</description>
        /// </listheader>
        /// <item>
        /// <term><see cref="Outlook.Inspectors"/> and <see cref="Outlook.Inspector"/></term>
        /// <description>No. These instances are automatically created when the add-in loads.</description>
        /// </item>
        /// <item>
        /// <term><see cref="Outlook.Explorers"/> and <see cref="Outlook.Explorer"/></term>
        /// <description>No. These instances are automatically created when the add-in loads.</description>
        /// </item>
        /// <item>
        /// <term> form regions</term>
        /// <description>Yes. Create the form region by calling the <c>Factory.CreateFormRegion</c> method, and initialize the form region in the <see cref="FormRegionInitializingEventArgs.OutlookFormRegion"/> 
        /// event handler for the <see cref="FormRegion.FormRegionInitializing"/> event.</description>
        /// </item>
        /// <item>
        /// <term> <see cref="AppointmentItemEvents"/>, <see cref="ContactItemEvents"/>, <see cref="JournalItemEvents"/>,  <see cref="MailItemEvents"/>, <see cref="MeetingItemEvents"/>, <see cref="NoteItemEvents"/>, <see cref="PostItemEvents"/>, <see cref="RemoteItemEvents"/>, <see cref="TaskItemEvents"/>, <see cref="TaskRequestAcceptItemEvents"/>, <see cref="TaskRequestDeclineItemEvents"/>, <see cref="TaskRequestItemEvents"/>, and <see cref="TaskRequestUpdateItemEvents"/></term>
        /// <description>Yes. Call <c>GetItemEvents</c> and pass in item type as an argument. The <c>GetItemEvents</c> method returns the events for the current inspector.</description>
        /// </item>
        /// </list>
        /// </summary>
        internal static Microsoft.Office.Tools.Outlook.Factory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if ((_ThisRibbonCollection == null))
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
        
        internal static ThisFormRegionCollection FormRegions
        {
            get
            {
                if ((_ThisFormRegionCollection == null))
                {
                    _ThisFormRegionCollection = new ThisFormRegionCollection(ThisAddIn.GetFormRegions());
                }
                return _ThisFormRegionCollection;
            }
        }
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        
        public ThisFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list)
        {
        }
        
        internal WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                WindowFormRegionCollection collection;
                collection = ((WindowFormRegionCollection)(Globals.ThisAddIn.GetFormRegions(explorer, typeof(Cyvanor.Pritenia.Outlook.AddIn.WindowFormRegionCollection))));
                return collection;
            }
        }
        
        internal WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                WindowFormRegionCollection collection;
                collection = ((WindowFormRegionCollection)(Globals.ThisAddIn.GetFormRegions(inspector, typeof(Cyvanor.Pritenia.Outlook.AddIn.WindowFormRegionCollection))));
                return collection;
            }
        }
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        
        public WindowFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list)
        {
        }
    }
}
