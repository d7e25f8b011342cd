using System;

namespace Unibase.Data.Attributes
{
    /// <summary>Stand-in (Unibase platform): names the table or view a Property enum member is read
    /// from; the Info's own query already names its sources, so the stand-in only keeps the name.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SourceAttribute : Attribute
    {
        public SourceAttribute(string source) { Source = source; }

        public string Source { get; }
        public string ColumnSource { get; set; }
        public string TransformSql { get; set; }
        public string Alias { get; set; }
    }
}
