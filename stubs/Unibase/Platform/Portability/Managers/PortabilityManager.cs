using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Portability.Infos;

namespace Unibase.Platform.Portability.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_importcolumns.</summary>
    public class PortabilityManager : BaseManager, IPortabilityManager
    {
        public Task<SelectResponse<List<ImportColumn>>> GetImportColumnsAsync(SelectRequest request, long portabilityId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("portabilityid", portabilityId));
            return GetListAsync<ImportColumn>(srequest);
        }
    }
}
