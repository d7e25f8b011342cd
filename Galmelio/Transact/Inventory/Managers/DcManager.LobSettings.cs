/*
 * Builds two lookup payloads for delivery-challan style documents in this partial manager.
 * GetLobSettingsAsync gathers a line of business's batch/MRP, availability and auto-MRP settings,
 * its inventory apply type, and a default numbering series found through the installed app that
 * matches the document type. A three-parameter overload exposes that lookup as the
 * "getlobsettings" API. GetItemDetailsAsync assembles one item's line defaults: batch/MRP
 * classification, pack figures, units of measure, bill-of-materials flag, availability, pending
 * order quantities and average stock value. Every collaborating manager is resolved from
 * DependencyConfig inside each call rather than kept in a field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;

using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Dependency;
using Unibase.Core;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Managers;
using System.Data.Common;
using Unibase.Platform.Objects;
using Galmelio.Transact.Accounting.Managers;
using Newtonsoft.Json;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Unibase.Platform.Apps.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        #region Dc
        
        /// <summary>
        /// DcTypeId drives both the setting names and the app choice: 1 and 3 read the
        /// purchase-side batch setting and the GRN app, while any other value reads the sales-side
        /// setting and the DC app. All results are written into one Dc object, and a setting lookup
        /// that returns no result leaves the matching property unset.
        /// </summary>
        public async Task<SelectResponse<Dc>> GetLobSettingsAsync(SelectRequest request, Int64 LobId, Int64 BranchId, Int32 DcTypeId,bool FromWorkOrder)
        {
            Dc res = new Dc();
            string SettingName = "";
            IOrderManager _ordermanager = DependencyConfig.Resolve<IOrderManager>();
            Automation.Managers.IRuleManager _ruleManager = DependencyConfig.Resolve<Automation.Managers.IRuleManager>();
            Unibase.Platform.Series.Managers.ISeriesManager _seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
            Unibase.Platform.Apps.Managers.IAppManager _appManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();

            // The inventory apply lookup defaults to Invoice, and only types 1 and 3 switch it to
            // DeliveryChallan; for example, DcTypeId 2 or 4 still queries with Invoice.
            OrderType OrderTypeId=OrderType.Invoice;
            if (DcTypeId == 1 || DcTypeId == 3)
            {
                 OrderTypeId = OrderType.DeliveryChallan;
            }

            //new settings for batch and mrp based items ItemType
            SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
            if (DcTypeId == 1 || DcTypeId == 3)
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";

            SelectResponse<OrderSettings> settinginfo = await _ordermanager.GetSettingByLobIdAsync(request, SettingName, LobId, BranchId);
            if (settinginfo.Result != null)
            {
                res.ItemType = settinginfo.Result.SettingValue;
            }

            //CheckAvailability settings

            SettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_CheckAvailability";
            // Unlike the batch setting above, the availability and auto-MRP settings use fixed
            // sales-side names whatever the DcTypeId.
            SelectResponse<OrderSettings> Chk_AvalSettinginfo = await _ordermanager.GetSettingByLobIdAsync(request, SettingName, LobId, BranchId);
            if (Chk_AvalSettinginfo.Result != null)
            {
                res.CheckAvailability = Chk_AvalSettinginfo.Result.SettingValue;
            }
            //Auto MRP settings

            SettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_AutoMrp";
            SelectResponse<OrderSettings> AutoMrpSettinginfo = await _ordermanager.GetSettingByLobIdAsync(request, SettingName, LobId, BranchId);
            if (AutoMrpSettinginfo.Result != null)
            {
                res.AutoMrp = AutoMrpSettinginfo.Result.SettingValue;
            }
            SelectResponse<InventoryApplyType> InventoryInfo = await _ordermanager.GetInventoryApplyTypeAsync(request, LobId, OrderTypeId, BranchId);
            // Stored as the enum's integer value, so Dc carries a plain number rather than the
            // InventoryApplyType type.
            res.InventoryApplyType = (int)InventoryInfo.Result;
            Int64 InstalledAppId = 0;
            string appUniqueName = "";
            // Types 1 and 3 share one app name, and types 2, 4 and any unlisted value share the
            // other.
            switch (DcTypeId)
            {
                case 1:
                    appUniqueName = "Galmelio_Extension_Transact_GRN_App_GRN";
                    break;
                case 2:
                    appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    break;
                case 3:
                    appUniqueName = "Galmelio_Extension_Transact_GRN_App_GRN";
                    break;
                case 4:
                    appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    break;
                default:
                    appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    break;

            }

            // A work-order caller overrides the app only for types 1 and 2; with FromWorkOrder
            // true and type 3 or 4, the switch result above is kept.
            if (FromWorkOrder && DcTypeId==1) {
                appUniqueName = "ProductionMaterialIntake_App_4fd4e821-29df-4f7b-8ae6-a718a4b01a0c";
            }
            else if (FromWorkOrder && DcTypeId == 2) {
                appUniqueName = "MaterialIssue_App_9b56be5f-04e0-4300-be8b-df9721997cee";
            }

            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(request, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
            }
            else
            {
                // A missing app still yields a success response, carrying the settings gathered so
                // far and a message naming the app but no series fields, so callers must inspect
                // the message or SeriesId to detect this case.
                return SelectResponse<Dc>.CreateSuccessResponse("App with UniqueId - " + appUniqueName + " not found", res);
            }
            // A LobId of zero skips series resolution entirely and returns success with SeriesId
            // and SeriesName left unset.
            if (LobId != 0)
            {
                //get seriessettings
                Int64 SeriesId = 0;

                // Rule-defined series settings for this LOB, branch and app take priority, and
                // only the first entry of the list is used.
                SelectResponse<List<Automation.Infos.SeriesSetting>> SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(request, LobId, BranchId, InstalledAppId);
                if (SeriesInfo.Result.Count > 0)
                {
                    SeriesId = SeriesInfo.Result[0].SeriesId;
                    res.SeriesId = SeriesId;
                    res.SeriesName = SeriesInfo.Result[0].SeriesName;
                }

                else
                {
                    // The fallback takes the first active series registered for the app, passing 0
                    // as the first argument; a null or empty list ends the call with error code
                    // "417".
                    SelectResponse<List<Unibase.Platform.Series.Infos.Series>> _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(request, 0, InstalledAppId);
                    if (_SeriesInfo.Result == null)
                        return SelectResponse<Dc>.CreateErrorResponse("417", "No Series Found");
                    if (_SeriesInfo.Result.Count == 0)
                        return SelectResponse<Dc>.CreateErrorResponse("417", "No Series Found");

                    SeriesId = _SeriesInfo.Result[0].SeriesId;
                    res.SeriesId = SeriesId;
                    res.SeriesName = _SeriesInfo.Result[0].SeriesName;
                }
            }

            return SelectResponse<Dc>.CreateSuccessResponse("", res);

        }

        /// <summary>
        /// The API binds only three parameters, so calls through this endpoint always run with
        /// FromWorkOrder false.
        /// </summary>
        [SelectMethod(ApiName = "getlobsettings", ParamName1 = "lobid", ParamName2 = "branchid", ParamName3 = "dctypeid", AppName = "transact", Description = "getlobsettings", UniqueName = "galmelio_transact_dc_getlobsettings", MethodName = "getlobsettings", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<Dc>> GetLobSettingsAsync(SelectRequest request, Int64 LobId, Int64 BranchId, Int32 DcTypeId)
        {
            return await GetLobSettingsAsync(request, LobId, BranchId, DcTypeId, false);
        }
        

            /// <summary>
            /// The item block below runs only when general settings are found for ItemId, but
            /// availability, pending quantities and stock value are always queried. An unknown item
            /// therefore still returns success, carrying only those figures.
            /// </summary>
            [SelectMethod(ApiName = "getitemdetails", ParamName1 = "itemid", ParamName2 = "orderitemid",ParamName3="orderid", ParamName4 = "branchid", ParamName5 = "isclaim", ParamName6 = "dctypeid", AppName = "transact", Description = "getitemdetails", UniqueName = "galmelio_transact_dc_getitemdetails", MethodName = "getitemdetails", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<DcItem>> GetItemDetailsAsync(SelectRequest srequest, Int64 ItemId, Int64 OrderItemId, Int64 OrderId,Int64 BranchId, bool IsClaim, Int32 DcTypeId)
        {
            DcItem req = new DcItem();
            IItemManager _itemmanager = DependencyConfig.Resolve<IItemManager>();
 
            IOrderManager _ordermanager = DependencyConfig.Resolve<Orders.Managers.IOrderManager>();
            SelectResponse<Item> iteminfo = await _itemmanager.GetGeneralSettingAsync(srequest, ItemId);
            if (iteminfo.Result != null)
            {


                string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
                if (DcTypeId == 1 || DcTypeId == 3)
                    SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";
                // The batch setting is read for the item's own LobId, not one supplied by the
                // caller, while BranchId still comes from the request.
                SelectResponse<OrderSettings> settinginfo = await _ordermanager.GetSettingByLobIdAsync(srequest, SettingName, iteminfo.Result.LobId, BranchId);
                if (settinginfo.Result != null)
                {
                  
                    // ItemType is set only when the setting and the item flag agree: "Batch/MRP"
                    // with batch numbers enabled gives "Batch", and "MRP" with MRP enabled gives
                    // "MRP". A "Batch/MRP" setting on an item without batch numbers leaves
                    // ItemType unset rather than falling back to "MRP".
                    if (settinginfo.Result.SettingValue == "Batch/MRP" && iteminfo.Result.EnableBatchNo)
                    {
                        req.ItemType = "Batch";
                    }

                    else if(settinginfo.Result.SettingValue == "MRP" && iteminfo.Result.EnableMRP)
                    {
                        req.ItemType = "MRP";
                    }
                }

                    // A zero pack count or pack size is replaced by 1, so the line never carries a
                    // zero pack factor; for example, PackCount 0 becomes 1, while 12 stays 12.
                    req.PackCount = iteminfo.Result.PackCount == 0 ? 1 : iteminfo.Result.PackCount;
                    req.PackSize = iteminfo.Result.PackSize == 0 ? 1 : iteminfo.Result.PackSize;

                req.ItemName = iteminfo.Result.ItemName;
                req.Sku = iteminfo.Result.SKU;
                req.InventoryTypeId = iteminfo.Result.InventoryTypeId;
                req.IsMultipleUOMs = iteminfo.Result.IsMultipleUOMs;
                req.Weight = iteminfo.Result.ItemWeight;
                // This value is provisional; the bill-of-materials query below overwrites it with
                // whether any BoM rows exist for the item.
                req.IsBoMItem = iteminfo.Result.IsBoMAvailable;

                if(iteminfo.Result.IsMultipleUOMs)
                {
                    // The schema is looked up by the item's default unit id, and the list is
                    // attached only when it has at least one entry.
                    SelectResponse<List<UOMSchemaDetails>> MultipleUOMsInfo = await _itemmanager.GetUOMSchemaDetailsByDefaultUnitIdAsync(srequest, iteminfo.Result.UnitId);
                    if(MultipleUOMsInfo.Result.Count>0)
                    {
                        req.MultipleUOMs = MultipleUOMsInfo.Result;
                    }

                }

                SelectResponse<List<ItemBoM>> BomMItemInfo = await _itemmanager.GetItemBoMByParentItemIdAsync(srequest, ItemId);
                if (BomMItemInfo.Result.Count > 0)
                {
                    req.IsBoMItem = true;
                }
                else
                {
                    req.IsBoMItem = false;
                }
               
            }

            // IsClaim is passed straight through to the availability query, so it decides which
            // availability figures come back.
            SelectResponse<ItemAvailability> ItemQtyinfo = await _itemmanager.GetItemAvailabilityAsync(srequest, ItemId, BranchId, IsClaim);
            if (ItemQtyinfo.Result != null)
            {
                req.Packs = (decimal)ItemQtyinfo.Result.Packs;
                req.Pieces = ItemQtyinfo.Result.Pieces;
                req.Quantity = ItemQtyinfo.Result.Quantity;
                req.TotalPieces = (decimal)ItemQtyinfo.Result.TotalPieces;

            }
            // Pending quantities are fetched only when an order is given, passing 0 as the fourth
            // argument alongside the OrderItemId.
            if(OrderId!=0)
            {
                SelectResponse<OrderItemSummary> ItemPQtyInfo = await _ordermanager.GetItemPendingQtyAsync(srequest, OrderId, ItemId, 0, OrderItemId);
                if (ItemPQtyInfo.Result != null)
                {
                    req.PendingPacks = ItemPQtyInfo.Result.PendingPacks;
                    req.PendingPieces = (decimal)ItemPQtyInfo.Result.PendingPieces;
                    req.PendingQty = ItemPQtyInfo.Result.PendingQty;

                }
            }
            // The stock value is taken as of midnight at the start of the current day on the
            // server's local clock, formatted as "yyyy-MM-dd 00:00:00".
            SelectResponse<Decimal> averagestockval = await GetStockValue(srequest, BranchId, ItemId, DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));

            Decimal AverageStockValue = averagestockval.Result;
            req.AvgStockVal = averagestockval.Result;

            // The response is always a success, whatever subset of the figures above could be
            // filled.
            return SelectResponse<DcItem>.CreateSuccessResponse("", req);

        }

        #endregion
    }
}
