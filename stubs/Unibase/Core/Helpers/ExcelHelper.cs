using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): reads a CSV file into a table (first line the column names)
    /// and writes a table to a CSV file; fields with commas, quotes or line breaks are quoted. Reads a
    /// workbook's sheet (ExcelDataReader) and an XML file into a table too.</summary>
    public static class ExcelHelper
    {
        public static async Task<DataTable> ConvertCSVtoDataTableAsync(string path)
        {
            var dt = new DataTable();
            var rows = ParseCsv(await File.ReadAllTextAsync(path));
            if (rows.Count == 0) return dt;
            foreach (var name in rows[0]) dt.Columns.Add(name.Trim());
            foreach (var row in rows.Skip(1))
            {
                if (row.Count == 1 && row[0].Length == 0) continue;
                var dr = dt.NewRow();
                for (int i = 0; i < dt.Columns.Count && i < row.Count; i++) dr[i] = row[i];
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>The workbook's (.xls or .xlsx) sheet of that name (the first sheet when the name is empty)
        /// as a table, its first row the column names.</summary>
        public static Task<DataTable> ToDataTableAsync(string path, string sheetName)
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            using var stream = File.OpenRead(path);
            using var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream);
            var dt = new DataTable();
            do
            {
                if (!string.IsNullOrEmpty(sheetName) && reader.Name != sheetName) continue;
                bool header = true;
                while (reader.Read())
                {
                    if (header)
                    {
                        for (int i = 0; i < reader.FieldCount; i++) dt.Columns.Add(reader.GetValue(i)?.ToString()?.Trim() ?? "Column" + (i + 1));
                        header = false;
                        continue;
                    }
                    var dr = dt.NewRow();
                    for (int i = 0; i < reader.FieldCount && i < dt.Columns.Count; i++) dr[i] = reader.GetValue(i) ?? System.DBNull.Value;
                    dt.Rows.Add(dr);
                }
                break;
            } while (reader.NextResult());
            return Task.FromResult(dt);
        }

        /// <summary>The rows of an XML file (a root element holding one element a row) as a table.</summary>
        public static Task<DataTable> XmlToDataTableAsync(string path)
        {
            var set = new DataSet();
            set.ReadXml(path);
            return Task.FromResult(set.Tables.Count > 0 ? set.Tables[0] : new DataTable());
        }

        /// <summary>Writes the table to folder/name.csv; Result is the file's path.</summary>
        public static async Task<ActionResponse<string>> ConvertDataTableToCsvAsync(string folder, DataTable dt, string name)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".csv");
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
            foreach (DataRow r in dt.Rows) sb.AppendLine(string.Join(",", r.ItemArray.Select(v => Quote(v?.ToString() ?? ""))));
            await File.WriteAllTextAsync(path, sb.ToString());
            return ActionResponse<string>.CreateSuccessResponse("Exported", path);
        }

        private static string Quote(string s) =>
            s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;

        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear(); rows.Add(row); row = new List<string>();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
