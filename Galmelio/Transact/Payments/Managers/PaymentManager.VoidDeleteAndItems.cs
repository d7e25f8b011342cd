/*
 * Voids, deletes, reads and saves payments and the journal allocations that link them to the bills
 * they settle, all within one transaction per action. Each write method opens a transaction from
 * the action request and builds its reads from that same request. It calls _RefreshPaidAmountAsync
 * after any allocation that references another one is removed or saved, so the referenced side's
 * paid totals follow the change. Voiding keeps the payment, journal and entry rows with zeroed
 * amounts, while deleting removes items, the payment and its journal in that order.
 * _SavePaymentItemsAsync syncs a payment's allocations to a caller's list: it drops the missing
 * ones, checks each referenced bill for overpayment, then saves.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

using Payment = Galmelio.Transact.Payments.Infos.Payment;
namespace Galmelio.Transact.Payments.Managers
{
    partial class PaymentManager
    {

        #region VoidPaymentAsync

        /// <summary>
        /// Voids a payment without deleting it. Its allocations are removed and the referenced
        /// allocations refreshed first, then the payment, its journal and every journal entry are
        /// marked void or zeroed.
        /// </summary>
        [ActionMethod(UniqueName = "galmelio_transact_app_payments_voidpayment", ApiName = "void payment", AppName = "transact", Description = "void payment", MethodName = "voidpayment", ModuleName = "payments", PackageName = "galmelio", ParamName1 = "paymentid")]
        public async System.Threading.Tasks.Task<ActionResponse<Galmelio.Transact.Payments.Infos.Payment>> VoidPaymentAsync(Unibase.Platform.Data.ActionRequest request, long PaymentId)
        {
            // Commit and rollback below run only when StartedLocal is set on this handle;
            // otherwise finishing the transaction is left to whoever began it.
            using var requestTrans = await request.BeginTransactionAsync();
            // Reads are built from the action request so they run in the same context as the
            // writes.
            Unibase.Platform.Data.SelectRequest selectListRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            try
            {
                // Allocations are loaded by payment id, so these are the allocations this payment
                // made against other documents.
                var jallocs = await voucherManager.GetJournalAllocsAsync(selectListRequest, PaymentId);
                foreach (var jalloc in jallocs.Result)
                {
                    var itemresult = await _repository.DeleteAsync<JournalAllocEntity>(request, jalloc.JournalAllocId);
                    // A RefAllocId of 0 means the allocation points at nothing, so there is no
                    // paid amount to recalculate.
                    if(jalloc.RefAllocId != 0) { 
                        var Refreshresult = await _RefreshPaidAmountAsync(request, jalloc.RefAllocId, PaymentId);
                        if (Refreshresult.Status == Unibase.Platform.Data.ResponseStatus.Error)
                        {
                            return ActionResponse<Payment>.CreateErrorResponse("1", Refreshresult.Message);
                        }
                    }
                }

                PaymentEntity payment = await _repository.GetAsync<PaymentEntity>(selectListRequest, PaymentId);
                if(payment == null)
                {
                    return ActionResponse<Payment>.CreateErrorResponse("error", "Payment Not Found.");
                }
                // All four amount fields are zeroed along with the status, so a voided payment
                // contributes nothing to totals but its row stays.
                payment.PaymentStatusId = (int)Enums.PaymentStatus.Void;
                payment.AdvanceAmount = 0;
                payment.DiscountAmount = 0;
                payment.ConsumedAmount = 0;
                payment.PaymentAmount = 0;
                var pInfo = await _repository.SaveAsync(request, payment);

                // The journal is loaded with the payment's own id, so a payment and its journal
                // share an id.
                JournalEntity journal = await _repository.GetAsync<JournalEntity>(selectListRequest, PaymentId);
                if (journal == null)
                {
                    return ActionResponse<Payment>.CreateErrorResponse("error", "Payment Not Found.");
                }
                journal.JournalStatusId = (int)Accounting.Enums.JournalStatus.Void;
                journal.TotalAmount = 0;
                var jInfo = await _repository.SaveAsync(request, journal);

                // Entries come back as info objects; each one is reloaded below as an entity by
                // JournalEntryId so it can be saved.
                var jEntry = await voucherManager.GetJournalEntriesAsync(selectListRequest, PaymentId);
                if (jEntry.Result.Count > 0)
                {
                    JournalEntryEntity journalEntry = new JournalEntryEntity();
                    for (int i = 0; i < jEntry.Result.Count; i++)
                    {
                        journalEntry = await _repository.GetAsync<JournalEntryEntity>(selectListRequest, jEntry.Result[i].JournalEntryId);
                        if (journalEntry == null)
                        {
                            return ActionResponse<Payment>.CreateErrorResponse("error", "Payment Not Found.");
                        }
                        // Both sides are zeroed so the voided journal stays balanced at 0 on every
                        // line.
                        journalEntry.Debit = 0;
                        journalEntry.Credit = 0;
                        var jeInfo = await _repository.SaveAsync(request, journalEntry);
                    }
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Payment>.CreateSuccessResponse("Stage Changed to Void.", null);

            }
            catch (Exception ex)
            {
                // Any exception undoes every delete and save above when this call began the
                // transaction.
                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                return ActionResponse<Payment>.CreateErrorResponse("error", ex.Message);
            }
        }

        #endregion

        #region DeletePaymentAsync
        /// <summary>
        /// Deletes a payment fully: each item through DeletePaymentItemAsync, then the payment row,
        /// then its journal through voucherManager, stopping and rolling back at the first error.
        /// </summary>
        public async System.Threading.Tasks.Task<ActionResponse<Payment>> DeletePaymentAsync(Unibase.Platform.Data.ActionRequest request, long PaymentId)
        {
            using var requestTrans = await request.BeginTransactionAsync();
            Unibase.Platform.Data.SelectRequest selectListRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            try
            {

                // The payment is read before anything is deleted because its PaymentTypeId is
                // still needed for the success message.
                PaymentEntity payment = await _repository.GetAsync<PaymentEntity>(selectListRequest, PaymentId);
                var payitems = await GetPaymentItemsAsync(selectListRequest, PaymentId);

                foreach (var payitem in payitems.Result)
                {
                    // Each item goes through DeletePaymentItemAsync rather than a direct delete,
                    // so the referenced allocation's paid amount is refreshed per item.
                    var subresult = await DeletePaymentItemAsync(request, payitem.PaymentItemId);
                    if (subresult.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        if(requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Payment>.CreateErrorResponse("", subresult.Message);
                    }
                }

                var result = await _repository.DeleteAsync<PaymentEntity>(request, PaymentId);
                if (result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Payment>.CreateErrorResponse("", result.Message);
                }

                // The journal is deleted by the payment id, matching the shared id used when
                // voiding.
                var djinfo = await voucherManager.DeleteJournalAsync(request, PaymentId);
                if(djinfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Payment>.CreateErrorResponse("", djinfo.Message);
                }
                
                // Any type other than Receipt or Payment leaves this empty, giving the message "
                // Deleted Successfully".
                string type = "";
                if (payment.PaymentTypeId == (int)Enums.PaymentType.Receipt) { type = "Receipt"; }
                else if (payment.PaymentTypeId == (int)Enums.PaymentType.Payment) { type = "Payment"; }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Payment>.CreateSuccessResponse(type + " Deleted Successfully", null);
            }
            catch (Exception ex)
            {
                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                return ActionResponse<Payment>.CreateErrorResponse("", ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// Removes one payment item. The id is used as a JournalAllocId, so a payment item's id is
        /// its allocation's id. The allocation is read before deletion so its RefAllocId and
        /// JournalId are still known for the refresh.
        /// </summary>
        public async Task<ActionResponse<PaymentItem>> DeletePaymentItemAsync(ActionRequest request, long Id)
        {
            using var requestTrans = await request.BeginTransactionAsync();
            try
            {
                SelectRequest selectListRequest = SelectRequest.FromRequest(request);

                JournalAllocEntity payitem = await _repository.GetAsync<JournalAllocEntity>(selectListRequest, Id);
                var result = await _repository.DeleteAsync<JournalAllocEntity>(request, Id);
                if (result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<PaymentItem>.CreateErrorResponse("1", result.Message);
                }
                // JournalId is passed here where other callers pass the payment id;
                // _SavePaymentItemsAsync sets JournalId to PaymentId, so for saved items the two
                // agree.
                var Refreshresult = await _RefreshPaidAmountAsync(request, payitem.RefAllocId, payitem.JournalId);
                if (Refreshresult.Status == Unibase.Platform.Data.ResponseStatus.Error)
                {
                    return ActionResponse<PaymentItem>.CreateErrorResponse("1", Refreshresult.Message);
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<PaymentItem>.CreateSuccessResponse("", null);
            }
            catch (Exception ex)
            {
                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                return ActionResponse<PaymentItem>.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>
        /// The filter is replaced with a single PaymentId match, unlike GetPaymentItemsAsync, so
        /// any filter already on the request is dropped.
        /// </summary>
        public async Task<SelectResponse<Infos.Payment>> GetPaymentAsync(Unibase.Platform.Data.SelectRequest request, long Id)
        {
            Unibase.Data.Expressions.Exp exp = Unibase.Data.Expressions.Exp.Eq(Infos.Payment.Property.PaymentId.ToString(), Id);
            request.Filter(exp);
            return await base.GetSingleAsync<Galmelio.Transact.Payments.Infos.Payment>(request);
        }

        [SelectMethod(UniqueName = "galmelio_transact_payments_getpaymentitemsbypaymentid", ApiName = "get payment items", AppName = "transact", Description = "get payment items by paymentid", MethodName = "getpaymentitemsbypaymentid", ModuleName = "payments", PackageName = "galmelio", ParamName1 = "paymentid")]
        public async Task<SelectResponse<List<PaymentItem>>> GetPaymentItemsAsync(SelectRequest request, long PaymentId)
        {
            // The caller's existing filter is kept and ANDed with the PaymentId match, so callers
            // can narrow the items further.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.PaymentItem.Property.PaymentId.ToString(), PaymentId);
            request.Filter(exp);
            SelectResponse<List<PaymentItem>> infoList = await base.GetListAsync<PaymentItem>(request);
            return infoList;
        }

        /// <summary>
        /// Makes a payment's allocations match the list. Stored allocations whose ids are missing
        /// from the list are deleted, and each listed item with a nonzero amount is checked against
        /// its referenced bill and saved. An item with JournalAllocId 0 is new, and any other id is
        /// an edit.
        /// </summary>
        public async Task<ActionResponse<PaymentItem>> _SavePaymentItemsAsync(ActionRequest request, long Paymentid, List<Galmelio.Transact.Accounting.Requests.JournalAlloc> list)
        {
            using var requestTrans = await request.BeginTransactionAsync();
            try
            {
                IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();

                // A fresh select request carries the action's transaction and identity, so the
                // reads below run under the same transaction as the writes.
                SelectRequest selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                SelectResponse<Galmelio.Transact.Payments.Infos.Payment> paymentinfo = await GetPaymentAsync(selectRequest, Paymentid);
                if (paymentinfo.Result != null)
                {
                    var oldjAllocEntries = await voucherManager.GetJournalAllocsAsync(selectRequest, Paymentid);
                    // Example: stored allocation ids {5, 7, 9} and list ids {7, 0} give delAllocs
                    // {5, 9}; 7 is kept for update and 0 becomes a new row.
                    HashSet<long> diffids = new HashSet<long>(list.Select(s => s.JournalAllocId));
                    List<Galmelio.Transact.Accounting.Infos.JournalAlloc> delAllocs = oldjAllocEntries.Result.Where(a => !diffids.Contains(a.JournalAllocId)).ToList();
                    foreach (var delA in delAllocs)
                    {
                        var itemresult = await _repository.DeleteAsync<JournalAllocEntity>(request, delA.JournalAllocId);

                        // The referenced allocation's paid amount is recalculated for each removed
                        // allocation, before the invoice refresh that follows.
                        var Refreshresult = await _RefreshPaidAmountAsync(request, delA.RefAllocId, Paymentid);
                        if (Refreshresult.Status == Unibase.Platform.Data.ResponseStatus.Error)
                        {
                            return ActionResponse<PaymentItem>.CreateErrorResponse("1", Refreshresult.Message);
                        }

                        decimal amount = 0;
                        // The referenced allocation is loaded to find its JournalId, which is
                        // handed to the invoice manager to refresh that invoice's payment figures.
                        var oldallocInf = await voucherManager.GetJournalAllocAsync(selectRequest, delA.RefAllocId);
                        if (oldallocInf.Result!=null)
                            amount = await invManager.RefreshInvoicePaymentAsync(selectRequest, oldallocInf.Result.JournalId, amount);        
                    }

                    // With an empty list, the removals above are the whole change, so they are
                    // committed and nothing is saved.
                    if (list != null && list.Count == 0)
                    {

                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                    return ActionResponse<PaymentItem>.CreateSuccessResponse("Success", null);
                    }

                    List<Galmelio.Transact.Accounting.Infos.JournalAlloc> allocList = new List<Galmelio.Transact.Accounting.Infos.JournalAlloc>();
                    foreach (Galmelio.Transact.Accounting.Requests.JournalAlloc item in list)
                    {
                        // A row with zero debit, credit and discount is skipped. Its id was still
                        // in diffids, so an existing allocation with all-zero amounts is neither
                        // deleted nor updated.
                        if (item.Debit == 0 && item.Credit == 0 && item.Discount == 0)
                        {
                            continue;
                        }
                        // Every allocation is tied to the payment's journal (same id as the
                        // payment) and, by default, to the payment account's ledger.
                        item.JournalId = paymentinfo.Result.PaymentId;
                        item.LedgerId = paymentinfo.Result.PaymentAccountId;
                        SelectResponse<Galmelio.Transact.Accounting.Infos.JournalAlloc> allocInfo = await voucherManager.GetJournalAllocAsync(selectRequest, item.RefAllocId);
                        decimal oldAdjustmentAmt = 0;
                        // For an edit, the allocation's previous total is taken off the referenced
                        // bill's adjusted figure so the row's old amount is not counted twice.
                        if (item.JournalAllocId != 0)
                        {
                            SelectResponse<Galmelio.Transact.Accounting.Infos.JournalAlloc> oldallocInfo = await voucherManager.GetJournalAllocAsync(selectRequest, item.JournalAllocId);
                            oldAdjustmentAmt = oldallocInfo.Result.Debit + oldallocInfo.Result.Credit + oldallocInfo.Result.DiscountAmount;
                        }
                        if (allocInfo.Result != null)
                        {
                            // Example: bill Credit 1000, AdjustedAmount 400, no clearance or
                            // discount, and an edited row that was 300: adjAmount = 400 + 0 + 0 -
                            // 300 = 100. A new amount of 950 gives 1050 > 1000 and is rejected.
                            decimal adjAmount = allocInfo.Result.AdjustedAmount + allocInfo.Result.ClearanceAmount + allocInfo.Result.DiscountAmount - (oldAdjustmentAmt);
                            decimal newAdjustmentAmt = item.Debit + item.Credit + item.Discount;
                            decimal adjustableMaxAmt = allocInfo.Result.Credit + allocInfo.Result.Debit;
                            // The overpay check runs for every new allocation, and for an edited
                            // one when AdjustedAmount differs from Debit+Credit; an edit on a full
                            // bill is saved without this comparison.
                            if (allocInfo.Result.AdjustedAmount != adjustableMaxAmt || item.JournalAllocId == 0)
                            {
                                if ((adjAmount + newAdjustmentAmt) > adjustableMaxAmt)
                                {
                                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();

                                    // For the example above, the message names the bill's RefNo,
                                    // says 1000 is to be paid, and adds that 100 is already
                                    // adjusted.
                                    string msg = "Invalid payment. Amount to be paid for " + allocInfo.Result.RefNo + " is " + adjustableMaxAmt.ToString();
                                    if (adjAmount != 0)
                                    {
                                        msg += ", and " + adjAmount.ToString() + " is already adjusted";
                                    }
                                    return ActionResponse<PaymentItem>.CreateErrorResponse("1", msg);
                                }
                            }
                        }
                        long journalid = paymentinfo.Result.PaymentId;
                        SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalEntry>> jouranlEntryinfo = await voucherManager.GetJournalEntriesAsync(selectRequest, paymentinfo.Result.PaymentId);
                        // Allocations attach to the first journal entry with PaymentModeId 0; if
                        // the payment's journal has no such entry, the save stops with an error.
                        Galmelio.Transact.Accounting.Infos.JournalEntry jeInfo = jouranlEntryinfo.Result.Find(x => x.PaymentModeId == 0);
                        if (jeInfo != null)
                            item.JournalEntryId = jeInfo.JournalEntryId;
                        else
                            return ActionResponse<PaymentItem>.CreateErrorResponse("1", "No Journal Entries Under the Account");

                        // For a multiple-payment payment, the ledger comes from that entry instead
                        // of the payment account set above.
                        if(paymentinfo.Result.PaymentModeId == (int)Enums.PaymentMode.MultiplePayments)
                        {
                            item.LedgerId = jeInfo.LedgerId;
                        }    

                        var result = await voucherManager.SaveJournalAllocAsync(request, item);
                        if (result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();

                            return new ActionResponse<PaymentItem>
                            {
                                Code = "1",
                                Message = result.Message
                            };
                        }
                        else
                        {
                            allocList.Add(result.Result);
                            // As in voiding, only allocations that reference another allocation
                            // need its paid amount recalculated.
                            if (item.RefAllocId!=0)
                            {
                                var Refreshresult = await _RefreshPaidAmountAsync(request, item.RefAllocId, Paymentid);
                                if (Refreshresult.Status == Unibase.Platform.Data.ResponseStatus.Error)
                                {
                                    return ActionResponse<PaymentItem>.CreateErrorResponse("1", Refreshresult.Message);
                                }
                            }
                        }
                    }
                    
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<PaymentItem>.CreateSuccessResponse("Payment saved successfully", null);
                }
                // Reached only when no payment matches Paymentid, so nothing has been written and
                // the transaction is rolled back.
                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                return ActionResponse<PaymentItem>.CreateErrorResponse("1", "Payment unsuccessfull.");
            }

            catch (Exception ex)
            {
                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                return ActionResponse<PaymentItem>.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
