using System;

namespace Unibase.Data.Sql.Definitions
{
    /// <summary>Stand-in (Unibase platform): a Property member that is a foreign key, under the column
    /// name (alias) the query returns.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class GenericFieldAttribute : Attribute
    {
        public bool Foreign { get; set; }
        public string AliasName { get; set; }
    }
}
