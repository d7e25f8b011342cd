using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): an entity's attribute by name (any case); null when it has none.</summary>
    public static class ExpandoAttributes
    {
        public static object GetAttribute(this ExpandoObject entity, string name) =>
            ((IDictionary<string, object>)entity).FirstOrDefault(a => string.Equals(a.Key, name, System.StringComparison.OrdinalIgnoreCase)).Value;
    }
}
