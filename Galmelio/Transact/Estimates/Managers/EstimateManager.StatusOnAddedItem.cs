/*
 * Moves an estimate to a workflow stage after items are added. Inside a transaction it loads the
 * estimate, totals its item lines with no DcQty, and runs the approval checks that decide whether
 * the status becomes Validate. It then saves a StageId taken from the first stage of the installed
 * app matching the estimate type. Estimates already in Validate only rerun the validation and
 * return early. Commit happens only when this call opened the transaction.
 */
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Orders.Enums;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Data.Expressions;
using System.Data;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Apps.Infos;
using System.Threading.Tasks;
using System;
using Galmelio.CRM.Contacts.Managers;
using System.Data.Common;
using Unibase.Data.Schema;
using System.Text.Json;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using System.Collections.Generic;
using Galmelio.Transact.Estimates.Enums;
using EstimratesStatus = Galmelio.Transact.Estimates.Enums.EstimateStatus;
using Unibase.Data;

namespace Galmelio.Transact.Estimates.Managers
{
	internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
	{



        /// <summary>
        /// Returns the save's error response if saving fails; otherwise returns a success response,
        /// also when no estimate is found for EstimateId.
        /// </summary>
        public async Task<ActionResponse>_UpdateEstimateStatusOnAddedItemAsync(ActionRequest request, long EstimateId)
        {
            // Opens or joins a transaction on the request; StartedLocal below tells whether this
            // call opened it.
            using (var transactionContext = await ((Request)request).BeginTransactionAsync())
            {
                var selectRequest = SelectRequest.FromRequest((Request)request);
                var estimate = await this.GetEstimateAsync(selectRequest, EstimateId);
                if (estimate != null)
                {
                    var stageMgr = DependencyConfig.Resolve<IStageManager>();
                    // The current stage is read before any update so that its locked state can
                    // later decide whether StageId may change.
                    var stage = await stageMgr.GetStageAsync(selectRequest, estimate.Result.StageId);
                    //Need to check if the estimate status is validated for confirmation.
                    if(estimate.Result.RefStatusId == (int)EstimratesStatus.Validate)
                    {
                        // Already validated estimates only rerun the validation; its result is not
                        // inspected, and nothing is saved or committed on this path.
                        var vResult= await this.LevarageValidation(selectRequest, EstimateId);
                        return ActionResponse.CreateSuccessResponse("");

                    }else
                    {
                        // Targets the existing estimate row by its primary key, so the save below
                        // updates it rather than inserting.
                        var ids = new EntityOptions() {
                        IsIdentity = true,
                        IsNewEntity = false,
                        TableName = "GalmelioTransact_Estimates",
                        PkColumn = "estimateid",
                        IsExcludeFromAudit = false,
                        Id = EstimateId };

                        dynamic updateData = new Dictionary<string, dynamic>();
                        // The estimate id condition is added to any filter the request already
                        // carries and set back on selectRequest, which all later calls here also
                        // receive.
                        var filter = selectRequest.Filter();
                        filter &= Exp.Eq(EstimateItem.Property.EstimateId.ToString(), EstimateId);
                        selectRequest.Filter(filter);
                        var EstimateItemList = await GetListAsync<EstimateItem>(selectRequest);
                        decimal lineAmount = 0m;
                        int refStatusId = estimate.Result.RefStatusId;
                        // Because && binds tighter than ||, this reads as (items exist and status
                        // is not Verified) or status is Rejected, so a Rejected estimate is
                        // re-evaluated even with no items.
                        if (EstimateItemList.Result.Count != 0 && refStatusId != (int)EstimratesStatus.Verified || refStatusId == (int)EstimratesStatus.Rejected)
                        {
                            foreach (EstimateItem item in EstimateItemList.Result)
                            {
                                // Only lines with DcQty zero count toward the approval amount; for
                                // example, lines totalling 100 with DcQty 0 and 50 with DcQty 2
                                // give lineAmount 100.
                                if (item.DcQty == 0)
                                {
                                    lineAmount = lineAmount + await this._GetTotalAsync(selectRequest, item.EstimateItemId);
                                }
                            }

                            #region ApprovalMode Check 

                            // Defaults used when validation returns no entries; since isQuote
                            // starts true, such an estimate always moves to Validate.
                            OrderType orderType = OrderType.Sales;
                            string UserId = "";
                            bool isQuote = true;
                            var Approvals = await LevarageValidation(selectRequest, EstimateId);
                            if (Approvals.Count > 0)
                            {
                                // The validation result is read by position: index 0 is the user
                                // id, 1 the quote flag and 2 the order type, so a non-empty list
                                // needs at least three entries.
                                orderType = (OrderType)Approvals[2];
                                UserId = (string)Approvals[0];
                                isQuote = (bool)Approvals[1];
                            }
                            var isApproved = await _IsOrderApprovedAsync(selectRequest, orderType, lineAmount, estimate.Result.OrgContactId, UserId,estimate.Result.OrganizationId, estimate.Result.EstimateId);

                            // Either approval or the quote flag is enough; refStatusId only steers
                            // the choice of target stage, since only StageId goes into updateData.
                            if (isApproved || isQuote)
                            {
                                refStatusId = (int)EstimratesStatus.Validate;
                            }

                            UserId = null;
                            Approvals = null;
                            #endregion
                        }

                        //check for the module type 
                        string appName = "";
                        // Estimate types not listed fall back to the sales estimate app.
                        switch (estimate.Result.EstimateTypeId)
                        {
                            case (int)OrderType.SalesEstimate:
                                appName = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate";
                                break;
                            case (int)OrderType.PurchaseEstimate:
                                appName = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate";

                                break;
                            case (int)OrderType.SalesContract:
                                appName = "Galmelio_Extension_Transact_SalesContract_App_SalesContract";

                                break;
                            case (int)OrderType.PurchaseContract:
                                appName = "Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract";

                                break;
                            default:
                                appName = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate";
                                break;
                        }

                        // A locked stage keeps the estimate where it is by writing back its
                        // current StageId.
                        if (stage.Result.RefStatusId == (int)RefStatus.Locked)
                        {
                            updateData.Add("StageId", estimate.Result.StageId);

                        }
                        else
                        {
                            var appMgr = DependencyConfig.Resolve<IAppManager>();
                            var app = await appMgr.GetInstalledAppAsync(selectRequest, appName);
                            if (app != null)
                            {
                                // Picks the app's first stage for the possibly updated status; if
                                // the app or stage is missing, updateData stays empty and the save
                                // still runs.
                                var newStage = await stageMgr.GetFirstStageAsync(selectRequest, app.Result.InstalledAppId, refStatusId);
                                if (newStage.Result != null)
                                {
                                    updateData.Add("StageId", newStage.Result.StageId);
                                }
                            }


                        }
                        // On error the response returns before any commit.
                        var r = await _repository.SaveAsync(request, ids, updateData);
                        if (r.Status == ResponseStatus.Error)
                            return r;

                        // When an outer caller owns the transaction, committing is left to it.
                        if (transactionContext.StartedLocal)
                            await ((Request)request).CommitTransactionAsync();
                    }
                }
            }

            var response = ActionResponse.CreateSuccessResponse("Order status successfully updated.");
            return response;
        }


    }
}
