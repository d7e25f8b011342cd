/*
 * Handles a custom form action that processes stock serial numbers, either for a DC document or
 * for scanned serial-number lists. ExecuteAsync reads the form's DocParameters. If a
 * "galmeliotransact_dcs" entry is present, it takes the transfer flag, ship-to address and DC type
 * from it, and for a non-transfer DC of type 1 it queues serial-number generation through the
 * reminder manager. Otherwise it deletes the default stock row and dispatches on which scan key is
 * in RequestObj to one of the helper methods. Nearly every helper first looks up the first stage
 * of the installed serial-numbers app for a target stock status, then writes that stage and status
 * onto the scanned stock rows.
 */
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Core.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Infos;
using Stock = Galmelio.Transact.Inventory.Infos.Stock;

using DcItem = Galmelio.Transact.Inventory.Infos.DcItem;
using Galmelio.Transact.Inventory.Enums;
using StockTypes = Galmelio.Transact.Inventory.Enums.StockType;
namespace Galmelio.Transact.Inventory.ActionProviders
{
    public class GenerateSerialNoActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Each manager is resolved once per provider instance through the dependency container,
        /// when the object is constructed.
        /// </summary>
        private IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
        private IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
        private ISeriesManager _seriesManager = DependencyConfig.Resolve<SeriesManager>();
        private IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
        private IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

        /// <summary>
        /// Metadata the form framework reads to identify and list this action; AppliedApps holds
        /// the same key as UniqueId.
        /// </summary>
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.GenerateSerialNoActionProvider";
        public string FormActionName => "GenerateSerialNo";
        public string Description => "GenerateSerialNo";
        public int ActionType => (int)FormActions.Custom;
        public UniqueKey UniqueId => Actions.GenerateSerialNo;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.GenerateSerialNo };
        /// <summary>
        /// Returns one of three things: an error for a bad scan, the helper's own response for the
        /// ScanSerialNumber paths, or a success response whose PkValue is the default key or a
        /// stock id that replaced it.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>();
            // A zero default key skips all work, and the method returns success with PkValue 0.
            if (defaultPKValue != 0)
            {
                IDictionary<string, dynamic> dictObj = obj;
                List<DocParameter> docParameters = dictObj["DocParameters"];
                // These defaults stay in place when no DC parameter entry exists, so DctypeId
                // remains 0 and the background generation below cannot start on the scan paths.
                dynamic parameters = "";
                var istransfer = false;
                long BranchId = 0L;
                int DctypeId = 0;
                // Find returns the first DocParameter with this DocType, or null, and the null
                // case selects the scan-handling branch.
                var dcinfo = docParameters.Find(x => x.DocType == "galmeliotransact_dcs");
                if (dcinfo != null)
                {
                    parameters = dcinfo.Parameters;
                    // The dynamic values must convert at runtime to bool, long and int, or the
                    // assignments throw.
                    istransfer = parameters["istransfer"];
                    BranchId = parameters["shiptoaddressid"];
                    DctypeId = parameters["dctypeid"];
                }
                else
                {
                    dictObj = obj;
                    ExpandoObject reqObject = dictObj["RequestObj"];
                    IDictionary<string, object> reqquest = reqObject;
                    // delete default stock object
                    var delete = await BaseManager._repository.DeleteAsync<StockEntity>(request, defaultPKValue);
                    // Only the first matching key is handled, checked in this order:
                    // MasterScanSerialNumber, then ScanFiveStepSerialNo, then ScanSerialNumber.
                    if (reqquest.ContainsKey("MasterScanSerialNumber"))
                    {
                        // ChangeType to object hands back the same string, which is then parsed as
                        // a JSON array of dynamic rows.
                        var data = Convert.ChangeType(reqquest["MasterScanSerialNumber"].ToString(), typeof(Object)).ToString();
                        List<ExpandoObject> Obj = JsonHelper.DeserializeJson<List<ExpandoObject>>(data);
                        if (Obj.Count == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Scan Serial Number");
                        }

                        IDictionary<string, dynamic> SerialnoObj = Obj[0];
                        // The allowed count comes from the first scanned row. For example, if
                        // otherscount is "3" and four rows are scanned, the method returns "Serial
                        // No Count Exceeded 3".
                        long maxcount = Convert.ToInt64(SerialnoObj["otherscount"].ToString());
                        if (Obj.Count > maxcount)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Serial No Count Exceeded " + maxcount);
                        }
                        var info = await UpdateMasterCodeAsync(request, Obj);
                        if (info.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", info.Message);
                        }
                        // The new master stock's id replaces the default key, so the success
                        // response at the end reports it as PkValue.
                        defaultPKValue = info.Result.StockId;

                    }
                    else if (reqquest.ContainsKey("ScanFiveStepSerialNo"))
                    {
                        var data = Convert.ChangeType(reqquest["ScanFiveStepSerialNo"].ToString(), typeof(Object)).ToString();
                        List<ExpandoObject> Obj = JsonHelper.DeserializeJson<List<ExpandoObject>>(data);
                        if (Obj.Count == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Scan Serial Number");
                        }
                        // The result is the stock record of the last row in the list, and its id
                        // becomes PkValue.
                        var info = await Active5StepSerialNosAsync(request, Obj);
                        defaultPKValue = info.Result.StockId;

                    }
                    else if (reqquest.ContainsKey("ScanSerialNumber"))
                    {
                        var data = Convert.ChangeType(reqquest["ScanSerialNumber"].ToString(), typeof(Object)).ToString();
                        // This list is bound to the typed Stock request model rather than to
                        // dynamic rows, because the helpers below set StageId and StockStatusId on
                        // it.
                        List<Galmelio.Transact.Inventory.Requests.Stock> deserializeObj = JsonHelper.DeserializeJson<List<Galmelio.Transact.Inventory.Requests.Stock>>(data);
                        if (deserializeObj.Count == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Scan Serial Number");
                        }
                        var dciteminfo = await _dcManager.GetDcItemAsync(srequest, deserializeObj[0].OutwardDCItemId);

                        // The first row's DcTypeId and IsTransfer decide how the whole list is
                        // handled. A DcTypeId that is neither Issue nor Request falls through to
                        // the generic success response.
                        if (deserializeObj[0].DcTypeId == (int)DcType.Issue)
                        {
                            if (deserializeObj[0].IsTransfer)
                            {
                                return await DeliveredTransferSerialNosAsync(request, deserializeObj);
                            }
                            else
                            {
                                // On this path the default key is passed on as the DC id, for the
                                // DC lookup in DeliveredSerialNosAsync.
                                var dcid = defaultPKValue;
                                return await DeliveredSerialNosAsync(request, dcid, deserializeObj);
                            }
                        }
                        else if (deserializeObj[0].DcTypeId == (int)DcType.Request)
                        {
                            if (deserializeObj[0].IsTransfer)
                            {
                                return await AllocatedTransferSerialNosAsync(request, deserializeObj);
                            }
                            else
                            {
                                return await AllocateSerialNosAsync(request, deserializeObj);
                            }
                        }
                    }
                }
                //send to reminder to run in background
                if (!istransfer && DctypeId == 1)
                {
                    IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                    // This request is built with only the identity, so it carries no Transaction
                    // from the caller into the background task.
                    ActionRequest arequest = new ActionRequest() { Identity = request.Identity };
                    var Dciteminfo = new SelectResponse<List<DcItem>>();
                    long dcid = defaultPKValue;
                    long InstalledAppId = 0;
                    // The DC's items are read now, while the caller's request is still active, and
                    // are passed into the deferred generation.
                    Dciteminfo = await _dcManager.GetDcItemsbydcIdAsync(srequest, dcid);
                    // The lambda runs later under the reminder manager, so the caller gets the
                    // notification message at once instead of waiting for generation.
                    await _reminderManager.RunUnibaseTaskAsync(arequest, "Serial Number Genaration", async () => await GenerateSerialNoAsync(arequest, BranchId, dcid, Dciteminfo), true, InstalledAppId);
                    FormActionResponse returnresponse = new FormActionResponse();
                    returnresponse.Obj = null;
                    returnresponse.PkValue = defaultPKValue;
                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("You will get notification once serial numbers generated", returnresponse);
                }
            }
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Wraps the DC manager's generation call and turns its error message into an
        /// ActionResponse error with code "1".
        /// </summary>
        public async Task<ActionResponse> GenerateSerialNoAsync(ActionRequest request, long BranchId, long DcId, SelectResponse<List<DcItem>> dciteminfo)
        {
            var res = await _dcManager.GenerateSerialNosAsync(request, BranchId, DcId, dciteminfo);
            if (res.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("1", res.Message);
            }
            return ActionResponse.CreateSuccessResponse("You will get notification once serial numbers generated", null);
        }
        /// <summary>
        /// Marks scanned stock as Allocated. StageId becomes the first Allocated stage of the
        /// serial-numbers app, or 0 when the app is not installed or has no such stage.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> AllocateSerialNosAsync(ActionRequest request, List<Galmelio.Transact.Inventory.Requests.Stock> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>();
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.Allocated);
            }
            // Each row's StageId and StockStatusId are changed in place before the whole list goes
            // to UpdateStockAsync in a single call.
            obj.ForEach(e => e.StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId);
            obj.ForEach(e => e.StockStatusId = (int)StockStatus.Allocated);
            ActionResponse<Stock> Stockinfo = await _dcManager.UpdateStockAsync(request, obj);
            if (Stockinfo.Status == ResponseStatus.Error)
            {
                // A failed update becomes a validation error carrying the manager's message.
                return ActionResponse<FormActionResponse>.CreateErrorResponse(((int)ErrorCodes.ValidationError).ToString(), Stockinfo.Message.ToString(), null);
            }
            // On success the response is the newly constructed one with no Result set, and
            // ExecuteAsync returns it to the caller unchanged.
            return controlResult;
        }
        /// <summary>
        /// Same flow as AllocateSerialNosAsync, but with the Delivered status and stage. It also
        /// reads the DC identified by DcId and takes its organization id and name.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> DeliveredSerialNosAsync(ActionRequest request, long DcId, List<Galmelio.Transact.Inventory.Requests.Stock> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>();
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.Delivered);
            }
            obj.ForEach(e => e.StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId);
            obj.ForEach(e => e.StockStatusId = (int)StockStatus.Delivered);
            ActionResponse<Stock> Stockinfo = await _dcManager.UpdateStockAsync(request, obj);
            var dcinfo = await _dcManager.GetDcAsync(srequest, DcId);
            var AssignedTo = 0L;
            var AssignedToName = "";
            if (dcinfo.Result != null)
            {
                AssignedTo = dcinfo.Result.OrganizationId;
                AssignedToName = dcinfo.Result.OrganizationName;
            }
            if (Stockinfo.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(((int)ErrorCodes.ValidationError).ToString(), Stockinfo.Message.ToString(), null);
            }
            return controlResult;
        }
        /// <summary>
        /// Transfer counterpart of DeliveredSerialNosAsync, using the TransferDelivered status and
        /// stage. The DC is read from the first row's DcId, which relies on the caller having
        /// rejected an empty list.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> DeliveredTransferSerialNosAsync(ActionRequest request, List<Galmelio.Transact.Inventory.Requests.Stock> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>();
            var dcinfo = await _dcManager.GetDcAsync(srequest, obj[0].DcId);
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.TransferDelivered);
            }
            obj.ForEach(e => e.StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId);
            obj.ForEach(e => e.StockStatusId = (int)StockStatus.TransferDelivered);
            ActionResponse<Stock> Stockinfo = await _dcManager.UpdateStockAsync(request, obj);
            if (Stockinfo.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(((int)ErrorCodes.ValidationError).ToString(), Stockinfo.Message.ToString(), null);
            }
            return controlResult;
        }
        /// <summary>
        /// Transfer counterpart of AllocateSerialNosAsync. It sets the same Allocated status and
        /// stage and reads the DC from the first row's DcId.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> AllocatedTransferSerialNosAsync(ActionRequest request, List<Galmelio.Transact.Inventory.Requests.Stock> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>();
            var dcinfo = await _dcManager.GetDcAsync(srequest, obj[0].DcId);
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.Allocated);
            }
            obj.ForEach(e => e.StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId);
            obj.ForEach(e => e.StockStatusId = (int)StockStatus.Allocated);
            ActionResponse<Stock> Stockinfo = await _dcManager.UpdateStockAsync(request, obj);
            if (Stockinfo.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(((int)ErrorCodes.ValidationError).ToString(), Stockinfo.Message.ToString(), null);
            }
            return controlResult;
        }
        /// <summary>
        /// Groups scanned stock under one new master stock. The first row's currentparentname
        /// becomes the serial number of a newly registered stock, and every row, including the
        /// first, is then re-parented to that master.
        /// </summary>
        public async Task<ActionResponse<Stock>> UpdateMasterCodeAsync(ActionRequest request, List<ExpandoObject> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.Allocated);
            }
            // The stage is resolved once, before the loop, and reused for every row.
            var StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId;
            ActionResponse<Stock> result = new ActionResponse<Stock>();
            var CurrentParentName = "";
            long CurrentParentId = 0;
            for (int i = 0; i < obj.Count; i++)
            {
                IDictionary<string, dynamic> serialnoObj = obj[i];
                // Each row's stockid is read through its string form, so a non-numeric value makes
                // Convert.ToInt64 throw.
                long stockid = Convert.ToInt64(serialnoObj["stockid"].ToString());
                // The master is created only for the first row, and its SerialNo and StockId feed
                // every later update in the loop.
                if (i == 0)
                {
                    string currentparentname = Convert.ToString(serialnoObj["currentparentname"].ToString());
                    result = await SaveMasterCodeAsync(request, currentparentname, stockid);
                    if (result.Status == ResponseStatus.Error)
                    {
                        // A failed master save ends the method before any stock or coupon row is
                        // updated.
                        return result;
                    }
                    CurrentParentName = result.Result.SerialNo;
                    CurrentParentId = result.Result.StockId;
                }
                // Each row becomes Allocated, is assigned to the calling user, and moves to the
                // warehouse given by the user's branchid setting.
                var stock_values = new Dictionary<string, object>()
                {
                        {"lastupdatedby",request.Identity.UserId},
                        {"lastupdateddate",System.DateTime.UtcNow},
                        {"stageid",StageId},
                        {"stockstatusid",(int)StockStatus.Allocated},
                        {"currentparentid",CurrentParentId},
                        {"currentparentname",CurrentParentName},
                        {"currentinchargeid",request.Identity.UserId},
                        {"CurrentWarehouseId",Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue)}
                };
                // The update targets exactly one stock row, matched on stockid.
                Update stockresult = new Update("galmeliotransact_stocks").Values(stock_values).Where(Exp.Eq("stockid", stockid));
                var updateresult = await BaseManager._repository.ExecuteAsync(request, stockresult);
                var update_values = new Dictionary<string, object>()
                {
                        {"lastupdatedby",request.Identity.UserId},
                        {"lastupdateddate",System.DateTime.UtcNow},
                        {"refid2",CurrentParentId },
                        {"ref2",CurrentParentName }
                };
                // Coupon rows in both coupon tables that reference this stock through refid1 get
                // the master's id and serial number in refid2 and ref2.
                Update couponresult = new Update("GalmelioPaybacks_Coupons").Values(update_values).Where(Exp.Eq("refid1", stockid));
                var Couponresult = await BaseManager._repository.ExecuteAsync(request, couponresult);
                Update Couponactiveresult = new Update("GalmelioPaybacks_Coupons_active").Values(update_values).Where(Exp.Eq("refid1", stockid));
                // Only the master save can end the loop early with an error, so the response
                // returned is always the one from SaveMasterCodeAsync.
                var ActiveCoupon_result = await BaseManager._repository.ExecuteAsync(request, Couponactiveresult);
            }
            return result;
        }
        /// <summary>
        /// Sets every scanned stock row to the Active status, the matching first stage, the calling
        /// user as in-charge and the user's branch as warehouse.
        /// </summary>
        public async Task<SelectResponse<Stock>> Active5StepSerialNosAsync(ActionRequest request, List<ExpandoObject> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            SelectResponse<Stock> info = new SelectResponse<Stock>();
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.Active);
            }
            var StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId;
            // stockid keeps the last row's value after the loop. An empty list would leave it at
            // 0, but ExecuteAsync rejects empty lists before calling.
            long stockid = 0;
            for (int i = 0; i < obj.Count; i++)
            {
                IDictionary<string, dynamic> serialnoObj = obj[i];
                stockid = Convert.ToInt64(serialnoObj["stockid"].ToString());
                var stock_values = new Dictionary<string, object>()
                {
                        {"lastupdatedby",request.Identity.UserId},
                        {"lastupdateddate",System.DateTime.UtcNow},
                        {"stageid",StageId},
                        {"stockstatusid",(int)StockStatus.Active},
                        {"currentinchargeid",request.Identity.UserId},
                        {"CurrentWarehouseId",Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue)}
                };
                Update stockresult = new Update("galmeliotransact_stocks").Values(stock_values).Where(Exp.Eq("stockid", stockid));
                var updateresult = await BaseManager._repository.ExecuteAsync(request, stockresult);

            }
            // Only the last scanned row's stock record is read back, and the caller uses its
            // StockId.
            info =  await _dcManager.GetStockbyStockIdAsync(srequest,stockid);
            return info;
        }
        /// <summary>
        /// Registers a new Allocated, for-sale stock row named SerialNo. It copies item, pack,
        /// quantity, name, SKU and reference data from the existing stock row StockId.
        /// </summary>
        public async Task<ActionResponse<Stock>> SaveMasterCodeAsync(ActionRequest request, string SerialNo, long StockId)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity,
            };
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, (int)StockStatus.Allocated);
            }
            var StageId = (stageinfo.Result == null) ? 0 : stageinfo.Result.StageId;
            // The new row's item details come from this lookup, so it must return a result for the
            // field reads below.
            var stockinfo = await _dcManager.GetStockbyStockIdAsync(srequest, StockId);
            long partitionid = 0;
            IPartitionManager partitionManager = DependencyConfig.Resolve<IPartitionManager>();
            // The partition is chosen by the current UTC date, and partitionid stays 0 when none
            // is found.
            var partResult = await partitionManager.GetPartitionByPartitionDateAsync(srequest, System.DateTime.UtcNow);
            if (partResult.Result != null)
            {
                partitionid = partResult.Result.PartitionId;
            }
            // Price, barcode, packing, parent and in-charge fields start empty or zero, and the
            // warehouse comes from the caller's branchid setting.
            Galmelio.Transact.Inventory.Requests.Stock req = new()
            {
                StockTypeId = (int)StockTypes.ForSale,
                PackingTypeId = 0,
                PackageName = "",
                Barcode = "",
                SerialNo = SerialNo,
                ItemId = stockinfo.Result.ItemId,
                InwardDCItemId = 0,
                StockStatusId = (int)StockStatus.Allocated,
                Packs = (decimal)stockinfo.Result.Packs,
                PurchasePrice = 0,
                SalesPrice = 0,
                Quantity = stockinfo.Result.Quantity,
                CurrentWarehouseId = Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue),
                CurrentParentId = 0,
                CurrentInchargeId = 0,
                OutwardDCItemId = 0,
                StageId = StageId,
                ItemName= stockinfo.Result.ItemName,
                SKU = stockinfo.Result.SKU,
                RefId= stockinfo.Result.RefId,
                PartitionId = partitionid
            };
            var info = await _dcManager.RegisterStockAsync(request, req);
            if (info.Status == ResponseStatus.Error)
            {
                // A registration error is replaced with the fixed message "Error in Master Code",
                // which UpdateMasterCodeAsync and then ExecuteAsync pass on as the error text.
                return ActionResponse<Stock>.CreateErrorResponse("1", "Error in Master Code");
            }
            return info;
        }
    }
}
