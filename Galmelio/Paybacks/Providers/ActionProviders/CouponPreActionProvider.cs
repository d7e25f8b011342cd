/*
 * Cleans up a coupon form's analysis status and moves the record to a matching workflow stage
 * before it is saved. ExecuteAsync strips spaces, colons and hyphens from the submitted
 * analysisstatus text and parses it into CouponAnalysisStatus. It then maps that status to a stage
 * status name of Redeemed, UnRedeemed or Scrapped. That name is looked up in the installed coupons
 * app to find a stage, whose id is written to stageid along with the cleaned status text and its
 * numeric id. The request object is returned as a success with the default primary key value, and
 * a null request object passes through untouched.
 */
using Galmelio.Paybacks.Enums;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Wallets.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Properties

        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.CouponPreActionProvider";

        public string FormActionName => "Coupon Pre Action";

        public string Description => "Coupon Pre Action";

        public UniqueKey UniqueId => Actions.CouponPreAction;

        public int ActionType => 1;


        #endregion
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            #region init

            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var sRequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj;
            var _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var _walletManager = DependencyConfig.Resolve<IWalletManager>();

            if(dictObj != null)
            {
                dynamic stageId=0;
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var stageManager = DependencyConfig.Resolve<IStageManager>();

                #region mystage

                string analysisStatus = Convert.ToString(dictObj["analysisstatus"]);
                // Cleaning example: "Job Order-Created" becomes "JobOrderCreated", then
                // "jobordercreated", which parses to jobOrderCreated below and so maps to
                // Redeemed.
                analysisStatus = analysisStatus.Replace(" ", "").Replace(":", "").Replace("-", "");
                analysisStatus = analysisStatus.ToLower();
                // This default is kept when the text matches no enum name, so an unrecognised
                // status lands in the UnRedeemed stage and gets draft's numeric id.
                CouponAnalysisStatus aStatus = CouponAnalysisStatus.draft;
                try
                {
                    // Enum.Parse ignores case here, so lower-cased text matches enum names in
                    // any casing; any failure leaves the status as draft.
                    aStatus = (CouponAnalysisStatus)Enum.Parse(typeof(CouponAnalysisStatus), analysisStatus, true);
                }
                catch (Exception)
                {
                }

                var appInfo = await appManager.GetInstalledAppAsync(sRequest, "Galmelio_Paybacks_Coupons_Coupons_App_Coupons");
                string cpnStaStatus = "UnRedeemed";
                // Statuses with no case here, such as draft, keep the UnRedeemed default; scrapped
                // also has no case and is handled just after the switch.
                switch (aStatus)
                {
                    case CouponAnalysisStatus.created:
                    case CouponAnalysisStatus.approved:
                    case CouponAnalysisStatus.configured:
                    case CouponAnalysisStatus.distributed:
                    case CouponAnalysisStatus.pickedup:
                    case CouponAnalysisStatus.submitted:
                    case CouponAnalysisStatus.jobOrderCreated:
                        cpnStaStatus = "Redeemed";
                        break;
                    case CouponAnalysisStatus.completed:
                    case CouponAnalysisStatus.rejected:
                    case CouponAnalysisStatus.closed:
                    case CouponAnalysisStatus.salesOrderCreated:
                    case CouponAnalysisStatus.printed:
                        cpnStaStatus = "UnRedeemed";
                        break;

                }
                if (aStatus == CouponAnalysisStatus.scrapped)
                    cpnStaStatus = "Scrapped";

                // The stage is found by the app's installed id plus the status name; when no stage
                // matches, stageId stays 0.
                var stageInfo = await stageManager.GetStageByStageStatusAsync(sRequest, appInfo.Result.InstalledAppId, cpnStaStatus);
                if (stageInfo.Result != null)
                    stageId = stageInfo.Result.StageId;

                // Only a found stage overwrites stageid, so a failed lookup leaves whatever stage
                // the form already carried.
                if (stageId != 0)
                    dictObj["stageid"] = stageId;
                // The cleaned, lower-cased text replaces the submitted value, so later steps see
                // jobordercreated rather than the original spelling.
                if(!String.IsNullOrEmpty(analysisStatus))
                dictObj["analysisstatus"] = analysisStatus;
                // The numeric status id is always written, including the draft fallback when
                // parsing failed.
                dictObj["analysisstatusid"] = (int)aStatus;

                #endregion

            }
            #endregion
            var returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CouponPreAction };


    }
}
