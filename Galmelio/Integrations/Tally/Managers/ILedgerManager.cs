/*
 * Contract for reading ledger groups and ledgers for Tally sync. Both calls take a SelectRequest,
 * untyped settings and the last sync date.
 */
using System;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Galmelio.Integrations.Tally.Infos;
using System.Collections.Generic;

namespace Galmelio.Integrations.Tally.Managers {
	public interface ILedgerManager :  IManager
    {
		SelectResponse<List<LedgerGroup>> GetLedgerGroups(SelectRequest request, object settings, DateTime lastSyncDate);
		SelectResponse<List<Ledger>> GetLedgers(SelectRequest request, object settings, DateTime lastSyncDate);


    }
}
