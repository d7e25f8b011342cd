/*
 * Refreshes branch stock records when a document's stage changes on a transfer Dc record. It reads
 * the old stage, the new stage and the Dc record by version guid, and continues only when the old
 * stage's status id is 1, the new one's is not 5, and the record is a transfer of type 1. For each
 * item it reads a per-line-of-business availability setting and checks the available quantity at
 * the ship-to branch. It then updates or inserts the item-availability row with that quantity and
 * refreshes the linked order item's in and out quantities. An item with no positive quantity stops
 * the loop with an error response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Managers;
using DcInfo = Galmelio.Transact.Inventory.Infos.Dc;
using DcItemInfo = Galmelio.Transact.Inventory.Infos.DcItem;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Requests;
using System.Transactions;
using System.Data;
using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Transact.Inventory.ActionProviders
{
	class InternalTransferStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.InternalTransferStageChangeActionProvider";
            }
        }
        public string FormActionName => "GRN Transfer Stage Change";

        public string Description => "Update Stock when stage changed to Partial";

        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.TransferStageChange;

        /// <summary>
        /// All lookups share one SelectRequest built on the caller's transaction and identity, so
        /// the reads run on the same transaction as the later writes made through request.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;

            var _stagemamager = DependencyConfig.Resolve<IStageManager>();
            var _dcmanager = DependencyConfig.Resolve<IDcManager>();
            var _OrderManager = DependencyConfig.Resolve<IOrderManager>();

            var sRequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };

            var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);
            var oldstageinfo = await _stagemamager.GetStageAsync(sRequest, OldId);
            var dcinfo = await _dcmanager.GetDcByGuidAsync(sRequest, Versionguid);

            // Only a transition out of a stage with status id 1 into any status other than 5 is
            // handled; every other transition falls through to the success response without
            // touching stock.
            if (oldstageinfo.Result.RefStatusId == 1)
            {
                if (stageinfo.Result.RefStatusId != 5)
                {
                    if (dcinfo.Result != null)
                    {
                        bool IsClaim = false;

                        // Types 3 and 4 set IsClaim, which is passed to the quantity check, the
                        // availability lookup and the insert.
                        if (dcinfo.Result.DcTypeId == 3 || dcinfo.Result.DcTypeId == 4)
                            IsClaim = true;
                        else
                            IsClaim = false;

                        // Only transfer records of type 1 are processed; a null or empty item list
                        // means nothing is written.
                        if (dcinfo.Result.IsTransfer && dcinfo.Result.DcTypeId == 1)
                        {
                            var dciteminfo = await _dcmanager.GetDcItembydcIdAsync(sRequest, dcinfo.Result.DcId);
                            if (dciteminfo.Result != null && dciteminfo.Result.Count > 0)
                            {
                                foreach (var item in dciteminfo.Result)
                                {
                                    // The setting name defaults to the purchase setting and
                                    // switches to the sales one for types 2 and 4; it is looked up
                                    // again for each item.
                                    var Settingname = "Galmelio_Extension_Transact_Orders_Setting_Purchase_CheckAvailability";
                                    if (dcinfo.Result.DcTypeId == 2 || dcinfo.Result.DcTypeId == 4)
                                        Settingname = "Galmelio_Extension_Transact_Orders_Setting_Sales_CheckAvailability";
                                    var Settinginfo = await _OrderManager.GetSettingByLobIdAsync(sRequest, Settingname, dcinfo.Result.LobId, dcinfo.Result.ShipToAddressId);
                                    bool checkavailbility = true;
                                    // A missing setting counts as "Yes", so availability is
                                    // checked unless the setting holds another value; when
                                    // checking is off the item is skipped entirely, including the
                                    // order update.
                                    if (Settinginfo.Result == null || Settinginfo.Result.SettingValue == "Yes")
                                        checkavailbility = true;
                                    else
                                        checkavailbility = false;

                                    // Starts from an empty response, so Quantity.Result is the
                                    // decimal default 0 unless the type 1 branch fills it.
                                    var Quantity = new SelectResponse<decimal>();

                                    if (checkavailbility)
                                    {
                                        if (dcinfo.Result.DcTypeId == 1) //To Check Available stock in branch
                                        {
                                            Quantity = await _dcmanager.CheckAvailableQtyAsync(sRequest, item.ItemId, dcinfo.Result.ShipToAddressId, item.MrpId, IsClaim);

                                            // A zero or negative available quantity aborts the
                                            // whole action with error code "1"; items handled
                                            // earlier in the loop have already been written.
                                            if (Quantity.Result <= 0)
                                            {
                                                return ActionResponse.CreateErrorResponse("1", "Stock Delivered For this  " + item.ItemName + ". You Can't Change Stage to Void");
                                            }
                                        }

                                        // The checked quantity replaces the stored value rather
                                        // than adding to it; for example, a check returning 12
                                        // sets the row's quantity to 12 whatever it held before.
                                        var Qty = Quantity.Result;
                                        var ItemAvailabilityInfo = await _dcmanager.GetItemAvailabilityAsync(sRequest, item.ItemId, item.MrpId, dcinfo.Result.ShipToAddressId, IsClaim);

                                        if (ItemAvailabilityInfo.Result != null)
                                        {
                                            // The update stamps the user and UTC time and
                                            // overwrites quantity and branch, matching the row
                                            // only by its availability id.
                                            var _values = new Dictionary<string, object>() {
                                                    {"lastupdatedby", request.Identity.UserId},
                                                    {"lastupdateddate", DateTime.UtcNow},
                                                    {"quantity", Qty},
                                                    {"branchid", dcinfo.Result.ShipToAddressId}
                                                };

                                            var stockresult = new Update("galmeliotransact_itemavailability")
                                                .Values(_values)
                                                .Where(Exp.Eq("itemavailabilityid", ItemAvailabilityInfo.Result.ItemAvailabilityId));

                                            var result1 = await BaseManager._repository.ExecuteAsync(request, stockresult);
                                        }
                                        else
                                        {
                                            // With no existing row for this item, MRP, branch and
                                            // claim flag, a new record is built with
                                            // ItemAvailabilityId 0 and the same quantity, branch,
                                            // MRP and claim flag used in the lookup.
                                            var ItemAvailabilityRequest = new Galmelio.Transact.Inventory.Requests.ItemAvailability
                                            {
                                                ItemAvailabilityId = 0,
                                                ItemId = item.ItemId,
                                                Quantity = Quantity.Result,
                                                BranchId = dcinfo.Result.ShipToAddressId,
                                                OldLastUpdatedDate = DateTime.Now,
                                                IsmanualsecData = false,
                                                MrpId = item.MrpId,
                                                IsClaim = IsClaim
                                            };

                                            var Iteminfo = await _dcmanager.SaveItemAvailabilityAsync(request, ItemAvailabilityRequest);
                                        }

                                        // An OrderItemId of 0 means the line has no order item, so
                                        // order quantities are refreshed only for linked lines.
                                        if (item.OrderItemId != 0)
                                        {
                                            var orderItemInfo = await _OrderManager.UpdateInandOutQtyByOrderItemIdAsync(request, item.OrderItemId);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            // Reached both after every item is processed and when any guard condition skipped
            // processing.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
