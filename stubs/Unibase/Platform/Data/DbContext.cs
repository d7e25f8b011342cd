using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Enums;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): IDbContext over PostgreSQL.</summary>
    public class DbContext : IDbContext
    {
        private static string Text(string sql, InstructionType type, List<Parameter> parameters) =>
            type == InstructionType.Procedure || type == InstructionType.StoredProcedure
                ? "CALL " + sql + "(" + string.Join(", ", (parameters ?? new List<Parameter>()).Select(p => p.PlainName + " => @" + p.PlainName)) + ")"
                : sql;

        public int Execute(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null) =>
            ExecuteAsync(connection, sql, type, parameters).GetAwaiter().GetResult();
        public Task<int> ExecuteAsync(ConnectionInfo connection, string sql) => Db.ExecuteAsync(connection, sql, null);
        public Task<int> ExecuteAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null) =>
            Db.ExecuteAsync(connection, Text(sql, type, parameters), parameters);

        public Task<T> ExecuteScalarAsync<T>(ConnectionInfo connection, string sql) =>
            ExecuteScalarAsync<T>(connection, sql, InstructionType.Text, null);

        public async Task<T> ExecuteScalarAsync<T>(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null) =>
            (T)Db.ConvertTo(await Db.ScalarAsync(connection, Text(sql, type, parameters), parameters), typeof(T));

        public Task<DataTable> GetTableAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null) =>
            Db.TableAsync(connection, Text(sql, type, parameters), parameters);

        public DataTable GetTable(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null) =>
            GetTableAsync(connection, sql, type, parameters).GetAwaiter().GetResult();

        public Task<DataTable> GetTableAsync(ConnectionInfo connection, string sql) =>
            Db.TableAsync(connection, sql, null);

        public async Task<Json> GetJsonAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null)
        {
            var table = await GetTableAsync(connection, sql, type, parameters);
            return new Json { Data = table.Rows.Count == 0 ? "" : JsonConvert.SerializeObject(table) };
        }
    }
}
