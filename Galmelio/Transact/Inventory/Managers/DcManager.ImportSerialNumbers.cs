/*
 * Imports serial-numbered stock from a table of rows, and registers single scanned serial numbers
 * against a Dc. ImportSerialNumbersAsync handles the table row by row, each row in its own request
 * transaction. For each row it rejects serials already in stock, finds the item by SKU, can link
 * the stock to a parent serial through the item's BoM, checks the serial-number setting and the
 * GRN line's scan count, then calls RegisterStockAsync. Row failures are collected into a list and
 * saved as one API log entry. SaveItemSerialNoAsync registers a new serial directly for
 * non-transfer Dcs and passes every other case to ScanItemSerialNosByparentNameAsync.
 */
using DcTypes = Galmelio.Transact.Inventory.Enums.DcType;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Dependency;
using Unibase.Data.Enums;
using Unibase.Data;
using Unibase.Core;
using Galmelio.CRM.Requests;
using Unibase.Platform.Data;
using Microsoft.VisualBasic;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Inventory.Managers
{

    internal partial class DcManager
	{
        /// <summary>
        /// Each row is handled on its own: a failing row is logged and the loop moves to the next,
        /// while rows already committed stay committed. DataApiLogId identifies the log entry
        /// written at the end when at least one message was collected.
        /// </summary>
        public async Task<ActionResponse> ImportSerialNumbersAsync(ActionRequest request, System.Data.DataTable dt, String DataApiLogId)
        {
            // One SelectRequest, derived from the action request, serves every lookup in the loop;
            // the stock writes go through the original request.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IDataApiManager _dataapiManager = DependencyConfig.Resolve<IDataApiManager>();
            // errorlog collects one message per problem across all rows; ErrorCount is raised on
            // each path that abandons a row.
            List<string> errorlog = new List<string>();
            int ErrorCount = 0;
            // An empty table skips all lookups and goes straight to the success response.
            if (dt.Rows.Count > 0)
            {
                // If the serial-numbers app is not installed, no row is processed and nothing is
                // logged, yet the method still returns success.
                var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                if (serialNumberAppinfo.Result != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each row gets its own transaction scope so its stock write can be
                        // committed or rolled back alone; commit and rollback are issued only when
                        // StartedLocal is set.
                        using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
                        {
                            Requests.Stock req = new Requests.Stock();
                            // The DataRow indexer throws if the table lacks any of these four
                            // columns; a DBNull cell becomes an empty string, so a blank
                            // ParentSerialNumber means no parent.
                            string SKU = dt.Rows[i]["sku"].ToString();
                            string GRNNo = dt.Rows[i]["GRNNo"].ToString();
                            string SerialNo = dt.Rows[i]["SerialNumber"].ToString();
                            string ParentSerialNumber = dt.Rows[i]["ParentSerialNumber"].ToString();

                            // A serial number that is already in stock rejects the row before any
                            // item lookup.
                            var StockInfo = await GetStockbySerialNoAsync(srequest, SerialNo, 0, 0);
                            if (StockInfo.Result == null)
                            {
                                var ItemInfo = await _itemManager.GetItemBySKUAsync(srequest, SKU);
                                if (ItemInfo.Result != null)
                                {
                                    // These are the defaults for a top-level stock record: no
                                    // parent and stock type 1.
                                    req.CurrentParentId = 0;
                                    req.CurrentParentName = "";
                                    req.StockTypeId = 1;
                                    // An item that is itself a BoM parent, with child BoM entries,
                                    // is stored with stock type 2 instead.
                                    var ParentBomItemInfo = await _itemManager.GetItemBoMByParentItemIdAsync(srequest, ItemInfo.Result.ItemId);
                                    if (ParentBomItemInfo.Result != null && ParentBomItemInfo.Result.Count > 0)
                                    {
                                        req.StockTypeId = 2;
                                    }
                                    if (!string.IsNullOrEmpty(ParentSerialNumber))
                                    {
                                        // Looks up the BoM entry in which this item is a
                                        // component, to learn which parent item the parent serial
                                        // must belong to; that parent item id is passed as the
                                        // last argument of the stock lookup.
                                        var ItemBomInfo = await _itemManager.GetItemBoMByItemIdAsync(srequest, ItemInfo.Result.ItemId);
                                        if (ItemBomInfo.Result != null)
                                        {
                                            var ParentStockInfo = await GetStockbySerialNoAsync(srequest, ParentSerialNumber, 0, ItemBomInfo.Result.ParentItemId);
                                            if (ParentStockInfo.Result == null)
                                            {
                                                errorlog.Add(ItemBomInfo.Result.ParentSKU + " -  Parent Serial No does not exsit -" + ParentSerialNumber);
                                                ErrorCount = ErrorCount + 1;
                                                if (requestTrans.StartedLocal)
                                                    await request.RollbackTransactionAsync();
                                                continue;
                                            }
                                            else
                                            {
                                                // The new stock is linked to the parent stock record
                                                // both by its id and by its serial number.
                                                req.CurrentParentId = ParentStockInfo.Result.StockId;
                                                req.CurrentParentName = ParentSerialNumber;
                                            }
                                        }
                                        else
                                        {
                                            // Here the message is logged, but the row is neither
                                            // counted nor skipped; it continues with no parent
                                            // link.
                                            errorlog.Add(ItemInfo.Result.SKU + " - BoM Item does not exsit -" + ParentSerialNumber);
                                        }
                                    }
                                    var Serialnosettinginfo = await _itemManager.GetSnoSeriesSettingAsync(srequest, ItemInfo.Result.ItemId);
                                    // An error status adds its message, and processing still
                                    // reaches the null check below, which decides whether the row
                                    // is dropped.
                                    if (Serialnosettinginfo.Status == ResponseStatus.Error)
                                    {
                                        errorlog.Add(Serialnosettinginfo.Message);
                                    }
                                    if (Serialnosettinginfo.Result == null)
                                    {
                                        errorlog.Add("Please configure SnoSeriesSetting for item " + ItemInfo.Result.ItemName + "( " + ItemInfo.Result.SKU + " )");
                                        ErrorCount = ErrorCount + 1;
                                        if (requestTrans.StartedLocal)
                                            await request.RollbackTransactionAsync();
                                        continue;
                                    }
                                    // Only items with serial numbers enabled and series type 2 are
                                    // registered; any other setting lets the row end with no stock
                                    // write and no error message.
                                    if (Serialnosettinginfo.Result != null && Serialnosettinginfo.Result.EnableSerialNo == true && Serialnosettinginfo.Result.SeriesTypeId == 2)
                                    {
                                        var stageinfo = new SelectResponse<Unibase.Platform.Apps.Infos.Stage>();
                                        if (serialNumberAppinfo.Result != null)
                                        {
                                            // The stage lookup is sorted by stageid ascending;
                                            // SortBy is applied to the shared srequest, which
                                            // later lookups in this row and the following rows
                                            // reuse.
                                            srequest.SortBy(new SortList { new Sort("stageid", SortOrder.Asc) });
                                            stageinfo = await _stageManager.GetStageAsync(srequest, Serialnosettinginfo.Result.StageId);
                                        }
                                        var GrnInfo = await GetDcByDcNoAsync(srequest, GRNNo);
                                        if (GrnInfo.Result != null)
                                        {
                                            // The item must appear as a line on that GRN; the
                                            // line's DcItemId becomes the inward link of the new
                                            // stock.
                                            var GrnItemInfo = await GetDCItemsByItemandDcIdAsync(srequest, ItemInfo.Result.ItemId, GrnInfo.Result.DcId);
                                            if (GrnItemInfo.Result != null)
                                            {
                                                var ScannedInfo = await GetDcSerialNosCountbyDcItemIdAsync(srequest, GrnItemInfo.Result.DcItemId, GrnInfo.Result.DcTypeId, GrnInfo.Result.IsTransfer);
                                                if (ScannedInfo.Result != null)
                                                {
                                                    // A line that is already fully scanned refuses the
                                                    // row: for example, TotalSerialNos 10 and
                                                    // ScannedSerialNos 10 give "Serial No Count Exceeded
                                                    // -10". A null count result lets registration go
                                                    // ahead.
                                                    if (ScannedInfo.Result.ScannedSerialNos == ScannedInfo.Result.TotalSerialNos)
                                                    {
                                                        errorlog.Add(ItemInfo.Result.SKU + " - Serial No Count Exceeded -" + ScannedInfo.Result.TotalSerialNos.ToString());
                                                        ErrorCount = ErrorCount + 1;
                                                        if (requestTrans.StartedLocal)
                                                            await request.RollbackTransactionAsync();
                                                        continue;
                                                    }
                                                }
                                                req.PackingTypeId = 0;
                                                req.PackageName = "";
                                                req.Barcode = "";
                                                req.SerialNo = SerialNo;
                                                req.ItemId = ItemInfo.Result.ItemId;
                                                req.InwardDCItemId = GrnItemInfo.Result.DcItemId;
                                                // The status and stage come from the stage
                                                // configured in the serial-number setting. Prices
                                                // and packs are zero, quantity is the GRN line's
                                                // delivered quantity, location is the GRN's branch,
                                                // and the current user becomes the incharge.
                                                req.StockStatusId = stageinfo.Result.RefStatusId;
                                                req.Packs = 0;
                                                req.PurchasePrice = 0;
                                                req.SalesPrice = 0;
                                                req.Quantity = GrnItemInfo.Result.In_DeliveredQty;
                                                req.CurrentWarehouseId = GrnInfo.Result.BranchId;
                                                req.CurrentInchargeId = request.Identity.UserId;
                                                req.OutwardDCItemId = 0;
                                                req.StageId = Serialnosettinginfo.Result.StageId;
                                                req.ItemName = ItemInfo.Result.ItemName;
                                                req.SKU = ItemInfo.Result.SKU;
                                                // RegisterStockAsync receives the original request,
                                                // the one whose transaction was begun for this row.
                                                var StockResult = await RegisterStockAsync(request, req);
                                                if (StockResult.Status == ResponseStatus.Success)
                                                {
                                                    if (requestTrans.StartedLocal)
                                                        await request.CommitTransactionAsync();
                                                }
                                                else
                                                {
                                                    errorlog.Add(StockResult.Message);
                                                    ErrorCount = ErrorCount + 1;
                                                    if (requestTrans.StartedLocal)
                                                        await request.RollbackTransactionAsync();
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                errorlog.Add("SKU -" + ItemInfo.Result.SKU + " Not Found in GRN - " + GRNNo);
                                                ErrorCount = ErrorCount + 1;
                                                if (requestTrans.StartedLocal)
                                                    await request.RollbackTransactionAsync();
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            errorlog.Add("GRN - " + GRNNo + " not found");
                                            ErrorCount = ErrorCount + 1;
                                            if (requestTrans.StartedLocal)
                                                await request.RollbackTransactionAsync();
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    errorlog.Add("SKU -" + SKU + " Not Found");
                                    ErrorCount = ErrorCount + 1;
                                    if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync();
                                    continue;
                                }
                            }
                            else
                            {
                                errorlog.Add("Serial Number -" + SerialNo + "  already exists");
                                ErrorCount = ErrorCount + 1;
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                continue;
                            }

                        }
                    }
                }
            }
            string errorsdata = String.Join(",", errorlog);
            errorsdata = errorsdata.Replace(",", "\n");
            // The API log is written only when at least one message exists; its ResponseObject
            // holds the messages joined by commas.
            if (errorlog.Count > 0)
            {
                DataApiLog dataApiLogReq = new DataApiLog();
                dataApiLogReq.ErrorCount = ErrorCount;
                dataApiLogReq.TenantName = "";
                dataApiLogReq.StackTrace = "";
                dataApiLogReq.InnerException = "";
                dataApiLogReq.StatusCode = Convert.ToInt32(ResponseStatus.Error);
                errorsdata = String.Join(",", errorlog);
                dataApiLogReq.ResponseObject = errorsdata;
                dataApiLogReq.DataApiLogId = DataApiLogId;
                // A fresh Guid tags each log entry; the tenant id and the identity name go into
                // the two reference columns.
                dataApiLogReq.RefGuid = Guid.NewGuid().ToString();
                dataApiLogReq.RefId = 0;
                dataApiLogReq.ApiName = "Import Serial Numbers";
                dataApiLogReq.ExceptionMessage = "";
                dataApiLogReq.ApiTypeId = Convert.ToInt32(DataAPITypes.BulkUploadUpdate);
                dataApiLogReq.RefColumnName1 = "TenantId";
                dataApiLogReq.RefColumnValue1 = request.Identity.TenantId.ToString();
                dataApiLogReq.RefColumnName2 = "Tenant Name";
                dataApiLogReq.RefColumnValue2 = request.Identity.Name;
                dataApiLogReq.ErrorCount = 0;
                dataApiLogReq.TenantName = "";
                await _dataapiManager.SaveApiLogItemAsync(request, dataApiLogReq);
            }
            // Success is returned whatever happened to individual rows; failures show only through
            // the saved API log.
            return ActionResponse.CreateSuccessResponse("Serial Numbers Imported Successfully");
        }


        /// <summary>
        /// Exposed as the select API saveitemserialnoasync, taking itemid, dcid, serialno and
        /// dcitemid as its four parameters.
        /// </summary>
        [SelectMethodAttribute(ApiName = "saveitemserialnoasync", ParamName1 = "itemid", ParamName2 = "dcid", ParamName3 = "serialno", ParamName4 = "dcitemid", AppName = "transact", Description = "scan item serialnos by parentname", ModuleName = "dcs", PackageName = "galmelio", UniqueName = "galmelio_transact_Dcs_saveitemserialnoasync", MethodName = "saveitemserialnoasync")]
        public async Task<SelectResponse<List<Infos.Stock>>> SaveItemSerialNoAsync(SelectRequest request, long ItemId, long DcId, string SerialNo, long DcItemId)
        {
            // Both the Dc and the Dc item must exist; if either is missing, an error response with
            // code 417 is returned before any stock lookup.
            var dcinfo = await GetDcAsync(request, DcId);
            if (dcinfo.Result == null)
            {
                return SelectResponse<List<Infos.Stock>>.CreateErrorResponse("417", "Dc not found");
            }
            var dciteminfo = await GetDcItemAsync(request, DcItemId);
            if (dciteminfo.Result == null)
            {
                return SelectResponse<List<Infos.Stock>>.CreateErrorResponse("417", "DcItem not found");
            }
            var StockInfo = await GetStockbySerialNoAsync(request, SerialNo, 0, 0);
            // Only a serial not yet in stock, on a Dc that is not a transfer, is registered here;
            // every other case goes to ScanItemSerialNosByparentNameAsync.
            if (StockInfo.Result == null && !dcinfo.Result.IsTransfer)
            {
                var _stageManager = DependencyConfig.Resolve<IStageManager>();
                var _appManager = DependencyConfig.Resolve<IAppManager>();
                var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(request, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                var stageinfo = new SelectResponse<Unibase.Platform.Apps.Infos.Stage>();
                // RegisterStockAsync takes an ActionRequest, so one is built that carries only the
                // caller's identity; no transaction is begun here.
                ActionRequest actionRequest = new ActionRequest() { Identity = request.Identity };
                if (serialNumberAppinfo.Result != null)
                {
                    if (dcinfo.Result.DcTypeId == (int)DcTypes.Outward && dcinfo.Result.IsTransfer)
                    {
                        SortList sl = new SortList() { new Sort("stageindex", SortOrder.Desc) };
                        request.SortBy(sl);
                    }
                    // The starting stage comes from GetFirstStageAsync for the installed
                    // serial-numbers app, with 5 passed as its last argument.
                    stageinfo = await _stageManager.GetFirstStageAsync(request, serialNumberAppinfo.Result.InstalledAppId, 5);
                }
                // Unlike the import path, there is no BoM or scan-count check here. Stock type is
                // 1 with no parent, quantity is the Dc item's delivered quantity, and name and SKU
                // come from the Dc item.
                Requests.Stock req = new Requests.Stock();
                req.PackingTypeId = 0;
                req.PackageName = "";
                req.Barcode = "";
                req.SerialNo = SerialNo;
                req.ItemId = ItemId;
                req.InwardDCItemId = DcItemId;
                req.StockStatusId = stageinfo.Result.RefStatusId;
                req.Packs = 0;
                req.PurchasePrice = 0;
                req.SalesPrice = 0;
                req.Quantity = dciteminfo.Result.In_DeliveredQty;
                req.CurrentWarehouseId = dcinfo.Result.BranchId;
                req.CurrentInchargeId = request.Identity.UserId;
                req.OutwardDCItemId = 0;
                req.StageId = stageinfo.Result.StageId;
                req.ItemName = dciteminfo.Result.ItemName;
                req.SKU = dciteminfo.Result.Sku;
                req.CurrentParentId = 0;
                req.CurrentParentName = null;
                req.StockTypeId = 1;
                var StockResult = await RegisterStockAsync(actionRequest, req);
                if (StockResult.Status == ResponseStatus.Success)
                {
                    // The stock is read back by serial number so the response carries the stored
                    // record, returned as a one-element list with count 1.
                    StockInfo = await GetStockbySerialNoAsync(request, SerialNo, 0, 0);
                    List<Infos.Stock> data = new List<Infos.Stock>();
                    data.Add(StockInfo.Result);
                    return SelectResponse<List<Infos.Stock>>.CreateSuccessResponse("0", data, data.Count);
                }
                else
                {
                    return SelectResponse<List<Infos.Stock>>.CreateErrorResponse("417", StockResult.Message);
                }
            }
            else
            {
                // Existing serials and transfer Dcs are handled by the scan routine, and its
                // response is returned unchanged.
                var SerialNoresults = await ScanItemSerialNosByparentNameAsync(request, ItemId, DcId, SerialNo, DcItemId);
                return SerialNoresults;
            }
        }
    }
}
