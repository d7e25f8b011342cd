using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

namespace Unibase.Platform.Series.Managers
{
    /// <summary>Stand-in (Unibase platform): takes the next number of a unibase_series row and gives
    /// it as prefix + number padded to the series' width.</summary>
    public class SeriesManager : BaseManager, ISeriesManager
    {
        public SeriesManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public SeriesManager(BaseRequest request) { MadeWith = request; }

        public async Task<ActionResponse<GeneratedSeries>> GenerateSeriesCodeAsync(ActionRequest request, GenerateSeries series)
        {
            var table = await Db.TableAsync(request.Connection,
                "UPDATE unibase_series SET nextnumber = nextnumber + 1 WHERE seriesid = @seriesid RETURNING prefix, nextnumber - 1 AS number, padding",
                new List<Parameter> { new Parameter("seriesid", series.SeriesId) });
            if (table.Rows.Count == 0) return ActionResponse<GeneratedSeries>.CreateErrorResponse("404", "Series not found");
            var row = table.Rows[0];
            var code = row["prefix"] + Convert.ToInt64(row["number"]).ToString().PadLeft(Convert.ToInt32(row["padding"]), '0');
            return ActionResponse<GeneratedSeries>.CreateSuccessResponse("Series generated", new GeneratedSeries { SeriesId = series.SeriesId, SeriesCode = code });
        }

        /// <summary>The older form: takes the next code of the series of the table and column (unibase_series
        /// by tableurn and columnurn, the first by id); an error when there is none.</summary>
        public async Task<ActionResponse<GeneratedSeries>> GenerateAsync(GenerateSeries series)
        {
            var id = await Db.ScalarAsync(MadeWith?.Connection, "SELECT seriesid FROM unibase_series WHERE tableurn = @tableurn AND columnurn = @columnurn ORDER BY seriesid LIMIT 1",
                new List<Parameter> { new Parameter("tableurn", series.TableURN), new Parameter("columnurn", series.ColumnURN) });
            if (id == null || id is DBNull) return ActionResponse<GeneratedSeries>.CreateErrorResponse("404", "Series not found");
            series.SeriesId = Convert.ToInt64(id);
            return await GenerateSeriesCodeAsync(MadeWith != null ? ActionRequest.FromRequest(MadeWith) : new ActionRequest(), series);
        }

        /// <summary>The series of the request's filter (if any) that also match the condition given; the read takes
        /// the request's filter, as every read does (010 GetDefaultVoucherSeriesAsync sets it again for its next read).</summary>
        private SelectRequest Where(SelectRequest request, Unibase.Data.Expressions.Exp exp)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(request.Filter() & exp);
            request.Filter(null);
            return srequest;
        }

        public SelectResponse<Infos.Series> GetSeries(SelectRequest request, long seriesId) => GetSeriesAsync(request, seriesId).GetAwaiter().GetResult();

        public ActionResponse<Infos.Series> GenerateSeriesCode(ActionRequest request, long seriesId, DateTime transactionDate)
        {
            var generated = GenerateSeriesCodeAsync(request, new GenerateSeries { SeriesId = seriesId, TransactionDate = transactionDate }).GetAwaiter().GetResult();
            if (generated.Status == ResponseStatus.Error) return ActionResponse<Infos.Series>.CreateErrorResponse(generated.Code, generated.Message);
            return ActionResponse<Infos.Series>.CreateSuccessResponse(generated.Message, new Infos.Series { SeriesId = seriesId, SeriesCode = generated.Result.SeriesCode });
        }

        public SelectResponse<SeriesFormat> GetSeriesFormatBySeriesId(SelectRequest request, long seriesId) =>
            GetSingleAsync<SeriesFormat>(Where(request, Unibase.Data.Expressions.Exp.Eq("seriesid", seriesId))).GetAwaiter().GetResult();

        public Task<SelectResponse<SeriesFormat>> GetSeriesFormatAsync(SelectRequest request, long seriesId, DateTime transactionDate) =>
            GetSingleAsync<SeriesFormat>(Where(request, Unibase.Data.Expressions.Exp.Eq("seriesid", seriesId)));

        public Task<SelectResponse<Infos.Series>> GetSeriesAsync(SelectRequest request, long seriesId) =>
            GetSingleAsync<Infos.Series>(Where(request, Unibase.Data.Expressions.Exp.Eq("seriesid", seriesId)));

        public Task<SelectResponse<Infos.Series>> GetSeriesByInstallAppIdandAppKeyidAsync(SelectRequest request, long installedAppId, long appKeyId) =>
            GetSingleAsync<Infos.Series>(Where(request, Unibase.Data.Expressions.Exp.Eq("installedappid", installedAppId) & Unibase.Data.Expressions.Exp.Eq("appkeyid", appKeyId)));

        /// <summary>The code the series would give next, without taking the number.</summary>
        public async Task<SelectResponse<Infos.Series>> GetTempNextNumberAsync(SelectRequest request, long seriesId, DateTime transactionDate)
        {
            var table = await Db.TableAsync(request.Connection,
                "SELECT seriesid, seriesname, prefix, nextnumber, padding FROM unibase_series WHERE seriesid = @seriesid",
                new List<Parameter> { new Parameter("seriesid", seriesId) });
            if (table.Rows.Count == 0) return SelectResponse<Infos.Series>.CreateErrorResponse("404", "Series not found");
            var row = table.Rows[0];
            return SelectResponse<Infos.Series>.CreateSuccessResponse("Series", new Infos.Series
            {
                SeriesId = seriesId,
                SeriesName = row["seriesname"] as string,
                SeriesCode = row["prefix"] + Convert.ToInt64(row["nextnumber"]).ToString().PadLeft(Convert.ToInt32(row["padding"]), '0')
            });
        }

        public Task<SelectResponse<Infos.Series>> GetSeriesAsync(SelectRequest request, long appKeyId, string seriesName) =>
            GetSingleAsync<Infos.Series>(Where(request, Unibase.Data.Expressions.Exp.Eq("appkeyid", appKeyId) & Unibase.Data.Expressions.Exp.Eq("seriesname", seriesName)));

        public async Task<SelectResponse<List<Infos.Series>>> GetActiveSeriesListAsync(SelectRequest request, long appKeyId, long installedAppId)
        {
            var exp = Unibase.Data.Expressions.Exp.Eq("statusid", 1);
            if (appKeyId != 0) exp &= Unibase.Data.Expressions.Exp.Eq("appkeyid", appKeyId);
            if (installedAppId != 0) exp &= Unibase.Data.Expressions.Exp.Eq("installedappid", installedAppId);
            var list = await GetListAsync<Infos.Series>(Where(request, exp));
            if (list.Result == null || list.Result.Count == 0) list.Result = null;
            return list;
        }

        public Task<SelectResponse<List<Infos.Series>>> GetSeriesbyAppkeyAsync(SelectRequest request, long appKeyId) =>
            GetListAsync<Infos.Series>(Where(request, Unibase.Data.Expressions.Exp.Eq("appkeyid", appKeyId)));

        /// <summary>The series of the installed app; Result null when it has none, as its callers read it.</summary>
        public async Task<SelectResponse<List<Infos.Series>>> GetSeriesByInstallAppIdAsync(SelectRequest request, long installedAppId)
        {
            var list = await GetListAsync<Infos.Series>(Where(request, Unibase.Data.Expressions.Exp.Eq("installedappid", installedAppId)));
            if (list.Result.Count == 0) list.Result = null;
            return list;
        }

        /// <summary>The series the request's filter keeps, of the installed app the request is made in (of every app
        /// when none), whose name holds the term (all of them for an empty term), in the request's order.</summary>
        public Task<SelectResponse<List<Infos.Series>>> GetSeriesAsync(SelectRequest request, string term = null)
        {
            var exp = request.Filter();
            if (request.ContextAppId != 0) exp &= Exp.Eq("installedappid", request.ContextAppId);
            if (!string.IsNullOrEmpty(term)) exp &= Exp.Like("seriesname", term);
            return GetListAsync<Infos.Series>(SelectRequest.FromRequest(request).SortBy(request.Sort).Filter(exp));
        }

        /// <summary>The active series (statusid 1) of the installed app, the first by id.</summary>
        public Task<SelectResponse<Infos.Series>> GetActiveSeriesAsync(SelectRequest request, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("statusid", 1));
            return GetSingleAsync<Infos.Series>(srequest);
        }

    }
}
