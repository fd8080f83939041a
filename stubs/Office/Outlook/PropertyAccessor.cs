// Stand-in for Microsoft.Office.Interop.Outlook (not served by any registry): MAPI properties by schema name, and user properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The proptag schema names the stand-in knows.</summary>
    internal static class PropTags
    {
        private const string Root = "http://schemas.microsoft.com/mapi/proptag/";
        internal const string TransportMessageHeaders = Root + "0x007D001E";
        internal const string Subject = Root + "0x0037001E";
        internal const string MessageClass = Root + "0x001A001E";
        internal const string SenderName = Root + "0x0C1A001E";
        internal const string SenderEmailAddress = Root + "0x0C1F001E";
        internal const string InternetMessageId = Root + "0x1035001E";
        internal const string DisplayName = Root + "0x3001001E";
        internal const string AttachMethod = Root + "0x37050003";
        internal const string AttachContentId = Root + "0x3713001E";
        internal const string AttachmentFlags = Root + "0x37140003";
        internal const string SmtpAddress = Root + "0x39FE001E";

        internal static readonly string[] All = typeof(PropTags)
            .GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            .Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null)).ToArray();
    }

    /// <summary>
    /// Properties by schema name. Values set with SetProperty (or put in <see cref="Properties"/>)
    /// win; otherwise the owner supplies values such as the Internet message id (0x1035001E),
    /// transport headers (0x007D001E) and SMTP addresses (0x39FE001E). An unknown tag throws a
    /// COMException, as Outlook does.
    /// </summary>
    public class PropertyAccessor
    {
        private readonly Func<string, object> defaults;

        internal PropertyAccessor(Func<string, object> defaults)
        {
            this.defaults = defaults;
            Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The explicitly set properties, by schema name; tests may fill it directly.</summary>
        public IDictionary<string, object> Properties { get; private set; }

        public dynamic GetProperty(string SchemaName)
        {
            object value;
            if (TryGet(SchemaName, out value)) return value;
            throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
        }

        public void SetProperty(string SchemaName, object Value)
        {
            Properties[SchemaName] = Value;
        }

        public void DeleteProperty(string SchemaName)
        {
            Properties.Remove(SchemaName);
        }

        internal bool TryGet(string schemaName, out object value)
        {
            if (Properties.TryGetValue(schemaName, out value)) return true;
            string known = PropTags.All.FirstOrDefault(t => string.Equals(t, schemaName, StringComparison.OrdinalIgnoreCase));
            value = defaults == null ? null : defaults(known ?? schemaName);
            return value != null;
        }
    }

    /// <summary>Custom fields of an item, by name (case-insensitive) or 1-based index.</summary>
    public class UserProperties : IEnumerable
    {
        private readonly List<UserProperty> list = new List<UserProperty>();

        internal UserProperties()
        {
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>By name or 1-based index; null for an unknown name.</summary>
        public UserProperty this[object Index]
        {
            get
            {
                var name = Index as string;
                if (name != null) return Find(name);
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > list.Count) throw new IndexOutOfRangeException("Index " + i + " is outside 1.." + list.Count + ".");
                return list[i - 1];
            }
        }

        /// <summary>Adds a property, or returns the existing one of that name (its value kept).</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var existing = Find(Name);
            if (existing != null) return existing;
            var property = new UserProperty(Name, Type);
            list.Add(property);
            return property;
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            return list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public void Remove(int Index)
        {
            list.Remove(this[Index]);
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }
    }

    public class UserProperty
    {
        internal UserProperty(string name, OlUserPropertyType type)
        {
            Name = name;
            Type = type;
            Value = string.Empty;
        }

        public string Name { get; private set; }
        public OlUserPropertyType Type { get; private set; }

        /// <summary>The value; a new text property holds "".</summary>
        public dynamic Value { get; set; }
    }
}
