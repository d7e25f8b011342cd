using System;
using System.Collections.Generic;
using Unibase.Data;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): reading posted values by name.</summary>
    public static class DictionaryExtensions
    {
        /// <summary>The value of the key (case-insensitive), or null when the dictionary has none.</summary>
        public static dynamic KeyVal(this IDictionary<string, object> values, string key)
        {
            if (values == null || key == null) return null;
            if (values.TryGetValue(key, out var value)) return value;
            foreach (var pair in values)
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)) return pair.Value;
            return null;
        }

        /// <summary>A document state given as text as its number: a number as it stands, else the
        /// stage kind of that name (StageStatuses), else 0.</summary>
        public static int ToStateInt(this string state)
        {
            if (string.IsNullOrWhiteSpace(state)) return 0;
            if (int.TryParse(state, out var number)) return number;
            return Enum.TryParse<StageStatuses>(state.Replace(" ", ""), true, out var status) ? (int)status : 0;
        }
    }
}
