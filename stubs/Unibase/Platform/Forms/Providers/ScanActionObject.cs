using System;
using System.Collections.Generic;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a scan provider gets: the scan's values by name (the
    /// scanned code and the form's fields), as ParameterList and as the object's own entries.</summary>
    public class ScanActionObject : Dictionary<string, object>
    {
        public ScanActionObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public ScanActionObject(IDictionary<string, string> parameters) : this()
        {
            foreach (var p in parameters)
            {
                this[p.Key] = p.Value;
                ParameterList[p.Key] = p.Value;
            }
        }

        public Dictionary<string, string> ParameterList { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
