using System;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): counts for the tables with text keys.</summary>
    public class NsDbContext
    {
        /// <summary>How many rows of the table match the filter.</summary>
        public async Task<long> CountAsync(ConnectionInfo connection, string table, Exp filter)
        {
            var b = new SqlBuilder();
            var sql = "SELECT count(*) FROM " + table + (filter == null ? "" : " WHERE " + filter.ToSql(b));
            return Convert.ToInt64(await Db.ScalarAsync(connection, sql, b.Parameters));
        }
    }
}
