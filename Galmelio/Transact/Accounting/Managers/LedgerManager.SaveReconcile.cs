/*
 * Saves bank reconciliation results for a batch of journal entries inside a single transaction.
 * For each model it fills in whichever of the journal id and journal entry id is zero, using the
 * other one. It then queues a reconcile record for the voucher manager. When the model carries a
 * reconciliation detail id, it also updates that detail row and moves the bank reconcile to stage
 * 0. After the loop, all queued records go to the voucher manager in one call, and that call's
 * status decides between commit and rollback.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {
        [ActionMethod(ApiName = "save reconcile", AppName = "transact", Description = "Save Reconcile", MethodName = "savereconcile", ModuleName = "ledgers", PackageName = "galmelio", UniqueName = "galmelio_transact_ledgers_savereconcile")]

        public async Task<ActionResponse> SaveReconcileAsync(ActionRequest request, List<ExpandoObject> models)

        {
            IVoucherManager _journalManager = DependencyConfig.Resolve<IVoucherManager>();
            // The using block disposes the transaction handle on every exit, including the early
            // error return inside the loop.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var rrequest = SelectRequest.FromRequest(request);
                var Reconcilelist = new List<Requests.JournalEntry>();
                for (int i = 0; i < models.Count; i++)
                {
                    // Each model is read as a string-keyed dictionary. A missing key, a null value
                    // or a non-numeric value throws here, and nothing in this method catches it.
                    var dictObj = (models[i] as IDictionary<string, object>);
                    long JournalId = Convert.ToInt64(dictObj["JournalId"].ToString());
                    long LedgerId = Convert.ToInt64(dictObj["LedgerId"].ToString());
                    long JournalEntryId = Convert.ToInt64(dictObj["JournalEntryId"].ToString());
                    // A zero entry id is resolved from the journal and ledger pair. It stays 0 if
                    // the voucher manager finds no entry.
                    if (JournalEntryId == 0)
                    {
                       var journalentryinfo = await _journalManager.GetJournalEntryAsync(rrequest, JournalId, LedgerId);
                       if (journalentryinfo.Result !=null)
                       {
                            JournalEntryId = journalentryinfo.Result.JournalEntryId;
                       }
                       
                    }
                    // This runs after the lookup above, so an entry id resolved there can be used
                    // here. If both ids arrive as 0, the filter searches for entry 0.
                    if (JournalId == 0)
                    {
                       // get the journalid
                                            
                        var exp = rrequest.Filter();
                        exp &= Exp.Eq(Infos.JournalEntry.Property.JournalEntryId.ToString(), JournalEntryId);
                        exp &= Exp.Eq(Infos.JournalEntry.Property.LedgerId.ToString(), LedgerId);
                        rrequest.Filter(exp);
                        
                        var data = await GetSingleAsync<Infos.JournalEntry>(rrequest);
                        if (data.Result != null)
                        {
                            JournalId = data.Result.JournalId;
                        }
                    }

                    // RefId2 starts as the resolved entry id and is stored as the detail row's
                    // refid2.
                    var RefId2 = JournalEntryId;
                    long ReconciliationDetailsId = Convert.ToInt64(dictObj["ReconciliationDetailsId"].ToString());
                    long BankReconcileId = Convert.ToInt64(dictObj["BankReconcileId"].ToString());
                    string ReconcileNo = dictObj["ReconcileNo"].ToString();
                    // The date must match dd/MM/yyyy exactly, so a day or month written without
                    // its leading zero throws a FormatException.
                    DateTime ReconcileDate = DateTime.ParseExact(dictObj["ReconcileDate"].ToString(), "dd/MM/yyyy", null);
                    var reconInfo = new Requests.JournalEntry
                    {
                        JournalId = JournalId,
                        ReconcileNo = ReconcileNo,
                        ReconcileDate = ReconcileDate,
                        JournalEntryId = JournalEntryId,
                        LedgerId = LedgerId
                    };
                    // The record is queued before the detail check, so models whose reconciliation
                    // detail id is 0 are still sent to the voucher manager.
                    Reconcilelist.Add(reconInfo);
                    if (ReconciliationDetailsId != 0)
                    {
                        // A reconcile number of "0" stores refid2 as 0 instead of the entry id.
                        // For example, entry 42 with number "0" writes refid2 0.
                        if (ReconcileNo == "0")
                        {
                            RefId2 = 0;
                        }
                        // These options update an existing row in the details table, keyed by
                        // reconciliationdetailsid, rather than inserting one.
                        var options = new EntityOptions
                        {
                            IsNewEntity = false,
                            IsIdentity = false,
                            PkColumn = "reconciliationdetailsid",
                            Id = ReconciliationDetailsId,
                            TableName = "galmeliotransact_reconciliationdetails",
                        };

                        // The __IsNewEntity and __Id keys repeat the update-by-id intent inside
                        // the column dictionary passed to the repository.
                        var dic = new Dictionary<string, dynamic>();
                        dic.Add("__IsNewEntity", false);
                        dic.Add("__Id", ReconciliationDetailsId);
                        // Every updated detail row gets statusid 1, whatever its previous value.
                        int status = 1;
                        dic.Add("statusid", status);
                        dic.Add("ledgerid", LedgerId);
                        dic.Add("refid2", RefId2);
                        dic.Add("reconciliationdetailsid", ReconciliationDetailsId);
                        dic.Add("refid3", JournalId);
                        var bankresult = await _repository.SaveAsync(request, options, dic);
                        var data = bankresult.Result as Dictionary<string, object>;
                        if (bankresult.Status == ResponseStatus.Error)
                        {
                            // A failed detail save rolls back only a transaction this method
                            // started, and the whole batch ends with an error.
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse("417", "Reconcile saving failed.");
                        }
                        else
                        {
                            // Each successful detail save calls the stage change again for its
                            // bank reconcile id, and the result of that call is not checked.
                            await BankReconcililationStageChangeAsync(request, BankReconcileId, 0);
                        }
                    }
                }
                // This runs even when no detail rows were updated. An empty model list sends an
                // empty list.
                var result = await _journalManager.SaveReconcileAsync(request, Reconcilelist);
                if (result.Status == ResponseStatus.Success)
                {
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse.CreateSuccessResponse("Reconcile saved successfully.", result);
                }
                else
                {
                    // On failure the voucher manager's response is dropped, and the caller gets
                    // the same error as a failed detail save.
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();

                    return ActionResponse.CreateErrorResponse("417", "Reconcile saving failed.");
                }
            }
        }
    }
}
