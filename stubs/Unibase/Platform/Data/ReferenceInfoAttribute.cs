using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): names the reference (table alias) an Info property is read from.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ReferenceInfoAttribute : Attribute
    {
        public ReferenceInfoAttribute(string name) { Name = name; }

        public string Name { get; }
    }
}
