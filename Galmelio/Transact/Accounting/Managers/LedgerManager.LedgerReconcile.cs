/*
 * Handles ledger reconciliation. SaveLedgerReconcileAsync runs inside one request transaction: it
 * rewrites each listed journal's date, resolves missing journal entry ids, and hands the whole
 * batch to the voucher manager's SaveReconcileAsync. GetBankReconcileAsync fetches one bank
 * reconciliation by its id. GetLedgerOutstandingAsync totals a contact's debit-minus-credit
 * balance with a raw SQL query. AccountTypeLedgersAutoCompleteAsync returns up to ten matching
 * ledgers that have an account type, followed by a "Create New" option.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Data.Sql;
using Ledger = Galmelio.Transact.Accounting.Infos.Ledger;
using Unibase.Core;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Platform.DataSources.Attributes;
using System.Data;
using Unibase.Dependency;
using Unibase.Core.Helpers.AutoComplete;

namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {
        #region Ledger Reconcile ActionMethod

        /// <summary>
        /// Each model must carry JournalId, JournalDate, LedgerId, JournalEntryId, ReconcileNo and
        /// ReconcileDate. A missing key or an unconvertible value throws before anything is saved
        /// for that model.
        /// </summary>
        [ActionMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "ledgers", ApiName = "save Ledger reconcile",UniqueName ="galmelio_transact_ledgers_saveledgerreconcile", MethodName = "saveledgerreconcile", Description = "Save Ledger Reconcile")]
        public async Task<ActionResponse> SaveLedgerReconcileAsync(ActionRequest request, List<ExpandoObject> models)
        {

            IVoucherManager _journalManager = DependencyConfig.Resolve<IVoucherManager>();
            // Commit and rollback happen only when StartedLocal is true. A transaction begun by an
            // outer caller is left for that caller to finish.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var rrequest = SelectRequest.FromRequest(request);
                List<Requests.JournalEntry> Reconcilelist = new List<Requests.JournalEntry>();
                for (int i = 0; i < models.Count; i++)
                {
                    IDictionary<string, object> dictObj = models[i];
                    long JournalId = Convert.ToInt64(dictObj["JournalId"].ToString());
                    DateTime JournalDate = Convert.ToDateTime(dictObj["JournalDate"].ToString());
                    // A JournalId of 0 skips the date update. The entry is still added to the
                    // batch with JournalId 0.
                    if (JournalId != 0)
                    {
                        var dict = new Dictionary<string, object>();
                        // IsNewEntity false with PkColumn and Id makes this an update of the
                        // existing journal row. Only the journaldate column is written.
                        EntityOptions options = new EntityOptions();
                        options.IsNewEntity = false;
                        options.PkColumn = "journalid";
                        options.Id = JournalId;
                        options.TableName = "galmeliotransact_journals";
                        dict.Add("journaldate", JournalDate);
                        var Jresult = await _repository.SaveAsync(request, options, dict);

                        // The first failed journal update ends the whole call. Date updates made
                        // earlier in this loop are rolled back with the local transaction.
                        if (Jresult.Status == ResponseStatus.Failed)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse("417", "Journals Not Updated Successfully");
                        }
                    }
                    //Append into an model 
                    long LedgerId = Convert.ToInt64(dictObj["LedgerId"].ToString());
                    long JournalEntryId = Convert.ToInt64(dictObj["JournalEntryId"].ToString());
                    // A zero entry id is looked up by journal and ledger. If no entry is found,
                    // the id stays 0 in the batch.
                    if (JournalEntryId == 0)
                    {
                        var journalentryinfo = await _journalManager.GetJournalEntryAsync(rrequest, JournalId, LedgerId);
                        if (journalentryinfo.Result != null)
                        {
                            JournalEntryId = journalentryinfo.Result.JournalEntryId;
                        }
                    }

                    var ReconcileNo = dictObj["ReconcileNo"].ToString();
                    DateTime ReconcileDate = Convert.ToDateTime(dictObj["ReconcileDate"].ToString());
                    var reconInfo = new Requests.JournalEntry
                    {
                        JournalId = JournalId,
                        ReconcileNo = Convert.ToString(ReconcileNo),
                        ReconcileDate = ReconcileDate,
                        JournalEntryId = JournalEntryId,
                        LedgerId = LedgerId
                    };
                    Reconcilelist.Add(reconInfo);
                }
                // Reconcile data is saved once, after every model is processed. The journal date
                // updates and the reconcile records therefore commit or roll back together.
                var result = await _journalManager.SaveReconcileAsync(request, Reconcilelist);


                if (result.Status == ResponseStatus.Success)
                {
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();

                    return ActionResponse.CreateSuccessResponse("Reconcile saved successfully.", result);
                }
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync();
                // Reached when SaveReconcileAsync does not report Success. The journal date
                // updates from the loop are undone here as well.
                return ActionResponse.CreateErrorResponse("417", "Reconcile saving failed.");
            }
        }
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "ledgers", ApiName = "get bankreconciliation by bankreconcileid",UniqueName = "galmelio_transact_ledgers_getbankreconciliationbybankreconcileid", MethodName = "getbankreconcile", Description = "get bank reconciliation by bankreconcileid", ParamName1 = "bankreconcileid")]
        public async Task<SelectResponse<Infos.BankReconciliation>> GetBankReconcileAsync(SelectRequest request, long BankReconcileId)
        {
            // The equality filter is added to the request, so any filters the caller already set
            // still apply.
            Exp exp = Exp.Eq(BankReconciliation.Property.BankReconcileId.ToString(), BankReconcileId);
            request.Filter(exp);
            var data = await GetSingleAsync<Infos.BankReconciliation>(request);
            return data;
        }

        /// <summary>
        /// Returns 0 when the query yields no table or no rows. A positive result means debits
        /// exceed credits.
        /// </summary>
        public async Task<decimal> GetLedgerOutstandingAsync(SelectRequest request, long ContactId)
        {
            decimal DueAmount = default(decimal);
            // Only journals with status id 2 or 4 count, and journal numbers starting with '#' are
            // excluded. Sums are rounded to two places, and coalesce turns a null sum into 0. For
            // example, a contact with ledger rows of 150.00 and -20.00 gets 130.00.
            string sql = " select a.ledgerid as ledgerid, a.contactid as contactid, round(coalesce(sum(a.debit - a.credit), 0::numeric),2) as closingbalance "
                               + " from  galmeliotransact_journalentries a "
                               + " inner join  galmeliotransact_journals b  on a.journalid=b.journalid"
                               + " inner join galmeliotransact_ledgers c on c.ledgerid = a.ledgerid"
                               + " where b.journalstatusid in(2, 4)  and Left(b.journalno,1)<> '#'"
                               + " and a.contactid = " + ContactId.ToString() + " group by a.ledgerid,a.contactid";
            // Only the closingbalance column is read back, and it is summed below.
            var selectSQL = new Select().FromQuery(sql).Columns("closingbalance");
            DataTable dt = await GetDataTableAsync(request,
                selectSQL);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // Rows are grouped per ledger, and the balances of all rows are added up, so a
                    // contact spread over several ledgers gets the total.
                    foreach (DataRow row in dt.Rows)
                        DueAmount += Convert.ToDecimal(row["closingbalance"]);
                }
            }
            return DueAmount;
        }

        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "ledgers", ApiName = "Get AccountType Ledgers", Description = "Get AccountType Ledgers ", ParamName1 = "term", ParamName2 = "authtoken",UniqueName = "galmelio_transact_ledgers_ledgerautocomplete_accounttype", MethodName = "accounttypeledgersautocompleteasync")]

        public async Task<SelectResponse<List<Option>>> AccountTypeLedgersAutoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            try
            {
                // New conditions are ANDed onto whatever filter the request already carries.
                Exp exp = request.Filter();
                exp &= Exp.Eq("statusid", 1);
                // The literal string "undefined" is treated like an empty term, so no name filter
                // is applied.
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                {
                    // Leading and trailing spaces are trimmed from the term before matching.
                    term = term?.Trim();
                    exp &= Exp.Like(Ledger.Property.LedgerName.ToString(), term);
                }
                // Ledgers with AccountTypeId 0 are excluded.
                exp &= !Exp.Eq(Ledger.Property.AccountTypeId.ToString(), 0);
                request.Filter(exp);
                // Paging caps the fetch at ten rows before the in-memory NotActive filter runs.
                // The final list can therefore hold fewer than ten ledgers.
                request.SetPaging(0, 10);
                var list1 = await GetLedgersAsync(request);
                // This drops NotActive ledgers from the fetched page in memory.
                var list = list1.Result.Where(x => x.StatusId != (int)LedgerStatus.NotActive);
                List<Option> options = new List<Option>();
                if (list.Count() > 0)
                {
                    // Each option carries the ledger name as both label and text, the ledger id as
                    // value, and the ledger balance.
                    options = list.Select(obj => new Option(obj.LedgerName, obj.LedgerName, obj.LedgerId.ToString(), obj.Balance.ToString())).ToList();
                    // "Create New" with value -1 is appended in both branches, so it is always
                    // last and the list is never empty.
                    options.Add(new Option("Create New", "Create New", "-1"));
                }
                else
                {
                    options.Add(new Option("Create New", "Create New", "-1"));
                }

                var col = new SelectResponse<List<Option>>();
                col.Result = options;
                // The count includes the "Create New" entry. For example, three matching ledgers
                // give a TotalRecords of 4.
                col.TotalRecords = options.Count;
                return col;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
