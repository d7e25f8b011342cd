using System.Collections.Generic;
using System.Dynamic;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): helpers over the posted dynamic objects.</summary>
    public static class ExpandoHelper
    {
        /// <summary>Sets the member, adding it when it is not there yet.</summary>
        public static void AddOrUpdate(this ExpandoObject obj, string key, object value)
        {
            ((IDictionary<string, object>)obj)[key] = value;
        }
    }
}
