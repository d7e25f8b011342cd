using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): the apps installed for a tenant.</summary>
    public interface IAppManager
    {
        Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, string uniqueName);
        /// <summary>The permissions of an installed app (table unibase_apppermissions).</summary>
        Task<SelectResponse<System.Collections.Generic.List<AppPermission>>> GetAppPermissionsAsync(SelectRequest request, long installedAppId);
        /// <summary>The app's permission of the given setting name; Result is null when there is none.</summary>
        Task<SelectResponse<AppPermission>> GetAppPermissionAsync(SelectRequest request, long installedAppId, string settingName);
        /// <summary>The permission of the given system name (of any installed app when installedAppId is 0).</summary>
        Task<SelectResponse<AppPermission>> GetAppPermissionBySystemNameAsync(SelectRequest request, long installedAppId, string systemName);
        Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, long installedAppId);
        SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, long installedAppId);
        Task<SelectResponse<System.Collections.Generic.List<InstalledApp>>> GetInstalledAppsAsync(SelectRequest request);
        Task<SelectResponse<System.Collections.Generic.List<InstalledApp>>> GetInstalledAppsAsync(SelectRequest request, string uniqueName);
        Task<SelectResponse<InstalledApp>> GetInstalledAppByAppTitleAsync(SelectRequest request, string appTitle);
        /// <summary>The installed app whose column (field) holds the value; Result is null when there is none.</summary>
        Task<SelectResponse<InstalledApp>> GetInstalledAppByFieldAsync(SelectRequest request, string field, object value);
    }
}
