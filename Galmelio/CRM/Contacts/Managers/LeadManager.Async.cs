/*
 * Serves lead lookups and a lead's check list. Each lookup ANDs one equality clause onto the
 * filter already in the caller's SelectRequest, writes the combined filter back into that request,
 * and returns the single matching lead. The check list read joins the workflow's items to the
 * lead's own rows. UpdateCheckListAsync either updates the lead's existing row through
 * UpdateLeadCheckListStatusAsync or inserts a new one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Leads.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.Managers
{
    /// <summary>
    /// The lead reads of ILeadManager: one lead by id, code, version guid, email, or email or phone,
    /// each narrowing the caller's filter; and the lead's check list (the items of its app's workflow).
    /// </summary>
    public partial class LeadManager
    {
        public async Task<SelectResponse<Lead>> GetLeadAsync(SelectRequest srequest, long LeadId)
        {
            // The caller's filter is kept, so the lookup only narrows what the request already
            // restricts.
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Lead.Property.LeadId.ToString(), LeadId);
            // This stores the combined filter in srequest itself, so a request reused afterwards
            // still carries the lead clause.
            srequest.Filter(filter);
            return await GetSingleAsync<Lead>(srequest);
        }

        public async Task<SelectResponse<Lead>> GetLeadByCodeAsync(SelectRequest srequest, string code)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Lead.Property.Code.ToString(), code);
            srequest.Filter(filter);
            return await GetSingleAsync<Lead>(srequest);
        }

        public async Task<SelectResponse<Lead>> GetLeadByVersionGuidAsync(SelectRequest srequest, string VersionGuid)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Lead.Property.VersionGuid.ToString(), VersionGuid);
            srequest.Filter(filter);
            return await GetSingleAsync<Lead>(srequest);
        }

        public async Task<SelectResponse<Lead>> GetLeadAsync(SelectRequest srequest, string email)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Lead.Property.Email.ToString(), email);
            srequest.Filter(filter);
            return await GetSingleAsync<Lead>(srequest);
        }

        public async Task<SelectResponse<Lead>> GetLeadPhoneandEmailAsync(SelectRequest srequest, string Email, string PhoneNumber)
        {
            Exp filter = srequest.Filter();
            // The whole OR is ANDed onto the caller's filter: callerFilter AND (Email = x OR
            // PhoneNumber = y). A lead therefore matches on either value alone.
            filter &= Exp.Eq(Lead.Property.Email.ToString(), Email) | Exp.Eq("PhoneNumber", PhoneNumber);
            srequest.Filter(filter);
            return await GetSingleAsync<Lead>(srequest);
        }

        /// <summary>Sets the status of the lead's check list row.</summary>
        public Task<ActionResponse> UpdateLeadCheckListStatusAsync(ActionRequest request, long leadchecklistid, long leadid, bool checkliststatus) =>
            _repository.ExecuteAsync(request, new Update("galmeliocrm_leadchecklists").Value("checkliststatus", checkliststatus)
                .Value("lastupdatedby", request.Identity.UserId).Value("lastupdateddate", DateTime.Now)
                .Where(Exp.Eq("leadchecklistid", leadchecklistid) & Exp.Eq("leadid", leadid)));

        /// <summary>The check list of the workflow of the lead's app, each item with the lead's row and status
        /// (rows in Result; an item the lead has not touched has leadchecklistid 0 and status false).</summary>
        public async Task<SelectResponse> GetLeadCheckListAsync(SelectRequest request, long leadid)
        {
            // Leads reach their workflow through the installed app. The left join keeps items that
            // have no row for this lead, and the coalesce turns their nulls into 0 and false. Only
            // items with statusid 1 are listed, in item id order.
            var select = new Select("unibase_workflowchecklists w")
                .Columns("w.workflowchecklistid", "w.checklistname", "coalesce(l.leadchecklistid, 0) AS leadchecklistid",
                    "coalesce(l.checkliststatus, false) AS checkliststatus", "ld.leadid")
                .InnerJoin("unibase_workflows wf", Exp.EqColumns("wf.workflowid", "w.workflowid"))
                .InnerJoin("galmeliocrm_leads ld", Exp.EqColumns("ld.installedappid", "wf.appinstalledappid"))
                .LeftOuterJoin("galmeliocrm_leadchecklists l", Exp.EqColumns("l.workflowchecklistid", "w.workflowchecklistid") & Exp.EqColumns("l.leadid", "ld.leadid"))
                .Where(Exp.Eq("ld.leadid", leadid) & Exp.Eq("w.statusid", 1))
                .OrderBy("w.workflowchecklistid");
            // The rows come back as JSON-ready rows. TotalRecords is just their count, since
            // nothing here is paged.
            var rows = (await GetDataTableAsync(request, select)).ToJson();
            return new SelectResponse { Result = rows, TotalRecords = rows.Count };
        }

        /// <summary>Sets the lead's status of the workflow check list item, adding the lead's row the first time.</summary>
        public async Task<ActionResponse> UpdateCheckListAsync(ActionRequest request, long workflowchecklistid, long leadid, bool checkliststatus)
        {
            var existing = await GetDataTableAsync(request, new Select("galmeliocrm_leadchecklists").Columns("leadchecklistid")
                .Where(Exp.Eq("workflowchecklistid", workflowchecklistid) & Exp.Eq("leadid", leadid)));
            // When several rows match, only the id of the first one is updated.
            if (existing.Rows.Count > 0)
                return await UpdateLeadCheckListStatusAsync(request, Convert.ToInt64(existing.Rows[0]["leadchecklistid"]), leadid, checkliststatus);
            // No leadchecklistid is given because the table generates it (IsIdentity). The new
            // row's id then becomes the leadchecklistid that GetLeadCheckListAsync reports.
            var values = new Dictionary<string, object> { ["workflowchecklistid"] = workflowchecklistid, ["leadid"] = leadid, ["checkliststatus"] = checkliststatus };
            return await _repository.SaveAsync(request, new EntityOptions { TableName = "galmeliocrm_leadchecklists", PkColumn = "leadchecklistid", IsNewEntity = true, IsIdentity = true }, values);
        }
    }
}
