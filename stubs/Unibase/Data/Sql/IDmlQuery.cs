namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): a query object that changes rows (an update, insert or delete).</summary>
    public interface IDmlQuery : ISqlInstruction
    {
    }
}
