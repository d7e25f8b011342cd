using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;

namespace Unibase.Platform.Forms.Managers
{
    /// <summary>Stand-in (Unibase platform): the document types of the forms.</summary>
    public interface IDocTypeManager
    {
        Task<SelectResponse<DocType>> GetDocTypeAsync(SelectRequest request, string docTypeName);
        Task<SelectResponse<DocType>> GetDocTypeAsync(SelectRequest request, long docTypeId);
        SelectResponse<DocType> GetDocType(SelectRequest request, long docTypeId);
        Task<SelectResponse<DocType>> GetDocTypeByTableAsync(SelectRequest request, string tableName);
        Task<SelectResponse<System.Collections.Generic.List<DocProperty>>> GetDocPropertyByDocTypeIdAsync(SelectRequest request, long docTypeId);
        Task<SelectResponse<System.Collections.Generic.List<DocType>>> GetDocTypesAsync(SelectRequest request);
        /// <summary>The older form: the doc properties, of the doc type the options' filter names (*.docTypeId=="n") when it names one.</summary>
        Task<SelectResponse<System.Collections.Generic.List<DocProperty>>> GetDocPropertiesAsync(SelectRequest request);
        /// <summary>The older form: the next code of the series the request names (by the series' name), with
        /// the series' current number and the doc type of the table.</summary>
        Task<ActionResponse<Unibase.Platform.Series.Infos.DocSeries>> GenerateSeriesAsync(Unibase.Platform.Series.Requests.GenerateSeries series);
    }
}
