/*
 * Records a subscription invoice by handing the invoice id, dates, total, journal number, item,
 * price, one-time flag and tenure to one stored procedure inside the request's transaction. Commit
 * and rollback run only when StartedLocal is set, so when it is false the transaction's outcome is
 * left to whoever ends it. Any exception becomes an error response instead of propagating to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Subscriptions.Managers
{
    /// <summary>
    /// Saves one invoice row for a subscription item through a stored procedure (the work the other copy of
    /// InsertSubscriptionInvoiceDataAsync, SubscriptionManager.OtherVersion.InsertUserAndInvoiceData.cs, does inline).
    /// </summary>
    internal class SubscriptionInvoicesManager : BaseManager, ISubscriptionInvoicesManager
    {
        /// <summary>
        /// The onetime and tenure values are sent as the ints given; no argument is checked or
        /// defaulted before the procedure call.
        /// </summary>
        public async Task<ActionResponse> CreateSubscriptionInvoiceAsync(ActionRequest request, long invoiceId, DateTime invoiceDate, decimal totalAmount, DateTime duedate, string journalno, long itemid, int onetime, decimal price, int tenure)
        {
            ActionResponse response;
            using (RequestTransaction transaction = await request.BeginTransactionAsync())
            {
                try
                {
                    var parameters = new List<Parameter>
                    {
                        new Parameter("p_invoiceid", invoiceId),
                        new Parameter("p_duedate", duedate),
                        new Parameter("p_totalamount", totalAmount),
                        new Parameter("p_invoicedate", invoiceDate),
                        new Parameter("p_journalno", journalno),
                        new Parameter("p_itemid", itemid),
                        new Parameter("p_onetime", onetime),
                        new Parameter("p_price", price),
                        new Parameter("p_tenure", tenure)
                    };
                    // The procedure's own response is not inspected: success is reported whenever the call returns without throwing.
                    await _repository.ExecuteProcedureAsync(request, "proc_insertsubscriptioninvoicedata", parameters);
                    if (transaction.StartedLocal)
                        await request.CommitTransactionAsync();
                    response = ActionResponse.CreateSuccessResponse("Invoice Data Updated Successfully", null);
                }
                catch (Exception ex)
                {
                    if (transaction.StartedLocal)
                        await request.RollbackTransactionAsync();
                    // The error code is derived from the runtime class name, the current method's
                    // name and the exception message, and that message is also the response text.
                    response = ActionResponse.CreateErrorResponse(GetErrorCodeAsync(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message), ex.Message);
                }
            }
            // Both the try and the catch branch assign response, so it is always set here.
            return response;
        }
    }
}
