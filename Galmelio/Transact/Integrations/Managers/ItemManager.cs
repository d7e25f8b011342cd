/*
 * Fetches item groups, items and units of measure. Each method passes its SelectRequest unchanged
 * to the inherited GetListAsync, typed to the matching info class, and returns that response as it
 * comes back.
 */
using Galmelio.Transact.Integrations.Infos;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Integrations.Managers;
internal class ItemManager : BaseManager, IItemManager
{
    public async Task<SelectResponse<List<ItemGroup>>> GetItemGroupsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate)
    {
        var itemGroupInfo = await GetListAsync<ItemGroup>(request);
        return itemGroupInfo;
    }

    public async Task<SelectResponse<List<Infos.Item>>> GetItemsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate)
    {
        // settings must hold a List<ServiceSetting>. Any other type makes the cast yield null, and
        // the Where call below then throws ArgumentNullException.
        var serviceSettings = settings as List<ServiceSetting>;
        // FirstOrDefault takes the first match when a setting name repeats, and gives null when
        // the name is absent.
        string dateColumn = serviceSettings.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
        string isFirstSync = serviceSettings.Where(s => s.SettingName == "ISFIRSTSYNC").Select(s => s.SettingValue).FirstOrDefault();
        var ledgerInfo = await GetListAsync<Infos.Item>(request);
        return ledgerInfo;
    }

    public async Task<SelectResponse<List<UOM>>> GetUnitsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate)
    {
        var unitInfo = await GetListAsync<UOM>(request);
        return unitInfo;
    }
}
