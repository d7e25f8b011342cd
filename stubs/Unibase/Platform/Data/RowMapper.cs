using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Unibase.Data;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): fills Infos and Entities from rows by column name, case
    /// insensitive; a property that a subclass declares again wins over the base one.</summary>
    public static class RowMapper
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> _props = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        public static Dictionary<string, PropertyInfo> Properties(Type type) => _props.GetOrAdd(type, t =>
        {
            var map = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            for (var cur = t; cur != null && cur != typeof(object); cur = cur.BaseType)
                foreach (var p in cur.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (p.GetIndexParameters().Length == 0 && !map.ContainsKey(p.Name)) map[p.Name] = p;
            return map;
        });

        public static T Map<T>(DataRow row) => (T)Map(typeof(T), row);

        public static object Map(Type type, DataRow row)
        {
            var obj = Activator.CreateInstance(type);
            if (obj is BaseInfo info) info.ReadRow = row.Table.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => row[c] == DBNull.Value ? null : row[c], StringComparer.OrdinalIgnoreCase);
            var props = Properties(type);
            foreach (DataColumn col in row.Table.Columns)
            {
                if (!props.TryGetValue(col.ColumnName, out var p) || !p.CanWrite) continue;
                try { p.SetValue(obj, Db.ConvertTo(row[col], p.PropertyType)); }
                catch (Exception) { /* a column whose value does not fit the property is left at its default */ }
            }
            return obj;
        }

        public static List<T> MapAll<T>(DataTable table) => table.Rows.Cast<DataRow>().Select(Map<T>).ToList();
    }
}
