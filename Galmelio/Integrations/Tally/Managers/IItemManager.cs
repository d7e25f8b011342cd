/*
 * Contract for reading item groups, items and units for Tally sync. Each call takes a
 * SelectRequest, an untyped settings object and the last sync date, and returns a SelectResponse
 * wrapping a list.
 */
using System;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Galmelio.Integrations.Tally.Infos;
using System.Collections.Generic;

namespace Galmelio.Integrations.Tally.Managers {
	public interface IItemManager :  IManager
    {
		SelectResponse<List<ItemGroup>> GetItemGroups(SelectRequest request, object settings, DateTime lastSyncDate);
		SelectResponse<List<Item>> GetItems(SelectRequest request, object settings, DateTime lastSyncDate);
		SelectResponse<List<UOM>> GetUnits(SelectRequest request, object settings, DateTime lastSyncDate);



    }
}
