using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Storage;

namespace Galmelio.CRM.Accounts
{
    /// <summary>Reads accounts (organizations) in the context of a record action (its request).</summary>
    public class AccountPlugInClient
    {
        private readonly RecordActionEx _recordAction;

        public AccountPlugInClient(RecordActionEx recordAction) { _recordAction = recordAction; }

        /// <summary>The accounts the filter keeps (the one of its id), with their location and address fields.</summary>
        public async Task<List<Account>> GetByAsync(AccountsFilter filter)
        {
            var dt = await Db.TableAsync(_recordAction.Request?.Connection,
                "SELECT organizationid, latitude, longitude, houseno, country, address, city, area, areacode, state FROM galmeliocrm_organizations WHERE organizationid = @id",
                new List<Parameter> { new Parameter("id", filter.Id) });
            return RowMapper.MapAll<Account>(dt);
        }
    }
}
