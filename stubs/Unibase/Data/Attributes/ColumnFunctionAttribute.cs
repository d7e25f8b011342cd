using System;

namespace Unibase.Data.Attributes
{
    /// <summary>Stand-in (Unibase platform): the SQL expression a Property enum member is computed
    /// by; the stand-in keeps the expression for the query that names it.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ColumnFunctionAttribute : Attribute
    {
        public ColumnFunctionAttribute(string function) { Function = function; }

        public string Function { get; }
    }
}
