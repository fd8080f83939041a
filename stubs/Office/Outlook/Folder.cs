// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): folders and their item collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        internal readonly OutlookSession Session;
        internal readonly OlDefaultFolders Kind;
        internal readonly List<ItemBase> Contents = new List<ItemBase>();
        internal ItemsEvents_ItemAddEventHandler ItemAdd;

        internal MAPIFolder(OutlookSession session, string name, OlDefaultFolders kind)
        {
            Session = session;
            Kind = kind;
            Name = name;
            EntryID = OutlookSession.NewId();
        }

        public string Name { get; set; }
        public string EntryID { get; private set; }

        public string StoreID
        {
            get { return Session.StoreID; }
        }

        /// <summary>A new view on the folder's items each call, as in Outlook; ItemAdd is the folder's.</summary>
        public Items Items
        {
            get { return new Items(this, null); }
        }

        /// <summary>
        /// Host/test hook: places an item in this folder (taking it out of its former folder),
        /// gives it an EntryID and raises this folder's Items.ItemAdd.
        /// </summary>
        public void AddItem(ItemBase item)
        {
            if (item == null) throw new ArgumentNullException("item");
            item.PlaceIn(this);
        }

        internal void Insert(ItemBase item)
        {
            lock (Session.Sync)
            {
                if (!Contents.Contains(item)) Contents.Add(item);
            }
            Session.Register(item);
            ItemAdd?.Invoke(item);
        }

        internal void Take(ItemBase item)
        {
            lock (Session.Sync) { Contents.Remove(item); }
        }

        internal bool Contains(ItemBase item)
        {
            lock (Session.Sync) { return Contents.Contains(item); }
        }

        internal List<ItemBase> Snapshot()
        {
            lock (Session.Sync) { return new List<ItemBase>(Contents); }
        }
    }

    public interface _Items : IEnumerable
    {
        int Count { get; }
        dynamic this[object Index] { get; }
        Items Restrict(string Filter);
        void Sort(string Property, object Descending = null);
    }

    /// <summary>
    /// A view on a folder's items: optionally restricted by a filter and sorted. Index is
    /// 1-based; a string index finds the first item with that Subject.
    /// </summary>
    public class Items : _Items, ItemsEvents_Event
    {
        private readonly MAPIFolder folder;
        private readonly Func<ItemBase, bool> filter;
        private string sortProperty;
        private bool sortDescending;

        internal Items(MAPIFolder folder, Func<ItemBase, bool> filter)
        {
            this.folder = folder;
            this.filter = filter;
        }

        /// <summary>Raised when an item lands in the folder, whichever Items view was subscribed.</summary>
        public event ItemsEvents_ItemAddEventHandler ItemAdd
        {
            // The handler is stored on the folder, so it keeps firing after this Items object is
            // garbage-collected. In Outlook, ItemAdd stops firing once the Items object it was
            // hooked on is collected.
            add { folder.ItemAdd += value; }
            remove { folder.ItemAdd -= value; }
        }

        public int Count
        {
            get { return List().Count; }
        }

        public dynamic this[object Index]
        {
            get
            {
                var list = List();
                if (Index is string)
                {
                    var bySubject = list.FirstOrDefault(i => i.Subject == (string)Index);
                    if (bySubject == null) throw new IndexOutOfRangeException("No item with subject '" + Index + "'.");
                    return bySubject;
                }
                int i1 = Convert.ToInt32(Index);
                // An out-of-range index throws IndexOutOfRangeException in this stub, where
                // Outlook's Items raises a COMException.
                if (i1 < 1 || i1 > list.Count) throw new IndexOutOfRangeException("Index " + i1 + " is outside 1.." + list.Count + ".");
                return list[i1 - 1];
            }
        }

        /// <summary>
        /// Supports filters such as "[SentOn] >= '01/02/2024 00:00'" or "[Subject] = 'x'":
        /// conditions "[Property] op value" (op one of = &lt;&gt; &gt;= &lt;= &gt; &lt;) joined by AND.
        /// </summary>
        public Items Restrict(string Filter)
        {
            var conditions = ItemFilter.Parse(Filter);
            Func<ItemBase, bool> combined = i => (filter == null || filter(i)) && conditions.All(c => c(i));
            var restricted = new Items(folder, combined);
            restricted.sortProperty = sortProperty;
            restricted.sortDescending = sortDescending;
            return restricted;
        }

        /// <summary>Sorts this view by "[Property]"; Descending is a bool (missing means ascending).</summary>
        public void Sort(string Property, object Descending = null)
        {
            sortProperty = ItemFilter.PropertyName(Property);
            sortDescending = Descending is bool && (bool)Descending;
        }

        public IEnumerator GetEnumerator()
        {
            return List().GetEnumerator();
        }

        private List<ItemBase> List()
        {
            IEnumerable<ItemBase> items = folder.Snapshot();
            if (filter != null) items = items.Where(filter);
            if (!string.IsNullOrEmpty(sortProperty))
            {
                Func<ItemBase, object> key = i => ItemFilter.Value(i, sortProperty);
                items = sortDescending ? items.OrderByDescending(key, ItemFilter.Comparer) : items.OrderBy(key, ItemFilter.Comparer);
            }
            return items.ToList();
        }
    }

    /// <summary>Parses and evaluates the simple Jet-style filters of <see cref="Items.Restrict"/>.</summary>
    internal static class ItemFilter
    {
        private static readonly Regex Condition = new Regex(
            @"^\s*\[(?<p>[^\]]+)\]\s*(?<op><>|>=|<=|=|>|<)\s*(?:'(?<v>[^']*)'|""(?<v>[^""]*)""|(?<v>\S+))\s*$");

        internal static readonly IComparer<object> Comparer = Comparer<object>.Create(CompareValues);

        internal static string PropertyName(string property)
        {
            return (property ?? string.Empty).Trim().TrimStart('[').TrimEnd(']');
        }

        internal static object Value(ItemBase item, string property)
        {
            // A name that is not a public property of the item's class reads as null in this stub.
            // A condition on it then passes only for = with an empty value or <> with a non-empty
            // one, and sorting by it leaves the order unchanged. Outlook rejects an unknown
            // property in a filter.
            var info = item.GetType().GetProperty(property);
            return info == null ? null : info.GetValue(item, null);
        }

        internal static List<Func<ItemBase, bool>> Parse(string filter)
        {
            var result = new List<Func<ItemBase, bool>>();
            foreach (string part in Regex.Split(filter ?? string.Empty, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                var m = Condition.Match(part);
                // A filter using OR, NOT or an @SQL= DASL query fails here with ArgumentException,
                // although Outlook accepts such filters.
                if (!m.Success) throw new ArgumentException("Unsupported filter: " + filter, "Filter");
                string property = m.Groups["p"].Value.Trim();
                string op = m.Groups["op"].Value;
                string text = m.Groups["v"].Value;
                result.Add(item => Test(Value(item, property), op, text));
            }
            return result;
        }

        private static bool Test(object actual, string op, string text)
        {
            if (actual == null) return op == "<>" ? text.Length > 0 : text.Length == 0 && op == "=";
            int c;
            if (actual is DateTime)
            {
                DateTime wanted;
                if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out wanted)
                    && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out wanted))
                    return false;
                c = ((DateTime)actual).CompareTo(wanted);
            }
            else if (actual is bool)
            {
                c = ((bool)actual).CompareTo(text == "1" || text == "-1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
            }
            else if (actual is Enum || actual is int || actual is long || actual is double)
            {
                double wanted;
                if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out wanted)) return false;
                c = Convert.ToDouble(actual).CompareTo(wanted);
            }
            else
            {
                c = string.Compare(actual.ToString(), text, StringComparison.OrdinalIgnoreCase);
            }
            switch (op)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case ">=": return c >= 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                default: return c < 0;
            }
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            if (a is string || b is string) return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            var ca = a as IComparable;
            return ca != null ? ca.CompareTo(b) : 0;
        }
    }
}
