using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): whether the platform keeps an audit trail of a table's
    /// changes; the stand-in keeps none.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AuditAttribute : Attribute
    {
        public AuditAttribute(bool enabled) { Enabled = enabled; }

        public bool Enabled { get; }
    }
}
