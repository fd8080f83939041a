// Stand-in for Microsoft.Office.Tools.Outlook (VSTO runtime, not served by any registry): form regions and the factory the designer code uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using OutlookFormRegion = Microsoft.Office.Interop.Outlook.FormRegion;

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>Creates the VSTO objects of an add-in; the add-in keeps it as Globals.Factory.</summary>
    public interface Factory
    {
        FormRegionManifest CreateFormRegionManifest();
        FormRegionInitializingEventArgs CreateFormRegionInitializingEventArgs(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize, bool cancel);
        RibbonFactory GetRibbonFactory();
    }

    /// <summary>Host hook: the factory a host passes to the add-in's constructor.</summary>
    public class DefaultFactory : Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public FormRegionManifest CreateFormRegionManifest()
        {
            return new FormRegionManifest();
        }

        public FormRegionInitializingEventArgs CreateFormRegionInitializingEventArgs(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize, bool cancel)
        {
            return new FormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, cancel);
        }

        public RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }
    }

    public enum FormRegionKindConstants
    {
        WindowsForms = 0,
        Ofs = 1
    }

    public enum FormRegionType
    {
        Separate = 0,
        Adjoining = 1,
        Replacement = 2,
        ReplaceAll = 3
    }

    /// <summary>How and where a form region shows. Compose inspectors show it unless ShowInspectorCompose is false.</summary>
    public class FormRegionManifest
    {
        public FormRegionManifest()
        {
            FormRegionType = FormRegionType.Adjoining;
            ShowInspectorCompose = true;
            ShowInspectorRead = true;
            ShowReadingPane = true;
        }

        public string FormRegionName { get; set; }
        public FormRegionType FormRegionType { get; set; }
        public bool ShowInspectorCompose { get; set; }
        public bool ShowInspectorRead { get; set; }
        public bool ShowReadingPane { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
    }

    public class FormRegionInitializingEventArgs : CancelEventArgs
    {
        public FormRegionInitializingEventArgs(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize, bool cancel)
            : base(cancel)
        {
            OutlookItem = outlookItem;
            FormRegionMode = formRegionMode;
            FormRegionSize = formRegionSize;
        }

        public object OutlookItem { get; private set; }
        public OlFormRegionMode FormRegionMode { get; private set; }
        public OlFormRegionSize FormRegionSize { get; private set; }
    }

    public delegate void FormRegionInitializingEventHandler(object sender, FormRegionInitializingEventArgs e);

    /// <summary>The message classes (such as "IPM.Note") a form region factory serves; "IPM.Note" also serves "IPM.Note.*".</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FormRegionMessageClassAttribute : Attribute
    {
        public FormRegionMessageClassAttribute(string messageClass)
        {
            MessageClass = messageClass;
        }

        public string MessageClass { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FormRegionNameAttribute : Attribute
    {
        public FormRegionNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A form region shown in an Outlook window.</summary>
    public interface IFormRegion
    {
        object OutlookItem { get; }
        OutlookFormRegion OutlookFormRegion { get; }
    }

    /// <summary>Implemented by an add-in's form region factory; Outlook asks it whether and how to show its region.</summary>
    public interface IFormRegionFactory
    {
        FormRegionManifest Manifest { get; }
        FormRegionKindConstants Kind { get; }
        IFormRegion CreateFormRegion(OutlookFormRegion formRegion);
        byte[] GetFormRegionStorage(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize);
        bool IsDisplayedForItem(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize);
    }

    /// <summary>
    /// A Windows Forms form region. The host side (<see cref="OutlookAddInBase.ShowFormRegions"/>)
    /// raises FormRegionShowing when it is shown and FormRegionClosed when its window closes.
    /// </summary>
    public class FormRegionBase : UserControl, IFormRegion
    {
        public FormRegionBase(Factory factory, OutlookFormRegion formRegion)
        {
            OutlookFormRegion = formRegion;
        }

        public event EventHandler FormRegionShowing;
        public event EventHandler FormRegionClosed;

        public OutlookFormRegion OutlookFormRegion { get; private set; }

        /// <summary>The item shown in the region's window.</summary>
        public object OutlookItem
        {
            get { return OutlookFormRegion == null ? null : (object)OutlookFormRegion.Item; }
        }

        /// <summary>The factory that created the region.</summary>
        public IFormRegionFactory Factory { get; set; }

        /// <summary>Host hook: raises FormRegionShowing.</summary>
        public void RaiseFormRegionShowing()
        {
            FormRegionShowing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Host hook: raises FormRegionClosed.</summary>
        public void RaiseFormRegionClosed()
        {
            FormRegionClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Form regions of the add-in or of one window. Base holds them; Count and the int indexer read it.</summary>
    public class FormRegionCollectionBase : IEnumerable<IFormRegion>
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list)
        {
            Base = new List<IFormRegion>(list ?? new IFormRegion[0]).AsReadOnly();
        }

        public IList<IFormRegion> Base { get; private set; }

        public int Count
        {
            get { return Base.Count; }
        }

        public IFormRegion this[int index]
        {
            get { return Base[index]; }
        }

        public IEnumerator<IFormRegion> GetEnumerator()
        {
            return Base.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Compares keys by reference (windows are keyed by the object itself).</summary>
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        internal static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
