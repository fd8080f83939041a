// Stand-in for Microsoft.Office.Tools.Ribbon (VSTO runtime, not served by any registry): the ribbon collection base of ThisRibbonCollection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>Creates ribbon objects; the add-in only passes it on to its ribbon collection.</summary>
    public class RibbonFactory
    {
    }

    /// <summary>
    /// The designer ribbons of an add-in, per window. This add-in has an XML ribbon only, so a
    /// collection holds no ribbons; it only knows its factory and window.
    /// </summary>
    public class RibbonCollectionBase
    {
        private readonly Dictionary<object, RibbonCollectionBase> byContext =
            new Dictionary<object, RibbonCollectionBase>(Microsoft.Office.Tools.Outlook.ReferenceComparer.Instance);

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; private set; }

        /// <summary>The window (Explorer or Inspector) this collection belongs to; null for the add-in's own collection.</summary>
        public object Context { get; private set; }

        /// <summary>The collection of type T for one window, created on first use through T's (RibbonFactory) constructor.</summary>
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase
        {
            if (context == null) throw new ArgumentNullException("context");
            lock (byContext)
            {
                RibbonCollectionBase collection;
                if (!byContext.TryGetValue(context, out collection))
                {
                    collection = (RibbonCollectionBase)Activator.CreateInstance(typeof(T),
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { Factory }, null);
                    collection.Context = context;
                    byContext[context] = collection;
                }
                return (T)collection;
            }
        }
    }
}
