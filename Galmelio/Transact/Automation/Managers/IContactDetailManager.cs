/*
 * Declares asynchronous contact-detail lookups and a save; the two limit members return a bare
 * decimal instead of a response wrapper, so no status travels with the amount.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Automation.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    public interface IContactDetailManager : IManager
    {
        /// <summary>
        /// BranchId defaults to 0, and the default is taken from this declaration at the call site,
        /// so calls through the interface that omit it pass 0.
        /// </summary>
        Task<SelectResponse<Galmelio.Transact.PriceLists.Infos.ContactDefault>> GetContactDefaultAsync(SelectRequest srequest, long ContactId, long LobId, long BranchId = 0);

        Task<SelectResponse<EmployeeLeverage>> GetLeverageAsync(SelectRequest srequest, long EmployeeId, long LobId);

        Task<SelectResponse<ContactDetail>> GetContactDetailAsync(SelectRequest request, long Id);

        Task<ActionResponse<ContactDetail>> SaveContactDetailsAsync(ActionRequest request, Requests.ContactDetail obj);

        Task<decimal> GetAvailableLimitAsync(SelectRequest srequest, long OrganizationId);

        Task<decimal> GetCreditLimitAsync(SelectRequest srequest, long contactId);

        Task<SelectResponse<List<ContactDetail>>> GetContactDetailAsync(SelectRequest request,bool IsExcluded,int IsAutomated, int IsOverride);

    }
}
