using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): runs SQL text on a connection.</summary>
    public interface IDbContext
    {
        Task<int> ExecuteAsync(ConnectionInfo connection, string sql);
        int Execute(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
        Task<int> ExecuteAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
        Task<T> ExecuteScalarAsync<T>(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
        Task<T> ExecuteScalarAsync<T>(ConnectionInfo connection, string sql);
        Task<DataTable> GetTableAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
        Task<DataTable> GetTableAsync(ConnectionInfo connection, string sql);
        DataTable GetTable(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
        Task<Json> GetJsonAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
        /// <summary>The older form: the rows of a parsed query, on the platform's connection.</summary>
        Task<DataTable> ExecuteQueryAsync(Unibase.Data.Sql.ParsedQuery query) => GetTableAsync(null, query.Sql, InstructionType.Select, query.Parameters);
    }
}
