using System;

namespace Unibase.Data.Sql.Definitions
{
    /// <summary>Stand-in (Unibase platform): ties a Property member to its table and column.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class SqlColumnAttribute : Attribute
    {
        public SqlColumnAttribute(string table, string column)
        {
            Table = table;
            Column = column;
        }

        public string Table { get; }
        public string Column { get; }
        public bool Pk { get; set; }
        public int Type { get; set; }
        public int MaxLength { get; set; }
    }
}
