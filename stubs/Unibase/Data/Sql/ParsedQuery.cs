using System.Collections.Generic;
using Unibase.Data;

namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): a query object as text, with the values its text names.</summary>
    public class ParsedQuery
    {
        public ParsedQuery(string sql, List<Parameter> parameters)
        {
            Sql = sql;
            Parameters = parameters;
        }

        public string Sql { get; }
        public List<Parameter> Parameters { get; }
    }
}
