using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Apps.Providers
{
    /// <summary>Stand-in (Unibase platform): an app the platform installs: its key, settings, permissions and seed data.</summary>
    public interface IAppProvider
    {
        UniqueKey UniqueId { get; }
        string FriendlyName { get; }
        List<AppConfiguration> GetAppConfigurations();
        List<AppPermission> GetAppPermissions();
        ActionResponse SeedData(ActionRequest request, long InstalledAppId);
    }
}
