using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): JSON through Newtonsoft.Json.</summary>
    public static class JsonHelper
    {
        public static T DeserializeJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>The object's JSON text (or the text itself) read as T.</summary>
        public static T DeserializeJson<T>(object json) =>
            JsonConvert.DeserializeObject<T>(json as string ?? JsonConvert.SerializeObject(json));

        public static object DeserializeJson(string json, System.Type type) => JsonConvert.DeserializeObject(json, type);

        public static string SerializeJson(this object obj) => JsonConvert.SerializeObject(obj);

        /// <summary>The rows of a table as column-name/value maps (DBNull as null).</summary>
        public static List<Dictionary<string, object>> ToJson(this DataTable table)
        {
            var rows = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                var map = new Dictionary<string, object>();
                foreach (DataColumn col in table.Columns) map[col.ColumnName] = row[col] == System.DBNull.Value ? null : row[col];
                rows.Add(map);
            }
            return rows;
        }
    }
}
