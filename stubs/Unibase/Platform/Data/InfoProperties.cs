using System.Collections.Generic;
using System.Linq;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the column values of an Info as an object save takes them
    /// (IObjectManager.SaveObjectAsync); Id is the key of the row to update, 0 for a new row.</summary>
    public class InfoProperties
    {
        private readonly object _info;

        public InfoProperties(object info) { _info = info; }

        public long Id { get; set; }

        /// <summary>The Info's own columns (not the common ones of BaseInfo) that hold a value, by lower-case name.</summary>
        public Dictionary<string, object> ToDictionary() =>
            RowMapper.Properties(_info.GetType()).Values
                .Where(p => !p.Name.StartsWith("__") && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)) && p.DeclaringType != typeof(BaseInfo))
                .Select(p => (Name: p.Name.ToLowerInvariant(), Value: p.GetValue(_info)))
                .Where(v => v.Value != null)
                .ToDictionary(v => v.Name, v => v.Value);
    }
}
