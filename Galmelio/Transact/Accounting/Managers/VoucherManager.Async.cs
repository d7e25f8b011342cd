/*
 * Deletes or voids accounting journals together with their entries, allocations, voucher record
 * and landed-cost rows, and looks up journal entries by journal, ledger, tax group, reference
 * number or contact. DeleteJournalAsync drives the full delete: it removes each entry's
 * allocations through DeleteJournalAllocAsync, then all entries, then the voucher, then the
 * journal row, and finally the landed-cost rows. Every method that writes opens a request
 * transaction and commits or rolls back only when StartedLocal is true, so when one is called from
 * another, the outermost call decides the outcome. VoidJournalAsync keeps the rows but zeroes
 * their amounts and moves the journal and voucher to a status and stage identified by 3.
 */
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Invoices;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.DataSources.Attributes;
using System;
using Unibase.Dependency;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galmelio.CRM;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data.Expressions;
using Unibase.Data;
using Unibase.Data.Enums;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Invoices.Infos;
namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class VoucherManager : BaseManager, IVoucherManager
    {
        #region " Data Source Methods "
        #region JournalManager
        /// <summary>
        /// Deletes a journal and everything attached to it in one transaction. Any failing step
        /// rolls back work done so far and returns that step's message. On success a message-only
        /// response is returned, with no Journal in it.
        /// </summary>
        [ActionMethod(ApiName = "delete journaldata", AppName = "transact", Description = "delete journal data by journalid", UniqueName = "galmelio_transact_ledgers_deletejournaldatabyjournalid", MethodName = "deletejournaldata", ModuleName = "vouchers", PackageName = "galmelio", ParamName1 = "journalid")]
        public async Task<ActionResponse<Journal>> DeleteJournalAsync(ActionRequest request, long journalId)
        {
            // Nested calls below begin their own request transactions; because they only commit
            // when they started one locally, their writes stay inside this outer transaction.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);

                    // When the journal does not exist, the call returns before anything has been
                    // written, so there is nothing to undo.
                    JournalEntity journalData = await _repository.GetAsync<JournalEntity>(srequest, journalId);
                    if (journalData == null)
                    {
                        return ActionResponse<Journal>.CreateErrorResponse("", "Journal not found.");
                    }

                    // journal entries
                    SelectResponse<List<JournalEntry>> list = await GetJournalEntriesAsync(srequest, journalId);

                    // Allocations are removed entry by entry before the entries themselves. Each
                    // removal also lowers the adjusted amount of any allocation it referenced and
                    // refreshes paid and invoice amounts.
                    foreach (JournalEntry item in list.Result)
                    {
                        ActionResponse<JournalAlloc> jAllocInfo = await DeleteJournalAllocAsync(request, item.JournalEntryId);

                        if (jAllocInfo.Status == ResponseStatus.Error)
                        {
                            // Rollback only happens when this call opened the transaction;
                            // otherwise the caller that owns it is responsible for ending it.
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<Journal>.CreateErrorResponse("", jAllocInfo.Message);
                        }
                    }

                    // This is passed the journal id, not an entry id, and removes every entry of
                    // the journal at once.
                    ActionResponse<JournalEntry> jEInfo = await DeleteJournalEntryAsync(request, journalId);

                    if (jEInfo.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Journal>.CreateErrorResponse("", jEInfo.Message);
                    }
                    // voucher

                    ActionResponse<Journal> voucherInfo = await DeleteVoucherAsync(request, journalId);

                    if (voucherInfo.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Journal>.CreateErrorResponse("", voucherInfo.Message);
                    }

                    // The journal row is deleted only after its entries and voucher are gone.
                    ActionResponse result = await _repository.DeleteAsync<JournalEntity>(request, journalId);

                    if (result.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();

                        return ActionResponse<Journal>.CreateErrorResponse("", result.Message);
                    }


                    // The landed-cost rows are removed on the request's connection, after all
                    // repository deletes have succeeded.
                    ConnectionInfo connection = GetConnectionAsync(request);


                    List<Parameter> parameters = new List<Parameter>();
                    // Landed-cost rows are keyed by invoiceid, which holds the journal id here.
                    // Since journalId is a long, the concatenated text is always a plain number.
                    var sql = "DELETE FROM galmeliotransact_productlandingcost  WHERE invoiceid = " + journalId;
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, parameters);

                    // Commit happens only after the landed-cost delete, so a failure there still
                    // reaches the catch block and rolls everything back.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                    return ActionResponse<Journal>.CreateSuccessResponse("Voucher Deleted successfully");
                }
                catch (Exception ex)
                {
                    // Any exception undoes the whole delete when this call owns the transaction,
                    // and is reported with error code "1".
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Journal>.CreateErrorResponse("1", ex.Message);
                }
            }
        }

        /// <summary>
        /// Voids a journal instead of deleting it. Its allocations are deleted and referenced paid
        /// amounts refreshed, each entry's debit and credit are set to 0, and the journal status
        /// becomes 3 with total 0. Landed-cost rows are deleted, and the voucher, if any, moves to
        /// the stage whose RefStatusId is 3.
        /// </summary>
        public async Task<ActionResponse<Journal>> VoidJournalAsync(ActionRequest request, long journalId)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();

                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                try
                {
                    // Allocations are deleted before the journal is checked to exist. A missing
                    // journal therefore relies on the rollback below to undo those deletes when
                    // the transaction is local.
                    SelectResponse<List<JournalAlloc>> jallocs = await GetJournalAllocsAsync(selectRequest, journalId);

                    foreach (JournalAlloc jalloc in jallocs.Result)
                    {
                        await _repository.DeleteAsync<JournalAllocEntity>(request, jalloc.JournalAllocId);

                        // A RefAllocId of 0 means the allocation points at no other allocation, so
                        // there is no paid amount to refresh.
                        if (jalloc.RefAllocId != 0)
                            await paymentManager._RefreshPaidAmountAsync(request, jalloc.RefAllocId, journalId);
                    }

                    JournalEntity journalEntity = await _repository.GetAsync<JournalEntity>(selectRequest, journalId);
                    if (journalEntity == null)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Journal>.CreateErrorResponse("error", "Journal Not Found.");
                    }


                    SelectResponse<List<JournalEntry>> journalEntries = await GetJournalEntriesAsync(selectRequest, journalId);



                    // Entries with a JournalEntryId of 0 are skipped rather than loaded.
                    foreach (JournalEntry jEntry in journalEntries.Result)
                    {
                        if (jEntry.JournalEntryId != 0)
                        {
                            var journalEntryEntity = await _repository.GetAsync<JournalEntryEntity>(selectRequest, jEntry.JournalEntryId);

                            if (journalEntryEntity == null)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse<Journal>.CreateErrorResponse("error", "JournalEntry Not Found.");
                            }
                            // An entry whose ReconcileNo is "1" blocks the void. Because this
                            // aborts the loop, entries zeroed in earlier iterations are rolled
                            // back with it when the transaction is local.
                            if (journalEntryEntity.ReconcileNo == "1") // reconciled transaction
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse<Journal>.CreateErrorResponse("error", " journalentry is reconciled. don't void");
                            }
                            // Entry rows are kept and only their amounts are cleared, so the
                            // journal's structure remains while it no longer contributes to any
                            // balance.
                            journalEntryEntity.Credit = 0;
                            journalEntryEntity.Debit = 0;
                            ActionResponse<JournalEntryEntity> jEntryInfo = await _repository.SaveAsync<JournalEntryEntity>(request, journalEntryEntity);
                            if (jEntryInfo.Status == ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse<Journal>.CreateErrorResponse("error", jEntryInfo.Message);
                            }

                        }
                    }
                    // The status id 3 set here matches the RefStatusId 3 used to pick the voucher
                    // stage further down.
                    journalEntity.JournalStatusId = 3;
                    journalEntity.TotalAmount = 0;
                    ActionResponse<JournalEntity> jInfo = await _repository.SaveAsync<JournalEntity>(request, journalEntity);
                    if (jInfo.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Journal>.CreateErrorResponse("error", jInfo.Message);
                    }


                    // Landed-cost rows are removed only after the journal save succeeds, so a
                    // failed save leaves them untouched.
                    ConnectionInfo connection = GetConnectionAsync(request);

                    List<Parameter> parameters = new List<Parameter>();
                    var sql = "DELETE FROM galmeliotransact_productlandingcost  WHERE invoiceid = " + journalId;
                    await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text, parameters);

                    // A journal without a voucher row is still voided; only the stage update is
                    // skipped.
                    VoucherEntity voucherEntity = await _repository.GetAsync<VoucherEntity>(selectRequest, journalId);
                    if (voucherEntity != null)
                    {
                        IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                        var stageInfo = await stageManager.GetStagesByRefStatusIdAsync(selectRequest, voucherEntity.InstalledAppId, 3);
                        if (stageInfo.Result != null)
                        {
                            // Single throws when zero or several stages have RefStatusId 3. The
                            // catch block below then rolls back the whole void when the
                            // transaction is local.
                            long StageId = stageInfo.Result.Single(x => x.RefStatusId == 3).StageId;
                            voucherEntity.StageId = StageId;
                            ActionResponse<VoucherEntity> voucherEntity_new = await _repository.SaveAsync<VoucherEntity>(request, voucherEntity);
                        }
                    }
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<Journal>.CreateSuccessResponse("Stage Changed to Void.");

                }
                catch (Exception ex)
                {
                    // Exceptions from any step, including the stage lookup, are returned as an
                    // "error" response after rolling back a local transaction.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Journal>.CreateErrorResponse("error", ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes every entry of the given journal, stopping at the first failed delete and
        /// rolling back when local. A journal with no entries still returns success.
        /// </summary>
        public async Task<ActionResponse<JournalEntry>> DeleteJournalEntryAsync(ActionRequest request, long journalId)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // The journal filter is combined with whatever filter the incoming request already
                // carries, so caller filters narrow the entries deleted.
                Exp exp = srequest.Filter();
                exp &= Exp.Eq(JournalEntry.Property.JournalId.ToString(), journalId);
                srequest.Filter(exp);
                //get all journal entries
                SelectResponse<List<JournalEntry>> journalentry = await GetJournalEntriesAsync(srequest, journalId);

                if (journalentry != null)
                {
                    foreach (JournalEntry jEntry in journalentry.Result)
                    {
                        ActionResponse result = await _repository.DeleteAsync<JournalEntryEntity>(request, jEntry.JournalEntryId);
                        if (result.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<JournalEntry>.CreateErrorResponse("", result.Message);
                        }
                    }
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<JournalEntry>.CreateSuccessResponse("JournalEntry Deleted successfully");
            }
        }

        /// <summary>
        /// Removes the allocations of one journal entry in two passes. The first pass loads each
        /// allocation and lowers its referenced allocation's AdjustedAmount. The second deletes the
        /// allocations, then refreshes paid amounts and the referenced journal's invoice payment.
        /// Delete results in the second pass are not checked, and the method always returns
        /// success.
        /// </summary>
        public async Task<ActionResponse<JournalAlloc>> DeleteJournalAllocAsync(ActionRequest request, long JournalEntryId)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();
                List<JournalAllocEntity> delAllocs = new List<JournalAllocEntity>();
                SelectRequest sRequest = SelectRequest.FromRequest(request);
                Exp exp = sRequest.Filter();
                exp &= Exp.Eq(JournalEntry.Property.JournalEntryId.ToString(), JournalEntryId);
                SelectResponse<List<JournalAlloc>> journalAllocInfo = await GetJournalAllocsByJEntryIdAsync(sRequest, JournalEntryId);

                foreach (JournalAlloc jAlloc in journalAllocInfo.Result)
                {
                    JournalAllocEntity jAllocInfo = await _repository.GetAsync<JournalAllocEntity>(sRequest, jAlloc.JournalAllocId);
                    delAllocs.Add(jAllocInfo);
                }

                if (delAllocs != null)
                {

                    Requests.JournalAlloc jAlloc = new Requests.JournalAlloc();
                    foreach (JournalAllocEntity alloc in delAllocs)
                    {
                        // The adjustment starts from the referenced allocation's current
                        // AdjustedAmount and subtracts this allocation's credit and debit. For
                        // example, 500 with a credit of 200 gives 300; when both credit and debit
                        // are positive, both are subtracted.
                        decimal adjustment = 0;

                        if (alloc.RefAllocId != 0)
                        {
                            var refAllocInfo = await _repository.GetAsync<JournalAllocEntity>(sRequest, alloc.RefAllocId);

                            if (refAllocInfo != null)
                                adjustment = refAllocInfo.AdjustedAmount;

                            if (alloc.Credit > 0)
                                adjustment = adjustment - alloc.Credit;

                            if (alloc.Debit > 0)
                                adjustment = adjustment - alloc.Debit;

                            // When the referenced allocation no longer exists, the computed
                            // adjustment is discarded and nothing is saved.
                            if (refAllocInfo != null)
                            {
                                refAllocInfo.AdjustedAmount = adjustment;

                                await _repository.SaveAsync<JournalAllocEntity>(request, refAllocInfo);
                            }
                        }

                    }

                }



                foreach (JournalAlloc jAlloc in journalAllocInfo.Result)
                {
                    ActionResponse result = await _repository.DeleteAsync<JournalAllocEntity>(request, jAlloc.JournalAllocId);

                    // Paid amounts are refreshed for the referenced allocation and journal right
                    // after this allocation's row is deleted, so the refresh no longer counts it.
                    await paymentManager._RefreshPaidAmountAsync(request, jAlloc.RefAllocId, jAlloc.RefJournalId);

                    decimal amount = 0;
                    // The referenced allocation is reloaded to find the journal it belongs to.
                    // That journal's invoice payment is refreshed with amount reset to 0 on every
                    // iteration.
                    SelectResponse<JournalAlloc> oldallocInf = await GetJournalAllocAsync(sRequest, jAlloc.RefAllocId);
                    if (oldallocInf.Result != null)
                        amount = await invManager.RefreshInvoicePaymentAsync(sRequest, oldallocInf.Result.JournalId, amount);

                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<JournalAlloc>.CreateSuccessResponse("Journal Allocations Deleted Successfully.");
            }
        }

        /// <summary>
        /// Deletes only the voucher row with the given id, inside a transaction that is ended here
        /// only when this call started it.
        /// </summary>
        public async Task<ActionResponse<Journal>> DeleteVoucherAsync(ActionRequest request, long VoucherId)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                //Delete Voucher
                ActionResponse result = await _repository.DeleteAsync<VoucherEntity>(request, VoucherId);
                if (result.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Journal>.CreateErrorResponse("", result.Message);
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Journal>.CreateSuccessResponse("Voucher Deleted Successfully.");
            }
        }
        #endregion

        #region "ledgerManager"
        /// <summary>
        /// Returns one entry for a journal and ledger. An id of 0 adds no condition, so with both
        /// ids 0 only the request's own filter applies.
        /// </summary>
        [SelectMethod(ApiName = "get journal entry data", AppName = "transact", Description = "get journal entry data by journalid and ledgerid", UniqueName = "galmelio_transact_ledgers_getjournalentrydatabyjournalidandledgerid", MethodName = "getjournalentrydata", ModuleName = "vouchers", PackageName = "galmelio", ParamName1 = "journalid", ParamName2 = "ledgerid")]
        public async Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest srequest, long JournalId, long LedgerId)
        {
            Exp exp = srequest.Filter();

            if (JournalId != 0)
                exp &= Exp.Eq(JournalEntry.Property.JournalId.ToString(), JournalId);

            if (LedgerId != 0)
                exp &= Exp.Eq(JournalEntry.Property.LedgerId.ToString(), LedgerId);

            srequest.Filter(exp);

            SelectResponse<JournalEntry> data = await GetSingleAsync<JournalEntry>(srequest);

            return data;
        }

        /// <summary>
        /// Journal, ledger and tax group are always filtered, even when 0, so a 0 tax group matches
        /// only entries stored with 0. RefNo narrows the match only when it is non-empty.
        /// </summary>
        public async Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest request, long journalId, long LedgerId, long TaxGroupId, string RefNo)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(JournalEntry.Property.JournalId.ToString(), journalId);
            exp &= Exp.Eq(JournalEntry.Property.LedgerId.ToString(), LedgerId);
            exp &= Exp.Eq(JournalEntry.Property.TaxGroupId.ToString(), TaxGroupId);
            if (!string.IsNullOrEmpty(RefNo))
                exp &= Exp.Eq(JournalEntry.Property.EntryRefNo.ToString(), RefNo);

            request.Filter(exp);

            SelectResponse<JournalEntry> data = await GetSingleAsync<JournalEntry>(request);

            return data;
        }

        // get list of journalentries for a single journal by JournalId
        public async Task<SelectResponse<List<JournalEntry>>> GetJournalEntriesAsync(SelectRequest srequest, long journalId)
        {
            // The filter and EntryIndex ascending sort are written into the caller's request
            // object, which keeps them when the caller reuses it for later queries.
            Exp exp = srequest.Filter();
            srequest.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort("EntryIndex", Unibase.Data.Enums.SortOrder.Ascending) });
            exp &= Exp.Eq(JournalEntry.Property.JournalId.ToString(), journalId);

            srequest.Filter(exp);

            SelectResponse<List<JournalEntry>> data = await GetListAsync<JournalEntry>(srequest);

            return data;
        }

        /// <summary>
        /// Sorting by JournalEntryId descending puts the entry with the highest id first among
        /// those matching. Ids of 0 are left out of the filter, as in the two-id overload.
        /// </summary>
        public async Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest request, long JournalId, long LedgerId, long contactId)
        {
            Exp exp = request.Filter();
            request.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort(JournalEntry.Property.JournalEntryId.ToString(), Unibase.Data.Enums.SortOrder.Descending) });

            if (JournalId != 0)
                exp &= Exp.Eq(JournalEntry.Property.JournalId.ToString(), JournalId);

            if (LedgerId != 0)
                exp &= Exp.Eq(JournalEntry.Property.LedgerId.ToString(), LedgerId);

            if (contactId != 0)
                exp &= Exp.Eq(JournalEntry.Property.ContactId.ToString(), contactId);

            request.Filter(exp);

            SelectResponse<JournalEntry> data = await GetSingleAsync<JournalEntry>(request);

            return data;
        }
        #endregion


        #endregion
    }
}
