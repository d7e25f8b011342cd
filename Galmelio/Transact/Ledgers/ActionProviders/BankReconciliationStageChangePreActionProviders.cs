/*
 * Checks a bank reconciliation's stage change before it is applied and decides whether it
 * succeeds. The check finds the reconciliation id by version guid, asks the ledger manager to
 * change the stage, then reads the record back. It reports success only when the stored stage
 * equals the requested one; otherwise it picks an error message from the target stage's
 * RefStatusId. The post-change hook does nothing.
 */
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Data;
using Unibase.Data.Sql;
using System.Collections.Generic;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public class BankReconciliationStageChangePreActionProviders : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Ledgers.BankReconciliationStageChangePreActionProviders";
            }
        }

        public string FormActionName
        {
            get
            {
                return "Bank Reconciliation Stage Change Pre Action Provider";
            }
        }

        public string Description
        {
            get
            {
                return "Bank Reconciliation Stage Change Pre Action Providers";
            }
        }

        /// <summary>
        /// Ties this provider to the Actions.BankReconciliationStageChangePreAction key.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.BankReconciliationStageChangePreAction;
            }
        }


        public int ActionType
        {
            get
            {
                return 1;
            }
        }
        #region OnChangedAsync
        /// <summary>
        /// Returns null without any work, so the post-change step gives no response.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj docpropertyActionobj)
        {
            return null;
        }
        #endregion

        #region OnChangingAsync
        public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj docproActionobj)
        {
            var Versionguid = docproActionobj.Versionguid;
            var OldId = docproActionobj.OldId;
             var NewId = docproActionobj.NewId;
            // The filter added further down is set on this same request object, so it also travels
            // into the GetStageAsync call.
            var srequest = SelectRequest.FromRequest(arequest);

            // Both managers are resolved from the container on every call.
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            ILedgerManager Ledgermanager = DependencyConfig.Resolve<ILedgerManager>();

            // Get the bankreconcileid using the versionguid
            Select select = new Select()
                            .Columns("bankreconcileid")
                            .From("galmeliotransact_reconciliation")
                            .Where("versionguid", Versionguid);
            var japaram = new List<Parameter>();
            japaram.Add(new Parameter("@versionguid", Versionguid));
            // The versionguid value is passed as the @versionguid parameter alongside the built
            // select.
            var dt = await GetDataTableAsync(srequest, select, japaram);
            // A null or empty table skips everything and falls through to the generic failure at
            // the end.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {

                    // Only the first matching row is used; any further rows are ignored.
                    var bankreconcileid = Convert.ToInt64(dt.Rows[0]["bankreconcileid"]);
                    // The ledger manager performs the actual stage change; any status other than
                    // Success falls through to the generic failure.
                    var Info = await Ledgermanager.BankReconcililationStageChangeAsync(arequest, bankreconcileid,NewId);
                    if (Info.Status == ResponseStatus.Success)
                    {
                        
                        // Adds a BankReconcileId equality test to whatever filter the request
                        // already has, so the read-back returns this reconciliation only.
                        Exp exp = srequest.Filter();
                        exp &= Exp.Eq(BankReconciliation.Property.BankReconcileId.ToString(), bankreconcileid);
                        srequest.Filter(exp);
                        var BrsInfo = await GetSingleAsync<BankReconciliation>(srequest);
                        if (BrsInfo.Result != null)
                        {
                            // For example, with NewId 5 a stored StageId of 5 means the change
                            // took effect and yields success, while a stored 3 leads to the error
                            // branches below.
                            if (NewId == BrsInfo.Result.StageId)
                            {
                                return ActionResponse.CreateSuccessResponse("Bank Reconcile Updated Successfully", null);
                            }
                            var stageInfo = await stageManager.GetStageAsync(srequest, NewId);
                            if (stageInfo.Result != null)
                            {
                                // When the target stage's RefStatusId is 7 the void-stage message
                                // is returned; every other value, or a missing stage, gets the
                                // reconcile message.
                                if (stageInfo.Result.RefStatusId == 7)
                                {
                                    return ActionResponse.CreateErrorResponse("error", "Cannot move partial stage to void stage.");
                                }
                                else
                                {
                                    return ActionResponse.CreateErrorResponse("error", "All records are not reconcile please reconcile.");
                                }
                            }
                            else
                            {
                                return ActionResponse.CreateErrorResponse("error", "All records are not reconcile please reconcile.");
                            }
                        }
                    }
                }


            }
            // Reached when no row matched, the ledger call did not succeed, or the read-back found
            // no record.
            return ActionResponse.CreateErrorResponse("1", "Failed to update Stage.");
        }
        #endregion OnChangingAsync
    }
}
