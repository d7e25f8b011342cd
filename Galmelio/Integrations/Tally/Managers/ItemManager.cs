/*
 * Serves item groups, items and units of measure for the Tally integration. Each method hands the
 * select request to the inherited GetList for its type and returns that response unchanged.
 * GetItems also reads two named entries from the settings list before querying.
 */
using Unibase.Platform.Managers;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform;
using Unibase.Platform.Integrations;
using Galmelio.Integrations.Tally.Infos;
using System.Linq;
using System;
using Unibase.Platform.Common;

namespace Galmelio.Integrations.Tally.Managers
{
    public class ItemManager : BaseManager, IItemManager
    {
        public SelectResponse<List<ItemGroup>> GetItemGroups(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            var result = base.GetList<ItemGroup>(request);
            return result;
        }

        public SelectResponse<List<Item>> GetItems(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            // The settings argument is expected to be a List<ServiceSetting>; the "as" cast yields
            // null for any other type.
            var options = settings as List<ServiceSetting>;
            // Takes the value of the first setting named DATECOLUMN, or the default value when no
            // setting has that name; ISFIRSTSYNC below is read the same way.
            var dateColumn = options.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
            var isFirstSync = options.Where(s => s.SettingName == "ISFIRSTSYNC").Select(s => s.SettingValue).FirstOrDefault();

            var result = base.GetList<Item>(request);
            return result;
        }

        public SelectResponse<List<UOM>> GetUnits(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            var result = base.GetList<UOM>(request);
            return result;
        }
    }
}
