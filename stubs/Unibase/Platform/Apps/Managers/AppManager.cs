using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_installedapps.</summary>
    public class AppManager : BaseManager, IAppManager
    {
        public Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, string uniqueName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("uniquename", uniqueName));
            return GetSingleAsync<InstalledApp>(srequest);
        }

        public Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId));
            return GetSingleAsync<InstalledApp>(srequest);
        }

        /// <summary>The tenant's installed apps.</summary>
        public Task<SelectResponse<List<InstalledApp>>> GetInstalledAppsAsync(SelectRequest request) =>
            GetListAsync<InstalledApp>(SelectRequest.FromRequest(request));
    }
}
