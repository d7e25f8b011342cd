using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Analytics.Infos;
using Unibase.Platform.Analytics.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Analytics.Managers
{
    /// <summary>Stand-in (Unibase platform): the reports of the analytics module.</summary>
    public class ReportManager : BaseManager, IReportManager
    {
        /// <summary>The report of the given unique name, or none.</summary>
        public Task<SelectResponse<Report>> GetReportAsync(SelectRequest request, string uniqueName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("uniquename", uniqueName));
            return GetSingleAsync<Report>(srequest);
        }

        /// <summary>Runs the report's SQL, its rows kept where each input's column equals its value;
        /// FromDate/ToDate go in as @fromdate/@todate for a query that names them. The rows come back as JSON.</summary>
        public async Task<SelectResponse<string>> GetReportAsync(ActionRequest request, ReportViewer viewer)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("reportid", viewer.ReportId));
            var report = await GetSingleAsync<Report>(srequest);
            if (report.Result == null)
                return SelectResponse<string>.CreateErrorResponse("404", "Report not found.");
            var parameters = new List<Parameter>();
            var where = new List<string>();
            int i = 0;
            foreach (var p in viewer.InputParameters ?? new List<HiddenParameters>())
            {
                if (p.ExpOp != (int)Unibase.Data.Enums.ExpressionOperator.Eq)
                    return SelectResponse<string>.CreateErrorResponse("400", "Report parameter " + p.Key + ": only equality is offered.");
                if (!p.Key.All(c => char.IsLetterOrDigit(c) || c == '_'))
                    return SelectResponse<string>.CreateErrorResponse("400", "Invalid report parameter " + p.Key);
                where.Add($"r.{p.Key}::text = @p{i}");
                parameters.Add(new Parameter("p" + i, p.Value));
                i++;
            }
            string sql = report.Result.Query;
            if (sql.Contains("@fromdate")) parameters.Add(new Parameter("fromdate", viewer.FromDate));
            if (sql.Contains("@todate")) parameters.Add(new Parameter("todate", viewer.ToDate));
            sql = $"SELECT * FROM ({sql}) r" + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "");
            DataTable dt = await Db.TableAsync(request.Connection, sql, parameters);
            var rows = dt.Rows.Cast<DataRow>().Select(row => dt.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => row[c] == DBNull.Value ? null : row[c])).ToList();
            return SelectResponse<string>.CreateSuccessResponse("Success", JsonSerializer.Serialize(rows), rows.Count);
        }
    }
}
