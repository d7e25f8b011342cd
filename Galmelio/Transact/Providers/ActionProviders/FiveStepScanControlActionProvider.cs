/*
 * Scan action that checks one scanned serial number for an item and activates its stock row when
 * that row is awaiting validation. ExecuteAsync reads serialno, itemid and an optional
 * currentwarehouseid from the scan parameters and looks the stock up through IDcManager. Each
 * blocking stock status becomes a 417 error. For the ValidationRequired status it may first check
 * the linked coupon generation's received quantity, then calls UpdateSerialNoAsync, which finds
 * the first stage of the serial numbers app and writes the stock row back as status 1 at that
 * stage. Successful paths return the looked-up stock as lowercased JSON.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM;
using Galmelio.Transact.Inventory.Infos;

using Galmelio.Transact.Inventory.Managers;

using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Inventory.Enums;
#endregion

namespace Galmelio.Transact.Providers.ActionProviders
{
	public class FiveStepScanControlActionProvider : BaseScanActionProvider, IScanActionProvider
	{
		public string Assembly     { get {  return GetType().AssemblyQualifiedName; } }
        public string ScanActionName { get { return "FiveStepScanControlActionProvider"; } }
		public string Description  { get  { return "FiveStepScanControlActionProvider"; } }
		public int    ActionType   { get  { return 2; } }
        public UniqueKey UniqueId { get { return Actions.FiveStepScanControl; } }

        /// <summary>
        /// Marks one stock row as validated. It resolves the serial numbers app, takes that app's
        /// first stage and updates galmeliotransact_stocks for stockid. It returns an error
        /// response only when the repository update reports Failure; serialno appears only in the
        /// returned messages.
        /// </summary>
        private async Task<SelectResponse<object>> UpdateSerialNoAsync(SelectRequest srequest, long stockid, string serialno)
        {
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<Stage> stageinfo = new SelectResponse<Stage>();

            if (serialNumberAppinfo.Result != null)
            {
                var _stageManager = DependencyConfig.Resolve<IStageManager>();
                // Sorts stages by stageindex ascending so the first stage asked for is the one
                // with the lowest index.
                SortList Sort = new() { new Sort("stageindex", SortOrder.ASC) };
                srequest.SortBy(Sort);
                stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, 1);
            }
            // Falls back to 0 when either the app lookup or the stage lookup produced no result,
            // so the row is still updated, with stageid 0.
            var StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;
            var request = ActionRequest.FromRequest(srequest);
            // The stock row becomes status 1, held by the calling user in that user's branch, with
            // both the update and validation timestamps in UTC.
            Dictionary<string, object> stock_values = new()
                       {
                                 { "lastupdatedby", request.Identity.UserId },
                                 { "lastupdateddate", DateTime.UtcNow },
                                 { "stageid", StageId  },
                                 { "stockstatusid",1 },
                                 { "currentinchargeid",request.Identity.UserId },
                                 { "CurrentWarehouseId",Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue) },
                                 { "validationdate",DateTime.UtcNow }
                                 };
            // The Where clause limits the update to the single stockid passed in.
            Update stockresult = new Update("galmeliotransact_stocks")
                 .Values(stock_values)
                .Where(Exp.Eq("stockid", stockid));
            ActionResponse result = await _repository.ExecuteAsync(request, stockresult);
            if (result.Status == ResponseStatus.Failure)
            {
                return SelectResponse<object>.CreateErrorResponse("417", serialno + "-" + "Not Validated, Please try again");
            }
            return SelectResponse<object>.CreateSuccessResponse(serialno + "-" + "Not Validated, Please try again", null, 0);
        }

        /// <summary>
        /// Returns a 417 error for each blocking status listed in the switch and for a failed
        /// lookup or update. A status not named in the switch reaches default and succeeds without
        /// touching the stock row.
        /// </summary>
        public async Task<SelectResponse<ScanActionResult>> ExecuteAsync(SelectRequest srequest, ScanActionObject obj)
		{
			Dictionary<string, string> ParameterList = obj.ParameterList;
			SelectResponse<object> controlResult = new(); 
			List<Stock> list = new();
            IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();

            Dictionary<string, string> paramerter = ParameterList;
            long BranchId = 0;
            // The warehouse is optional: without currentwarehouseid the lookup is made with
            // BranchId 0.
            if (ParameterList.ContainsKey("currentwarehouseid"))
            {
                BranchId = Convert.ToInt64(paramerter["currentwarehouseid"]);
            }
            // serialno and itemid are required: a missing key throws KeyNotFoundException, and a
            // non-numeric itemid makes Convert.ToInt64 throw FormatException.
            string SerialNo = paramerter["serialno"];
            string deserializeObj = "";
            long ItemId = Convert.ToInt64(paramerter["itemid"]);

            // Any status other than Success goes to the else branch, which returns the manager's
            // message prefixed with the serial number.
            SelectResponse<Stock> serialinfo = await _dcManager.GetSerialNobyItemIdandBranchIdAsync(srequest, Convert.ToInt64(ItemId), BranchId, SerialNo);
            List<Parameter> parameters = new List<Parameter>();
            if (serialinfo.Status == ResponseStatus.Success)
            {
                list.Add(serialinfo.Result);
                // The whole JSON text is lowercased, property names and values alike, so a serial
                // AB12 appears as ab12 in ScanResult.
                deserializeObj = JsonSerializer.Serialize<List<Stock>>(list).ToLower();
                // Compares the stored status id with the StockStatus values cast to int.
                switch (serialinfo.Result.StockStatusId)
                {
                    case (int)StockStatus.Active:
                        {
                                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is  Active ");
                        }
                    case (int)StockStatus.Delivered:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is  Delivered ");
                        }
                    case (int)StockStatus.Damaged:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is  Damaged ");
                        }
                    case (int)StockStatus.Missing:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is Already Missing ");
                        }
                    case (int)StockStatus.Allocated:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is  Allocated ");
                        }
                    case (int)StockStatus.Expired:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is  Expired ");
                        }
                    case (int)StockStatus.Void:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is Void ");
                        }
                    case (int)StockStatus.Transfer:
                        {
                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number is Transfer ");
                        }
                    // Only this status leads to an update. A nonzero RefId is used as the coupon
                    // generation id, whose received quantity must be checked first; a RefId of 0
                    // skips that check.
                    case (int)StockStatus.ValidationRequired:
                        {
                            if(serialinfo.Result.RefId != 0)
                            {
                                var selectsql = "select QuantityReceived from vw_galmeliopaybacks_coupongenerationinfo where coupongenerationid=@coupongenerationid";
                                
                                var sql = new Select().FromQuery(selectsql).AllColumns();
                                parameters.Add(new("@coupongenerationid", serialinfo.Result.RefId));                                  
                                IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
                                // Runs the raw SQL with @coupongenerationid bound as a parameter
                                // instead of written into the text.
                                var infoList_TotalRecords1 = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), sql.ToString(), InstructionType.Sql, parameters);
                                if (infoList_TotalRecords1 != null)
                                {
                                    if (infoList_TotalRecords1.Rows.Count > 0)
                                    {
                                        // Reads only QuantityReceived from the first row. A value
                                        // of 0 means no coupons have been received yet, so
                                        // validation is refused; a value of 50, for example,
                                        // passes and the stock is updated.
                                        if (Convert.ToInt64(infoList_TotalRecords1.Rows[0][0]) == 0)
                                        {
                                            return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Cannot use the coupon before receiving coupons");
                                        }
                                        else
                                        {
                                            SelectResponse<object> res = await UpdateSerialNoAsync(srequest, serialinfo.Result.StockId, serialinfo.Result.SerialNo);
                                            if (res.Status == ResponseStatus.Failure)
                                            {
                                                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", serialinfo.Result.SerialNo + "-" + "Not Validated, Please try again");
                                            }
                                            // Leaves the switch after a successful update and
                                            // reaches the shared success return at the end.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A RefId with no row in the view is reported as not
                                        // found.
                                        return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number not found");
                                    }
                                }
                                else
                                {
                                    return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + "Serial Number not found");
                                }
                            }
                            else
                            {
                                // No coupon link, so the stock is updated straight away.
                                SelectResponse<object> res = await UpdateSerialNoAsync(srequest, serialinfo.Result.StockId, serialinfo.Result.SerialNo);
                                if (res.Status == ResponseStatus.Failure)
                                {
                                    return SelectResponse<ScanActionResult>.CreateErrorResponse("417", serialinfo.Result.SerialNo + "-" + "Not Validated, Please try again");
                                }
                                else
                                {
                                    SelectResponse<object> respone = new()
                                    {
                                        Result = deserializeObj,
                                        TotalRecords = serialinfo.TotalRecords,

                                    };
                                    // ScanResult shows the stock as it was before the update,
                                    // because deserializeObj was built from the lookup result.
                                    return SelectResponse<ScanActionResult>.CreateSuccessResponse("Sucess", new ScanActionResult { ScanResult = deserializeObj }, serialinfo.TotalRecords);
                                }
                            }
                        }
                    // Reached by any status not listed above; the method then returns success with
                    // no update.
                    default:
                        {
                            break;
                        }
                }

            }
            else
            {
                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", SerialNo + "-" + serialinfo.Message.ToString());
            }

            SelectResponse<object> response = new()
            {
                Result = deserializeObj,
                TotalRecords = serialinfo.TotalRecords,

            };
            // Shared success return for the default case and for a coupon-checked update.
            return SelectResponse<ScanActionResult>.CreateSuccessResponse("Sucess", new ScanActionResult { ScanResult = deserializeObj }, serialinfo.TotalRecords);
        }
    }
}
