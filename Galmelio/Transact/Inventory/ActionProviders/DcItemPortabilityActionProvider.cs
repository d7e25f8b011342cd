/*
 * Saves one dc item from a form submission when the form marks the record as portable, then
 * returns the same field dictionary as the form result. ExecuteAsync checks the portabilityrefid
 * flag and passes the work to SaveDCItemAsync. That method checks the dc number, SKU and quantity
 * fields, then looks up the dc, the item, an optional MRP and, for a dc tied to an order, the
 * matching order item. It writes ship branch and address columns onto the dc row, saves the item
 * through the dc manager and writes the new dcitemid back into the dictionary. That dictionary is
 * the object returned as the form result, so those writes reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    internal class DcItemPortabilityActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.DcItemPortabilityActionProvider";
        public string FormActionName => "DcItem Portability";
        public string Description => "DcItem Portability ActionProvider";
        public UniqueKey UniqueId => Actions.DcItemPortableControl;
        public int ActionType => 1;
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.DcItemPortableControl };

        /// <summary>
        /// Only an error from SaveDCItemAsync becomes an error response, with code 417 and its
        /// message. Every other path returns success with the request's default primary key,
        /// whether or not anything was saved.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var dictObj = (IDictionary<string, object>)obj;
            var controlResult = new ActionResponse<ExpandoObject>();


            if (dictObj.ContainsKey("portabilityrefid"))
            {
                // The flag is compared as text, so only the exact string "true" starts a save; a
                // boxed bool true renders as "True" and does not match.
                var IsPortable = dictObj["portabilityrefid"].ToString();
                if (IsPortable == "true")
                {
                    var info = await SaveDCItemAsync(request, dictObj);
                    if (info.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", info.Message, null);
                    }
                }
            }
            var formAction_res = new FormActionResponse();
            // dictObj is the same instance SaveDCItemAsync changed, so dcitemid and any zeroed
            // in_quantity appear here; the as cast yields null if the object is not an
            // ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;



            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Returns an error response with a message for each failed check or lookup, and otherwise
        /// the fresh controlRes; ExecuteAsync only looks at Status for Error. Req must hold
        /// non-null values under dcid_dcno, itemid_sku, in_quantity and mrpid, because ToString is
        /// called on each.
        /// </summary>
        private async Task<ActionResponse<ExpandoObject>> SaveDCItemAsync(ActionRequest request, IDictionary<string, object> Req)
        {
            var _dcManager = DependencyConfig.Resolve<IDcManager>();
            var _itemManager = DependencyConfig.Resolve<IItemManager>();
            var _PriceListManager = DependencyConfig.Resolve<IPriceListManager>();
            var _OrderManager = DependencyConfig.Resolve<IOrderManager>();
            var controlRes = new ActionResponse<ExpandoObject>();
            var srequest = SelectRequest.FromRequest(request);
            var DcItemReq = new DcItem();
            List<DcItem> DcItemListReq = new List<DcItem>();

            if (String.IsNullOrEmpty(Req["dcid_dcno"].ToString()))
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "GRN No can't be empty");
            }
            if (String.IsNullOrEmpty(Req["itemid_sku"].ToString()))
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "ItemName can't be empty");
            }
            if (String.IsNullOrEmpty(Req["in_quantity"].ToString()))
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "Quantity can't be empty");
            }

            var Dcno = Req["dcid_dcno"].ToString();
            if (!string.IsNullOrEmpty(Dcno))
            {
                var dcinfo = await _dcManager.GetDcByDcNoAsync(srequest, Dcno);
                if (dcinfo.Result != null)
                {
                    DcItemReq.DcId = dcinfo.Result.DcId;
                    var ItemSku = Req["itemid_sku"].ToString();
                    // The item is resolved by SKU within the dc's own LobId, so a SKU that exists
                    // only under another Lob reports SKU Not Found.
                    var iteminfo = await _itemManager.GetItemBySKUandLobAsync(srequest, ItemSku, dcinfo.Result.LobId);
                    if (iteminfo.Result != null)
                    {
                        long ShipBranchId = 0;
                        long ShipAddressId = 0;
                        long MrpId = 0;

                        // For DcTypeId 1 or 3 the dc's ship-from address becomes shipaddressid and
                        // its ship-to address becomes shipbranchid; every other type uses the
                        // reverse pairing.
                        if (dcinfo.Result.DcTypeId == 3 || dcinfo.Result.DcTypeId == 1) // update ShipTo and ShipFrom
                        {
                            ShipAddressId = dcinfo.Result.ShipFromAddressId;
                            ShipBranchId = dcinfo.Result.ShipToAddressId;
                        }
                        else
                        {
                            ShipAddressId = dcinfo.Result.ShipToAddressId;
                            ShipBranchId = dcinfo.Result.ShipFromAddressId;
                        }

                        var _values = new Dictionary<string, object>
                            {
                                {"lastupdatedby", request.Identity.UserId},
                                {"lastupdateddate", DateTime.UtcNow},
                                {"shipbranchid", ShipBranchId},
                                {"shipaddressid", ShipAddressId}

                            };

                        var dcresult = new Update("galmeliotransact_dcs").Values(_values).Where(Exp.Eq("dcid", dcinfo.Result.DcId));
                        // This update runs before the MRP and order item checks, so a later error
                        // return still leaves the dc row with the new ship columns and
                        // last-updated stamp.
                        var result = await _repository.ExecuteAsync(request, dcresult);

                        // MrpId stays 0 when mrpid is empty or zero, and also when the lookup
                        // finds nothing for this item; a non-numeric value makes Convert.ToInt64
                        // throw FormatException.
                        if (String.IsNullOrEmpty(Req["mrpid"].ToString()))  //mrp valid
                        {
                            MrpId = 0;
                        }
                        else if (Convert.ToInt64(Req["mrpid"]) == 0)    //mrp valid
                        {
                            MrpId = 0;
                        }
                        else
                        {
                            var MrpInfo = await _PriceListManager.GetMrpAsync(srequest, iteminfo.Result.ItemId, Convert.ToInt64(Req["mrpid"]));
                            if (MrpInfo.Result != null)
                            {
                                MrpId = MrpInfo.Result.MrpId;
                            }
                        }


                        // A dc tied to an order must have an order item for this item; a dc with
                        // OrderId 0 leaves OrderItemId unset.
                        if (dcinfo.Result.OrderId != 0)
                        {
                            var OrderItemInfo = await _OrderManager.GetOrderItembyOrderandItemAsync(srequest, dcinfo.Result.OrderId, iteminfo.Result.ItemId);
                            if (OrderItemInfo.Result != null)
                            {
                                DcItemReq.OrderItemId = OrderItemInfo.Result.OrderItemId;
                            }
                            else
                            {
                                return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "OrderItem Not Found", null);
                            }

                        }
                        // Whole packs are quantity over units per pack, e.g. 25 with PackCount 2
                        // and PackSize 5 gives 25/10 = 2.5, rounded down to 2.
                        DcItemReq.Packs = Math.Floor(Convert.ToDecimal(Req["in_quantity"]) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                        // Loose pieces are the remainder divided by PackSize; with the numbers
                        // above, (25 - 20)/5 = 1.
                        DcItemReq.Pieces = ((Convert.ToDecimal(Req["in_quantity"]) - ((DcItemReq.Packs) * iteminfo.Result.PackCount * iteminfo.Result.PackSize)) / iteminfo.Result.PackSize).AwayFromZero(0);
                        DcItemReq.OrderId = dcinfo.Result.OrderId;
                        DcItemReq.ItemId = iteminfo.Result.ItemId;
                        // Quantity and DeliveredQty both start as the submitted in_quantity.
                        DcItemReq.Quantity = Convert.ToDecimal(Req["in_quantity"]);
                        DcItemReq.MrpId = MrpId;
                        DcItemReq.DcTypeId = dcinfo.Result.DcTypeId;
                        DcItemReq.LobId = dcinfo.Result.LobId;
                        // The stored id is not taken from the save result; it is found afterwards
                        // by the lookup below.
                        DcItemReq.DcItemId = 0;
                        DcItemReq.DeliveredQty = Convert.ToDecimal(Req["in_quantity"]);
                        // BranchId uses a narrower test than the ship columns above: only DcTypeId
                        // 1 takes ShipToAddressId. So for type 3 the item's BranchId is the
                        // ship-from address, while the dc's shipbranchid is the ship-to address.
                        DcItemReq.BranchId = dcinfo.Result.DcTypeId == 1 ? dcinfo.Result.ShipToAddressId : dcinfo.Result.ShipFromAddressId;


                        DcItemListReq.Add(DcItemReq);

                        var res = await _dcManager.SaveDcItemAsync(request, DcItemListReq);

                        if (res.Status == ResponseStatus.Success)
                        {

                            // The mrpid filter narrows the item-and-dc lookup to the row with the
                            // same MrpId. For example, the same item saved twice on one dc with
                            // MrpId 7 and MrpId 9 is told apart by it.
                            srequest.Filter(Exp.Eq("mrpid", MrpId));
                            var dciteminfo = await _dcManager.GetDCItemsByItemandDcIdAsync(srequest, DcItemReq.ItemId, DcItemReq.DcId);
                            if (dciteminfo.Result != null)
                            {
                                Req["dcitemid"] = dciteminfo.Result.DcItemId; //saving DcItem for line number
                                // For DcTypeId 2 or 4 the returned in_quantity is reset to 0 after
                                // the save; other types keep the submitted quantity.
                                if (dcinfo.Result.DcTypeId == 2 || dcinfo.Result.DcTypeId == 4) Req["in_quantity"] = 0;
                            }

                        }
                        else
                        {
                            return ActionResponse<ExpandoObject>.CreateErrorResponse("417", res.Message, null);
                        }


                    }
                    else
                    {
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "SKU Not Found");
                    }
                }
                else
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "Dc Not Found");
                }
            }
            // Reached after a successful save, including when the read-back finds no row and
            // dcitemid is left unset.
            return controlRes;
        }

    }

}
