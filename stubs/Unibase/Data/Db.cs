using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): runs SQL on PostgreSQL through Npgsql. The database comes
    /// from the GALMELIO_DB setting (a connection string), with a default for this machine.</summary>
    public static class Db
    {
        static Db() { AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true); }

        /// <summary>GALMELIO_DB; its sessions read a date written as text day first (DateStyle DMY), as the host's culture (en-IN) writes it.</summary>
        public static string ConnectionString =>
            new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("GALMELIO_DB") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Database=galmelio") { Options = "-c DateStyle=DMY" }.ConnectionString;

        /// <summary>Runs work on the session's connection when a transaction is open (else the current one's), else on a new one.</summary>
        public static async Task<T> RunAsync<T>(ConnectionInfo connection, string sql, IEnumerable<Parameter> parameters, Func<NpgsqlCommand, Task<T>> work)
        {
            var session = connection?.Session;
            // A request made in code without a transaction of its own runs in the one of the request being served.
            if (connection != null && (session == null || !session.InTransaction) && DbSession.Current?.InTransaction == true) session = DbSession.Current;
            bool gated = session != null && session.InTransaction;
            if (gated) await session.Gate.WaitAsync();
            NpgsqlConnection conn = session != null && session.InTransaction ? session.Connection : null;
            bool own = conn == null;
            if (own)
            {
                if (gated) session.Gate.Release();
                conn = new NpgsqlConnection(connection?.ConnectionString ?? ConnectionString);
                await conn.OpenAsync();
            }
            try
            {
                using var cmd = new NpgsqlCommand(null, conn, own ? null : session.Transaction);
                cmd.CommandText = Bind(cmd, sql, parameters);
                return await work(cmd);
            }
            finally
            {
                if (own) await conn.DisposeAsync(); else session.Gate.Release();
            }
        }

        /// <summary>Adds the parameters that the text names (@name or :name) and returns the text with @ placeholders.</summary>
        public static string Bind(NpgsqlCommand cmd, string sql, IEnumerable<Parameter> parameters)
        {
            foreach (var p in parameters ?? Enumerable.Empty<Parameter>())
            {
                var name = p.PlainName;
                if (string.IsNullOrEmpty(name) || cmd.Parameters.Contains(name)) continue;
                var pattern = @"(?<![:\w])[@:]" + Regex.Escape(name) + @"\b";
                if (!Regex.IsMatch(sql, pattern, RegexOptions.IgnoreCase))
                {
                    // A parameter named after a table.column ("@bsg.reporttypeid") fills the placeholder
                    // that a query object's text gives that column ("@bsg_reporttypeid").
                    var placeholder = Regex.Replace(name, @"[^A-Za-z0-9_]", "_").ToLowerInvariant().Trim('_');
                    if (placeholder == name || cmd.Parameters.Contains(placeholder)) continue;
                    name = placeholder;
                    pattern = @"(?<![:\w])[@:]" + Regex.Escape(name) + @"\b";
                    if (!Regex.IsMatch(sql, pattern, RegexOptions.IgnoreCase)) continue;
                }
                sql = Regex.Replace(sql, pattern, "@" + name, RegexOptions.IgnoreCase);
                cmd.Parameters.Add(ToNpgsql(name, p.Value));
            }
            return sql;
        }

        public static NpgsqlParameter ToNpgsql(string name, object value)
        {
            if (value == null || value is DBNull) return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = DBNull.Value };
            if (value is Enum) value = Convert.ToInt64(value);
            // Text goes in untyped, as a literal would, so that PostgreSQL reads it as the column's type.
            if (value is string || value is char || value is Guid) return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = value.ToString() };
            return new NpgsqlParameter(name, value);
        }

        public static async Task<DataTable> TableAsync(ConnectionInfo connection, string sql, IEnumerable<Parameter> parameters) =>
            await RunAsync(connection, sql, parameters, async cmd =>
            {
                var table = new DataTable();
                using var reader = await cmd.ExecuteReaderAsync();
                table.Load(reader);
                return table;
            });

        public static Task<int> ExecuteAsync(ConnectionInfo connection, string sql, IEnumerable<Parameter> parameters) =>
            RunAsync(connection, sql, parameters, cmd => cmd.ExecuteNonQueryAsync());

        public static Task<object> ScalarAsync(ConnectionInfo connection, string sql, IEnumerable<Parameter> parameters) =>
            RunAsync(connection, sql, parameters, cmd => cmd.ExecuteScalarAsync());

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<string, Dictionary<string, string>>> Catalogs =
            new System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<string, Dictionary<string, string>>>();

        /// <summary>The columns of each table and view of the database with their types (read once a database).</summary>
        public static async Task<Dictionary<string, Dictionary<string, string>>> ColumnsAsync(ConnectionInfo connection)
        {
            var key = connection?.ConnectionString ?? ConnectionString;
            if (Catalogs.TryGetValue(key, out var known)) return known;
            var table = await TableAsync(connection, "SELECT table_name, column_name, data_type FROM information_schema.columns WHERE table_schema = current_schema()", null);
            var columns = table.Rows.Cast<DataRow>().GroupBy(r => r[0].ToString(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.GroupBy(r => r[1].ToString(), StringComparer.OrdinalIgnoreCase).ToDictionary(c => c.Key, c => c.First()[2].ToString(), StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
            return Catalogs.GetOrAdd(key, columns);
        }

        /// <summary>The CLR type of a column's data_type as ColumnsAsync gives it (a number or a flag), else null.</summary>
        public static Type ClrType(string dataType) => dataType switch { "integer" => typeof(int), "smallint" => typeof(short), "bigint" => typeof(long), "numeric" => typeof(decimal), "double precision" => typeof(double), "real" => typeof(float), "boolean" => typeof(bool), _ => null };

        /// <summary>Converts a database value to the type a caller asks for: a number as the invariant culture writes it, a date given as text as the host's culture does (day first).</summary>
        public static object ConvertTo(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return Enum.ToObject(target, Convert.ToInt64(value));
            if (target == typeof(Guid)) return Guid.Parse(value.ToString());
            if (target == typeof(DateOnly)) return DateOnly.FromDateTime(Convert.ToDateTime(value));
            if (target == typeof(TimeSpan) && value is TimeOnly t) return t.ToTimeSpan();
            if (target == typeof(DateTime) && value is DateOnly d) return d.ToDateTime(TimeOnly.MinValue);
            if (target == typeof(string)) return value is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString();
            if (target == typeof(bool) && value is string text && bool.TryParse(text, out var flag)) return flag;
            if (target == typeof(bool) && !(value is bool)) return Convert.ToInt64(value) != 0;
            return Convert.ChangeType(value, target, value is string && target == typeof(DateTime) ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
