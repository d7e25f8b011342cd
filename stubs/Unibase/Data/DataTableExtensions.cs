using System;
using System.Collections.Generic;
using System.Data;

namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): a table's rows as a list of column/value maps (DBNull as null),
    /// ready to be serialized as a JSON array.</summary>
    public static class DataTableExtensions
    {
        public static List<Dictionary<string, object>> ToJson(this DataTable table)
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                var map = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (DataColumn c in table.Columns) map[c.ColumnName] = row[c] == DBNull.Value ? null : row[c];
                rows.Add(map);
            }
            return rows;
        }
    }
}
