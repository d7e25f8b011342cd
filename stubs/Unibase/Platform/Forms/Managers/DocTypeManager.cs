using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_doctypes.</summary>
    public class DocTypeManager : BaseManager, IDocTypeManager
    {
        public DocTypeManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public DocTypeManager(BaseRequest request) { MadeWith = request; }

        public Task<SelectResponse<DocType>> GetDocTypeAsync(SelectRequest request, string docTypeName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("doctypename", docTypeName));
            return GetSingleAsync<DocType>(srequest);
        }

        /// <summary>Stand-in: the doc type of that id.</summary>
        public Task<SelectResponse<DocType>> GetDocTypeAsync(SelectRequest request, long docTypeId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("doctypeid", docTypeId));
            return GetSingleAsync<DocType>(srequest);
        }

        public SelectResponse<DocType> GetDocType(SelectRequest request, long docTypeId) => GetDocTypeAsync(request, docTypeId).GetAwaiter().GetResult();

        /// <summary>The properties (columns) of the doc type.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<DocProperty>>> GetDocPropertyByDocTypeIdAsync(SelectRequest request, long docTypeId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("doctypeid", docTypeId));
            return GetListAsync<DocProperty>(srequest);
        }

        public Task<SelectResponse<DocType>> GetDocTypeByTableAsync(SelectRequest request, string tableName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("tablename", tableName));
            return GetSingleAsync<DocType>(srequest);
        }

        /// <summary>The older form: the doc types the request's filter keeps.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<DocType>>> SelectAsync(SelectRequest request) =>
            GetListAsync<DocType>(InContext(request));

        public Task<SelectResponse<System.Collections.Generic.List<DocType>>> GetDocTypesAsync(SelectRequest request) =>
            GetListAsync<DocType>(SelectRequest.FromRequest(request));

        public Task<SelectResponse<System.Collections.Generic.List<DocProperty>>> GetDocPropertiesAsync(SelectRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            var named = System.Text.RegularExpressions.Regex.Match(request.Options?.Filter ?? "", @"\*\.docTypeId\s*==\s*[""']?(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (named.Success) srequest.Filter(Exp.Eq("doctypeid", long.Parse(named.Groups[1].Value)));
            return GetListAsync<DocProperty>(srequest);
        }

        public async Task<ActionResponse<Unibase.Platform.Series.Infos.DocSeries>> GenerateSeriesAsync(Unibase.Platform.Series.Requests.GenerateSeries series)
        {
            var taken = await Unibase.Data.Db.TableAsync(null,
                "UPDATE unibase_series SET nextnumber = nextnumber + 1 WHERE seriesid = (SELECT seriesid FROM unibase_series WHERE lower(seriesname) = lower(@name) ORDER BY seriesid LIMIT 1) " +
                "RETURNING seriesid, prefix, nextnumber - 1 AS number, padding, currentdocno",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("name", series.Name) });
            if (taken.Rows.Count == 0)
                return ActionResponse<Unibase.Platform.Series.Infos.DocSeries>.CreateErrorResponse("404", "Series not found: " + series.Name);
            var row = taken.Rows[0];
            var docType = await Unibase.Data.Db.ScalarAsync(null, "SELECT doctypeid FROM unibase_doctypes WHERE lower(tablename) = lower(@table) ORDER BY doctypeid LIMIT 1",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("table", series.TableName) });
            return ActionResponse<Unibase.Platform.Series.Infos.DocSeries>.CreateSuccessResponse("Series generated", new Unibase.Platform.Series.Infos.DocSeries
            {
                GeneratedSeriesNo = row["prefix"] + System.Convert.ToInt64(row["number"]).ToString().PadLeft(System.Convert.ToInt32(row["padding"]), '0'),
                CurrentDocNo = row["currentdocno"] as string,
                SeriesTypeId = System.Convert.ToInt64(row["seriesid"]),
                SeriesDocTypeId = docType == null || docType is System.DBNull ? 0 : System.Convert.ToInt64(docType)
            });
        }
    }
}
