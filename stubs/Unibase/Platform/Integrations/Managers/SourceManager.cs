using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Integrations.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_sources and the code mappings of unibase_syncsettings.</summary>
    public class SourceManager : BaseManager, ISourceManager
    {
        /// <summary>The tenant's source of the name (case-insensitive).</summary>
        public Task<SelectResponse<Source>> GetSourceAsync(SelectRequest request, string sourceName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.EqCaseInSensitive("sourcename", sourceName) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<Source>(srequest);
        }

        /// <summary>The mapping of a source's code to a local record (its RefId).</summary>
        public Task<SelectResponse<SyncSetting>> GetSyncSettingAsync(SelectRequest request, long sourceId, string sourceCode)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("sourceid", sourceId) & Exp.Eq("sourcecode", sourceCode) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<SyncSetting>(srequest);
        }
    }
}
