// Stand-in for Microsoft.VisualStudio.Tools.Applications.Runtime (VSTO runtime, not served by any registry): how the host starts and stops an add-in.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>
    /// Implemented by OutlookAddInBase. A host loads an add-in by calling, in order,
    /// Initialize, InitializeDataBindings and FinishInitialization (which raises Startup), and
    /// unloads it with OnShutdown (which raises Shutdown).
    /// </summary>
    public interface IEntryPoint
    {
        void Initialize(IServiceProvider hostContext);
        void InitializeDataBindings();
        void FinishInitialization();
        void OnShutdown();
    }
}
