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
    }
}
