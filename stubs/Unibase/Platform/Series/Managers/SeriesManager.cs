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

        /// <summary>The series whose name holds the term (all of them for an empty term), in the request's order.</summary>
        public Task<SelectResponse<List<Infos.Series>>> GetSeriesAsync(SelectRequest request, string term = null)
        {
            var srequest = SelectRequest.FromRequest(request).SortBy(request.Sort);
            if (!string.IsNullOrEmpty(term)) srequest.Filter(Exp.Like("seriesname", term));
            return GetListAsync<Infos.Series>(srequest);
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
