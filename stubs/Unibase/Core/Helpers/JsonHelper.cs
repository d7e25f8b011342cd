using Newtonsoft.Json;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): JSON through Newtonsoft.Json.</summary>
    public static class JsonHelper
    {
        public static T DeserializeJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        public static string SerializeJson(this object obj) => JsonConvert.SerializeObject(obj);
        public static object DeserializeJson(string json, System.Type type) => JsonConvert.DeserializeObject(json, type);
        /// <summary>The rows of a table as column-name/value maps (DBNull as null).</summary>
        public static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> ToJson(this System.Data.DataTable table)
        {
            var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            foreach (System.Data.DataRow row in table.Rows)
            {
                var map = new System.Collections.Generic.Dictionary<string, object>();
                foreach (System.Data.DataColumn col in table.Columns) map[col.ColumnName] = row[col] == System.DBNull.Value ? null : row[col];
                rows.Add(map);
            }
            return rows;
        }
    }
}
