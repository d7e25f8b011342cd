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
        public AppManager() { }
        /// <summary>The older form: a manager made with the request it works for.</summary>
        public AppManager(BaseRequest request) { MadeWith = request; }

        public async Task<SelectResponse<List<AppPermission>>> GetAppPermissionsAsync(SelectRequest request, long installedAppId)
        {
            // The request's filter (for instance by permission level) narrows the app's permissions.
            var select = new Unibase.Data.Sql.Select("unibase_apppermissions").Columns("permissionid", "permissionname", "description", "settingname", "permissionlevelid")
                .Where(Exp.Eq("installedappid", installedAppId) & request.Filter()).OrderBy("permissionid");
            var table = await GetDataTableAsync(request, select);
            var list = RowMapper.MapAll<AppPermission>(table);
            return new SelectResponse<List<AppPermission>> { Result = list, TotalRecords = list.Count };
        }

        public async Task<SelectResponse<AppPermission>> GetAppPermissionAsync(SelectRequest request, long installedAppId, string settingName)
        {
            var table = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT permissionid, permissionname, description, settingname FROM unibase_apppermissions WHERE installedappid = @installedappid AND settingname = @settingname ORDER BY permissionid LIMIT 1",
                new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("installedappid", installedAppId), new Unibase.Data.Parameter("settingname", settingName) });
            var list = RowMapper.MapAll<AppPermission>(table);
            return new SelectResponse<AppPermission> { Result = list.Count > 0 ? list[0] : null, TotalRecords = list.Count };
        }

        public async Task<SelectResponse<AppPermission>> GetAppPermissionBySystemNameAsync(SelectRequest request, long installedAppId, string systemName)
        {
            var table = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT permissionid, permissionname, description, settingname FROM unibase_apppermissions WHERE systemname = @systemname AND (@installedappid = 0 OR installedappid = @installedappid) ORDER BY permissionid LIMIT 1",
                new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("installedappid", installedAppId), new Unibase.Data.Parameter("systemname", systemName) });
            var list = RowMapper.MapAll<AppPermission>(table);
            return new SelectResponse<AppPermission> { Result = list.Count > 0 ? list[0] : null, TotalRecords = list.Count };
        }

        public Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, string uniqueName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("uniquename", uniqueName));
            return GetSingleAsync<InstalledApp>(srequest);
        }

        public SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, long installedAppId) => GetInstalledAppAsync(request, installedAppId).GetAwaiter().GetResult();

        public Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId));
            return GetSingleAsync<InstalledApp>(srequest);
        }

        /// <summary>The apps installed for the request's tenant.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<InstalledApp>>> GetInstalledAppsAsync(SelectRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tenantid", request.Identity.TenantId));
            return GetListAsync<InstalledApp>(srequest);
        }
        /// <summary>The tenant's installed apps of one unique name.</summary>
        public Task<SelectResponse<System.Collections.Generic.List<InstalledApp>>> GetInstalledAppsAsync(SelectRequest request, string uniqueName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tenantid", request.Identity.TenantId) & Exp.Eq("uniquename", uniqueName));
            return GetListAsync<InstalledApp>(srequest);
        }
        public Task<SelectResponse<InstalledApp>> GetInstalledAppByFieldAsync(SelectRequest request, string field, object value)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(field, value));
            return GetSingleAsync<InstalledApp>(srequest);
        }
        public Task<SelectResponse<InstalledApp>> GetInstalledAppByAppTitleAsync(SelectRequest request, string appTitle)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("apptitle", appTitle));
            return GetSingleAsync<InstalledApp>(srequest);
        }
    }
}
