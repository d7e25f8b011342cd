/*
 * Moves a bank reconciliation to a workflow stage chosen by how many of its detail rows are
 * matched, and builds autocomplete option lists for ledger groups and ledger types. The stage
 * change runs inside a request transaction. It loads the reconciliation, counts its matched and
 * total detail rows with raw SQL, maps that comparison to a status id, and asks the stage manager
 * for the first stage of the installed bank-reconcile app under that status. It then writes that
 * stage id back to the reconciliation. The autocomplete methods add term filters to the incoming
 * request, set paging, and convert the fetched records into Option entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Core.Helpers.AutoComplete;
using Galmelio.Transact.Accounting.Infos;


namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : BaseManager, ILedgerManager
    {

        #region BankReconcilation Stage Change
        /// <summary>
        /// Returns a success response even when no reconciliation has the given id or no stage is
        /// found; in those cases nothing is written.
        /// </summary>
        public async Task<ActionResponse> BankReconcililationStageChangeAsync(ActionRequest request,long BankReconcileId, long Stageid)
        {
            using RequestTransaction requestTrans = await request.BeginTransactionAsync("BankReconcililationStageChangeAsync");
            SelectRequest rrequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            // This filter is reused as the WHERE clause of the update below, so the update targets
            // the same bankreconcileid that was loaded here.
            Exp exp = rrequest.Filter();
            exp &= Exp.Eq(BankReconciliation.Property.BankReconcileId.ToString(), BankReconcileId);
            rrequest.Filter(exp);
            SelectResponse<BankReconciliation> BrsInfo = await GetSingleAsync<BankReconciliation>(rrequest);
            if (BrsInfo.Result != null)
            {
                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                var appinstalledappInfo = await appManager.GetInstalledAppAsync(rrequest, "Galmelio_Extension_Transact_BankReconcile_App_BankReconcile");
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

                List<Parameter> Recparam = new List<Parameter>();
                // Counts only detail rows whose refid2 is above zero, which are treated as
                // matched. The id is concatenated into the SQL text, so the parameter list passed
                // with it stays empty.
                var Recselect = @"select count(coalesce(refid2,0)) as RecCount from galmeliotransact_reconciliationdetails where bankreconcileid=" + BankReconcileId + " and refid2 >" + 0;
                Select selectSQL = new Select().FromQuery(Recselect)
                   .AllColumns();
                Recparam = new List<Parameter>();
                DataTable RecDt = await GetDataTableAsync(rrequest, selectSQL, Recparam);

                long ReconcileCount = 0;
                if (RecDt != null && RecDt.Rows.Count > 0)
                {
                    // The alias is read back in lower case; DataTable column lookup by name falls
                    // back to a case-insensitive match.
                    ReconcileCount = Convert.ToInt64(RecDt.Rows[0]["reccount"].ToString());
                }

                List<Parameter> param = new List<Parameter>();
                // Counts every detail row of this reconciliation, matched or not; the matched
                // count above is a subset of it.
                var totalselect = @"select count(coalesce(reconciliationdetailsid,0)) as TotalCount from galmeliotransact_reconciliationdetails where bankreconcileid=" + BankReconcileId;
                Select TSQL = new Select().FromQuery(totalselect)
                   .AllColumns();
                param = new List<Parameter>();
                DataTable RDTDt = await GetDataTableAsync(rrequest, TSQL, param);

                long TotalCount = 0;
                if (RDTDt != null && RDTDt.Rows.Count > 0)
                {
                    TotalCount = Convert.ToInt64(RDTDt.Rows[0]["totalcount"].ToString());
                }

                // For example, 10 total and 7 matched gives 6, while 10 and 10 gives 5. A
                // reconciliation with no detail rows has both counts at 0, so it also gets 5.
                int refstatusid = 0;
                if (TotalCount > ReconcileCount)
                {
                    refstatusid = 6;
                }
                else if (TotalCount == ReconcileCount)
                {
                    refstatusid = 5;
                }

                // Looks up the first stage of the installed bank-reconcile app for the chosen
                // status id.
                Unibase.Platform.Data.SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await stageManager.GetFirstStageAsync(rrequest, appinstalledappInfo.Result.InstalledAppId, refstatusid);

                if (stageInfo.Result != null)
                {
                    Update Update = new Update("galmeliotransact_reconciliation")
                    .Value("stageid", stageInfo.Result.StageId).Where(exp);
                    var BrsUpdate = await _repository.ExecuteAsync(request, Update);
                    // On failure, rolls back only if this call opened the transaction, and returns
                    // error code "1" with the repository message appended.
                    if (BrsUpdate.Status == ResponseStatus.Failure)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync("BankReconcililationStageChangeAsync");
                        return ActionResponse.CreateErrorResponse("1", "Error in update." + BrsUpdate.Message);
                    }
                }
            }
            // Commits only when this method started the transaction; otherwise the caller's
            // transaction is left for the caller to finish.
            if (requestTrans.StartedLocal) await request.CommitTransactionAsync("BankReconcililationStageChangeAsync");
            return ActionResponse.CreateSuccessResponse("Stage changed successfully");
        }

        #endregion

        [SelectMethod(UniqueName = "galmelio_transact_ledgers_ledgergroupautocomplete", ApiName = "Get LedgerGroups autoComplete", MethodName = "ledgergroupautocomplete", ModuleName = "ledgers", PackageName = "galmelio", AppName = "transact", ParamName1 = "ledgertypeid", ParamName2 = "term", ParamName3 = "authtoken", Description = "Get LedgerGroups autoComplete")]
        public async Task<SelectResponse<List<Option>>> LedgerGroupautoCompleteAsync(SelectRequest request, long ledgertypeid, string term, string authtoken)
        {
            try
            {
                var exp = request.Filter();
                // Keeps only groups whose statusid is 1.
                exp &= Exp.Eq("statusid", 1);
               
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                {
                    // Spaces are stripped before the Like match, so "Cash Account" is searched as
                    // "CashAccount". The literal "undefined" is treated the same as no term.
                    term = term?.Replace(" ", "");
                    exp &= Exp.Like(Galmelio.Transact.Accounting.Infos.LedgerGroup.Property.GroupName.ToString(), term);
                }
            
                request.Filter(exp);
                // Paging to 100 rows happens before the ledgertypeid filter, which is applied in
                // memory below. This can return fewer options than actually match the type.
                request.SetPaging(0, 100);
               
                SelectResponse<List<LedgerGroup>> ledgergroups = await GetLedgerGroupsAsync(request);
                var result = ledgergroups.Result.Where(x =>  x.LedgerTypeId == ledgertypeid);
                List<Option> options = new List<Option>();
                if (result.Count() > 0)
                    options = result.Select(obj => new Option(obj.GroupName, obj.GroupName, obj.LedgerGroupId.ToString(),obj.ClosingBal.ToString())).ToList();
                var responseResult = new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [SelectMethod(UniqueName = "galmelio_transact_ledgers_ledgertypeautocomplete", ApiName = "Get LedgerGroups autoComplete", MethodName = "ledgertypeautocomplete", ModuleName = "ledgers", PackageName = "galmelio", AppName = "transact", ParamName1 = "term", ParamName2 = "authtoken", Description = "Get LedgerTypes autoComplete")]
        public async Task<SelectResponse<List<Option>>> ledgertypeautocompleteAsync(SelectRequest request, string term, string authtoken)
        {
            try
            {
                var exp = request.Filter();
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                {
                    term = term?.Replace(" ", "");
                    // Filters on ledgertypename with the space-stripped term, as in the group
                    // autocomplete.
                    exp &= Exp.Like(Galmelio.Transact.Accounting.Infos.LedgerType.Property.ledgertypename.ToString(), term);
                }
                request.Filter(exp);
                // Returns at most the first 10 matching types.
                request.SetPaging(0, 10);
                SelectResponse<List<LedgerType>> LedgerTypes = await GetLedgerTypesAsync(request);
                var list = LedgerTypes.Result;
                List<Option> options = new List<Option>();
                if (list.Count() > 0)
                    options = list.Select(obj => new Option(obj.ledgertypename, obj.ledgertypename, obj.ledgertypeid.ToString(), obj.ledgertypeid.ToString())).ToList();
                else
                {
                    // When nothing matches, a single "Create New" option with value "-1" is
                    // returned, so TotalRecords is 1 rather than 0.
                    options.Add(new Option("Create New", "Create New", "-1"));
                }
                var responseResult = new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes the request, with whatever filter and paging it carries, straight to the generic
        /// list fetch for LedgerType.
        /// </summary>
        public async Task<SelectResponse<List<LedgerType>>> GetLedgerTypesAsync(SelectRequest request)
        {
            var List = await GetListAsync<LedgerType>(request);
            return List;
        }
    }
}
