namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): the SQL dialect; PostgreSQL is the only one.</summary>
    public class SqlDialect
    {
        public static SqlDialect Default() => new SqlDialect();
    }
}
