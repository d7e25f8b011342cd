/*
 * Looks up one lead by its id, adding an id condition to the caller's existing request filter and
 * returning a single-record response.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Leads.Managers;
using System.Data.Common;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.Managers
{
    public partial class LeadManager : BaseManager, ILeadManager
    {
        [SelectMethod(PackageName = "galmelio", AppName = "crm", ModuleName = "leads", MethodName = "getleadbyleadid", UniqueName = "galmelio_crm_leads_getleadbyleadid", Description = "getleadbyleadid", ApiName = "getleadbyleadid", ParamName1 = "leadid")]
        public SelectResponse<Lead> GetLead(SelectRequest srequest, long LeadId)
        {
            Exp filter = srequest.Filter();
            // Joined with AND, so the caller's own conditions still apply alongside the id match.
            filter &= Exp.Eq(Lead.Property.LeadId.ToString(), LeadId);
            // Stored back on the request, because GetSingle receives only the request and not this
            // local filter.
            srequest.Filter(filter);
            return this.GetSingle<Lead>(srequest);
        }
    }
}
