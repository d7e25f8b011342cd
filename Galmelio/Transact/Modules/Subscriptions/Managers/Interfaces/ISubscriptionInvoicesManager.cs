using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces
{
    /// <summary>
    /// Writes a subscription invoice under the tenant on request.Identity (the caller sets it to the allocated tenant).
    /// </summary>
    public interface ISubscriptionInvoicesManager : IManager
    {
        Task<ActionResponse> CreateSubscriptionInvoiceAsync(ActionRequest request, long invoiceId, DateTime invoiceDate, decimal totalAmount, DateTime duedate, string journalno, long itemid, int onetime, decimal price, int tenure);
    }
}
