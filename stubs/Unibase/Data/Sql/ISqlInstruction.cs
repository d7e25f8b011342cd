using System.Collections.Generic;

namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): a query object that renders to SQL with parameters.</summary>
    public interface ISqlInstruction
    {
        string ToSql(SqlBuilder builder);
        List<Parameter> GetParameters(SqlDialect dialect);
    }
}
