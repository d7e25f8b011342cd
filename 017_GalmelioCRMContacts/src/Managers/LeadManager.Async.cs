using System;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Leads.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.Managers
{
    /// <summary>
    /// The lead reads of ILeadManager: one lead by id, code, version guid, email, or email or phone,
    /// each narrowing the caller's filter.
    /// </summary>
    public partial class LeadManager
    {
        public async Task<SelectResponse<Lead>> GetLeadAsync(SelectRequest srequest, long LeadId)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Lead.Property.LeadId.ToString(), LeadId);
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
            filter &= Exp.Eq(Lead.Property.Email.ToString(), Email) | Exp.Eq("PhoneNumber", PhoneNumber);
            srequest.Filter(filter);
            return await GetSingleAsync<Lead>(srequest);
        }

        public Task<ActionResponse> UpdateLeadCheckListStatusAsync(ActionRequest request, long leadchecklistid, long leadid, bool checkliststatus) =>
            throw new NotImplementedException("LeadManager.UpdateLeadCheckListStatusAsync");

        public Task<SelectResponse> GetLeadCheckListAsync(SelectRequest request, long leadid) =>
            throw new NotImplementedException("LeadManager.GetLeadCheckListAsync");

        public Task<ActionResponse> UpdateCheckListAsync(ActionRequest request, long workflowchecklistid, long leadid, bool checkliststatus) =>
            throw new NotImplementedException("LeadManager.UpdateCheckListAsync");
    }
}
