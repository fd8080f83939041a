// Stands in for Business Central's database (and its sign-in's tenant); it is not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// The in-memory data: one list of rows per page (named as the page), the service settings,
    /// the bytes of filed documents and the chunked uploads in progress. Loaded from data.json;
    /// nothing is written back.
    /// </summary>
    public class Store
    {
        private readonly Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        public JObject Service { get; private set; }
        public string BaseAddress { get; private set; }

        /// <summary>
        /// Document bytes by contact entry number.
        /// </summary>
        public Dictionary<int, byte[]> Files { get; } = new Dictionary<int, byte[]>();

        /// <summary>
        /// Base64 chunks received so far, by upload id.
        /// </summary>
        public Dictionary<long, StringBuilder> Uploads { get; } = new Dictionary<long, StringBuilder>();

        public Store(string dataFile, string baseAddress)
        {
            BaseAddress = baseAddress;
            string text = File.ReadAllText(dataFile, Encoding.UTF8).Replace("{server}", baseAddress);
            JObject data = (JObject)Json.Parse(text);
            Service = (JObject)data["service"] ?? new JObject();
            foreach (JProperty table in data.Properties().Where(p => p.Value is JArray))
            {
                tables[table.Name] = table.Value.OfType<JObject>().ToList();
            }
        }

        public string TenantId
        {
            get { return Service.Str("tenantId"); }
        }

        public string ClientId
        {
            get { return Service.Str("clientId"); }
        }

        public string Environment
        {
            get { return Service.Str("environment"); }
        }

        public int PageSize
        {
            get { return Math.Max(1, Service.Int("pageSize")); }
        }

        /// <summary>
        /// The rows of a page; an unknown name gives a new empty list.
        /// </summary>
        public List<JObject> Table(string name)
        {
            List<JObject> rows;
            if (!tables.TryGetValue(name, out rows))
            {
                rows = new List<JObject>();
                tables[name] = rows;
            }
            return rows;
        }

        public bool HasTable(string name)
        {
            return tables.ContainsKey(name);
        }

        public JObject Find(string table, string field, string value)
        {
            return Table(table).FirstOrDefault(r => r.Is(field, value));
        }

        /// <summary>
        /// The next number of an integer field, e.g. entryNo.
        /// </summary>
        public int NextNo(string table, string field)
        {
            return Table(table).Select(r => r.Int(field)).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// The next code of a series such as TD000001 or KP0001.
        /// </summary>
        public string NextCode(string table, string field, string prefix, int digits)
        {
            int max = Table(table).Select(r => r.Str(field))
                .Where(s => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && s.Substring(prefix.Length).All(char.IsDigit) && s.Length > prefix.Length)
                .Select(s => int.Parse(s.Substring(prefix.Length))).DefaultIfEmpty(0).Max();
            return prefix + (max + 1).ToString(new string('0', digits));
        }

        /// <summary>
        /// The outlookUserSetup row for an e-mail, a BC user id or DOMAIN\id.
        /// </summary>
        public JObject FindUser(string idOrEmail)
        {
            if (string.IsNullOrEmpty(idOrEmail))
            {
                return null;
            }
            string shortId = idOrEmail.Split('\\').Last();
            return Table("outlookUserSetup").FirstOrDefault(r => r.Is("sharePointUserName", idOrEmail) || r.Is("userId", shortId));
        }

        /// <summary>
        /// A matter (job) by number; 404 when there is none.
        /// </summary>
        public JObject Matter(string matterNo)
        {
            JObject job = Find("jobs", "no", matterNo);
            if (job == null)
            {
                throw BcException.NotFound("The matter '" + matterNo + "' does not exist.");
            }
            return job;
        }

        /// <summary>
        /// A contact (client, matter, company or person) by number; 404 when there is none.
        /// </summary>
        public JObject Contact(string contactNo)
        {
            JObject contact = Find("contacts", "no", contactNo);
            if (contact == null)
            {
                throw BcException.NotFound("The contact '" + contactNo + "' does not exist.");
            }
            return contact;
        }

        public JObject LegalSetup
        {
            get { return Table("cyvanorLegalSetup").FirstOrDefault() ?? new JObject(); }
        }
    }
}
