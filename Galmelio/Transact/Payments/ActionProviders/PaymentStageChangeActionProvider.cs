/*
 * Voids a payment when its document moves to a stage whose status is Void, along with the
 * accounting journal recorded for it. The payment is found by version guid and the target stage by
 * the new stage id. Voiding then runs in a fixed order: the payment first, then its journal, then
 * the voucher row's stage. Every other stage passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;

namespace Galmelio.Transact.Payments.ActionProviders
{
    /// <summary>
    /// Exposes fixed metadata for the property-action framework, and does its work in
    /// OnChangingAsync, before the stage change lands.
    /// </summary>
    public class PaymentStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.PaymentStageChangeActionProvider";

        public string FormActionName => "PaymentStageChange";

        public string Description => "To generate permanent number when stage changed.";

        public int ActionType => (int)ActionTypes.Changed;

        public UniqueKey UniqueId => Actions.PaymentStageChange;

        public async Task<ActionResponse> OnChangedAsync(
          ActionRequest request,
          DocPropertyActionObj obj)
        {
            // No work happens after the change, and the caller receives a null response rather
            // than an ActionResponse object.
            return (ActionResponse)null;
        }
        /// <summary>
        /// Runs before the stage change is applied. Only a target stage whose RefStatusId is
        /// StageStatuses.Void does any work; every other known stage returns success without touching
        /// data.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(
          ActionRequest request,
          DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            IPaymentManager pmanager = DependencyConfig.Resolve<IPaymentManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            // This one select request is reused for every read below, including the payment
            // lookup, the stage, the journal and the installed app.
            SelectRequest srequest = SelectRequest.FromRequest((Request)request);
            Select selectPayment = new Select().Columns("paymentid").From("galmeliotransact_payments").Where("versionguid", Versionguid);
            List<Parameter> japaram = new List<Parameter>();
            japaram.Add(new Parameter("@versionguid", Versionguid));
            // Only the first row's paymentid is read later, so any further rows with the same
            // version guid are ignored.
            DataTable dt = await base.GetDataTableAsync(srequest, selectPayment, japaram);
            // The target stage is fetched by NewId. A null result skips all branches and ends in
            // the "Failed to update Stage." error at the bottom.
            SelectResponse<Stage> SelectResponse = await stageManager.GetStageAsync(srequest, NewId);
            if (SelectResponse.Result != null)
            {
                int RefStatusId=SelectResponse.Result.RefStatusId;
                if(RefStatusId==(int)StageStatuses.Void)
                {
                    // With no payment row for the version guid, a Void stage falls through to the
                    // final error response instead of reporting success.
                    if(dt.Rows.Count > 0)
                    {
                        long PaymentId=Convert.ToInt64(dt.Rows[0]["paymentid"]);
                            // The payment is voided before the journal, and the journal and
                            // voucher steps run only when this call succeeds.
                            ActionResponse<Payment> pInfo = await pmanager.VoidPaymentAsync(request, PaymentId);
                            if (pInfo.Status == ResponseStatus.Failure)
                            {
                                return ActionResponse.CreateErrorResponse("error", "Stage Change Failed");
                            }
                            // A payment id of zero skips all journal and voucher handling, though
                            // the payment void above has already run.
                            if (PaymentId != 0L)
                            {
                                // Journals are matched by reference id, which is the payment id as
                                // a string; for example, payment 42 looks up reference "42".
                                SelectResponse<Journal> JournalInfo = await voucherManager.GetJournalByRefIdAsync(srequest, PaymentId.ToString());
                                if (JournalInfo.Result != null)
                                {
                                    // This stays 0 when the vouchers app is not installed, and 0
                                    // is still passed to the stage lookup below.
                                    long InstalledAppdId = 0L;
                                    long JournalId = Convert.ToInt64(JournalInfo.Result.JournalId);
                                    ActionResponse<Journal> journalInfo = await voucherManager.VoidJournalAsync(request, JournalId);
                                    string appUniqueName = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";
                                    SelectResponse<InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
                                    if (InstalledAppInfo.Result != null)
                                        InstalledAppdId = InstalledAppInfo.Result.InstalledAppId;
                                    string stageStatusName = "Void";
                                    // The stage is chosen by the status name "Void" within the
                                    // vouchers app, not by the payment stage's id, so the voucher
                                    // gets that app's own void stage.
                                    SelectResponse<Stage> stage = await stageManager.GetStageByStageStatusAsync(srequest, InstalledAppdId, stageStatusName);
                                    if (stage.Result != null)
                                    {
                                        long NewStageId = stage.Result.StageId;
                                        // The voucher's stage is set by a direct SQL update on the
                                        // vouchers table, keyed by voucherid equal to the journal
                                        // id.
                                        Update UpdateStage = new Update("galmeliotransact_vouchers").Value("stageid", (object)NewStageId).Where(Exp.Eq("voucherid", (object)JournalId));
                                        await BaseManager._repository.ExecuteAsync(request, (ISqlInstruction)UpdateStage);
                                    }
                                }
                            }
                        if (pInfo.Status == ResponseStatus.Failure)
                        {
                            return ActionResponse.CreateErrorResponse("error", "Stage Change Failed");
                        }
                        // The payment void response is returned as the success payload.
                        return ActionResponse.CreateSuccessResponse("Stage Changed Successfully", (object)pInfo);
                    }
                }
                else
                {
                    // A stage whose status is not Void succeeds with no payload and touches no
                    // data.
                    return ActionResponse.CreateSuccessResponse("Stage Changed Successfully", (object)null);
                }
            }
            // Reached when the target stage is not found, or when a Void stage has no matching
            // payment row.
            return ActionResponse.CreateErrorResponse("1", "Failed to update Stage.");
        }
    }
}
