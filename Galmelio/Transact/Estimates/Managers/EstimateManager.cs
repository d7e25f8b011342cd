/*
 * Takes an incoming estimate identified by id or number and rebuilds each line. It resolves each
 * line's SKU to an item, then combines the stored estimate item with the caller's expected price
 * and description. The rebuilt lines are saved as a direct save, the estimate is moved to a stage
 * picked by reference status 5, and its IsNegotiate column is set by a SQL update. Each step runs
 * only if the one before it succeeded, and the first failure returns an error response. This
 * method itself does not roll back items already saved or a stage already changed.
 */
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Requests;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Constants;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Constants;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Dependency;
using System.Web;


namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {

        #region ApiActions
        /// <summary>
        /// Exposed as the saveestimateitem API action. On success it returns the message produced
        /// by the item save.
        /// </summary>
        [ActionMethod(
            PackageName = "galmelio",
            AppName = "transact",
            ModuleName = "estimates",
            MethodName = "saveestimateitem",
            ApiName = "saveestimateitem",
            UniqueName = "galmelio_transact_estimates_saveestimateitem",//namespace_appname_modulename_method
            Description = "saveestimateitem"
            )]
        public async Task<ActionResponse<string>> SaveEstimateItemsAsyncForApi(ActionRequest request, Requests.Estimate obj)
        {
            IItemManager ItemManager = DependencyConfig.Resolve<IItemManager>();
            bool IsDirectSave = true;
            long EstimateId = 0;
            // Built from the incoming request and used for every read. The original request is
            // passed to the save, the stage change and the SQL update.
            SelectRequest sreqest = SelectRequest.FromRequest(request);

            SelectResponse<Transact.Estimates.Infos.Estimate> _estimateInfo = new SelectResponse<Transact.Estimates.Infos.Estimate>();
            IStageManager _stagemanager = DependencyConfig.Resolve<IStageManager>();
            // Never reassigned, so the closing update always writes true.
            bool IsNegotiate = true;

            // Looks up by number only when the id is 0 and a number is given. Any other case,
            // including id 0 with an empty number, looks up by id.
            if (obj.EstimateId == 0 && !string.IsNullOrEmpty(obj.EstimateNo))
            {
                _estimateInfo = await GetEstimateAsync(sreqest, obj.EstimateNo);
            }
            else
            {
                _estimateInfo = await GetEstimateAsync(sreqest, obj.EstimateId);
            }

            if (_estimateInfo.Result == null)
            {
                return ActionResponse<string>.CreateErrorResponse(ResponseCode.InternalServerError, "Record Not Found");
            }

            // Taken from the loaded record so that a lookup by number still saves and updates
            // against the real id.
            EstimateId = _estimateInfo.Result.EstimateId;

            List<Transact.Estimates.Requests.EstimateItem> newEstimateItemList = new List<Transact.Estimates.Requests.EstimateItem>();
            // A request with no EstimateItems list is rejected here. An empty list skips the loop
            // and still saves, changes the stage and sets IsNegotiate.
            if (obj.EstimateItems == null)
            {
                return ActionResponse<string>.CreateErrorResponse(ResponseCode.InternalServerError, "Quotation Items Not Found");
            }
            if (obj.EstimateItems.Count > 0)
            {
                foreach (var ApiItems in obj.EstimateItems)
                {
                    string Sku = ApiItems.SKU;
                    decimal UnitPrice = ApiItems.UnitPrice;
                    decimal ExpectedPrice = ApiItems.ExpectedPrice;
                    decimal DiscountValue = ApiItems.DiscountValue;
                    decimal DiscountPercent = ApiItems.DiscountPercent;
                    string Description = ApiItems.Description;

                    // An unknown SKU leaves ItemId at 0, and the estimate item lookup below still
                    // runs with that value.
                    long ItemId = 0;
                    var iteminfo = await ItemManager.GetItemBySKUAsync(sreqest, Sku);
                    if (iteminfo.Result != null)
                    {
                        ItemId = iteminfo.Result.ItemId;
                    }

                    // Receives the payload's unit price and discounts. The returned record
                    // supplies almost every field of the rebuilt line.
                    var EstimateitemInfo = await _GetEstimateItemAsync(sreqest, EstimateId, ItemId, false, UnitPrice, DiscountValue, DiscountPercent);
                    if (EstimateitemInfo.Result != null)
                    {
                        // Only Description and ExpectedPrice come straight from the payload, and
                        // Description falls back to the stored text when the payload's is null.
                        // UnitPrice and the discount fields are read from the returned record.
                        // OldQuantity is filled from AvailableQty, and OldDiscountPercent gets the
                        // same value as DiscountPercent.
                        Transact.Estimates.Requests.EstimateItem NewEstimateReq = new Transact.Estimates.Requests.EstimateItem
                        {
                            alternateunitid = EstimateitemInfo.Result.AlternateUnitId,
                            OldQuantity = EstimateitemInfo.Result.AvailableQty,
                            CategoryName = EstimateitemInfo.Result.CategoryName,
                            ConversionQuantity = EstimateitemInfo.Result.ConversionQuantity,
                            DefaultSize = EstimateitemInfo.Result.PackSize,
                            Description = Description ?? EstimateitemInfo.Result.Description,
                            DiscountAmount = EstimateitemInfo.Result.DiscountAmount,
                            DiscountGroupId = EstimateitemInfo.Result.DiscountGroupId,
                            DiscountPercent = EstimateitemInfo.Result.DiscountPercent,
                            OldDiscountPercent = EstimateitemInfo.Result.DiscountPercent,
                            EstimateId = EstimateitemInfo.Result.EstimateId,
                            EstimateItemId = EstimateitemInfo.Result.EstimateItemId,
                            ExchangeDC = EstimateitemInfo.Result.ExchangeDC,
                            ExpectedPrice = ExpectedPrice,
                            IndentItemId = EstimateitemInfo.Result.IndentItemId,
                            IsAfterTax = EstimateitemInfo.Result.IsAfterTax,
                            IsFoc = EstimateitemInfo.Result.IsFoc,
                            ItemId = EstimateitemInfo.Result.ItemId,
                            ItemName = EstimateitemInfo.Result.ItemName,
                            OptOutAmount = EstimateitemInfo.Result.OptOutAmount,
                            Packs = EstimateitemInfo.Result.Packs,
                            Pieces = EstimateitemInfo.Result.Pieces,
                            PriceListId = EstimateitemInfo.Result.PriceListId,
                            PriceTypeId = EstimateitemInfo.Result.PriceTypeId,
                            Quantity = EstimateitemInfo.Result.Quantity,
                            RefItemIds = EstimateitemInfo.Result.RefItemIds,
                            RefNo = EstimateitemInfo.Result.RefNo,
                            RowTotal = EstimateitemInfo.Result.RowTotal,
                            TaxGroupId = EstimateitemInfo.Result.TaxGroupId,
                            TaxGroupName = EstimateitemInfo.Result.TaxGroupName,
                            TaxTotal = EstimateitemInfo.Result.TaxTotal,
                            UnitPrice = EstimateitemInfo.Result.UnitPrice
                        };
                        newEstimateItemList.Add(NewEstimateReq);
                    }
                    else
                    {
                        // A single unmatched line fails the whole request before anything is
                        // saved. Lines already rebuilt in the list are discarded.
                        return ActionResponse<string>.CreateErrorResponse(ResponseCode.InternalServerError, "Quotation Items Not Found");
                    }

                }
            }
            // Also reached with an empty list, so a request with no lines still saves, changes the
            // stage and sets the flag.
            var itemResult = await SaveEstimateItemsAsync(request, newEstimateItemList, IsDirectSave, EstimateId);
            if (itemResult.Status == ResponseStatus.Ok)
            {
                // This call is not awaited. Its first Result waits for the task, and the second
                // Result is the list of stages returned for status 5.
                var stageInfo = _stagemanager.GetStagesByRefStatusIdAsync(sreqest, _estimateInfo.Result.InstalledAppId, 5);
                if (stageInfo.Result.Result.Count > 0)
                {
                    // Prefers the stage whose StageIndex is 5 and otherwise takes the first one
                    // returned. For example, stages with indexes 3 and 5 give 5, and a single
                    // stage with index 3 gives 3.
                    Unibase.Platform.Apps.Infos.Stage _StageInfo = stageInfo.Result.Result.Find(x => x.StageIndex == 5);
                    if (_StageInfo == null)
                        _StageInfo = stageInfo.Result.Result[0];

                    // OldStageId and VersionGuid come from the estimate as it was loaded at the
                    // start, before the items were saved.
                    ChangeStage StageReq = new ChangeStage
                    {
                        StageId = _StageInfo.StageId,
                        InstalledAppId = _estimateInfo.Result.InstalledAppId,
                        OldStageId = _estimateInfo.Result.StageId,
                        VersionGuid = _estimateInfo.Result.VersionGuid
                    };

                    var stageresult = await _stagemanager.ChangeStageAsync(request, StageReq);
                    if (stageresult.Status == ResponseStatus.Error)
                    {
                        // The items are already saved at this point, yet the caller receives
                        // ExpectationFailed with the stage manager's message.
                        return ActionResponse<string>.CreateErrorResponse(ResponseCode.ExpectationFailed, stageresult.Message.ToString());
                    }
                }
                else
                {
                    // An empty stage list returns the lookup's own message, again after the items
                    // have been saved.
                    return ActionResponse<string>.CreateErrorResponse(ResponseCode.InternalServerError, stageInfo.Result.Message);
                }

                Dictionary<string, object> _IsNegotiable = new Dictionary<string, object>();
                // Maps the IsNegotiate column to true and replaces the empty dictionary created
                // just above.
                _IsNegotiable = new Dictionary<string, object>
                                                                {
                                                                    {Transact.Estimates.Infos.Estimate.Property_IsNegotiate,IsNegotiate}
                                                                };
                // Limited by the WHERE clause to the row whose EstimateId matches the loaded
                // estimate.
                var IsNegotiateUpdate = new Unibase.Data.Sql.Update(Transact.Estimates.Infos.Estimate.TableName)
                                           .Values(_IsNegotiable)
                                           .Where(Exp.Eq(Galmelio.Transact.Estimates.Infos.Estimate.Property_EstimateId, EstimateId));
                var IsNegotiateUpdateResult = await _repository.ExecuteAsync(request, IsNegotiateUpdate);

                if (IsNegotiateUpdateResult.Status == ResponseStatus.Ok)
                {
                    // The success message is the item save's message, not one from the stage
                    // change or the update.
                    return ActionResponse<string>.CreateSuccessResponse(itemResult.Message);
                }
                // A failed flag update still reports the item save's message, after both the items
                // and the stage have changed.
                return ActionResponse<string>.CreateErrorResponse(ResponseCode.InternalServerError, itemResult.Message); ;
            }
            // Reached when the item save did not return Ok. Neither the stage change nor the flag
            // update has run.
            return ActionResponse<string>.CreateErrorResponse(ResponseCode.InternalServerError, itemResult.Message); ;
        }
        #endregion
    }
}
