/*
 * Fetches ledger groups and ledgers through the inherited GetListAsync, passing each SelectRequest
 * unchanged. Ledgers are then changed in place so that debit opening balances carry a negative
 * sign before the response is returned.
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
internal class LedgerManager : BaseManager, ILedgerManager
{
    public async Task<SelectResponse<List<LedgerGroup>>> GetLedgerGroupsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate)
    {
        var ledgerGroupInfo = await GetListAsync<LedgerGroup>(request);
        return ledgerGroupInfo;
    }

    public async Task<SelectResponse<List<Ledger>>> GetLedgersAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate)
    {
        // As in GetItemsAsync, settings must be a List<ServiceSetting>, or the cast gives null and
        // the lookups throw.
        var serviceSettings = settings as List<ServiceSetting>;
        string dateColumn = serviceSettings.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
        string isFirstSync = serviceSettings.Where(s => s.SettingName == "ISFIRSTSYNC").Select(s => s.SettingValue).FirstOrDefault();
        var ledgerInfo = await GetListAsync<Ledger>(request);
        ledgerInfo.Result.ForEach(x =>
        {
            // Only an exact, case-sensitive "Dr" flips the sign: 500 with "Dr" becomes -500, while
            // "Cr", "dr" or null keep 500.
            x.OpeningBalance = x.ObAction == "Dr" ? -1 * x.OpeningBalance : x.OpeningBalance;    
        });
        return ledgerInfo;
    }
}
