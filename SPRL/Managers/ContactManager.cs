/*
 * Reads one organization's SAP customer number from galmeliocrm_organizations by its id through
 * the base manager's GetDataTableAsync, and offers the same lookup both awaited and blocking.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SPRL.Infos;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace SPRL.Managers
{
    internal class ContactManager : BaseManager, IContactManager
    {
        /// <summary>The organization of the id with its SAP customer number; Result is null when there is none.</summary>
        public async Task<SelectResponse<Organization>> GetSprlOrgByIdAsync(SelectRequest request, long organizationId)
        {
            var sql = "select organizationid, sapcin from galmeliocrm_organizations where organizationid = @organizationid";
            var parameters = new List<Parameter> { new Parameter("@organizationid", organizationId) };
            var dt = await GetDataTableAsync(request, sql, parameters);
            // An id with no row gives an empty response instead of throwing.
            if (dt.Rows.Count == 0) return new SelectResponse<Organization>();
            var row = dt.Rows[0];
            // A NULL sapcin becomes null rather than an empty string, so callers can tell an
            // organization without an SAP number.
            return new SelectResponse<Organization>
            {
                Result = new Organization { OrganizationId = Convert.ToInt64(row["organizationid"]), SapCIN = row["sapcin"] == DBNull.Value ? null : row["sapcin"].ToString() },
                TotalRecords = 1
            };
        }

        /// <summary>
        /// Blocks the calling thread until the query finishes, and rethrows its exception directly
        /// rather than wrapped in an AggregateException.
        /// </summary>
        public SelectResponse<Organization> GetSprlOrgById(SelectRequest request, long organizationId) =>
            GetSprlOrgByIdAsync(request, organizationId).GetAwaiter().GetResult();
    }
}
