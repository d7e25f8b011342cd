namespace Unibase.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): the column types a SqlColumn names.</summary>
    public enum DataType
    {
        Int, Long, Decimal, Varchar, Text, DateTime, Bool, Guid
    }
}
