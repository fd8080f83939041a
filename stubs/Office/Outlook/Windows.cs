// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): the explorer, inspectors, selection and form region windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The main window. Its Selection is whatever a host put there with
    /// <see cref="SetSelection"/> or <see cref="AddToSelection"/>; changes raise SelectionChange.
    /// </summary>
    public class Explorer : ExplorerEvents_10_Event
    {
        private readonly List<object> selected = new List<object>();
        private readonly HashSet<OlPane> hiddenPanes = new HashSet<OlPane>();
        private MAPIFolder currentFolder;

        internal Explorer(MAPIFolder folder)
        {
            currentFolder = folder;
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        /// <summary>Switching folders empties the selection.</summary>
        public MAPIFolder CurrentFolder
        {
            get { return currentFolder; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value == currentFolder) return;
                currentFolder = value;
                ClearSelection();
            }
        }

        /// <summary>A snapshot of the selected items, as Outlook hands out a new Selection each call.</summary>
        public Selection Selection
        {
            get { lock (selected) { return new Selection(selected.ToList()); } }
        }

        /// <summary>Host/test hook: replaces the selection by these items and raises SelectionChange.</summary>
        public void SetSelection(params object[] items)
        {
            lock (selected)
            {
                selected.Clear();
                if (items != null) selected.AddRange(items.Where(i => i != null));
            }
            SelectionChange?.Invoke();
        }

        public void AddToSelection(object Item)
        {
            lock (selected)
            {
                if (Item == null || selected.Contains(Item)) return;
                selected.Add(Item);
            }
            SelectionChange?.Invoke();
        }

        public void RemoveFromSelection(object Item)
        {
            bool removed;
            lock (selected) { removed = selected.Remove(Item); }
            if (removed) SelectionChange?.Invoke();
        }

        public void ClearSelection()
        {
            lock (selected)
            {
                if (selected.Count == 0) return;
                selected.Clear();
            }
            SelectionChange?.Invoke();
        }

        /// <summary>Every pane starts visible.</summary>
        public void ShowPane(OlPane Pane, bool Visible)
        {
            if (Visible) hiddenPanes.Remove(Pane);
            else hiddenPanes.Add(Pane);
        }

        public bool IsPaneVisible(OlPane Pane)
        {
            return !hiddenPanes.Contains(Pane);
        }
    }

    /// <summary>Selected items; Index is 1-based.</summary>
    public class Selection : IEnumerable
    {
        private readonly List<object> items;

        internal Selection(List<object> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public dynamic this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > items.Count) throw new IndexOutOfRangeException("Index " + i + " is outside 1.." + items.Count + ".");
                return items[i - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>The window of one item. Each item has one inspector (its GetInspector).</summary>
    public class Inspector : InspectorEvents_10_Event
    {
        private readonly ItemBase item;
        private InspectorEvents_10_CloseEventHandler close;

        internal Inspector(ItemBase item)
        {
            this.item = item;
        }

        public dynamic CurrentItem
        {
            get { return item; }
        }

        public string Caption
        {
            get { return item.Subject; }
        }

        /// <summary>Opens this inspector (see <see cref="Inspectors.Add"/>).</summary>
        public void Display(object Modal = null)
        {
            OutlookSession.Current.Inspectors.Add(item);
        }

        /// <summary>
        /// Closes the window: raises the item's Close (Cancel keeps it open), saves for olSave,
        /// leaves Application.Inspectors and raises this inspector's Close.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            var inspectors = OutlookSession.Current.Inspectors;
            if (!inspectors.Contains(this)) return;
            if (!item.RaiseClose()) return;
            if (SaveMode == OlInspectorClose.olSave) item.Save();
            inspectors.Remove(this);
            close?.Invoke();
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }
    }

    /// <summary>The open inspectors; Index is 1-based.</summary>
    public class Inspectors : IEnumerable, InspectorsEvents_Event
    {
        private readonly List<Inspector> open = new List<Inspector>();

        internal Inspectors()
        {
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count
        {
            get { lock (open) { return open.Count; } }
        }

        public Inspector this[object Index]
        {
            get
            {
                lock (open)
                {
                    int i = Convert.ToInt32(Index);
                    if (i < 1 || i > open.Count) throw new IndexOutOfRangeException("Index " + i + " is outside 1.." + open.Count + ".");
                    return open[i - 1];
                }
            }
        }

        /// <summary>
        /// Host hook, as Outlook opens an item: puts the item's inspector among the open ones,
        /// raises NewInspector and then the item's Open event (Cancel closes it again). An
        /// inspector already open is returned as it is.
        /// </summary>
        public Inspector Add(object Item)
        {
            var item = Item as ItemBase;
            if (item == null) throw new ArgumentException("Item must be an Outlook item.", "Item");
            var inspector = item.GetInspector;
            lock (open)
            {
                if (open.Contains(inspector)) return inspector;
                open.Add(inspector);
            }
            NewInspector?.Invoke(inspector);
            if (!item.RaiseOpen()) Remove(inspector);
            return inspector;
        }

        public IEnumerator GetEnumerator()
        {
            return Snapshot().GetEnumerator();
        }

        internal List<Inspector> Snapshot()
        {
            lock (open) { return open.ToList(); }
        }

        internal bool Contains(Inspector inspector)
        {
            lock (open) { return open.Contains(inspector); }
        }

        internal void Remove(Inspector inspector)
        {
            lock (open) { open.Remove(inspector); }
        }
    }

    /// <summary>
    /// Outlook's side of a form region shown in a window: the item, the inspector (null in the
    /// reading pane) and how it is shown. VSTO form regions are created from it.
    /// </summary>
    public class FormRegion
    {
        public FormRegion(object item, Inspector inspector = null,
            OlFormRegionMode formRegionMode = OlFormRegionMode.olFormRegionCompose,
            OlFormRegionSize formRegionSize = OlFormRegionSize.olFormRegionTypeAdjoining)
        {
            Item = item;
            Inspector = inspector;
            FormRegionMode = formRegionMode;
            FormRegionSize = formRegionSize;
        }

        public dynamic Item { get; private set; }
        public Inspector Inspector { get; private set; }
        public OlFormRegionMode FormRegionMode { get; private set; }
        public OlFormRegionSize FormRegionSize { get; private set; }
        public bool IsExpanded { get; set; } = true;
    }
}
