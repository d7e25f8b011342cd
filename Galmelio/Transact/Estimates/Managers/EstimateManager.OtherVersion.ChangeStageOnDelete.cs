/*
 * After an estimate item is deleted, this recomputes the estimate's status from the items that
 * remain. If the status changes, it moves the estimate to the first stage configured for the new
 * status and saves only the changed columns. All of this runs in one transaction.
 */
using Galmelio.Transact.Estimates.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {
        #region Async Methods
        private async Task<ActionResponse<EstimateItem>> ChangeStageOnDeleteEstimateItemAsync(ActionRequest request, long EstimateId, int EstimateItemsCount)
        {
            // Commit happens at the end only when this call opened the transaction
            // (rt.StartedLocal); inside an outer transaction the caller commits.
            using (var rt = await request.BeginTransactionAsync())
            {
                var sRequest = SelectRequest.FromRequest(request);
                var items = await _GetEstimateItemAsync(sRequest, EstimateId);
                // Collects only the columns that change, so SaveAsync does a partial update of the
                // estimate row.
                dynamic obj = new Dictionary<string, object>();
                var estimate = await GetEstimateAsync(sRequest, EstimateId);
                bool flag = false;
                // No items left resets both status ids to 1 unless the estimate is already at 1;
                // e.g. 0 items with RefStatusId 3 gives EstimateStatusId 1 and RefStatusId 1.
                if (items.Result.Count == 0 && estimate.Result.RefStatusId != 1)
                {
                    estimate.Result.EstimateStatusId = 1;
                    estimate.Result.RefStatusId = 1;
                    obj.Add("EstimateStatusId", 1);
                    flag = true;
                }
                else if (items.Result.Count != EstimateItemsCount && estimate.Result.RefStatusId != 1
                    && estimate.Result.RefStatusId != 2)
                {
                    // When the current item count differs from EstimateItemsCount and the status
                    // is neither 1 nor 2, the estimate moves to status 2; e.g. 3 items against a
                    // count of 4 with RefStatusId 3 gives 2.
                    estimate.Result.EstimateStatusId = 2;
                    estimate.Result.RefStatusId = 2;
                    obj.Add("EstimateStatusId", 2);
                    flag = true;
                }
                if (flag)
                {
                    if (estimate.Result.InstalledAppId != 0)
                    {
                        var StageManager = DependencyConfig.Resolve<IStageManager>();
                        // The stage is looked up for the new RefStatusId; estimates with
                        // InstalledAppId 0 keep their stage.
                        var firstStage = await StageManager.GetFirstStageAsync(sRequest, estimate.Result.InstalledAppId, estimate.Result.RefStatusId);
                        if (firstStage.Result != null)
                        {
                            obj.Add("StageId", firstStage.Result.StageId);
                            long estimateStageId = firstStage.Result.StageId;

                            // OldStageId is read from the loaded estimate, whose StageId was not
                            // modified above, so it is the stage before the move.
                            ChangeStage changeStageObj = new ChangeStage
                            {
                                StageId = estimateStageId,
                                InstalledAppId = estimate.Result.InstalledAppId,
                                OldStageId = estimate.Result.StageId,
                                VersionGuid = estimate.Result.VersionGuid
                            };

                            await StageManager.ChangeStageAsync(request, changeStageObj);
                        }
                    }

                    if (obj.Count > 0)
                    {
                        var entityOptions = new EntityOptions()
                        {
                            IsIdentity = true,
                            IsNewEntity = false,
                            TableName = "galmeliotransact_estimates",
                            PkColumn = "estimateid",
                            IsExcludeFromAudit = false,
                            Id = EstimateId
                        };

                        // Updates the existing row keyed by EstimateId (IsNewEntity false) and
                        // keeps the change in the audit trail.
                        await _repository.SaveAsync(request, entityOptions, obj);
                    }
                }
                if (rt.StartedLocal)
                {
                    await request.CommitTransactionAsync();
                }
                // Returns success with no result item, whether or not a status or stage changed.
                return ActionResponse<EstimateItem>.CreateSuccessResponse("Success", null);
            }
        }
        #endregion

    }
}
