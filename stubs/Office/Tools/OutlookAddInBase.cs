// Stand-in for Microsoft.Office.Tools.Outlook (VSTO runtime, not served by any registry): OutlookAddInBase, the base of ThisAddIn, with the hooks a host drives it by.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;
using OutlookFormRegion = Microsoft.Office.Interop.Outlook.FormRegion;

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>
    /// The base of an Outlook add-in (ThisAddIn). A host creates the add-in with a
    /// <see cref="DefaultFactory"/>, then through <see cref="IEntryPoint"/> calls Initialize
    /// (sets <see cref="Application"/> and <see cref="CustomTaskPanes"/>), InitializeDataBindings
    /// and FinishInitialization (raises Startup), and at the end OnShutdown (raises Shutdown).
    /// It asks for the ribbon with RequestService(typeof(IRibbonExtensibility).GUID) and shows form
    /// regions with <see cref="ShowFormRegions"/>.
    /// </summary>
    public class OutlookAddInBase : IEntryPoint
    {
        private readonly HashSet<object> hookedInspectors = new HashSet<object>(ReferenceComparer.Instance);
        private readonly Dictionary<object, List<IFormRegion>> regions = new Dictionary<object, List<IFormRegion>>(ReferenceComparer.Instance);
        private List<IFormRegionFactory> formRegionFactories;
        private IRibbonExtensibility ribbon;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider)
            : this(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
        }

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            HostContext = serviceProvider;
            PrimaryCookie = primaryCookie;
            Identifier = identifier;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public string Identifier { get; private set; }
        protected string PrimaryCookie { get; private set; }
        protected IServiceProvider HostContext { get; private set; }

        /// <summary>Outlook (set by Initialize).</summary>
        public OutlookApplication Application { get; protected set; }

        /// <summary>The add-in's task panes (set by Initialize).</summary>
        public CustomTaskPaneCollection CustomTaskPanes { get; protected set; }

        /// <summary>Sets Application and CustomTaskPanes; designer code overrides it and calls base first.</summary>
        protected virtual void Initialize()
        {
            if (Application == null) Application = GetHostItem<OutlookApplication>(typeof(OutlookApplication), "Application");
            if (CustomTaskPanes == null) CustomTaskPanes = new CustomTaskPaneCollection();
        }

        protected virtual void InitializeDataBindings()
        {
        }

        /// <summary>Raises Startup. Designer code that overrides it calls OnStartup itself.</summary>
        protected virtual void FinishInitialization()
        {
            OnStartup();
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raises Shutdown, then closes every form region and disposes the task panes.</summary>
        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
            List<object> windows;
            lock (regions) windows = regions.Keys.ToList();
            foreach (object window in windows) CloseFormRegions(window);
            if (CustomTaskPanes != null) CustomTaskPanes.Dispose();
        }

        /// <summary>The host object of the given type: Outlook's Application (shared, as in COM).</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            if (typeof(T).IsAssignableFrom(typeof(OutlookApplication))) return (T)(object)new OutlookApplication();
            throw new ArgumentException("No host item of type " + type + ".", "type");
        }

        /// <summary>The add-in's ribbon; the add-in overrides it.</summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>
        /// How Office asks an add-in for services: for typeof(IRibbonExtensibility).GUID it returns
        /// CreateRibbonExtensibilityObject() (created once); otherwise null.
        /// </summary>
        public virtual object RequestService(Guid serviceGuid)
        {
            if (serviceGuid == typeof(IRibbonExtensibility).GUID)
                return ribbon ?? (ribbon = CreateRibbonExtensibilityObject());
            return null;
        }

        /// <summary>
        /// The add-in's form region factories. By default every class of the add-in's assembly that
        /// implements IFormRegionFactory and has a parameterless constructor, created on first use.
        /// </summary>
        protected virtual IEnumerable<IFormRegionFactory> CreateFormRegionFactories()
        {
            Type[] types;
            try { types = GetType().Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types
                .Where(t => typeof(IFormRegionFactory).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .Select(t => (IFormRegionFactory)Activator.CreateInstance(t, true))
                .ToList();
        }

        /// <summary>
        /// Host hook, as Outlook shows a window: closes the window's earlier form regions, then for
        /// each factory whose message class and manifest fit the window's item and whose
        /// IsDisplayedForItem agrees, creates its region and raises FormRegionShowing.
        /// An Inspector shows its CurrentItem (compose mode for an unsent mail, else read mode) and
        /// closes its regions when it closes; an Explorer shows the first selected item in the
        /// reading pane (preview mode).
        /// </summary>
        public IList<IFormRegion> ShowFormRegions(object window)
        {
            CloseFormRegions(window);
            object item;
            OlFormRegionMode mode;
            var inspector = window as Inspector;
            var explorer = window as Explorer;
            if (inspector != null)
            {
                item = (object)inspector.CurrentItem;
                var mail = item as MailItem;
                mode = mail != null && !mail.Sent ? OlFormRegionMode.olFormRegionCompose : OlFormRegionMode.olFormRegionRead;
            }
            else if (explorer != null)
            {
                var selection = explorer.Selection;
                item = selection.Count > 0 ? (object)selection[1] : null;
                mode = OlFormRegionMode.olFormRegionPreview;
            }
            else
            {
                throw new ArgumentException("window must be an Inspector or an Explorer.", "window");
            }

            var shown = new List<IFormRegion>();
            if (item == null) return shown;
            if (formRegionFactories == null) formRegionFactories = CreateFormRegionFactories().ToList();
            foreach (var regionFactory in formRegionFactories)
            {
                var manifest = regionFactory.Manifest;
                if (!ShowsIn(manifest, mode) || !ServesClass(regionFactory, item)) continue;
                var size = manifest != null && manifest.FormRegionType == FormRegionType.Adjoining
                    ? OlFormRegionSize.olFormRegionTypeAdjoining : OlFormRegionSize.olFormRegionTypeSeparate;
                if (!regionFactory.IsDisplayedForItem(item, mode, size)) continue;
                var region = regionFactory.CreateFormRegion(new OutlookFormRegion(item, inspector, mode, size));
                if (region == null) continue;
                shown.Add(region);
            }
            lock (regions) regions[window] = shown;
            if (inspector != null && shown.Count > 0 && hookedInspectors.Add(inspector))
                ((InspectorEvents_10_Event)inspector).Close += () => CloseFormRegions(inspector);
            foreach (var region in shown.OfType<FormRegionBase>()) region.RaiseFormRegionShowing();
            return shown;
        }

        /// <summary>Host hook: raises FormRegionClosed on the window's form regions and disposes them.</summary>
        public void CloseFormRegions(object window)
        {
            List<IFormRegion> list;
            lock (regions)
            {
                if (window == null || !regions.TryGetValue(window, out list)) return;
                regions.Remove(window);
            }
            foreach (var region in list.OfType<FormRegionBase>())
            {
                region.RaiseFormRegionClosed();
                region.Dispose();
            }
        }

        /// <summary>Every form region shown in any window.</summary>
        public IList<IFormRegion> GetFormRegions()
        {
            lock (regions) return regions.Values.SelectMany(l => l).ToList();
        }

        /// <summary>The form regions of one window, wrapped in collectionType (constructed with an IList&lt;IFormRegion&gt;).</summary>
        public FormRegionCollectionBase GetFormRegions(object window, Type collectionType)
        {
            List<IFormRegion> list = null;
            lock (regions)
            {
                if (window != null) regions.TryGetValue(window, out list);
                list = list == null ? new List<IFormRegion>() : list.ToList();
            }
            return (FormRegionCollectionBase)Activator.CreateInstance(collectionType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { list }, null);
        }

        void IEntryPoint.Initialize(IServiceProvider hostContext)
        {
            if (hostContext != null) HostContext = hostContext;
            Initialize();
        }

        void IEntryPoint.InitializeDataBindings()
        {
            InitializeDataBindings();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }

        private static bool ShowsIn(FormRegionManifest manifest, OlFormRegionMode mode)
        {
            if (manifest == null) return true;
            switch (mode)
            {
                case OlFormRegionMode.olFormRegionCompose: return manifest.ShowInspectorCompose;
                case OlFormRegionMode.olFormRegionRead: return manifest.ShowInspectorRead;
                default: return manifest.ShowReadingPane;
            }
        }

        private static bool ServesClass(IFormRegionFactory regionFactory, object item)
        {
            var classes = regionFactory.GetType().GetCustomAttributes(typeof(FormRegionMessageClassAttribute), true)
                .Cast<FormRegionMessageClassAttribute>().Select(a => a.MessageClass).ToList();
            if (classes.Count == 0) return true;
            var outlookItem = item as ItemBase;
            string messageClass = outlookItem == null ? null : outlookItem.MessageClass;
            if (messageClass == null) return false;
            return classes.Any(c => string.Equals(messageClass, c, StringComparison.OrdinalIgnoreCase)
                || messageClass.StartsWith(c + ".", StringComparison.OrdinalIgnoreCase));
        }
    }
}
