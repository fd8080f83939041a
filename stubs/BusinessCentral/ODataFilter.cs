// Stands in for Business Central's OData query handling; it is not the real service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// The part of OData $filter the client uses: "field eq value" clauses joined by "and", the
    /// value a quoted string ('' for a quote) or a bare number, boolean, date or GUID.
    /// </summary>
    public class ODataFilter
    {
        private readonly List<KeyValuePair<string, string>> clauses = new List<KeyValuePair<string, string>>();

        public ODataFilter(string filter)
        {
            foreach (string clause in SplitAnd(filter ?? ""))
            {
                string[] parts = clause.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3 || !parts[1].Equals("eq", StringComparison.OrdinalIgnoreCase))
                {
                    throw BcException.BadRequest("The filter clause '" + clause.Trim() + "' is not supported.");
                }
                clauses.Add(new KeyValuePair<string, string>(parts[0], Literal(parts[2].Trim())));
            }
        }

        public bool Matches(JObject row)
        {
            return clauses.All(c => row.Get(c.Key) != null && string.Equals(row.Str(c.Key), c.Value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The value a clause compares a field with, e.g. for "customerNo eq '10000'" and
        /// "customerNo" it gives 10000; null when the filter does not name the field.
        /// </summary>
        public string ValueOf(string field)
        {
            return clauses.Where(c => c.Key.Equals(field, StringComparison.OrdinalIgnoreCase)).Select(c => c.Value).FirstOrDefault();
        }

        private static string Literal(string value)
        {
            if (value.StartsWith("'"))
            {
                if (value.Length < 2 || !value.EndsWith("'"))
                {
                    throw BcException.BadRequest("The literal " + value + " is not closed.");
                }
                return value.Substring(1, value.Length - 2).Replace("''", "'");
            }
            return value;
        }

        private static IEnumerable<string> SplitAnd(string filter)
        {
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < filter.Length; i++)
            {
                if (filter[i] == '\'')
                {
                    quoted = !quoted;
                }
                if (!quoted && string.Compare(filter, i, " and ", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    yield return current.ToString();
                    current.Clear();
                    i += 4;
                    continue;
                }
                current.Append(filter[i]);
            }
            if (current.ToString().Trim().Length > 0)
            {
                yield return current.ToString();
            }
        }
    }
}
