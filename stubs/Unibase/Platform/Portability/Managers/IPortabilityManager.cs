using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Portability.Infos;

namespace Unibase.Platform.Portability.Managers
{
    /// <summary>Stand-in (Unibase platform): the import (portability) layouts.</summary>
    public interface IPortabilityManager
    {
        /// <summary>The columns of the import layout, in their order.</summary>
        Task<SelectResponse<List<ImportColumn>>> GetImportColumnsAsync(SelectRequest request, long portabilityId);
    }
}
