/*
 * Provides one shared TraceSource under a fixed source name, created on first access. Its switch
 * and listeners can be configured by that name in the application config.
 */
using System.Diagnostics;

namespace Cyvanor.Pritenia.Outlook.AddIn.Repository
{
    public static class TraceSourceRepository
    {
        private static TraceSource traceSource;
        public static TraceSource TraceSource
        {
            get
            {
                if (traceSource == null)
                {
                    traceSource = new TraceSource("Cyvanor.Pritenia");
                }
                return traceSource;
            }
        }
    }
}
