/*
 * Handles deletion of estimate lines and moves estimates between workflow stages through the
 * platform stage manager. Deleting a line happens inside a request transaction and is refused if
 * the line was invoiced or delivered. If that line was the last one, the estimate returns to its
 * first saved stage; free items are then refreshed, child lines removed by ParentId and totals
 * recomputed. Void, confirm and confirm-or-reject each load the estimate, map its type to an
 * installed app, pick the first stage with a target status and call ChangeStageAsync with the
 * current stage and VersionGuid.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Enums;

using Galmelio.Transact.Estimates.Entities;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact.Invoices.Managers;
using EstimateType = Galmelio.Transact.Orders.Enums.OrderType;
using StageStatus = Unibase.Data.StageStatuses;

namespace Galmelio.Transact.Estimates.Managers
{
    // Use this file to write async managers
    partial class EstimateManager 
    {
        /// <summary>
        /// Sets RoleSetting on the passed request, checks that one permission and returns a map
        /// with the single key ShowPrice, holding the PermissionLevel's enum name as text rather
        /// than its number.
        /// </summary>
        public async Task<SelectResponse<Dictionary<string, string>>> GetPermissionsAsync(SelectRequest srequest)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            srequest.RoleSetting = Galmelio.Transact.Estimates.RoleSetting.Galmelio_Extension_Transact_SalesEstimate_RoleSetting_ShowPriceSalesEstimate;
            PermissionLevel ShowPrice = await CheckPermissionAsync(srequest);
            values.Add("ShowPrice", ShowPrice.ToString());
            return new SelectResponse<Dictionary<string, string>> { Result = values };
        }
         
        /// <summary>
        /// Deletes one estimate line, then runs the follow-up steps in a fixed order: stage reset
        /// if the estimate became empty, free-item refresh, child-line deletion and totals. The
        /// value returned is the _RefreshFocItemsAsync response, not the delete message.
        /// </summary>
        [ActionMethod(
            AppName = AppName.transact,
            ModuleName = ModuleName.estimates,
            PackageName = PackageName.galmelio,
            MethodName = ActionMethodName.adjustestimateitem,
            ApiName = "adjustestimateitem",
            UniqueName = UniqueName.galmelio_transact_estimates_adjustestimateitem,
            Description = "adjust estimateitem",
            ParamName1 = "estimateitemid")]
        public async Task<ActionResponse<EstimateItem>> AdjustEstimateItemAsync(ActionRequest request, long EstimateItemId)
        {
            // A zero id is rejected before any transaction is opened, so this return has nothing
            // to roll back.
            if (EstimateItemId == 0) return ActionResponse<EstimateItem>.CreateErrorResponse("1", "Invalid Item.");
            // Only the success path below calls CommitTransactionAsync, and only when StartedLocal
            // is set; every early return inside this block leaves without committing.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                Requests.EstimateItem obj = new Requests.EstimateItem();

                Requests.EstimateItem OldRqst = new Requests.EstimateItem();
                // The line is read before deletion because its EstimateId, EstimateItemId and
                // quantities are still needed after the row is gone.
                SelectResponse<EstimateItem> olditeminfo = await GetEstimateItemAsync(srequest, EstimateItemId);
                OldRqst = new Requests.EstimateItem()
                {
                    ItemId = olditeminfo.Result.ItemId,
                    ItemName = olditeminfo.Result.ItemName,
                    EstimateId = olditeminfo.Result.EstimateId,
                    EstimateNo = olditeminfo.Result.EstimateNo,
                    EstimateTypeId = olditeminfo.Result.EstimateTypeId
                };


                // The estimate's lines are counted before the delete. A count of 1 therefore means
                // the estimate will be empty afterwards: with one line the stage is reset, with
                // three it is left alone.
                SelectResponse<List<EstimateItem>> estimateItemsInfo = await GetEstimateItembyIdAsync(srequest, olditeminfo.Result.EstimateId);
                int estimateItemsCount = estimateItemsInfo.Result.Count;

                ActionResponse<EstimateItem> result;
                // Any positive quantity blocks deletion; for example, InvoicedQty 0 with DcQty 2
                // still returns this error.
                if (olditeminfo.Result.InvoicedQty > 0 || olditeminfo.Result.DcQty > 0)
                {
                    return ActionResponse<EstimateItem>.CreateErrorResponse("1", "Item has invoiced or delivered quantity and cannot be deleted.");
                }
                else
                {
                    // On a failed delete the repository's own message is passed back with code
                    // "1".
                    var info = await _repository.DeleteAsync<EstimateItemEntity>(request, EstimateItemId);
                    if (info.Status == ResponseStatus.Success)
                    {
                        result = new ActionResponse<EstimateItem>() { Message = "Item Deleted Successfully" };
                    }
                    else
                    {
                        return ActionResponse<EstimateItem>.CreateErrorResponse("1", info.Message);
                    }

                }
                // The commit comes before the stage change, free-item refresh, child deletes and
                // totals, so those later calls are not covered by this commit.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // Only a Failure status stops here; every other status continues to the refresh.
                var subResult = await ChangeStageOnDeleteEstimateItemAsync(request, olditeminfo.Result.EstimateId, estimateItemsCount);
                if (subResult.Status == ResponseStatus.Failure) return subResult;

                // This assignment replaces the "Item Deleted Successfully" response set above, so
                // callers get whatever the refresh returns.
                result = await _RefreshFocItemsAsync(request, olditeminfo.Result.EstimateId);

                // Sub-items are found through their ParentId, which points at the deleted
                // line. They are removed only after the parent is gone.
                await DeleteBoMItemsAsync(request, olditeminfo.Result.EstimateItemId);


                var sresult = result.Result as IEnumerable<Infos.Estimate>;
                ActionResponse<Estimate> sres = sresult as ActionResponse<Estimate>;
                // Totals are recomputed last, after child lines are deleted, so they reflect every
                // removal. Their response is not what this method returns.
                sres = await RefreshTotalsAsync(request, olditeminfo.Result.EstimateId, true);

                return result;
            }
        }


        /// <summary>
        /// Deletes the direct children of one line, found by ParentId, with one repository call
        /// each. Grandchildren are not followed. Individual delete statuses are not checked, and
        /// success is returned even when no children exist or the lookup result is null.
        /// </summary>
        public async Task<ActionResponse<EstimateItem>> DeleteBoMItemsAsync(ActionRequest request, long ParentEstimateItemId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            ActionResponse<EstimateItem> result = new ActionResponse<EstimateItem>();
            // The lookup uses a fresh SelectRequest built from the action request, so the ParentId
            // filter added by the lookup does not touch other requests in this method.
            SelectResponse<List<EstimateItem>> EstimateItemsInfo = await GetEstimateItemsByParentIdAsync(srequest, ParentEstimateItemId);
            if (EstimateItemsInfo.Result != null)
            {
                for (int c = 0; c < EstimateItemsInfo.Result.Count; c++)
                {
                    var res = await _repository.DeleteAsync<EstimateItemEntity>(request, EstimateItemsInfo.Result[c].EstimateItemId);
                }
            }
            result = ActionResponse<EstimateItem>.CreateSuccessResponse("Item Deleted Successfully");
            return result;
        }

        /// <summary>
        /// The equality filter is added to the passed request object itself, so any later query
        /// made with that same request also carries the ParentId condition.
        /// </summary>
        public async Task<SelectResponse<List<EstimateItem>>> GetEstimateItemsByParentIdAsync(SelectRequest request, long ParentId)
        {
            Exp exp = Exp.Eq(EstimateItem.Property.ParentId.ToString(), ParentId);
            request.Filter(exp);
            SelectResponse<List<EstimateItem>> result = await GetListAsync<EstimateItem>(request);
            return result;
        }

        /// <summary>
        /// Acts only when the count taken before the delete was exactly 1. The estimate then moves
        /// to its app's first stage with ResultType.Saved and the save workflow runs. Any other
        /// count does nothing, and success is returned in every case without checking
        /// ChangeStageAsync's result.
        /// </summary>
        public async Task<ActionResponse<EstimateItem>> ChangeStageOnDeleteEstimateItemAsync(ActionRequest request, long EstimateId, int EstimateItemsCount)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            if (EstimateItemsCount == 1)
            {
                var info = await GetEstimateAsync(srequest, EstimateId);



                IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
                // The status argument here is a ResultType value cast to int, whereas the other
                // methods pass StageStatuses values.
                SelectResponse<Unibase.Platform.Apps.Infos.Stage> StageInfo = await _stageManager.GetFirstStageAsync(srequest, info.Result.InstalledAppId, (int)Unibase.Platform.Apps.Enums.ResultType.Saved);
                Unibase.Platform.Apps.Requests.ChangeStage StageReq = new Unibase.Platform.Apps.Requests.ChangeStage()
                {
                    StageId = StageInfo.Result.StageId,
                    InstalledAppId = info.Result.InstalledAppId,
                    OldStageId = info.Result.StageId,
                    VersionGuid = info.Result.VersionGuid
                };
                await _stageManager.ChangeStageAsync(request, StageReq);
                // info was loaded before the stage change, so the StageId passed here is the
                // estimate's previous stage.
                await WorkflowStatusOnDocumentSave(request, info.Result.StageId, info.Result.EstimateId);
            }
            return ActionResponse<EstimateItem>.CreateSuccessResponse("Item Deleted Successfully"); ;
        }



        /// <summary>
        /// Sales and purchase estimates go to the first Void-status stage, while sales and purchase
        /// contracts go to the first OnHold-status stage. On success the message carries the stage
        /// name and id, for example "Moved to Void | 42".
        /// </summary>
        [ActionMethod(
            ApiName = "voidestimate",
            ParamName1 = "estimateid",
            AppName = AppName.transact,
            Description = ActionMethodDescription.voidestimate,
            UniqueName = UniqueName.galmelio_transact_estimates_voidestimate,
            MethodName = ActionMethodName.voidestimate,
            ModuleName = ModuleName.estimates,
            PackageName = PackageName.galmelio)]
        public async Task<ActionResponse<Estimate>> VoidEstimateAsync(ActionRequest request, long EstimateId)
        {
            long NewStageId = 0;
            string StageName = string.Empty;
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                SelectResponse<Estimate> estimateInfo = await GetEstimateAsync(srequest, EstimateId);
                IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
                IInvoiceManager _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();


                IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
                IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
                string appUniqueName = "";
                // Each of the four estimate types maps to its installed app; any other type leaves
                // the unique name empty for the app lookup.
                switch (estimateInfo.Result.EstimateTypeId)
                {
                    case (int)EstimateType.SalesEstimate:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate;
                        break;
                    case (int)EstimateType.PurchaseEstimate:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate;
                        break;
                    case (int)EstimateType.SalesContract:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_SalesContract_App_SalesContract;
                        break;
                    case (int)EstimateType.PurchaseContract:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract;
                        break;
                }

                SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

                // Stays 0 for any type outside the four handled below.
                int stageStatus = 0;
                if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.SalesEstimate || estimateInfo.Result.EstimateTypeId == (int)EstimateType.PurchaseEstimate)
                {
                    stageStatus = (int)StageStatus.Void; // 7 
                }
                else if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.SalesContract || estimateInfo.Result.EstimateTypeId == (int)EstimateType.PurchaseContract)
                {
                    stageStatus = (int)StageStatus.OnHold;
                }

                SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, stageStatus);
                // With no matching stage, control leaves the using block without commit or
                // rollback and reaches the final success return.
                if (stageInfo.Result != null)
                {
                    NewStageId = stageInfo.Result.StageId;
                    StageName = stageInfo.Result.StageName; 
                    Unibase.Platform.Apps.Requests.ChangeStage StageReq = new Unibase.Platform.Apps.Requests.ChangeStage()
                    {
                        StageId = NewStageId,
                        InstalledAppId = estimateInfo.Result.InstalledAppId,
                        OldStageId = estimateInfo.Result.StageId,
                        VersionGuid = estimateInfo.Result.VersionGuid
                    };
                    var stageRes = await _stageManager.ChangeStageAsync(request, StageReq);
                    // Only Error is treated as failure here; other non-success statuses fall
                    // through to the commit.
                    if (stageRes.Status == ResponseStatus.Error)
                    {
                        // The rollback is skipped when the transaction was not started locally.
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Estimate>.CreateErrorResponse("1", stageRes.Message);
                    }
                    SelectResponse<Estimate> EstimateInfo = await GetEstimateAsync(srequest, EstimateId);
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    // Both the stage name and its id are joined into the message text; no Estimate
                    // object is attached.
                    return ActionResponse<Estimate>.CreateSuccessResponse("Moved to " + StageName  + " | " + NewStageId.ToString());
                }
            }

            // Reached only when no stage with the target status exists, yet the response is still
            // a success whose message is "Stage Not Found".
            return ActionResponse<Estimate>.CreateSuccessResponse("Stage Not Found");
        }

        /// <summary>
        /// To Change Stage to Confirmed Stage with ActionMethod 
        /// </summary>
        [ActionMethod(
            ApiName = "confirmestimate",
            ParamName1 = "estimateid",
            AppName = AppName.transact,
            Description = ActionMethodDescription.confirmestimate,
            UniqueName = UniqueName.galmelio_transact_estimates_confirmestimate,
            MethodName = ActionMethodName.confirmestimate,
            ModuleName = ModuleName.estimates,
            PackageName = PackageName.galmelio)]
        public async Task<ActionResponse<Estimate>> ConfirmEstimateAsync(ActionRequest request, long EstimateId)
        {
            // Checks expiry and that at least one line exists, then moves the estimate to the
            // first Confirmed-status stage. It returns the new stage's name and the estimate as
            // reloaded after the change.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                SelectResponse<Estimate> estimateInfo = await GetEstimateAsync(srequest, EstimateId);
                // If the estimate is not found, the expiry check is skipped entirely.
                if (estimateInfo.Result != null)
                {
                    DateTime EstimateValidDate = estimateInfo.Result.EstimateValidDate;
                    DateTime CurrentDate = DateTime.UtcNow;
                    // DateTime comparison looks only at ticks and ignores Kind. A valid date of
                    // today at 00:00 checked at 09:00 UTC the same day counts as expired and
                    // returns code 417.
                    if (EstimateValidDate < CurrentDate)
                    {
                        return ActionResponse<Estimate>.CreateErrorResponse("417", "This quotation has expired and cannot be accepted. Please contact us for a new estimate.");
                    }
                }




                // An estimate with zero lines cannot be confirmed. The message names the document
                // type, and an unmatched type leaves the title empty, giving "Without Items you
                // can't Confirm ".
                SelectResponse<List<EstimateItem>> estimateItemsInfo = await _GetEstimateItemAsync(srequest, EstimateId);
                if (estimateItemsInfo.Result.Count == 0)
                {
                    string AppTitle = string.Empty;
                    if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.SalesEstimate)
                    {
                        AppTitle = "Estimate";
                    }
                    else if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.PurchaseEstimate)
                    {
                        AppTitle = "Biddings";
                    }
                    else if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.SalesContract)
                    {
                        AppTitle = "Sales Contract";
                    }
                    else if (estimateInfo.Result.EstimateTypeId == (int)EstimateType.PurchaseContract)
                    {
                        AppTitle = "Purchase Contract";
                    }

                    return ActionResponse<Estimate>.CreateErrorResponse("1", "Without Items you can't Confirm " + AppTitle);
                }

                string appUniqueName = "";
                switch (estimateInfo.Result.EstimateTypeId)
                {
                    case (int)EstimateType.SalesEstimate:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate;
                        break;
                    case (int)EstimateType.PurchaseEstimate:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate;
                        break;
                    case (int)EstimateType.SalesContract:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_SalesContract_App_SalesContract;
                        break;
                    case (int)EstimateType.PurchaseContract:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract;
                        break;
                }

                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, appUniqueName);
                // An ascending StageIndex sort is set on srequest before GetFirstStageAsync, so
                // the lookup receives that order; VoidEstimateAsync does not set it.
                srequest.SortBy(new SortList
            {
                new Unibase.Data.Sorting.Sort("StageIndex", Unibase.Data.Enums.SortOrder.Asc)
                });
                SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, (int)StageStatus.Confirmed);
                // This reads StageId directly from the lookup result, with no null check as in
                // VoidEstimateAsync.
                long NewStageId = stageInfo.Result.StageId;
                Unibase.Platform.Apps.Requests.ChangeStage StageReq = new Unibase.Platform.Apps.Requests.ChangeStage()
                {
                    StageId = NewStageId,
                    InstalledAppId = estimateInfo.Result.InstalledAppId,
                    OldStageId = estimateInfo.Result.StageId,
                    VersionGuid = estimateInfo.Result.VersionGuid
                };
                var stageRes = await stageManager.ChangeStageAsync(request, StageReq);
                // Only an Error status triggers rollback; other statuses proceed to commit.
                if (stageRes.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Estimate>.CreateErrorResponse("1", stageRes.Message);
                }
                // The new stage is read back so its name can go into the message, for example
                // "Moved to Confirmed".
                SelectResponse<Unibase.Platform.Apps.Infos.Stage> NewStageinfo = await stageManager.GetStageAsync(srequest, NewStageId);
                SelectResponse<Estimate> EstimateInfo = await GetEstimateAsync(srequest, EstimateId);
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Estimate>.CreateSuccessResponse("Moved to " + NewStageinfo.Result.StageName, EstimateInfo.Result);
            }
        }

        /// <summary>
        /// To Confirm or Reject Estiamte with a Button
        /// </summary>
        [ActionMethod(
            AppName = AppName.transact,
            ModuleName = ModuleName.estimates,
            PackageName = PackageName.galmelio,
            MethodName = ActionMethodName.confirmorrejectestimate,
            ApiName = "confirmorrejectestimate",
            UniqueName = UniqueName.galmelio_transact_estimates_confirmorrejectestimate,
            Description = ActionMethodDescription.confirmorrejectestimate,
            ParamName1 = "estimateno",
            ParamName2 = "boolvalue")]
        public async Task<ActionResponse<Estimate>> ConfirmOrRejectEstimateAsync(ActionRequest request, string EstimateNo, int BoolValue)
        {
            // Looks the estimate up by number rather than id. BoolValue 1 targets the first
            // Confirmed stage and 0 targets the first OnHold stage. There is no expiry or
            // item-count check here, and the success message is empty, with the reloaded estimate
            // attached.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                SelectResponse<Estimate> estimateInfo = await GetEstimateAsync(srequest, EstimateNo);
                string appUniqueName = "";
                switch (estimateInfo.Result.EstimateTypeId)
                {
                    case (int)EstimateType.SalesEstimate:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate;
                        break;
                    case (int)EstimateType.PurchaseEstimate:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate;
                        break;
                    case (int)EstimateType.SalesContract:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_SalesContract_App_SalesContract;
                        break;
                    case (int)EstimateType.PurchaseContract:
                        appUniqueName = UniqueName.Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract;
                        break;
                }

                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

                SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, appUniqueName);
                srequest.SortBy(new SortList
            {
                new Unibase.Data.Sorting.Sort("StageIndex", Unibase.Data.Enums.SortOrder.Asc)
                });

                // Any BoolValue other than 0 or 1 keeps the current stage, so the change request
                // names the same stage as both old and new.
                long NewStageId = estimateInfo.Result.StageId;
                if (BoolValue == 1)
                {
                    SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, (int)StageStatus.Confirmed);
                    NewStageId = stageInfo.Result.StageId;
                }
                else if (BoolValue == 0)
                {
                    SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, (int)StageStatus.OnHold);
                    NewStageId = stageInfo.Result.StageId;
                }


                // OldStageId and VersionGuid come from the estimate as loaded at the start of this
                // call.
                Unibase.Platform.Apps.Requests.ChangeStage StageReq = new Unibase.Platform.Apps.Requests.ChangeStage()
                {
                    StageId = NewStageId,
                    InstalledAppId = estimateInfo.Result.InstalledAppId,
                    OldStageId = estimateInfo.Result.StageId,
                    VersionGuid = estimateInfo.Result.VersionGuid
                };
                var stageRes = await stageManager.ChangeStageAsync(request, StageReq);
                if (stageRes.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Estimate>.CreateErrorResponse("1", stageRes.Message);
                }
                // The estimate is reloaded by number after the stage change, so the response
                // carries its updated stage.
                SelectResponse<Estimate> EstimateInfo = await GetEstimateAsync(srequest, EstimateNo);
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Estimate>.CreateSuccessResponse("", EstimateInfo.Result);
            }

        }
    }
}
