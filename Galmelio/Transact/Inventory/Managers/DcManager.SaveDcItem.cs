/*
 * Saves a batch of delivery-challan items and then updates the records that depend on them. The
 * list entry point takes its branch, line of business, DC type, order and invoice from the first
 * element and reads availability, batch and order settings for them. It checks stock, may
 * reallocate by MRP, and saves each item through the single-item overload. It then links journal
 * items and reconciliation rows and expands bill-of-material children through SaveDcBomItemsAsync,
 * which calls the list method again, so nested BOMs recurse. Two further helpers rewrite
 * item-availability rows for a previous branch or a previous MRP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Invoices.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager
    {

        /// <summary>
        /// Expects a non-empty list; every header value and setting lookup is taken from obj[0], so
        /// all items are treated as one challan.
        /// </summary>
        [ActionMethod(UniqueName = "galmelio_transact_save_dcItemList", ApiName = "save dcItem list",
            Description = "save DcItems", ModuleName = "dc", MethodName = "savedcitemlist", PackageName = "galmelio", AppName ="transact" )]
        public async Task<ActionResponse<List<Infos.DcItem>>> SaveDcItemAsync(ActionRequest request, List<Requests.DcItem> obj)
        {
            

            // Collects the saved rows returned by the single-item save, in the order the items
            // were processed.
            List<Infos.DcItem> dcitemlist = new List<Infos.DcItem>();
            var srequest = SelectRequest.FromRequest(request);

            var _ordermanager = DependencyConfig.Resolve<IOrderManager>();
            var _itemmanager = DependencyConfig.Resolve<IItemManager> ();

            var _invoicemanager = DependencyConfig.Resolve<IInvoiceManager>();

            var Settingname = "";
            bool IsClaim = false;
            // DC types 3 and 4 count as claims, and this flag is passed to the availability
            // lookup.
            if (obj[0].DcTypeId == 3 || obj[0].DcTypeId == 4) IsClaim = true;

            var DcTypeId = obj[0].DcTypeId;
            var BranchId = obj[0].BranchId;
            var LoBId = obj[0].LobId;
            var AutoCreateDC = false;
            var ItemIds = "";
            bool IsReconcil = false;

            // Types 2 and 4 read the sales availability setting and the rest read the purchase
            // one; a missing setting means availability is checked, and any value other than "Yes"
            // turns the check off.
            Settingname = "Galmelio_Extension_Transact_Orders_Setting_Purchase_CheckAvailability";
            if (obj[0].DcTypeId == 2 || obj[0].DcTypeId == 4) Settingname = "Galmelio_Extension_Transact_Orders_Setting_Sales_CheckAvailability";

            var settinginfo = await _ordermanager.GetSettingByLobIdAsync(srequest, Settingname, obj[0].LobId, obj[0].BranchId);
            bool CheckAvailbility = true;
            CheckAvailbility = settinginfo.Result == null ? true : settinginfo.Result.SettingValue == "Yes" ? true : false;

            // Types 1 and 3 read the purchase batch setting and all others read the sales one;
            // ItemType stays "None" unless a setting exists, and the value "MRP" later enables MRP
            // allocation.
            Settingname = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
            var ItemType = "None";
            if (DcTypeId == 1 || DcTypeId == 3) Settingname = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";

            settinginfo = await _ordermanager.GetSettingByLobIdAsync(srequest, Settingname, LoBId, BranchId);
            if (settinginfo.Result != null)
            {
                ItemType = settinginfo.Result.SettingValue;
            }
            // AutoCreate from the order setting is honoured only when its value is "Invoice
            // First"; type 1 reads the purchase order setting and every other type reads the sales
            // one.
            Settingname = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
            if (obj[0].DcTypeId == 1) Settingname = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
            settinginfo = await _ordermanager.GetSettingByLobIdAsync(srequest, Settingname, LoBId, BranchId);
            if (settinginfo.Result != null)
            {
                if (settinginfo.Result.SettingValue == "Invoice First")
                {
                    AutoCreateDC = settinginfo.Result.AutoCreate;
                }

            }
            // A DC raised from an invoice with no order forces auto-create on when the first item
            // requests it, whatever the setting says.
            if (obj[0].OrderId == 0 && obj[0].InvoiceId != 0 && obj[0].AutoCreateDC)
            {
                AutoCreateDC = true;
            }

            // Builds a comma-separated id string with a trailing comma, e.g. items 5 and 7 give
            // "5,7,", which is used for both bulk lookups below.
            obj.ForEach(x => {
                ItemIds += (x.ItemId.ToString() + ",");
            });
            var ItemsInfo_ItemIds = await _itemmanager.GetItemsAsync(srequest, ItemIds);
            var ItemAvailInfo = await _itemmanager.GetItemAvailabilityByItemIdsAsync(srequest, ItemIds, BranchId, IsClaim);

            // The stock check applies only to type 2 with availability checking on, and only to
            // new items (DcItemId 0); existing items are not rechecked.
            if (DcTypeId == 2 & CheckAvailbility)
            {
                for (int itm = 0; itm < obj.Count; itm++)
                {
                    var item = obj[itm];
                    if (item.DcItemId == 0)
                    {
                        var iteminfo = ItemsInfo_ItemIds.Result.Find(i => i.ItemId == item.ItemId);
                        var AvailInfo = ItemAvailInfo.Result.Find(i => i.ItemId == item.ItemId);

                        if (iteminfo == null)

                        {

                            return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", "Item Not Found", null);

                        }

                        // Only inventory type 1 items are checked, and only when an availability
                        // row exists, e.g. quantity 10 against 8 available fails while 8 against 8
                        // passes.
                        if (iteminfo.InventoryTypeId == 1 && !item.IsBomItem && AvailInfo != null && item.Quantity > AvailInfo.Quantity) //BOM exploded items skip the stock check.
                        {
                            return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", "Please check stock for Item : " + iteminfo.ItemName);
                        }
                    }
                }


            }


            // MRP allocation can return a different list, so obj is reassigned and the save loop
            // below works on the allocated lines.
            if (obj[0].DcTypeId == 2 & CheckAvailbility && ItemType == "MRP")
            {
                obj = await AllocateItemsbyMRPAsync(srequest, obj, LoBId);
            }

            for (int ditm = 0; ditm < obj.Count; ditm++)
            {
                var item = obj[ditm];

                // An item is saved when it is new, or when no item in this batch has a non-zero
                // DcItemId equal to its ParentId; an existing child whose parent (say DcItemId 50)
                // is also in the batch is skipped here.
                if (item.DcItemId == 0 || obj.Where(x => x.DcItemId == item.ParentId && x.DcItemId != 0).ToList().Count == 0)
                {
                    var itemInfo = ItemsInfo_ItemIds.Result.Find(i => i.ItemId == item.ItemId);
                    if (itemInfo == null)

                    {

                        return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", "Item Not Found", null);

                    }

                    // Header values and item master pack data are copied onto every item so that
                    // the single-item save receives consistent context.
                    item.CheckAvailbility = CheckAvailbility;
                    item.BranchId = BranchId;
                    item.LobId = LoBId;
                    item.DcTypeId = DcTypeId;
                    item.LoBMRP = ItemType;
                    item.AutoCreateDC = AutoCreateDC;
                    item.PackCount = itemInfo.PackCount;
                    item.PackSize = itemInfo.PackSize;
                    item.EnableMrp = itemInfo.EnableMRP;





                    // Each item is saved on its own; the first failure returns at once, so the
                    // items after it are not processed.
                    var result = await SaveDcItemAsync(request, item);
                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", result.Message.ToString(), null);
                    }

                    dcitemlist.Add(result.Result);

                    //To update dc item id in receipt
                    if (item.InvoiceItemId != 0)
                    {
                        // Writes the new DcItemId back onto the journal item that the invoice line
                        // points to, linking the receipt to the challan line.
                        var jentity = await _repository.GetAsync<Accounting.Entities.JournalItemEntity>(srequest, item.InvoiceItemId);

                        jentity.DcItemId = result.Result.DcItemId;
                        await _repository.SaveAsync(request, jentity);
                    }
                    //Update item reconciliation details with the dc item id
                    if (item.ItemRecId != 0)
                    {
                       // Loads the reconciliation details for this reconciliation and item, and
                       // each one is stamped with the new DC item and DC ids.
                       var itemrecdetinfo = await _itemmanager.GetItemRecDetailsAsync(srequest, item.ItemRecId, item.ItemId);
                        if (itemrecdetinfo.Result!= null)
                        {
                            if (itemrecdetinfo.Result.Count > 0)
                            {
                                // Once set, IsReconcil stays true for the rest of the loop, so BOM
                                // expansion below is skipped for this item and for every later
                                // item too.
                                IsReconcil = true;
                                foreach (var recon in itemrecdetinfo.Result)
                                {
                                    // A detail that already has a DC item and is marked reconciled
                                    // stops the whole batch with an error naming the item's SKU.
                                    if (recon.DcItemId != 0 && recon.IsReconcil == true)
                                    {
                                        return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", itemInfo.SKU + " already reconciled");

                                    }                                 
                                    
                                    var _values = new Dictionary<string, object>
                                    {
                                        { "lastupdatedby", request.Identity.UserId},
                                        { "lastupdateddate", DateTime.UtcNow },
                                        { "DcItemId", result.Result.DcItemId},
                                        { "DcId", result.Result.DcId}
                                    };
                                    var _result = new Update("galmeliotransact_itemsrecsdetails")
                                        .Values(_values)
                                        .Where(Exp.Eq("itemrecdetailid", recon.ItemRecDetailId));

                                    await _repository.ExecuteAsync(request, _result);

                                }
                            }
                        }                     
                    }

                    // BOM children are generated only for DCs without an order and only when no
                    // reconciliation details were found; the saved row is given the header values
                    // the BOM save reads.
                    if (obj[0].OrderId == 0 && !IsReconcil)
                    {

                        result.Result.CheckAvailbility = CheckAvailbility;
                        result.Result.BranchId = BranchId;
                        result.Result.DcTypeId = DcTypeId;
                        result.Result.LobId = LoBId;
                        var BomItem = await SaveDcBomItemsAsync(request, result.Result);
                        if (BomItem.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", BomItem.Message.ToString());
                        }
                    }
                }
            }

            //Updating Order after DC Creation
            if (obj[0].OrderId != 0)
            {
                if (DcTypeId == 1 || DcTypeId == 2)
                {
                    var orderitems = await _ordermanager.GetOrderItemsAsync(srequest, obj[0].OrderId, 0) as SelectResponse<List<OrderItem>>;
                    foreach (OrderItem item in orderitems.Result)
                    {
                        var dcitems = (await GetDcItemsByOrderItemAsync(srequest, item.OrderItemId) as SelectResponse<List<Infos.DcItem>>);
                        if (dcitems.Result != null && dcitems.Result.Count > 0)

                        {
                            var orderinfo = await _ordermanager.GetOrderAsync(srequest, obj[0].OrderId);

                            decimal TotaldcQuantity;
                            TotaldcQuantity = 0;

                            if (orderinfo.Result != null && orderinfo.Result.OrderTypeId == 2) TotaldcQuantity += dcitems.Result.Sum(x => x.In_DeliveredQty - x.Out_DeliveredQty);
                            if (orderinfo.Result != null && orderinfo.Result.OrderTypeId == 1) TotaldcQuantity += dcitems.Result.Sum(x => x.Out_DeliveredQty - x.In_DeliveredQty);

                        }
                    }
                    // The order's delivered quantities are recalculated after all items are saved,
                    // in both branches, so this runs once per batch whatever the DC type.
                    await _ordermanager.Update_DeliveredQtyAsync(request, obj[0].OrderId);


                }
                else
                    await _ordermanager.Update_DeliveredQtyAsync(request, obj[0].OrderId);
            }

            // When an invoice is given and no invoice is yet found for this DC, the invoice row is
            // stamped with the DC id; an invoice already linked to the DC is left as it is.
            if(obj[0].InvoiceId!=0)
            {
                
                var InvoiceInfo = await _invoicemanager.GetInvoiceByDcAsync(srequest, obj[0].DcId);
                if (InvoiceInfo.Result == null)

                {
                    var _values = new Dictionary<string, object>
                                    {
                                        { "lastupdatedby", request.Identity.UserId},
                                        { "lastupdateddate", DateTime.UtcNow },
                                        { "DcId", obj[0].DcId}
                                    };
                    var _result = new Update("galmeliotransact_invoices")
                        .Values(_values)
                        .Where(Exp.Eq("invoiceid", obj[0].InvoiceId));

                    await _repository.ExecuteAsync(request, _result);


                }
            }

            // Returns the saved parent rows only; BOM children saved through the recursive call
            // are not added to this list.
            return ActionResponse<List<Infos.DcItem>>.CreateSuccessResponse("DcItems saved successfully", dcitemlist);
        }

        //Populates BOM Items in DC
        public async Task<ActionResponse<List<Infos.DcItem>>> SaveDcBomItemsAsync(ActionRequest request, Infos.DcItem DcItem)
        {
            // When the item has no BOM children, this freshly constructed response is returned
            // unchanged and nothing is saved.
            ActionResponse<List<Infos.DcItem>> DcItemResult = new ActionResponse<List<Infos.DcItem>>();
            List<Galmelio.Transact.Inventory.Requests.DcItem> dcitemlist = new List<Galmelio.Transact.Inventory.Requests.DcItem>();
            var srequest = SelectRequest.FromRequest(request);
          
            var _itemmanager = DependencyConfig.Resolve<IItemManager>();

            long BOM_DcItemId = 0;

            var BOMItems = await _itemmanager.GetItemBoMByParentItemIdAsync(srequest, DcItem.ItemId);

           

            if (BOMItems.Result.Count > 0)

            {
               
                // The line-of-business settings supply the inventory apply type, which decides
                // below whether pieces are computed.
                var salesinventorytype = await GetLobSettingsAsync(srequest, DcItem.LobId, DcItem.BranchId, DcItem.DcTypeId);

                var inventorytype = salesinventorytype.Result.InventoryApplyType;

                foreach (var Bomitm in BOMItems.Result)
                {
                    BOM_DcItemId = 0;
                    // Looks up an existing child line under this parent for the same child item,
                    // so a re-save updates that line instead of adding a duplicate; no match
                    // leaves the id at 0, which means a new line.
                    var BOM_DcItem = await GetDcItemByParentIdAndItemIdAsync(srequest, DcItem.DcItemId, Bomitm.ChildItemId);
                    if (BOM_DcItem.Result != null)
                    {
                        BOM_DcItemId = BOM_DcItem.Result.DcItemId;
                    }

                    if (BOMItems.Result.Count > 0)
                    {
                        // Child quantity and delivered quantity are the BOM quantity times the
                        // parent quantity, e.g. 2 per unit times 5 units gives 10; batch, MRP,
                        // order and unit links are cleared.
                        var req = new Galmelio.Transact.Inventory.Requests.DcItem
                        {

                            CheckAvailbility = DcItem.CheckAvailbility,
                            BranchId = DcItem.BranchId,
                            LobId = DcItem.LobId,
                            DcTypeId = DcItem.DcTypeId,
                            ItemId = Bomitm.ChildItemId,
                            DcId = DcItem.DcId,
                            DcItemId = BOM_DcItemId,
                            ParentId = DcItem.DcItemId,
                            Quantity = (Bomitm.Quantity * DcItem.Quantity),
                            DeliveredQty = (Bomitm.Quantity * DcItem.Quantity),
                            MrpId = 0,
                            BatchId =0,
                            OrderId =0,
                            OrderItemId=0,
                            AlternateUnitId=0,
                            DefaultSize =0
                            


                        };

                       
                        // For inventory apply type 4, pieces are quantity divided by the child's
                        // pack size, rounded away from zero to whole numbers, e.g. 10 / 4 = 2.5
                        // becomes 3.
                        if (inventorytype == 4)
                        {
                           
                            req.Pieces = (decimal)RoundHelper.AwayFromZero((req.Quantity / Bomitm.PackSize), 0);

                        }

                        dcitemlist.Add(req);
                    }

                }
                // The children carry OrderId 0 and ParentId set to the parent line, so the list
                // save treats them as an order-less batch.
                DcItemResult = await SaveDcItemAsync(request, dcitemlist);

                if (DcItemResult.Status == ResponseStatus.Error)
                {
                    // A failure in any child is returned as a 417 error carrying the inner
                    // message.
                    return ActionResponse<List<Infos.DcItem>>.CreateErrorResponse("417", DcItemResult.Message.ToString());
                }

                return ActionResponse<List<Infos.DcItem>>.CreateSuccessResponse("DcItems saved successfully", DcItemResult.Result);
            }
            else
            {
                return DcItemResult;
            }
        }
        #region Dc Items stock update based on new BranchId
        /// <summary>
        /// Recomputes the stored stock of an item and MRP at the branch it is leaving, using the
        /// quantity CheckAvailableQtyAsync derives.
        /// </summary>
        public async Task<ActionResponse> UpdateOldBranchStockAsync(ActionRequest request, long ItemId, long OldBranchId,long MrpId,bool IsClaim)
        {

            var srequest = SelectRequest.FromRequest(request);
           

            //Update Item Availability For Old Branch

            var ItemAvailabilityinfo = await GetItemAvailabilityAsync(srequest, ItemId, MrpId, OldBranchId, IsClaim);

            // With no availability row for the old branch nothing is written, and the method still
            // reports success.
            if (ItemAvailabilityinfo.Result != null)
            {
                var QuantityInfo = await CheckAvailableQtyAsync(srequest, ItemId, OldBranchId, MrpId, IsClaim);

                // The row keeps its id and is overwritten with the recomputed quantity, and its
                // branch and MRP columns are set to the values passed in.
                var _values = new Dictionary<string, object>
                                    {
                                        { "lastupdatedby", request.Identity.UserId},
                                        { "lastupdateddate", DateTime.UtcNow },
                                        { "quantity", QuantityInfo.Result },
                                        { "branchid", OldBranchId },
                                        { "mrpid", MrpId },

                                    };
                var stockresult = new Update("galmeliotransact_itemavailability")
                    .Values(_values)
                    .Where(Exp.Eq("itemavailabilityid", ItemAvailabilityinfo.Result.ItemAvailabilityId));

                await _repository.ExecuteAsync(request, stockresult);


            }

            return ActionResponse.CreateSuccessResponse("Success");
        }
        #endregion

        #region Update Old Mrp
        /// <summary>
        /// Rewrites the availability row of an item's previous MRP at a branch after stock has
        /// moved away from that MRP.
        /// </summary>
        public async Task<ActionResponse> UpdateOldMrpStockAsync(ActionRequest request, long ItemId, long OldMrpId,long BranchId, decimal Quantity,bool Claim)
        {

            var srequest = SelectRequest.FromRequest(request);
            var _itemmanager = DependencyConfig.Resolve<IItemManager>();

            #region update old mrp
            SelectResponse<decimal> OldMrpQty = new SelectResponse<decimal>();
            var OldMrpAvailabilityinfo = await GetItemAvailabilityAsync(srequest, ItemId, OldMrpId, BranchId, Claim);

            decimal Qty;
            // With a real MRP the quantity comes from the item manager's available-MRP figure;
            // with MrpId 0 it is the row's quantity minus the moved quantity, e.g. 20 - 5 = 15, or
            // 0 when no row exists.
            if(OldMrpId !=0)
            {
                OldMrpQty = await _itemmanager.GetAvailableMRPQtyAsync(srequest, ItemId, BranchId, OldMrpId, false);
                Qty = OldMrpQty.Result;
            }
            else
            {
                Qty = OldMrpAvailabilityinfo.Result != null ? OldMrpAvailabilityinfo.Result.Quantity - Quantity : 0;
            }

           
            // The update runs only when an availability row exists; otherwise the method returns
            // success without writing.
            if (OldMrpAvailabilityinfo.Result != null)
            {
                // A negative available-MRP figure stops the update and returns an error response
                // instead.
                if (OldMrpQty.Result < 0)
                {
                    return ActionResponse.CreateErrorResponse("1", "Stock Delivered For this  ");
                }
                var _values = new Dictionary<string, object>
                                    {
                                        { "lastupdatedby", request.Identity.UserId},
                                        { "lastupdateddate", DateTime.UtcNow },
                                        { "quantity", Qty },
                                        { "branchid", BranchId },                                       

                                    };
                // Only quantity, branch and audit columns are written, so the row's MRP id is left
                // as it is.
                var stockresult = new Update("galmeliotransact_itemavailability")
                    .Values(_values)
                    .Where(Exp.Eq("itemavailabilityid", OldMrpAvailabilityinfo.Result.ItemAvailabilityId));

                await _repository.ExecuteAsync(request, stockresult);


            }
            #endregion
           
            return ActionResponse.CreateSuccessResponse("Success");
        }

        #endregion


    }
}
