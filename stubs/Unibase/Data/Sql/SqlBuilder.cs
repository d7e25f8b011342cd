using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): collects the parameters of one rendering of a query, each
    /// under a unique name.</summary>
    public class SqlBuilder
    {
        public List<Parameter> Parameters { get; } = new List<Parameter>();
        private readonly HashSet<string> _names = new HashSet<string>();

        /// <summary>How a condition's column names are written while a read's filter is rendered into its
        /// query (Select.ToSql with a filter); as given otherwise.</summary>
        public System.Func<string, string> ColumnNames { get; set; }

        public string Column(string name) => ColumnNames == null || name == null ? name : ColumnNames(name);

        /// <summary>Adds a value and returns its placeholder; the name comes from the column unless given.</summary>
        public string Add(string nameHint, object value)
        {
            var name = Regex.Replace(nameHint ?? "p", @"[^A-Za-z0-9_]", "_").ToLowerInvariant().Trim('_');
            if (name.Length == 0 || char.IsDigit(name[0])) name = "p" + name;
            var unique = name;
            for (int i = 1; !_names.Add(unique); i++) unique = name + "_" + i;
            Parameters.Add(new Parameter("@" + unique, value));
            return "@" + unique;
        }
    }
}
