/*
 * Serves ledger groups and ledgers for the Tally integration by passing each select request to the
 * inherited GetList for that type and returning its response. GetLedgers also reads named entries
 * from a settings list first.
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
    public class LedgerManager : BaseManager, ILedgerManager
    {
        public SelectResponse<List<LedgerGroup>> GetLedgerGroups(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            var result = base.GetList<LedgerGroup>(request);
            return result;
        }

        public SelectResponse<List<Ledger>> GetLedgers(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            // The settings object must be a List<ServiceSetting> for the lookups below; "as" gives
            // null otherwise.
            var options = settings as List<ServiceSetting>;
            // FirstOrDefault returns the first DATECOLUMN value, or the default when none exists.
            var dateColumn = options.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
            var isFirstSync = options.Where(s => s.SettingName == "ISFIRSTSYNC").Select(s => s.SettingValue).FirstOrDefault();
            var result = base.GetList<Ledger>(request);
            return result;
        }
    }
}
