/*
 * Creates and saves serial-numbered stock records for an item, either in bulk outside any
 * delivery-challan flow or from explicit stock requests. GenerateSerialNosWithoutDcAsync resolves
 * the serial-number app, its stages and the item's serial-number settings, and fills product and
 * branch placeholders into a serial format. It then either hands the whole batch to a stored
 * procedure or builds one stock request at a time and passes each to the single-item
 * RegisterStockAsync. Both RegisterStockAsync overloads open a request transaction and map the
 * request onto a StockEntity, loading the existing row when StockId is non-zero. They save it,
 * reread it through GetStockbyStockIdAsync and link it to a DC item through SaveDCStockAsync.
 * Commit and rollback run only when the method itself started the transaction, so a caller's outer
 * transaction stays under that caller's control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Newtonsoft.Json;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Enums;
using Unibase.Platform.Common;
using Unibase.Security.Principal;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// Generates Count serial-numbered stock entries for ItemId. Stage and status come from the
        /// item's serial-number settings, falling back to the app's first stage, and are replaced
        /// for generated stock. An error is returned before anything is written when the item has
        /// no serial-number settings. With any series type other than 3, nothing is generated and
        /// the success response is returned.
        /// </summary>
        public async Task<ActionResponse<Stock>> GenerateSerialNosWithoutDcAsync(ActionRequest request, long BranchId, long ItemId, int Count, long RefId, StockType StockType)
        {
            // Reads go through the caller's transaction, so they see rows already written earlier
            // in the same request.
            SelectRequest sRequest = new SelectRequest(request.Transaction);
            sRequest.Identity = request.Identity;
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            // The app is looked up by its installed name; its InstalledAppId feeds both stage
            // lookups and the procedure's v_installedappid parameter.
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(sRequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            var stageinfo = await _stageManager.GetFirstStageAsync(sRequest, serialNumberAppinfo.Result.InstalledAppId, 7);
            ActionResponse<Stock> info = new ActionResponse<Stock>();
            int stocktype = 1;
            // This starting status is always replaced by the resolved stage's RefStatusId below,
            // and replaced again by 1 for generated stock.
            int StockStatusId = 7;
            long StageId = 0;
            // The stage found with argument 1 is used both as the fallback when the settings give
            // no stage and as the stage for generated stock.
            var Activestageinfo = await _stageManager.GetFirstStageAsync(sRequest, serialNumberAppinfo.Result.InstalledAppId, 1);
            // Get Item Information from ItemId
            var iteminfo = await _itemManager.GetItemAsync(sRequest, ItemId);
            // Get Serial Settings
            var Serialnosettinginfo = await _itemManager.GetSnoSeriesSettingAsync(sRequest, ItemId);
            // Get Stage From Serialsettigns
            StageId = (Serialnosettinginfo.Result == null || Serialnosettinginfo.Result.StageId == 0) ? Activestageinfo.Result.StageId : Serialnosettinginfo.Result.StageId;
            // Get Stage Information from Stage Id
            var Defaultstageinfo = await _stageManager.GetStageAsync(sRequest, StageId);
            //Get Stock status from Stage Id
            StockStatusId = Defaultstageinfo.Result.RefStatusId;
            // Get First Active Stage ID
            if (StockType == StockType.Generated)
            {
                // Generated stock overrides the settings-derived values with type 2, status 1 and
                // the stage found above (0 when none), so a StageId configured in the settings
                // does not apply to it.
                stocktype = 2;
                StockStatusId = 1;
                StageId = Activestageinfo.Result == null ? 0 : Activestageinfo.Result.StageId;
            }
            // Missing settings send control to the error response in the else branch.
            if (Serialnosettinginfo.Result != null)
            {
                // Only series type 3 generates anything; other types leave info empty.
                if (Serialnosettinginfo.Result.SeriesTypeId == 3)
                {
                    // The partition stays 0 when no partition matches the current UTC date; the
                    // same id is passed to the procedure and to every stock request.
                    long partitionid = 0;
                    Unibase.Platform.Apps.Managers.IPartitionManager partitionManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IPartitionManager>();
                    var partResult = await partitionManager.GetPartitionByPartitionDateAsync(sRequest, DateTime.UtcNow);

                    if (partResult.Result != null)
                    {
                        partitionid = partResult.Result.PartitionId;
                    }
                    // For one or more serial numbers the whole batch is created by a single
                    // stored-procedure call that receives the format rather than individually
                    // generated codes.
                    if (Count >= 1)
                    {
                        Unibase.Platform.Series.Requests.GenerateSeries _generateReq = new Unibase.Platform.Series.Requests.GenerateSeries
                        {
                            SeriesId = Serialnosettinginfo.Result.SNoSeriesId,
                            TransactionDate = DateTime.Now,
                            TableName = "galmeliotransact_items",
                            SeriesColumnName = "sku",
                        };

                        //Get Series format based on Series Id
                        var SerialNoFormat = await _seriesManager.GetSeriesFormatAsync(sRequest, Serialnosettinginfo.Result.SNoSeriesId, DateTime.Today);
                        // Generate Series Code from series format
                        string SerialNo = SerialNoFormat.Result.seriesformat;

                        // The product code is the first two characters of ProductName; for
                        // example, format "{{PCODE}}-####" with product "Widget" becomes
                        // "Wi-####".
                        if (SerialNo.Contains("{{PCODE}}"))
                        {
                            SerialNo = SerialNo.Replace("{{PCODE}}", iteminfo.Result.ProductName.Substring(0, 2));
                        }
                        // The branch comes from the identity's "branchid" setting, not from the
                        // BranchId argument. BRCODE takes the first three characters of ShortCode
                        // and BRNAME the first character of BranchName. When no branch is found,
                        // the placeholders stay in the format.
                        if (SerialNo.Contains("{{BRCODE}}") || SerialNo.Contains("{{BRNAME}}"))
                        {
                            ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                            var branch = await companyManager.GetBranchAsync(sRequest, (Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue)));
                            if (branch.Result != null)
                            {
                                SerialNo = SerialNo.Replace("{{BRCODE}}", branch.Result.ShortCode.Substring(0, 3));
                                SerialNo = SerialNo.Replace("{{BRNAME}}", branch.Result.BranchName.Substring(0, 1));

                            }
                        }

                        // The procedure receives the format with placeholders already filled and
                        // Count, so the numbering of the individual serials happens inside it.
                        List<Parameter> parameters = new List<Parameter>();
                        string procedure = "Sp_Coupon_GenerateSerialNos";

                        parameters.Add(new Parameter("v_userid", request.Identity.UserId));
                        parameters.Add(new Parameter("v_itemid", iteminfo.Result.ItemId));
                        parameters.Add(new Parameter("v_count", Count));

                        parameters.Add(new Parameter("v_seriesformat", SerialNo));

                        // The branch passed here is the identity's setting value as read, while
                        // the BranchId argument is not sent to the procedure.
                        parameters.Add(new Parameter("v_branchid", request.Identity.GetSetting("branchid").SettingValue));
                        parameters.Add(new Parameter("v_stageid", StageId));
                        parameters.Add(new Parameter("v_stocktypeid", stocktype));
                        parameters.Add(new Parameter("v_stockstatusid", StockStatusId));
                        parameters.Add(new Parameter("v_itemname", iteminfo.Result.ItemName));
                        parameters.Add(new Parameter("v_sku", iteminfo.Result.SKU));
                        parameters.Add(new Parameter("v_refid", RefId));
                        parameters.Add(new Parameter("v_installedappid", serialNumberAppinfo.Result.InstalledAppId));
                        parameters.Add(new Parameter("v_partitionid", partitionid));


                        // Only an Error status stops the method; on success control reaches the
                        // final return with info still holding no result.
                        var result = await _repository.ExecuteProcedureAsync(request, procedure, parameters);
                        if (result.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<Stock>.CreateErrorResponse("1", result.Message);
                        }
                    }
                    else
                    {
                        // Each iteration asks the series manager for a fresh code, generated
                        // against the serialno column of the stocks table.
                        for (int i = 0; i < Count; i++)
                        {
                            Unibase.Platform.Series.Requests.GenerateSeries _generateReq = new Unibase.Platform.Series.Requests.GenerateSeries
                            {
                                SeriesId = Serialnosettinginfo.Result.SNoSeriesId,
                                TransactionDate = System.DateTime.Now,
                                TableName = "galmeliotransact_stocks",
                                SeriesColumnName = "serialno",
                            };
                            // Generation uses the full request rather than sRequest; an error
                            // stops at the current iteration and returns its message.
                            ActionResponse<Unibase.Platform.Series.Infos.GeneratedSeries> SeriesCodeInfo = await _seriesManager.GenerateSeriesCodeAsync(request, _generateReq);
                            if (SeriesCodeInfo.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<Stock>.CreateErrorResponse("1", SeriesCodeInfo.Message);
                            }
                            string SerialNo = SeriesCodeInfo.Result.SeriesCode;

                            if (SerialNo.Contains("{{PCODE}}"))
                            {
                                SerialNo = SerialNo.Replace("{{PCODE}}", iteminfo.Result.ProductName.Substring(0, 2));
                            }
                            if (SerialNo.Contains("{{BRCODE}}") || SerialNo.Contains("{{BRNAME}}"))
                            {
                                ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                                var branch = await companyManager.GetBranchAsync(sRequest, (Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue)));
                                if (branch.Result != null)
                                {
                                    SerialNo = SerialNo.Replace("{{BRCODE}}", branch.Result.ShortCode.Substring(0, 3));
                                    SerialNo = SerialNo.Replace("{{BRNAME}}", branch.Result.BranchName.Substring(0, 1));

                                }
                            }
                            if (StockType == StockType.Generated)
                            {
                                // Generated stock gets its last character replaced by "O"; for
                                // example, "SN0012" becomes "SN001O".
                                SerialNo = SerialNo.Remove(SerialNo.Length - 1, 1) + "O";
                            }
                            // Every record gets Quantity equal to Count, and the BranchId argument
                            // becomes its warehouse.
                            Requests.Stock req = new Requests.Stock
                            {
                                StockTypeId = stocktype,
                                PackingTypeId = 0,
                                PackageName = "",
                                Barcode = "",
                                SerialNo = SerialNo,//Intializing SerialNo
                                ItemId = iteminfo.Result.ItemId,
                                InwardDCItemId = 0,
                                StockStatusId = StockStatusId,
                                Packs = iteminfo.Result.Packs,
                                PurchasePrice = 0,
                                SalesPrice = 0,
                                Quantity = Count,
                                CurrentWarehouseId = BranchId,//Intializing WarehouseId as BranchId
                                CurrentParentId = 0,
                                CurrentInchargeId = 0,
                                OutwardDCItemId = 0,//Intializing OutwardDCItemId As 0
                                StageId = StageId,
                                ItemName = iteminfo.Result.ItemName,
                                SKU = iteminfo.Result.SKU,
                                RefId = RefId,
                                PartitionId = partitionid
                            };
                            // info is overwritten on each iteration, so only the last registered
                            // stock reaches the final response.
                            info = await RegisterStockAsync(request, req);
                        }
                    }


                }
            }
            else
            {
                // No serial settings means no serial numbers can be produced, so the product name
                // is reported back.
                return ActionResponse<Stock>.CreateErrorResponse("1", "Enable SerialNo for this Product" + iteminfo.Result.ProductName);
            }
            // The result is the last stock registered by the loop, or null when the procedure path
            // ran.
            return ActionResponse<Stock>.CreateSuccessResponse("serial numbers generated", info.Result);
        }

        /// <summary>
        /// Exposed as the "registerstock" action of the dc module; saves a list of stock requests
        /// inside one transaction.
        /// </summary>
        [ActionMethod(ApiName = "registerstock", AppName = "transact", Description = "save SerialNos", UniqueName = "galmelio_transact_save_registerstock", MethodName = "registerstock", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<ActionResponse<Stock>> RegisterStockAsync(ActionRequest request, List<Requests.Stock> stock)
        {
            AppIdentity identity = request.Identity;
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest sRequest = new SelectRequest(request.Transaction);
                sRequest.Identity = request.Identity;
                SelectResponse<Stock> serialNoinfo = new SelectResponse<Stock>();
                // Items are saved in list order. The first failed save or DC link rolls back a
                // locally started transaction and returns, so earlier items in the list are
                // discarded with it.
                foreach (Requests.Stock obj in stock)
                {
                    StockEntity entity;
                    // A zero StockId means a new record. Otherwise the stored entity is loaded,
                    // and its Packs and Quantity replace the values sent in the request.
                    if (obj.StockId == 0)
                    {
                        entity = new StockEntity();
                        entity.__IsNewEntity = true;
                        entity.__Id = 0;
                    }
                    else
                    {
                        entity = new StockEntity();
                        entity.__IsNewEntity = false;
                        entity = await _repository.GetAsync<StockEntity>(sRequest, obj.StockId);
                        obj.StockId = entity.__Id;
                        obj.Packs = entity.Packs;
                        obj.Quantity = entity.Quantity;
                        obj.CurrentWarehouseId = obj.CurrentWarehouseId;
                    }
                    // A stock that names itself as its own parent has its parent cleared; new
                    // records skip this check because their StockId is still 0.
                    if (obj.CurrentParentId == obj.StockId && obj.StockId != 0)
                    {
                        entity.CurrentParentId = 0;
                        entity.CurrentParentName = null;
                    }
                    else
                    {
                        entity.CurrentParentId = obj.CurrentParentId;
                        entity.CurrentParentName = obj.CurrentParentName;
                    }
                    entity.ItemId = obj.ItemId;
                    entity.StockTypeId = obj.StockTypeId;
                    entity.PackageName = obj.PackageName;
                    entity.CurrentInchargeId = request.Identity.UserId;
                    entity.CurrentWarehouseId = obj.CurrentWarehouseId;
                    entity.InwardDCItemId = obj.InwardDCItemId;
                    entity.PackingTypeId = obj.PackingTypeId;
                    entity.Packs = obj.Packs;
                    entity.SerialNo = obj.SerialNo;
                    entity.StockStatusId = obj.StockStatusId;
                    entity.StockTypeId = obj.StockTypeId;
                    entity.Quantity = obj.Quantity;
                    entity.StageId = obj.StageId;
                    entity.ItemName = obj.ItemName;
                    entity.SKU = obj.SKU;
                    // A zero partition is resolved from the current UTC date and written back to
                    // the request object; it stays 0 when no partition matches.
                    if (obj.PartitionId == 0)
                    {
                        long partitionid = 0;
                        Unibase.Platform.Apps.Managers.IPartitionManager partitionManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IPartitionManager>();
                        var partResult = await partitionManager.GetPartitionByPartitionDateAsync(sRequest, DateTime.UtcNow);

                        if (partResult.Result != null)
                        {
                            partitionid = partResult.Result.PartitionId;
                        }
                        obj.PartitionId = partitionid;
                    }
                    entity.PartitionId = obj.PartitionId;

                    var result = await _repository.SaveAsync<StockEntity>(request, entity);
                    if (result.Status == ResponseStatus.Success)
                    {
                        entity = result.Result;
                        // The saved stock is reread so the DC link uses the stored StockId.
                        serialNoinfo = await GetStockbyStockIdAsync(sRequest, entity.__Id);
                    }
                    if (result.Status == ResponseStatus.Success)
                    {
                        // The link target defaults to the saved inward DC item, and a non-zero
                        // OutwardDCItemId takes precedence; for example, inward 12 with outward 0
                        // links to 12, while outward 30 links to 30.
                        var DcItemId = result.Result.InwardDCItemId;
                        if (obj.OutwardDCItemId != 0) DcItemId = obj.OutwardDCItemId;
                        var DcStockReq = new Requests.DcStock
                        {
                            DCItemId = DcItemId,
                            StockId = serialNoinfo.Result.StockId,
                            ParentId = 0,
                            Packs = result.Result.Packs,
                            DcStockId = 0
                        };
                        // Unlike the single-item overload, a link is saved for every item
                        // regardless of its inward DC item id.
                        var dcstock = await SaveDCStockAsync(request, DcStockReq);
                        if (dcstock.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<Stock>.CreateErrorResponse("1", dcstock.Message);
                        }
                    }
                    else
                    {
                        // A failed save rolls back a locally started transaction and returns an
                        // error.
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Stock>.CreateErrorResponse("1", result.Message);
                    }
                }
                // The commit runs only when this method opened the transaction, once after all
                // items are saved.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // Success carries no stock data, since several items may have been saved.
                return ActionResponse<Stock>.CreateSuccessResponse("stock  saved", null);
            }
        }


        /// <summary>
        /// Saves one stock request; GenerateSerialNosWithoutDcAsync calls it once per generated
        /// serial number. Unlike the list overload, it takes the partition as given, stores RefId
        /// and a UTC registration date, and saves a DC link only when the stored stock has an
        /// inward DC item.
        /// </summary>
        public async Task<ActionResponse<Stock>> RegisterStockAsync(ActionRequest request, Requests.Stock obj)
        {
            AppIdentity identity = request.Identity;

            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest sRequest = new SelectRequest(request.Transaction);
                sRequest.Identity = request.Identity;
                SelectResponse<Stock> serialNoinfo = new SelectResponse<Stock>();
                StockEntity entity;
                if (obj.StockId == 0)
                {
                    entity = new StockEntity();
                    entity.__IsNewEntity = true;
                    entity.__Id = 0;
                }
                else
                {
                    entity = new StockEntity();
                    entity.__IsNewEntity = false;
                    entity = await _repository.GetAsync<StockEntity>(sRequest, obj.StockId);
                    obj.StockId = entity.__Id;
                    obj.Packs = entity.Packs;
                    obj.Quantity = entity.Quantity;
                    obj.CurrentWarehouseId = obj.CurrentWarehouseId;
                }
                if (obj.CurrentParentId == obj.StockId && obj.StockId != 0)
                {
                    entity.CurrentParentId = 0;
                    entity.CurrentParentName = null;
                }
                else
                {
                    entity.CurrentParentId = obj.CurrentParentId;
                    entity.CurrentParentName = obj.CurrentParentName;
                }
                // No partition lookup happens here, so the caller supplies the id, possibly 0.
                entity.PartitionId = obj.PartitionId;
                entity.ItemId = obj.ItemId;
                entity.StockTypeId = obj.StockTypeId;
                entity.PackageName = obj.PackageName;
                entity.CurrentInchargeId = request.Identity.UserId;
                entity.CurrentWarehouseId = obj.CurrentWarehouseId;
                entity.InwardDCItemId = obj.InwardDCItemId;
                entity.PackingTypeId = obj.PackingTypeId;
                entity.Packs = obj.Packs;
                entity.SerialNo = obj.SerialNo;
                entity.StockStatusId = obj.StockStatusId;
                entity.StockTypeId = obj.StockTypeId;
                entity.Quantity = obj.Quantity;
                entity.StageId = obj.StageId;
                entity.ItemName = obj.ItemName;
                entity.SKU = obj.SKU;
                entity.RefId = obj.RefId;
                // The stored outward DC item is always 0 at registration; the request's
                // OutwardDCItemId only selects the link target below.
                entity.OutwardDcItemId = 0;
                // The registration timestamp is set on every save, including updates of existing
                // rows.
                entity.PlantRegisterDate = DateTime.UtcNow;
                

                var result = await _repository.SaveAsync<StockEntity>(request, entity);
                if (result.Status == ResponseStatus.Success)
                {
                    entity = result.Result;
                    serialNoinfo = await GetStockbyStockIdAsync(sRequest, entity.__Id);
                }
                if (result.Status == ResponseStatus.Success)
                {
                    // When the saved row cannot be read back, an error carrying the save's message
                    // is returned.
                    if (serialNoinfo.Result != null)
                    {
                        // Stock with no inward DC item gets no DC link, which is the case for
                        // serial numbers generated without a DC.
                        if (serialNoinfo.Result.InwardDcItemId != 0)
                        {
                            var DcItemId = result.Result.InwardDCItemId;
                            // A non-zero OutwardDCItemId overrides the saved inward DC item as the
                            // link target.
                            if (obj.OutwardDCItemId != 0) DcItemId = obj.OutwardDCItemId;
                            var DcStockReq = new Requests.DcStock
                            {
                                DCItemId = DcItemId,
                                StockId = serialNoinfo.Result.StockId,
                                ParentId = 0,
                                Packs = result.Result.Packs,
                                DcStockId = 0
                            };
                            var dcstock = await SaveDCStockAsync(request, DcStockReq);
                            if (dcstock.Status == ResponseStatus.Error)
                            {
                                // A failed DC link returns its message as the error.
                                return ActionResponse<Stock>.CreateErrorResponse("1", dcstock.Message);
                            }
                        }
                    }
                    else
                    {
                        return ActionResponse<Stock>.CreateErrorResponse("1", result.Message);
                    }
                }
                else if(result.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Stock>.CreateErrorResponse("1", result.Message);
                }
                // The response carries the reread stock, which GenerateSerialNosWithoutDcAsync
                // keeps as its own result.
                if (requestTrans.StartedLocal)await request.CommitTransactionAsync();
                return ActionResponse<Stock>.CreateSuccessResponse("stock  saved", serialNoinfo.Result);
            }
        }
    }
}
