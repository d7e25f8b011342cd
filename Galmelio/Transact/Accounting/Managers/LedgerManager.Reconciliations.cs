/*
 * Finds one ledger by name and voids a bank reconciliation by moving it to another stage. Voiding
 * reads the reconciliation to get its InstalledAppId and asks the stage manager for that app's
 * first stage with status 3. It writes that stage id with a direct update, then reads the row
 * again and returns it. No transaction is opened, so each update stands on its own.
 */
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Managers
{
    /// <summary>
    /// Ledger lookup by name and the voiding of a bank reconciliation.
    /// </summary>
    internal partial class LedgerManager
    {
        /// <summary>
        /// The name equality is ANDed onto the filter the request already holds. The caller's
        /// request keeps the narrowed filter afterwards.
        /// </summary>
        public async Task<SelectResponse<Ledger>> GetLedgerDataAsync(SelectRequest request, string LedgerName)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Ledger.Property.LedgerName.ToString(), LedgerName);
            request.Filter(exp);
            return await GetSingleAsync<Ledger>(request);
        }

        /// <summary>
        /// Moves the reconciliation to the first stage of the bank reconcile app with the void status
        /// (3) and returns it.
        /// </summary>
        public async Task<ActionResponse<BankReconciliation>> VoidBankReconciliationAsync(ActionRequest request, long BankReconcileId)
        {
            var rrequest = SelectRequest.FromRequest(request);
            rrequest.Filter(Exp.Eq(BankReconciliation.Property.BankReconcileId.ToString(), BankReconcileId));
            // This read must succeed first, because the stage lookup needs the reconciliation's
            // own InstalledAppId.
            var brs = await GetSingleAsync<BankReconciliation>(rrequest);
            if (brs.Result == null)
                return ActionResponse<BankReconciliation>.CreateErrorResponse("1", "Bank Reconciliation Not Found.");
            // Resolved from the container on each call.
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var stage = await stageManager.GetFirstStageAsync(SelectRequest.FromRequest(request), brs.Result.InstalledAppId, 3);
            if (stage.Result == null)
                return ActionResponse<BankReconciliation>.CreateErrorResponse("1", "Void stage not found.");
            // Only stageid is written. The row is matched on its key, so at most this one
            // reconciliation changes.
            var update = new Update("galmeliotransact_reconciliation").Value("stageid", stage.Result.StageId).Where(Exp.Eq("bankreconcileid", BankReconcileId));
            var result = await _repository.ExecuteAsync(request, update);
            if (result.Status == ResponseStatus.Error)
                return ActionResponse<BankReconciliation>.CreateErrorResponse("1", result.Message);
            // The row is read again with a fresh request, so the response carries the stage id
            // that was just written.
            rrequest = SelectRequest.FromRequest(request);
            rrequest.Filter(Exp.Eq(BankReconciliation.Property.BankReconcileId.ToString(), BankReconcileId));
            var voided = await GetSingleAsync<BankReconciliation>(rrequest);
            return ActionResponse<BankReconciliation>.CreateSuccessResponse("Bank Reconciliation Voided.", voided.Result);
        }
    }
}
