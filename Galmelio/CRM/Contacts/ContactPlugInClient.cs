using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Accounts;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Storage;

namespace Galmelio.CRM.Contacts
{
    /// <summary>Searches contacts in the context of a record action (its request).</summary>
    public class ContactPlugInClient
    {
        private readonly RecordActionEx _recordAction;

        public ContactPlugInClient(RecordActionEx recordAction) { _recordAction = recordAction; }

        /// <summary>The active contacts of the filter's organization (by org contact id), each with the
        /// organization's data.</summary>
        public async Task<List<ContactRecord>> SearchByAsync(ContactsFilter filter)
        {
            var dt = await Db.TableAsync(_recordAction.Request?.Connection,
                "SELECT orgcontactid, orgid FROM galmeliocrm_orgcontacts WHERE orgid = @orgid AND statusid = 1 ORDER BY orgcontactid",
                new List<Parameter> { new Parameter("orgid", filter.OrgId) });
            var records = RowMapper.MapAll<ContactRecord>(dt);
            if (records.Count == 0) return records;
            var org = (await new AccountPlugInClient(_recordAction).GetByAsync(new AccountsFilter { Id = filter.OrgId })).FirstOrDefault();
            foreach (var record in records) record.OrgData = org;
            return records;
        }
    }
}
