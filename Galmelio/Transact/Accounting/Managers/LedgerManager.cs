/*
 * Serves ledger lookups: autocomplete option lists, single ledgers by id, contact or name, ledger
 * groups, a balance computed from journal entries, and one raw ledger row as JSON. The two
 * autocomplete methods narrow the caller's request filter and load at most ten ledgers through
 * GetLedgersAsync. That method calls GetLedgerBalanceAsync once per ledger to fill Balance. The
 * results become Option items, always ending with a "Create New" entry whose id is -1. Most
 * getters change the filter, paging or sort of the SelectRequest they receive, so a request reused
 * across calls carries those changes into later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Core;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {

        #region Methods : Select   
        /// <summary>
        /// Builds the general ledger picker list from a free-text term matched against name, email
        /// or phone, plus the caller's own filter and an active-status check.
        /// </summary>
        [SelectMethod(ApiName = "Get Ledgers", AppName = "transact",
                    Description = "Get Ledgers",
                      ParamName1 = "term", ParamName2 = "authtoken", UniqueName = "galmelio_transact_ledgers_ledgerautocomplete", MethodName = "ledgerautocomplete", ModuleName = "ledgers", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> LedgerautoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            try
            {
                var exp = request.Filter();
                exp &= Exp.Eq("statusid", 1);
                // An empty term, or the literal string "undefined", adds no text condition, so the
                // list is then just the first ten active ledgers under the request filter.
                if (!String.IsNullOrEmpty(term) && term != "undefined")
                {
                    // Leading and trailing spaces are trimmed from the term before matching.
                    if (term != null) term = term.Trim();
                    // A name, email or phone match is accepted, but only together with the
                    // request filter and the status 1 check.
                    exp &= (Exp.Like(Ledger.Property.LedgerName.ToString(), term)
                        | Exp.Like(Ledger.Property.Email.ToString(), term)
                        | Exp.Like(Ledger.Property.PhoneNo.ToString(), term));
                }

                request.Filter(exp);
                // Only the first page of ten rows is fetched, so the picker shows at most ten
                // ledgers plus the "Create New" entry.
                request.SetPaging(0, 10);

                var ledgers = await GetLedgersAsync(request);
                // Rows with StatusId 2 are dropped again in memory after the query.
                var list = ledgers.Result.Where(x => x.StatusId!=2);
                List<Option> options = new List<Option>();
                if (list.Count() > 0)
                {
                    // Each Option carries the ledger name as both label and value, the id as text
                    // and the balance string from GetLedgersAsync. For example, three matches give
                    // four options and TotalRecords 4, while no match gives only "Create New" and
                    // TotalRecords 1.
                    options = list.Select(obj => new Option(obj.LedgerName, obj.LedgerName, obj.LedgerId.ToString(), obj.Balance.ToString())).ToList();
                    options.Add(new Option("Create New", "Create New", "-1"));
                }

                else
                {
                    options.Add(new Option("Create New", "Create New", "-1"));
                }

                var responseResult = new SelectResponse<List<Option>>()
                {
                    Result = options,
                    TotalRecords = options.Count
                };

                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the picker list for receipts; when a discount setting name is given, the term is
        /// replaced by the ledger configured for that setting, payment type and the user's branch.
        /// </summary>
        [SelectMethod(ApiName = "Get Receipt Ledger AutoComplete", AppName = "transact",
                      Description = "Get Receipt Ledger AutoComplete",
                        ParamName1 = "discount", ParamName2 = "paymenttypeid", ParamName3 = "term", ParamName4 = "authtoken", UniqueName = "galmelio_transact_ledgers_receiptledgerautocomplete", MethodName = "receiptledgerautocomplete", ModuleName = "ledgers", PackageName = "galmelio")]

        public async Task<SelectResponse<List<Option>>> ReceiptLedgerAutoCompleteAsync(SelectRequest request, string discount, int paymenttypeid, string term, string authtoken)
        {
            try
            {
                var exp = request.Filter();
                exp &= Exp.Eq("statusid", 1);
                var settingTypeId = 0;
                long ledgerId = 0;
                string ledgerName = "";
                long settingBranchId = 0;
                // The user's branch comes from the identity's "branchid" setting and is 0 when the
                // identity has no settings, so only setting rows with branch 0 can then match.
                var branchid = request.Identity.Settings == null
                    ? 0
                    : Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);
                if (!String.IsNullOrEmpty(discount))
                {
                    // Reads every payment setting row with this setting name and payment type; the
                    // branch is compared per row below rather than in the query.
                    var selectSQL = new Select("galmeliotransact_paymentsettings").AllColumns().Where("galmeliotransact_paymentsettings.settingname", discount).Where("galmeliotransact_paymentsettings.paymenttypeid", paymenttypeid);

                    List<Parameter> parameters = new List<Parameter>();
                    parameters.Add(new Parameter("@galmeliotransact_paymentsettings.settingname", discount));
                    parameters.Add(new Parameter("@galmeliotransact_paymentsettings.paymenttypeid", paymenttypeid));

                    var _dbContext = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                    var dt = await _dbContext.GetTableAsync(GetConnectionAsync(request), selectSQL.ToString(), Unibase.Data.Enums.InstructionType.Sql, parameters);
                    if (dt.Rows.Count > 0)
                    {
                        // Each row for the user's branch loads its ledger and overwrites
                        // ledgerName and term, so when several rows match, the last one read wins.
                        foreach (System.Data.DataRow abc in dt.Rows)
                        {
                            settingBranchId = Convert.ToInt64(abc["branchid"]);

                            if (settingBranchId == branchid)
                            {
                                settingTypeId = Convert.ToInt32(abc["settingtypeid"]);
                                ledgerId = Convert.ToInt64(abc["settingledgerid"]);
                                // GetLedgerAsync sets its own id filter on this same request; the
                                // filter is set again from the local exp further down before the
                                // list query.
                                SelectResponse<Ledger> ledgerInfo = await GetLedgerAsync(request, ledgerId);
                                ledgerName = ledgerInfo.Result.LedgerName;
                                term = ledgerName;
                            }
                        }

                    }



                }
                if (!String.IsNullOrEmpty(term) && term != "undefined")
                {
                    // The term is trimmed for the LIKE filter, and the exact-name check
                    // below compares against the unmodified ledgerName.
                    if (term != null) term = term.Trim();
                    exp &= Exp.Like(Ledger.Property.LedgerName.ToString(), term);

                }

                request.Filter(exp);
                request.SetPaging(0, 10);

                var ledgers = await GetLedgersAsync(request);
                // Besides dropping status 2, only ledgers whose name equals exactly the ledger
                // name resolved from the payment setting are kept, so a LIKE match on another name
                // is discarded here.
                var list = ledgers.Result.Where(x => x.StatusId != 2 && x.LedgerName == ledgerName);
                List<Option> options = new List<Option>();
                if (list.Count() > 0)
                {
                    options = list.Select(obj => new Option(obj.LedgerName, obj.LedgerName, obj.LedgerId.ToString(), obj.Balance.ToString())).ToList();
                    options.Add(new Option("Create New", "Create New", "-1"));
                }

                else
                {
                    options.Add(new Option("Create New", "Create New", "-1"));
                }

                var responseResult = new SelectResponse<List<Option>>()
                {
                    Result = options,
                    TotalRecords = options.Count
                };

                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the ledgers for the request and fills each one's Balance as text by running one
        /// balance query per ledger, so ten ledgers cost ten extra queries.
        /// </summary>
        public async Task<SelectResponse<List<Ledger>>> GetLedgersAsync(SelectRequest request)
        {
            SelectResponse<List<Ledger>> infoList =
                await GetListAsync<Ledger>(request);

            foreach (var info in infoList.Result)
            {
                var balance = await this.GetLedgerBalanceAsync(request, info.LedgerId);
                info.Balance = balance.Result.ToString();

            }
            return infoList;
        }

        [SelectMethod(ApiName = "get ledger by ledgerid", AppName = "transact",
                      Description = "get ledger by ledgerid", UniqueName = "galmelio_transact_ledgers_getledgerbyledgerid", MethodName = "getledgerbyledgerid", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "ledgerid")]
        public async Task<SelectResponse<Ledger>> GetLedgerAsync(SelectRequest request, long LedgerId)
        {
            // The id condition is set as the whole filter, so any filter already on the request is
            // not combined with it, unlike the contact lookup below.
            Exp exp = Exp.Eq(Ledger.Property.LedgerId.ToString(), LedgerId);
            request.Filter(exp);

            SelectResponse<Ledger> data = await GetSingleAsync<Ledger>(request);

            return data;
        }

        [SelectMethod(ApiName = "get ledger by contactid", AppName = "transact",
                      Description = "get ledger by contactid", UniqueName = "galmelio_transact_ledgers_getledgerbycontactid", MethodName = "getledgerbycontactid", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "contactid")]
        public async Task<SelectResponse<Ledger>> GetLedgerByContactIdAsync(SelectRequest request, long ContactId)
        {
            // The contact condition is ANDed onto the request's existing filter, so a ledger
            // outside that filter is not found even when the contact id matches.
            var exp = request.Filter();
            exp &= Exp.Eq(Ledger.Property.ContactId.ToString(), ContactId);
            request.Filter(exp);
            SelectResponse<Ledger> data = await GetSingleAsync<Ledger>(request);
            return data;
        }


        /// <summary>
        /// Computes a ledger's balance as the sum of debit minus credit over its journal entries,
        /// converted by each journal's rate and rounded to the configured number of decimals.
        /// </summary>
        [SelectMethod(ApiName = "get ledger balance", AppName = "transact",
                      Description = "get ledger balance by ledgerid", UniqueName = "galmelio_transact_ledgers_getledgerbalancebyledgerid", MethodName = "getledgerbalance", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "ledgerid")]
        public async Task<SelectResponse<decimal>> GetLedgerBalanceAsync(SelectRequest srequest, long LedgerId)
        {
            Int32 decimals = srequest.Identity.GetSetting<Int32>("roundoff");
            // A "roundoff" setting of 0 falls back to two decimals, so every cast in the query
            // uses numeric(18,2).
            decimals = decimals == 0 ? 2 : decimals;
            SelectResponse<decimal> result = new SelectResponse<decimal>();
            decimal balance = 0;
            // With operatortype '*' or null, debit and credit are multiplied by the conversion
            // rate; with '/' they are divided, and a null rate counts as 1. For example, debit
            // 100, credit 40 and rate 2 give 120 with '*' and 30 with '/'. Any other operator
            // yields null, which the sum skips. Only journals with status 2 or 4 whose number does
            // not start with '#' count.
            string sql = "select (COALESCE(sum(balance),0)::numeric(18," + decimals + ")) as balance,ledgerid from " +
                "( select CASE  WHEN operatortype = '*' THEN (((COALESCE(debit,0) * COALESCE(Galmeliotransact_journals.conversionrate,1)) - (COALESCE(credit,0) * COALESCE(Galmeliotransact_journals.conversionrate,1)))::numeric(18," + decimals + "))  WHEN operatortype = '/' THEN(((COALESCE(debit, 0) / COALESCE(Galmeliotransact_journals.conversionrate, 1)) - (COALESCE(credit, 0) / COALESCE(Galmeliotransact_journals.conversionrate, 1)))::numeric(18," + decimals + ")) WHEN operatortype is null THEN(((COALESCE(debit, 0) * COALESCE(Galmeliotransact_journals.conversionrate, 1)) - (COALESCE(credit, 0) * COALESCE(Galmeliotransact_journals.conversionrate, 1)))::numeric(18," + decimals + ")) end as balance,ledgerid from Galmeliotransact_journalentries, Galmeliotransact_journals where Galmeliotransact_journalentries.journalid = Galmeliotransact_journals.journalid and journalstatusid in (2, 4) and Left(Galmeliotransact_journals.journalno,1)<>'#'   and LedgerId = " + LedgerId + " ) as d group by ledgerid";
            srequest.SortBy(new Unibase.Data.Sorting.SortList {new Unibase.Data.Sorting.Sort("balance",
                                                                      Unibase.Data.Enums.SortOrder.
                                                                          Descending)});
            // The hand-built query is wrapped as a subquery and only its balance column is
            // selected.
            var selectSQL = new Unibase.Data.Sql.Select().FromQuery(sql).Columns("balance");


            var dt = await GetDataTableAsync(srequest, selectSQL, null);
            // A ledger with no qualifying entries produces no group and so no row, which leaves
            // the balance at 0.
            if (dt.Rows.Count > 0)
            {
                balance = Convert.ToDecimal(dt.Rows[0]["balance"]);
            }
            result.Result = balance;
            return result;
        }
        /// <summary>
        /// Returns the ledger's table row with all columns as a JSON string in Result instead of a
        /// typed Ledger.
        /// </summary>
        [SelectMethod(ApiName = "get ledger details", AppName = "transact",
                      Description = "get ledger details by ledgerid", UniqueName = "galmelio_transact_ledgers_getledgerdetailsbyledgerid", MethodName = "getledgerdetails", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "ledgerid")]
        public async Task<SelectResponse> GetLedgerDetailsAsync(SelectRequest request, long LedgerId)
        {

            Unibase.Data.Sql.Select select = new Select().AllColumns()
                .From("GalmelioTransact_Ledgers")
                .Where("LedgerId", LedgerId);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@LedgerId", LedgerId));


            var dt = await GetDataTableAsync(request,
                                                    select, parameters);
            var tabledata = Unibase.Core.Helpers.JsonHelper.ToJson(dt);
            // The output of JsonHelper.ToJson is passed through System.Text.Json serialization
            // once more, and that string is what the caller receives.
            var json = System.Text.Json.JsonSerializer.Serialize(tabledata);

            SelectResponse s = new SelectResponse
            {
                Result = json
            };

            return s;
        }

        /// <summary>
        /// Looks up a ledger by exact name equality, replacing any filter already on the request.
        /// </summary>
        public async Task<SelectResponse<Ledger>> GetLedgerAsync(SelectRequest request, string LedgerName)
        {
            Exp exp = Exp.Eq(Ledger.Property.LedgerName.ToString(), LedgerName);
            request.Filter(exp);
            SelectResponse<Ledger> data = await GetSingleAsync<Ledger>(request);
            return data;
        }

        /// <summary>
        /// Returns ledger groups using whatever filter, paging and sort the request already
        /// carries.
        /// </summary>
        public async Task<SelectResponse<List<LedgerGroup>>> GetLedgerGroupsAsync(SelectRequest request)
        {
            SelectResponse<List<LedgerGroup>> List = await GetListAsync<LedgerGroup>(request);

            return List;
        }

        /// <summary>
        /// Looks up a single ledger group by exact group name, replacing the request's filter.
        /// </summary>
        public async Task<SelectResponse<LedgerGroup>> GetLedgerGroupAsync(SelectRequest request, string LedgerGroupName)
        {
            request.Filter(Exp.Eq(LedgerGroup.Property.GroupName.ToString(), LedgerGroupName));
            SelectResponse<LedgerGroup> info = await GetSingleAsync<LedgerGroup>(request);
            return info;
        }

        /// <summary>
        /// Looks up a single ledger group by its id, replacing the request's filter in the same way
        /// as the name overload.
        /// </summary>
        public async Task<SelectResponse<LedgerGroup>> GetLedgerGroupAsync(SelectRequest request, long LedgerGroupId)
        {
            request.Filter(Exp.Eq(LedgerGroup.Property.LedgerGroupId.ToString(), LedgerGroupId));
            SelectResponse<LedgerGroup> info = await GetSingleAsync<LedgerGroup>(request);
            return info;
        }
        #endregion

    }
}
