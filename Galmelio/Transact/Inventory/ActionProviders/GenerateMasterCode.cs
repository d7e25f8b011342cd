/*
 * Groups scanned serialized stock under a newly registered parent stock record. ExecuteAsync reads
 * the MasterScanSerialNumber JSON list from the request object and checks that it is not empty and
 * within the otherscount limit taken from its first entry. It then calls UpdateMasterCodeAsync,
 * which registers the parent once through SaveMasterCodeAsync and points every scanned stock row
 * at it. The parent's StockId becomes the form's primary key value. When the key is absent, the
 * request's default key value is returned unchanged.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using System.Dynamic;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Series.Infos;
using System.Collections.Generic;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Infos;
using Unibase.Dependency;
using Unibase.Platform.Series.Managers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.Forms;

using Galmelio.Transact.Inventory.Requests;
using Unibase.Core.Helpers;
using System.Linq;
using Stock = Galmelio.Transact.Inventory.Infos.Stock;
using StockTypeEnum = Galmelio.Transact.Inventory.Enums.StockType;
using StockStatusEnum = Galmelio.Transact.Inventory.Enums.StockStatus;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Form action provider registered under Actions.GenerateMasterCode, which also appears as its
    /// only applied app.
    /// </summary>
    public class GenerateMasterCode : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.GenerateMasterCode";
        public string FormActionName => "GenerateMasterCode";
        public string Description => "GenerateMasterCode";
        public int ActionType => 1;
        public UniqueKey UniqueId => Actions.GenerateMasterCode;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.GenerateMasterCode };
        /// <summary>
        /// Each manager is resolved from DependencyConfig when the provider instance is
        /// constructed, and is shared by all three methods.
        /// </summary>
        IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
        IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
        ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
        IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
        IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var pkValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var pkId = providerObject.DefaultPKValue;

            SelectRequest srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;

            var controlResult = new ActionResponse<ExpandoObject>();
            IDictionary<string, object> reqquest = obj;
            // Without this key nothing is saved, and the default primary key value is returned as
            // the result.
            if (reqquest.ContainsKey("MasterScanSerialNumber"))
            {
                var data = reqquest["MasterScanSerialNumber"].ToString();

                // Each element is one scanned serial entry, and must carry at least stockid,
                // currentparentname and otherscount.
                List<ExpandoObject> Obj = JsonHelper.DeserializeJson<List<ExpandoObject>>(data);
                if (Obj.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Scan Serial Number");
                }
                IDictionary<string, object> SerialnoObj = Obj[0];
                // Only the first entry's otherscount sets the limit. For example, otherscount 3
                // with four entries fails with "Serial No Count Exceeded 3", while exactly three
                // entries pass.
                long maxcount = Convert.ToInt64(SerialnoObj["otherscount"].ToString());
                if (Obj.Count > maxcount)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Serial No Count Exceeded " + maxcount);
                }

                var info = await UpdateMasterCodeAsync(request, Obj);
                if (info.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", info.Message);
                }
                // The form's key switches from the default value to the newly registered parent
                // stock.
                pkId = info.Result.StockId;
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = null;
            formAction_res.PkValue = pkId;

            // The success message is a single space, and Obj is left null.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse(" ", formAction_res);
        }

        /// <summary>
        /// Registers one new stock record to act as the parent. It copies the item, packs,
        /// quantity, names and RefId from the stock given by StockId, and gives it the supplied
        /// serial number.
        /// </summary>
        public async Task<ActionResponse<Stock>> SaveMasterCodeAsync(ActionRequest request, string SerialNo, long StockId)
        {


            SelectRequest srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;

            // The stage comes from the serial-numbers app's first stage. If the app is not
            // installed or has no such stage, StageId stays 0.
            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, 5);
            }
            long StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;

            // This existing stock is only a template. Its fields are copied into the new record,
            // and the record itself is not changed here.
            SelectResponse<Stock> stockinfo = await _dcManager.GetStockbyStockIdAsync(srequest, StockId);
            // check time bound
            long partitionid = 0;
            var partitionManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IPartitionManager>();
            // The partition is matched to the current UTC date. If none matches, PartitionId is
            // stored as 0.
            var partResult = await partitionManager.GetPartitionByPartitionDateAsync(srequest, DateTime.UtcNow);
            if (partResult.Result != null)
            {
                partitionid = partResult.Result.PartitionId;
            }

            // The new parent is always Serialized and Available, has no parent or incharge of its
            // own, and is placed in the warehouse named by the identity's branchid setting.
            Requests.Stock req = new Requests.Stock()
            {
                StockTypeId = (int)StockTypeEnum.Serialized,
                PackingTypeId = 0,
                PackageName = "",
                Barcode = "",
                SerialNo = SerialNo,
                ItemId = stockinfo.Result.ItemId,
                InwardDCItemId = 0,
                StockStatusId = (int)StockStatusEnum.Available,
                Packs = stockinfo.Result.Packs,
                PurchasePrice = 0,
                SalesPrice = 0,
                Quantity = stockinfo.Result.Quantity,
                CurrentWarehouseId = Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue),
                CurrentParentId = 0,
                CurrentInchargeId = 0,
                OutwardDCItemId = 0,
                StageId = StageId,
                ItemName = stockinfo.Result.ItemName,
                SKU = stockinfo.Result.SKU,
                RefId = stockinfo.Result.RefId,
                PartitionId = partitionid,
                PlantRegisterDate = DateTime.UtcNow

            };

            var info = await _dcManager.RegisterStockAsync(request, req);
            if (info.Status == ResponseStatus.Error)
            {
                // Any registration error is replaced by this generic message, and the underlying
                // error text is not passed on.
                return ActionResponse<Stock>.CreateErrorResponse("1", "Error in Master Code");
            }

            return info;
        }

        /// <summary>
        /// Registers the parent from the first entry, then updates every entry's stock row, the
        /// first included, to sit under that parent with the same stage, status, incharge and
        /// warehouse.
        /// </summary>
        public async Task<ActionResponse<Stock>> UpdateMasterCodeAsync(ActionRequest request, List<ExpandoObject> obj)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;

            var serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();
            if (serialNumberAppinfo.Result != null)
            {
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, 5);
            }
            long StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;

            var result = new ActionResponse<Stock>();
            string CurrentParentName = "";
            long CurrentParentId = 0;
            // The parent is created only when i is 0. Later iterations reuse the CurrentParentId
            // and CurrentParentName captured from that first pass.
            for (int i = 0; i < obj.Count; i++)
            {
                IDictionary<string, object> serialnoObj = obj[i];
                long stockid = Convert.ToInt64(serialnoObj["stockid"].ToString());
                if (i == 0)
                {
                    // The first entry's currentparentname becomes the serial number of the new
                    // parent, and its stockid is the template stock.
                    string currentparentname = Convert.ToString(serialnoObj["currentparentname"].ToString());
                    result = await SaveMasterCodeAsync(request, currentparentname, stockid); // parent
                    if (result.Status == ResponseStatus.Error)
                    {
                        // An error here returns before any stock row is updated.
                        return result;
                    }
                    // The parent name is read back from the saved record rather than the input, so
                    // every child stores the serial number that was actually registered.
                    CurrentParentName = result.Result.SerialNo;
                    CurrentParentId = result.Result.StockId;
                }


                // Both the current and the old parent fields are set to the new parent, and the
                // acting user becomes lastupdatedby and currentinchargeid.
                Dictionary<string, object> stock_values = new Dictionary<string, object>
                {
                    { "lastupdatedby",request.Identity.UserId },
                    { "lastupdateddate",DateTime.UtcNow },
                    { "stageid", StageId},
                    { "stockstatusid", (int)StockStatusEnum.Available},
                    { "currentparentid", CurrentParentId},
                    { "currentparentname", CurrentParentName},
                    { "currentinchargeid", request.Identity.UserId},
                    { "CurrentWarehouseId", Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue)},
                    { "oldparentid", CurrentParentId},
                    { "oldparentname", CurrentParentName},
                    { "plantregisterdate",DateTime.UtcNow},

                };
                // Each statement updates a single galmeliotransact_stocks row, selected by that
                // entry's stockid.
                var stockresult = new Unibase.Data.Sql.Update("galmeliotransact_stocks").Values(stock_values)
                                        .Where(Exp.Eq("stockid", stockid));
                // The response of this update is not read, and the loop moves on to the next entry
                // either way.
                var res = await BaseManager._repository.ExecuteAsync(request, stockresult);

            }
            // Returns the parent registration response. With an empty list this would be a default
            // response, but ExecuteAsync rejects empty lists before calling this method.
            return result;

        }

    }

}
