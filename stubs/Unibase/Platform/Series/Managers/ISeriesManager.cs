using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Requests;

namespace Unibase.Platform.Series.Managers
{
    /// <summary>Stand-in (Unibase platform): numbering series for record codes.</summary>
    public interface ISeriesManager
    {
        Task<ActionResponse<GeneratedSeries>> GenerateSeriesCodeAsync(ActionRequest request, GenerateSeries series);
        /// <summary>The older form: sets the series' current number; a success once the series is written.</summary>
        async Task<ActionResponse<UpdateSeries>> UpdateSeriesAsync(UpdateSeries series)
        {
            await Unibase.Data.Db.ExecuteAsync(null, "UPDATE unibase_series SET currentdocno = @currentdocno WHERE seriesid = @seriesid",
                new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("currentdocno", series.CurrentSeriesNo), new Unibase.Data.Parameter("seriesid", series.SeriesId) });
            return ActionResponse<UpdateSeries>.CreateSuccessResponse("Series updated", series);
        }
        /// <summary>The same, given the request a select carries (its user and connection).</summary>
        Task<ActionResponse<GeneratedSeries>> GenerateSeriesCodeAsync(SelectRequest request, GenerateSeries series) =>
            GenerateSeriesCodeAsync(ActionRequest.FromRequest(request), series);
        /// <summary>The older, blocking forms: a series, its next code taken, its latest period.</summary>
        SelectResponse<Infos.Series> GetSeries(SelectRequest request, long seriesId);
        ActionResponse<Infos.Series> GenerateSeriesCode(ActionRequest request, long seriesId, System.DateTime transactionDate);
        SelectResponse<SeriesFormat> GetSeriesFormatBySeriesId(SelectRequest request, long seriesId);
        /// <summary>The format of the series (the transaction date is the one the number is for).</summary>
        Task<SelectResponse<SeriesFormat>> GetSeriesFormatAsync(SelectRequest request, long seriesId, System.DateTime transactionDate);
        Task<SelectResponse<Unibase.Platform.Series.Infos.Series>> GetSeriesAsync(SelectRequest request, long seriesId);
        Task<SelectResponse<Unibase.Platform.Series.Infos.Series>> GetSeriesByInstallAppIdandAppKeyidAsync(SelectRequest request, long installedAppId, long appKeyId);
        Task<SelectResponse<Unibase.Platform.Series.Infos.Series>> GetTempNextNumberAsync(SelectRequest request, long seriesId, System.DateTime transactionDate);
        Task<SelectResponse<Unibase.Platform.Series.Infos.Series>> GetSeriesAsync(SelectRequest request, long appKeyId, string seriesName);
        Task<SelectResponse<System.Collections.Generic.List<Unibase.Platform.Series.Infos.Series>>> GetSeriesbyAppkeyAsync(SelectRequest request, long appKeyId);
        Task<SelectResponse<System.Collections.Generic.List<Unibase.Platform.Series.Infos.Series>>> GetSeriesByInstallAppIdAsync(SelectRequest request, long installedAppId);
        Task<SelectResponse<List<Infos.Series>>> GetSeriesAsync(SelectRequest request, string term = null);
        Task<SelectResponse<Infos.Series>> GetActiveSeriesAsync(SelectRequest request, long installedAppId);
        /// <summary>The active series of an app key or installed app (a 0 leaves that filter out); Result is null when there is none.</summary>
        Task<SelectResponse<List<Infos.Series>>> GetActiveSeriesListAsync(SelectRequest request, long appKeyId, long installedAppId);
    }
}
