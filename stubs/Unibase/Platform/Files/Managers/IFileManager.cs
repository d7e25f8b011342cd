using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Infos;

namespace Unibase.Platform.Files.Managers
{
    /// <summary>Stand-in (Unibase platform): the documents stored against records.</summary>
    public interface IFileManager
    {
        Task<SelectResponse<List<Document>>> GetDocumentsByRefIdAsync(SelectRequest request, long refId);
    }
}
