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

        public Task<SelectResponse<System.Collections.Generic.List<DocType>>> GetDocTypesAsync(SelectRequest request) =>
            GetListAsync<DocType>(SelectRequest.FromRequest(request));
    }
}
