/*
 * Async contract for e-way bill reads: fetch bills through a select request, optionally narrowed
 * to one EwayBillId, render a PrintTemplate for one bill, or build its EwayBillingJsonRequest
 * payload. Every call returns its data wrapped in a SelectResponse.
 */
using Unibase.Platform.Data;
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.EwayBill.Infos;
using Unibase.Platform.Templates.Infos;
using Galmelio.Transact.Integrations.EwayBill.Requests;

namespace Galmelio.Transact.Integrations.EwayBill.Managers
{
    public interface IEwayBillManager : Unibase.Platform.Managers.IManager
    {
        Task<SelectResponse<EwayBillInfo>> GetEwayBillAsync(SelectRequest selectRequest);
        Task<SelectResponse<EwayBillInfo>> GetEwayBillAsync(SelectRequest selectRequest, long EwayBillId);
        Task<SelectResponse<PrintTemplate>> PrintEWayBillAsync(SelectRequest srequest, long EwayBillId);
        Task<SelectResponse<EwayBillingJsonRequest>> GetEwayBillPayLoadAsync(SelectRequest selectRequest, long EwayBillId);
    }
}
