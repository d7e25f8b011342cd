/*
 * Handles stock actions on delivery challans (DCs): marking one DC item reserved and moving the
 * DC's stage, looking up an inventory ledger setting, reading an average stock value from a
 * database function, and refreshing a stock value report through a stored procedure.
 * StockReservationAsync runs in a fixed order: it reads the DC, updates the item row, re-reads
 * every item of the DC, then picks a stage from the item statuses. The other methods are
 * independent single queries through the shared repository or the base manager's data helpers.
 */
using Galmelio.CRM.Requests;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Dc = Galmelio.Transact.Inventory.Infos.Dc;
using DcItem = Galmelio.Transact.Inventory.Infos.DcItem;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Newtonsoft.Json;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager


    { 
        #region Stock Reservation

        [ActionMethod(ApiName = "stock reservation", AppName = "transact", Description = "stock reservation", UniqueName = "galmelio_transact_update_stockreservation", MethodName = "stockreservationstatus", ModuleName = "dc", PackageName = "galmelio", ParamName1 = "dcid", ParamName2 = "dcitemid")]
        public async Task<ActionResponse> StockReservationAsync(ActionRequest request, long dcId, long dcItemId)
        {
            // One select request built from the action request is reused for the DC lookup, the
            // item reload and the stage lookups.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // Get the DC information
            SelectResponse<Dc> dcInfo = await GetDcAsync(srequest, dcId);
            // A missing DC ends the call with a 404 before anything is written.
            if (dcInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("404", "DcInfo not found.");
            }

            // Update the DC Items
            Dictionary<string, object> reservedValues = new Dictionary<string, object>
            {
                { "lastupdatedby", request.Identity.UserId },
                { "lastupdateddate", DateTime.UtcNow },
                { "dcitemstatusid", 4 }
            };

            // The update filters on dcItemId alone, so it touches at most that one row whatever
            // dcId was passed.
            Update stockResult = new Update("galmeliotransact_dcitems")
                .Values(reservedValues)
                .Where(Exp.Eq("dcitemid", dcItemId));

            ActionResponse result = await _repository.ExecuteAsync(request, stockResult);
            // If the update fails, a 417 is returned and the DC stage is left as it was.
            if (result.Status == ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse("417", result.Message.ToString());
            }

            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            // Retrive DC Items by dcId
            long installedAppId = dcInfo.Result.DcInstallAppId;
            // Items are loaded after the update, so the status 4 just written for dcItemId is part
            // of the counts below.
            List<DcItem> dcItems = (await GetDcItemsbydcIdAsync(srequest, dcId)).Result.ToList();
            // unreserved counts items with status 4, while reserved counts all items of the DC.
            int unreserved = dcItems.Count(item => item.DCItemStatusId == 4);
            int reserved = dcItems.Count();

            // When every item has status 4, the first stage for code 5 is used. For example, 3
            // items with 3 at status 4 take this branch, while 2 of 3 go to the code 2 branch. An
            // empty item list also gives 0 == 0 and takes this branch.
            if (reserved == unreserved)
            {
                // If no stage exists for the code, the stage change is skipped and the method
                // still reports success.
                SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, installedAppId, 5);
                if (stageInfo.Result != null)
                {
                    // Change the stage of the Dc
                    ChangeStage stageReq = new ChangeStage { StageId = stageInfo.Result.StageId, InstalledAppId = installedAppId, OldStageId = dcInfo.Result.DcStageId, VersionGuid = dcInfo.Result.VersionGuid };
                    // OldStageId and VersionGuid come from the DC read at the start, not from a
                    // fresh read after the item update.
                    ActionResponse stageResult = await stageManager.ChangeStageAsync(request, stageReq);
                    if (stageResult.Status == ResponseStatus.Error)
                    {
                        // The item status update has already been executed when this stage error
                        // is returned.
                        return ActionResponse.CreateErrorResponse("417", stageResult.Message.ToString());
                    }
                }
            }
            else
            {
                SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, installedAppId, 2);
                if (stageInfo.Result != null)
                {
                    // Change the stage of the Dc
                    ChangeStage stageReq = new ChangeStage { StageId = stageInfo.Result.StageId, InstalledAppId = installedAppId, OldStageId = dcInfo.Result.DcStageId, VersionGuid = dcInfo.Result.VersionGuid };
                    ActionResponse stageResult = await stageManager.ChangeStageAsync(request, stageReq);
                    if (stageResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", stageResult.Message.ToString());
                    }
                }
            }

            // Success is returned whether or not a stage change was made.
            return ActionResponse.CreateSuccessResponse("StockReserved status changed successfully");
        }

        #endregion

        #region get COG
        /// <summary>
        /// Looks up one inventory ledger setting row for a branch, line of business and setting
        /// type. The three equality conditions are ANDed onto whatever filter the request already
        /// carries.
        /// </summary>
        public async Task<SelectResponse<InventoryLedgerSetting>> GetCOGAsync(SelectRequest srequest, long LobId, long BranchId, int InventorySettingTypeId)
        {
            Exp filterExp = srequest.Filter();
            filterExp &= Exp.Eq(InventoryLedgerSetting.Property.BranchId.ToString(), BranchId);
            filterExp &= Exp.Eq(InventoryLedgerSetting.Property.LobId.ToString(), LobId);
            filterExp &= Exp.Eq(InventoryLedgerSetting.Property.InventoryLedgerSettingTypeId.ToString(), InventorySettingTypeId);

            // The combined filter is written back into srequest, so the caller's request object
            // keeps these conditions after the call.
            srequest.Filter(filterExp);
            return await GetSingleAsync<InventoryLedgerSetting>(srequest);
        }

        [SelectMethod(ApiName = "GetStockValue", ParamName1 = "branchid", ParamName2 = "itemid", ParamName3 = "date", AppName = "transact", Description = "GetStockValue", UniqueName = "galmelio_transact_dc_getstockvalue", MethodName = "getstockvalue", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<decimal>> GetStockValue(SelectRequest srequest, long BranchId, long ItemId, string ToDate)
        {
            // Convert.ToDateTime parses with the current culture, and any time part in the input
            // is kept.
            DateTime todate = Convert.ToDateTime(ToDate);
            // The date is formatted with the invariant culture as yyyy-MM-dd HH:mm:ss, so the text
            // sent in the SQL does not depend on the server culture.
            string sql = "SELECT * from fn_getavgstockvalue(" + ItemId.ToString() + ",1," + BranchId.ToString() + ",'" + todate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "')";
            DataTable stockvalue = await GetDataTableAsync(srequest, sql,null);
            if (stockvalue != null && stockvalue.Rows.Count > 0)
            {
                // Only the first column of the first returned row is read as the stock value.
                decimal Stock = Convert.ToDecimal(stockvalue.Rows[0][0]);
                SelectResponse<decimal> response = new SelectResponse<decimal>();
                response.Result = Stock;
                return response;
            }
            else
            {
                // A null table or zero rows yields a result of 0 rather than an error.
                SelectResponse<decimal> response = new SelectResponse<decimal>();
                response.Result = Decimal.Zero; return response;
            }
        }

        #endregion
        #region Stock Yard
        [ActionMethod(ApiName = "Refresh Stock Value Report", AppName = "transact", Description = "Refresh Stock Value Report", UniqueName = "galmelio_transact_refresh_stockvaluereport", MethodName = "refreshstockvalue", ModuleName = "dc", PackageName = "galmelio", ParamName1 = "fromdate", ParamName2 = "todate")]
        public async Task<ActionResponse> RefreshStockValue(ActionRequest request, string fromdate, string todate)
        {
            // Convert strings to dates
            DateTime FromDate = DateTime.ParseExact(fromdate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Both dates must match yyyy-MM-dd exactly. Parsing happens before the try block, so a
            // FormatException here propagates instead of becoming an error response.
            DateTime ToDate = DateTime.ParseExact(todate, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // Create list of parameters
            var parameters = new List<Parameter>();

            string procedure = "sp_RefreshStockValue";
            parameters.Add(new Parameter("p_fromdate", FromDate.Date));
            parameters.Add(new Parameter("p_todate", ToDate.Date));

            try
            {
                // Execute query
                var result = await _repository.ExecuteProcedureAsync(request, procedure, parameters);

                // A procedure error is returned with an empty error code and the repository's
                // message.
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("", result.Message);
                }

                return ActionResponse.CreateSuccessResponse("StokValue Report Refreshed Successfully");
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the procedure call are turned into a 417 response carrying
                // the exception message.
                return ActionResponse.CreateErrorResponse("417", ex.Message.ToString(), null);
            }
        }
        #endregion
    }
}
