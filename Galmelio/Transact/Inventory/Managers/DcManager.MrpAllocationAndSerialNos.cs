/*
 * Splits delivery-challan lines across MRP lots and generates serial-numbered stock records for
 * delivered items. AllocateItemsbyMRPAsync fetches each item's lots by availability and breaks one
 * requested quantity into per-lot lines, recomputing packs and pieces for each.
 * GenerateMasterSerialNoAsync and GenerateSerialNosAsync both draw codes from the item's
 * configured number series and fill the same {{PCODE}}, {{BRCODE}} and {{BRNAME}} placeholders.
 * GenerateSerialNosAsync also saves one stock record per delivered unit through
 * RegisterStockAsync, inside one transaction per challan line. Services are resolved per call, and
 * no state is kept between calls.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Transact.PriceLists.Enums;
using Newtonsoft.Json;
using Unibase.Platform.Apps.Requests;
using Galmelio.Transact.Inventory.Managers;


namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {

        #region Dc Business Methods

        /// <summary>
        /// Returns a new list in which each input line either appears unchanged or is replaced by
        /// one or more lines, each tied to one MRP lot. For example, an order of 40 with lots of 20
        /// and 10 and PackCount 10, PackSize 1 gives a line of 20 (2 packs), a line of 10 (1 pack),
        /// and a remainder line of 10 with MrpId 0.
        /// </summary>
        public async Task<List<Requests.DcItem>> AllocateItemsbyMRPAsync(SelectRequest srequest, List<Requests.DcItem> dcItems, long LobId)
        {

            IPriceListManager PManager = DependencyConfig.Resolve<IPriceListManager>();
            IItemManager IManager = DependencyConfig.Resolve<IItemManager>();
            IOrderManager OrderManager = DependencyConfig.Resolve<IOrderManager>();
            List< Galmelio.Transact.Inventory.Requests.DcItem> DcItemList = new List<Galmelio.Transact.Inventory.Requests.DcItem>();
            for(int itm=0;itm < dcItems.Count;itm++)
            {
                Galmelio.Transact.Inventory.Requests.DcItem item = dcItems[itm];

                SelectResponse<Infos.Item> iteminfo = await IManager.GetItemAsync(srequest, item.ItemId);
                // Only items with InventoryTypeId 1 are split across lots. Any other item is
                // passed through untouched further down.
                if (iteminfo.Result.InventoryTypeId == 1)
                {
                    decimal OrderQty = item.Quantity;

                    // Lots are taken in the order this call returns them, so that order decides
                    // which lot is drawn down first.
                    SelectResponse<List<MRP>> mrpinfo = await PManager.GetMrpsByAvailabilityAsync(srequest, item.ItemId, item.DcTypeId, item.BranchId, LobId);
                    // Zero pack counts or sizes are replaced with 1 on the fetched item, so that
                    // the pack and piece divisions below never divide by zero.
                    if(iteminfo.Result.PackCount == 0)
                    {
                        iteminfo.Result.PackCount = 1;
                    }
                    if(iteminfo.Result.PackSize == 0)
                    {
                        iteminfo.Result.PackSize = 1;
                    }

                    // The sales apply type for the line's LOB and branch decides whether
                    // quantities are split into packs plus pieces, or held entirely as pieces.
                    var InventoryInfo = await OrderManager.GetInventoryApplyTypeAsync(srequest, item.LobId, OrderType.Sales, item.BranchId);

                    List<Galmelio.Transact.PriceLists.Infos.MRP> mrps = mrpinfo.Result;
                    if (mrps.Count > 0)
                    {
                        // A line that already names an MRP, or an item without EnableMRP, is not
                        // split. The line is kept as it came in.
                        if(item.MrpId == 0 && iteminfo.Result.EnableMRP)
                        {
                            for (int i = 0; i < mrps.Count; i++)
                            {
                                Galmelio.Transact.PriceLists.Infos.MRP mrp = mrps[i];
                                decimal MrpQty = mrp.MrpQuantity;
                                // Lots with no positive quantity take nothing. They matter only
                                // when they are the last lot, where the remainder is written out.
                                if (MrpQty > 0)
                                {
                                    // The order needs more than this lot holds, so the whole lot
                                    // is used and the rest carries over to the next lot.
                                    if (OrderQty > MrpQty && item.MrpId == 0)
                                    {
                                        // Packs are the lot quantity divided by units per pack
                                        // (PackCount × PackSize), rounded and then truncated to
                                        // int. Pieces are the leftover units divided by PackSize.
                                        // With a lot of 20, PackCount 10 and PackSize 1, this
                                        // gives 2 packs and 0 pieces.
                                        int packs = (int)RoundHelper.AwayFromZero(srequest, MrpQty / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                                        int Pieces = (int)RoundHelper.AwayFromZero((MrpQty - (decimal)packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / iteminfo.Result.PackSize, 0);
                                        // Under PacksonlyOnly the packs are zeroed and the whole
                                        // quantity is stated as pieces. The same lot of 20 with
                                        // PackSize 1 becomes 0 packs and 20 pieces.
                                        if (InventoryInfo != null && InventoryInfo.Result == InventoryApplyType.PacksonlyOnly)
                                        {
                                            packs = 0;
                                            Pieces = (int)RoundHelper.AwayFromZero((MrpQty - (decimal)packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / iteminfo.Result.PackSize, 0);
                                        }

                                        // A lot id of -1 is written back to the lot object as 0
                                        // before it is copied onto the line.
                                        if (mrp.MrpId == -1)
                                            mrp.MrpId = 0;

                                        DcItemList.Add(new Requests.DcItem
                                        {
                                            DcId = item.DcId,
                                            Quantity = MrpQty,
                                            DamagedQty = 0,
                                            BatchId = 0,
                                            DeliveredQty = MrpQty,
                                            DcItemId = item.DcItemId,
                                            DcItemStatusId = (int)DcItemStatus.InProgress,
                                            MrpId = mrp.MrpId,
                                            OrderItemId = item.OrderItemId,
                                            Packs = packs,
                                            ParentId = item.ParentId,
                                            Pieces = Pieces,
                                            IsFlexibleQty = item.IsFlexibleQty,
                                            ItemId = item.ItemId,
                                            OldDcItemId = item.OldDcItemId,
                                            LobId = item.LobId,
                                            BranchId = item.BranchId,
                                            InvoiceItemId = item.InvoiceItemId,
                                            ItemRecId = item.ItemRecId,
                                            AlternateUnitId = item.AlternateUnitId,
                                            DefaultSize = item.DefaultSize,
                                            OrderId = item.OrderId,
                                            IsBomItem = item.IsBomItem,
                                            Weight = item.Weight,
                                            OldBranchId = item.OldBranchId
                                        });
                                        // OrderQty now holds what is still unallocated. The next
                                        // lot, or the remainder step below, works from this value.
                                        OrderQty = OrderQty - MrpQty;

                                        // When no lot is left, the unallocated remainder is
                                        // written out with MrpId 0.
                                        if (i == mrps.Count - 1)
                                        {
                                            // The remainder gets its own pack split. In the
                                            // example above, 10 left with PackCount 10 and
                                            // PackSize 1 gives 1 pack and 0 pieces.
                                            int restPacks = (int)RoundHelper.AwayFromZero(srequest, OrderQty / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                                            int restPieces = (int)RoundHelper.AwayFromZero((OrderQty - (decimal)restPacks * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / iteminfo.Result.PackSize, 0);
                                            if (InventoryInfo != null && InventoryInfo.Result == InventoryApplyType.PacksonlyOnly)
                                            {
                                                restPacks = 0;
                                                // Here the pieces come straight from OrderQty /
                                                // PackSize, since no packs are taken out first.
                                                restPieces = (int)RoundHelper.AwayFromZero(OrderQty / iteminfo.Result.PackSize, 0);
                                            }

                                            // The remainder is the lot's line again, with its own quantity, packs and pieces
                                            // and no MRP.
                                            var restItem = DcItemList[DcItemList.Count - 1].Clone().ShallowClone();
                                            restItem.Quantity = OrderQty;
                                            restItem.DeliveredQty = OrderQty;
                                            restItem.MrpId = 0;
                                            restItem.Packs = restPacks;
                                            restItem.Pieces = restPieces;
                                            DcItemList.Add(restItem);
                                        }

                                    }
                                    else
                                    {
                                        // This lot covers everything still needed. One line takes
                                        // the whole remaining OrderQty, and no further lots are
                                        // read.
                                        int packs = (int)RoundHelper.AwayFromZero(srequest, OrderQty / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                                        int Pieces = (int)RoundHelper.AwayFromZero((OrderQty - (decimal)packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / iteminfo.Result.PackSize, 0);
                                        if (InventoryInfo != null && InventoryInfo.Result == InventoryApplyType.PacksonlyOnly)
                                        {
                                            packs = 0;
                                            Pieces = (int)RoundHelper.AwayFromZero((OrderQty - (decimal)packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / iteminfo.Result.PackSize, 0);
                                        }

                                        if (mrp.MrpId == -1)
                                            mrp.MrpId = 0;

                                        // Because this branch is reached only when the line had
                                        // MrpId 0, the MrpId expression in this initializer
                                        // resolves to the lot's id.
                                        DcItemList.Add(new Requests.DcItem
                                        {
                                            DcId = item.DcId,
                                            Quantity = OrderQty,
                                            DamagedQty = 0,
                                            BatchId = 0,
                                            DeliveredQty = OrderQty,
                                            DcItemId = item.DcItemId,
                                            DcItemStatusId = (int)DcItemStatus.InProgress,
                                            MrpId = item.MrpId != 0 ? item.MrpId : mrp.MrpId,
                                            OrderItemId = item.OrderItemId,
                                            Packs = Convert.ToInt32(packs),
                                            ParentId = item.ParentId,
                                            Pieces = Convert.ToInt32(Pieces),
                                            ItemId = item.ItemId,
                                            OldDcItemId = item.OldDcItemId,
                                            LobId = item.LobId,
                                            BranchId = item.BranchId,
                                            InvoiceItemId = item.InvoiceItemId,
                                            ItemRecId = item.ItemRecId,
                                            AlternateUnitId = item.AlternateUnitId,
                                            DefaultSize = item.DefaultSize,
                                            OrderId = item.OrderId,
                                            IsBomItem = item.IsBomItem,
                                            Weight = item.Weight,
                                            OldBranchId = item.OldBranchId
                                        });
                                        // Allocation for this line is complete, so later lots are
                                        // left untouched.
                                        break;
                                    }
                                }
                                else
                                {
                                    // When the last lot is empty, whatever is still unallocated
                                    // goes on a line with MrpId 0. That line copies Packs and
                                    // Pieces from the input line instead of recomputing them.
                                    if (i == mrps.Count - 1)
                                    {
                                        DcItemList.Add(new Requests.DcItem
                                        {
                                            DcId = item.DcId,
                                            Quantity = OrderQty,
                                            DamagedQty = 0,
                                            BatchId = 0,
                                            DeliveredQty = OrderQty,
                                            DcItemId = item.DcItemId,
                                            DcItemStatusId = (int)DcItemStatus.InProgress,
                                            MrpId = 0,
                                            OrderItemId = item.OrderItemId,
                                            Packs = item.Packs ,
                                            ParentId = item.ParentId,
                                            Pieces = item.Pieces,
                                            IsFlexibleQty = item.IsFlexibleQty,
                                            ItemId = item.ItemId,                                         
                                            LobId = item.LobId,
                                            BranchId = item.BranchId,
                                            InvoiceItemId = item.InvoiceItemId,
                                            ItemRecId = item.ItemRecId,
                                            AlternateUnitId = item.AlternateUnitId,
                                            DefaultSize = item.DefaultSize,
                                            OrderId = item.OrderId,
                                            IsBomItem = item.IsBomItem,
                                            Weight = item.Weight,
                                            OldBranchId = item.OldBranchId
                                        });
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            DcItemList.Add(item);
                        }
                       
                       
                    }
                    else
                    {
                        DcItemList.Add(item);
                    }                    
                
                }
                else
                {
                    DcItemList.Add(item);
                }
            }

            // Lines produced from the same input line share its DcItemId, OrderItemId and other
            // identifiers. They differ only in quantity, packs, pieces and MrpId.
            return DcItemList;
        }
        #endregion

        #region Serial Number logic

        #region ActionStore Methods
        /// <summary>
        /// Exposed as the "generatemasterserialno" action. It builds one serial number and returns
        /// it inside a Stock without saving any stock record.
        /// </summary>
        [ActionMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "dc", MethodName = "generatemasterserialno", ApiName = "generatemasterserialno", UniqueName = "galmelio_transact_save_generatemasterserialno", Description = "generateserialno")]
        public async Task<ActionResponse<Infos.Stock>> GenerateMasterSerialNoAsync(ActionRequest request, Galmelio.Transact.Inventory.Requests.Stock obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            SelectResponse<Infos.Item> iteminfo = await _itemManager.GetItemAsync(srequest, obj.ItemId);

            #region GenerateSerialNo

            // Without a serial-number series setting for the item, nothing is generated and an
            // error response is returned.
            SelectResponse<SNoSeriesSetting> Serialnosettinginfo = await _itemManager.GetSnoSeriesSettingAsync(srequest, obj.ItemId);

            if (Serialnosettinginfo.Result == null)
            {
                return ActionResponse<Infos.Stock>.CreateErrorResponse("1", "Please configure SnoSeriesSetting for item " + obj.ItemId);
            }

            // The code is drawn from the item's configured series against the serialno column of
            // galmeliotransact_stocks.
            GenerateSeries _generateReq = new GenerateSeries
            {
                SeriesId = Serialnosettinginfo.Result.SNoSeriesId,
                TransactionDate = DateTime.Now,
                TableName = "galmeliotransact_stocks",
                SeriesColumnName = "serialno"
            };

            ActionResponse<GeneratedSeries> SeriesCodeInfo = await _seriesManager.GenerateSeriesCodeAsync(request, _generateReq);

            if (SeriesCodeInfo.Status == ResponseStatus.Error)
            {
                return ActionResponse<Infos.Stock>.CreateErrorResponse("1", SeriesCodeInfo.Message);
            }

            string SerialNo = SeriesCodeInfo.Result.SeriesCode;

            // {{PCODE}} becomes the first two characters of the product name. Substring throws if
            // the name is shorter than two characters.
            if (SerialNo.Contains("{{PCODE}}"))
            {
                SerialNo = SerialNo.Replace("{{PCODE}}", iteminfo.Result.ProductName.Substring(0, 2));
            }


            if (SerialNo.Contains("{{BRCODE}}") || SerialNo.Contains("{{BRNAME}}"))
            {
                ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                // The branch comes from the caller's "branchid" identity setting, not from the
                // request object.
                SelectResponse<Branch> branch = await companyManager.GetBranchAsync(srequest, Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue));

                // If no branch is found, the {{BRCODE}} and {{BRNAME}} placeholders stay in the
                // serial number as they are.
                if (branch.Result != null)
                {
                    SerialNo = SerialNo.Replace("{{BRCODE}}", branch.Result.ShortCode.Substring(0, 3));
                    SerialNo = SerialNo.Replace("{{BRNAME}}", branch.Result.BranchName.Substring(0, 1));
                }
            }

            // The last character is replaced with "O", which marks a master code the same way
            // GenerateSerialNosAsync does. For example, "AB0012" becomes "AB001O".
            SerialNo = SerialNo.Remove(SerialNo.Length - 1, 1) + "O";
            Infos.Stock info = new Infos.Stock
            {
                SerialNo = SerialNo
            };

            #endregion

            // Only SerialNo is filled on the returned Stock.
            return new ActionResponse<Infos.Stock>
            {
                Result = info
            };


        }

        #endregion

        #region RegisterStocks for ot holdings

        public async Task<SelectResponse<List<Infos.Stock>>> GetStocksbyRefIdAsync(SelectRequest request, long RefId)
        {
            // Lists stock records whose RefId equals the given value, using the request's paging
            // and ordering.
            request.Filter(Exp.Eq(Infos.Stock.Property.RefId.ToString(), RefId));
            return await GetListAsync<Infos.Stock>(request);
        }

        public async Task<SelectResponse<List<Infos.Stock>>> GetStocksbyRefIdandStockStatusAsync(SelectRequest request, long RefId, int StockStatusId)
        {
            // The request's current filter is read back and both conditions are ANDed onto it, so
            // any filter the caller set is kept.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.Stock.Property.RefId.ToString(), RefId);
            exp &= Exp.Eq(Infos.Stock.Property.StockStatusId.ToString(), StockStatusId);
            request.Filter(exp);
            return await GetListAsync<Infos.Stock>(request);
        }

        /// <summary>
        /// Creates stock records for every delivered unit of each challan line whose item uses
        /// serial series type 3. The first Packs records of a multi-piece pack are marked as
        /// masters. Each line runs in its own transaction, so lines handled before a failure stay
        /// committed.
        /// </summary>
        public async Task<ActionResponse<Infos.Stock>> GenerateSerialNosAsync(ActionRequest request, long BranchId, long DcId,SelectResponse<List<Infos.DcItem>> dciteminfo)
        {
           
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            ActionResponse<Infos.Stock> info = new ActionResponse<Infos.Stock>();
            
            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>(); 

            // With DcId 0 nothing is generated, and a success response with no stock is returned.
            if (DcId != 0)
            {
                foreach (Infos.DcItem item in dciteminfo.Result)
                {

                    // Commit and rollback in this block happen only when StartedLocal is true for
                    // this line's transaction.
                    using (var requestTrans = await request.BeginTransactionAsync())
                    {

                        SelectResponse<SNoSeriesSetting> Serialnosettinginfo = await _itemManager.GetSnoSeriesSettingAsync(srequest, item.ItemId);

                        if (Serialnosettinginfo.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<Infos.Stock>.CreateErrorResponse("1", Serialnosettinginfo.Message);
                        }

                        if (Serialnosettinginfo.Result == null)
                        {
                            return ActionResponse<Infos.Stock>.CreateErrorResponse("1", "Please configure SnoSeriesSetting for item " + item.ItemName + "( " + item.Sku + " )");
                        }

                        if (Serialnosettinginfo.Result != null)
                        {
                            if (Serialnosettinginfo.Result.EnableSerialNo)
                            {
                                // Only series type 3 produces stock records. Items with serial
                                // numbers disabled, or with another type, are skipped but still
                                // reach the commit below.
                                if (Serialnosettinginfo.Result.SeriesTypeId == 3)
                                {
                                    int MasterSerialNoCount = 0;

                                    decimal count = item.In_DeliveredQty;

                                    // No master codes are made when a pack holds one piece.
                                    // Otherwise one master code per pack is made, but only if
                                    // AutoGenerateMasterCode is set; in every other case the count
                                    // stays 0.
                                    if (item.PackCount == 1)
                                    {
                                        MasterSerialNoCount = 0;
                                    }
                                    else
                                    {
                                        if (Serialnosettinginfo.Result.AutoGenerateMasterCode == true)
                                        {
                                            MasterSerialNoCount = Convert.ToInt32(item.Packs);
                                        }
                                        
                                    }

                                    #region GenerateSerialNo

                                    // The configured stage supplies both StageId and the stock
                                    // status. Each falls back to 0 when the stage is not found.
                                    stageinfo = await _stageManager.GetStageAsync(srequest, Serialnosettinginfo.Result.StageId);

                                    long StageId = stageinfo.Result==null?0: stageinfo.Result.StageId;
                                    int StockStatusId = stageinfo.Result == null ? 0 : stageinfo.Result.RefStatusId;


                                    int mastercount = 0;
                                    // One serial number is made per delivered unit. The loop
                                    // compares an int with the decimal quantity, so a fractional
                                    // quantity such as 2.5 still produces 3 records (i = 0, 1, 2).
                                    for (int i = 0; i < count; i++)
                                    {
                                        mastercount += 1;
                                        int stocktype = 1;


                                        GenerateSeries _generateReq = new GenerateSeries
                                        {
                                            SeriesId = Serialnosettinginfo.Result.SNoSeriesId,
                                            TransactionDate = DateTime.Now,
                                            TableName = "galmeliotransact_stocks",
                                            SeriesColumnName = "serialno"
                                        };

                                        // Each unit draws a fresh code from the series. If that
                                        // fails, the line's transaction is rolled back and the
                                        // whole call stops.
                                        ActionResponse<GeneratedSeries> SeriesCodeInfo = await _seriesManager.GenerateSeriesCodeAsync(request, _generateReq);

                                        if (SeriesCodeInfo.Status == ResponseStatus.Error)
                                        {
                                            if (requestTrans.StartedLocal)
                                                await request.RollbackTransactionAsync();
                                            return ActionResponse<Infos.Stock>.CreateErrorResponse("1", SeriesCodeInfo.Message);
                                        }

                                        string SerialNo = SeriesCodeInfo.Result.SeriesCode;

                                        if (SerialNo.Contains("{{PCODE}}"))
                                        {
                                            SerialNo = SerialNo.Replace("{{PCODE}}", item.ProductName.Substring(0, 2));
                                        }


                                        if (SerialNo.Contains("{{BRCODE}}") || SerialNo.Contains("{{BRNAME}}"))
                                        {
                                            ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                                            // The branch is looked up again for every unit whose
                                            // code holds a branch placeholder.
                                            SelectResponse<Branch> branch = await companyManager.GetBranchAsync(srequest, Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue));

                                            if (branch.Result != null)
                                            {
                                                SerialNo = SerialNo.Replace("{{BRCODE}}", branch.Result.ShortCode.Substring(0, 3));
                                                SerialNo = SerialNo.Replace("{{BRNAME}}", branch.Result.BranchName.Substring(0, 1));
                                            }
                                        }

                                        // The first MasterSerialNoCount codes become master stock
                                        // (type 2) and end in "O". For example, 5 units with Packs
                                        // 2 give codes 1–2 as masters and codes 3–5 as ordinary
                                        // type 1 stock.
                                        if(mastercount <= MasterSerialNoCount && MasterSerialNoCount > 0 )
                                        {
                                            stocktype = 2;
                                            SerialNo = SerialNo.Remove(SerialNo.Length - 1, 1) + "O";
                                        }


                                        // Every record of a line carries the line's full delivered
                                        // quantity and pack count, not a per-unit value. Each is
                                        // placed in BranchId as its current warehouse.
                                        Galmelio.Transact.Inventory.Requests.Stock req = new Galmelio.Transact.Inventory.Requests.Stock
                                        {
                                            StockTypeId = stocktype,
                                            PackingTypeId = 0,
                                            PackageName = "",
                                            Barcode = "",
                                            SerialNo = SerialNo,
                                            ItemId = item.ItemId,
                                            InwardDCItemId = item.DcItemId, 
                                            StockStatusId = StockStatusId,  
                                            Packs = item.Packs,
                                            PurchasePrice = 0,
                                            SalesPrice = 0,
                                            Quantity = item.In_DeliveredQty,
                                            CurrentWarehouseId = BranchId,  
                                            CurrentParentId = 0,            
                                            CurrentInchargeId = 0,          
                                            OutwardDCItemId = 0,            
                                            StageId = StageId,              
                                            ItemName = item.ItemName,
                                            SKU = item.Sku
                                        };

                                        // info keeps the most recently registered stock, and that
                                        // is what the final success response returns.
                                        info = await RegisterStockAsync(request, req);

                                        if (info.Status == ResponseStatus.Error)
                                        {
                                            if (requestTrans.StartedLocal)
                                                await request.RollbackTransactionAsync();
                                            return ActionResponse<Infos.Stock>.CreateErrorResponse("1", info.Message);
                                        }

                                    }

                                    #endregion

                                }
                            }
                        }
                        // Reached for every line that did not fail, including lines that generated
                        // nothing.
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                    }
                }
            }

            // The returned stock is the last one registered, or empty if no record was created.
            return ActionResponse<Infos.Stock>.CreateSuccessResponse("serial numbers generated", info.Result);
        }

        #endregion

        #endregion

    }
}
