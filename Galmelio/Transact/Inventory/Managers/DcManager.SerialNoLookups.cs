/*
 * Serial-number lookups and stage changes for stock on Dc items, as part of DcManager. Each lookup
 * ANDs equality conditions onto the filter already in the SelectRequest, writes it back with
 * request.Filter, and queries Stock or DcStock rows through the base manager. When the scanned
 * serial is missing or in the wrong StockStatusId, it returns a platform error response with a
 * message. Stocks with StockTypeId 2 act as parents, and their children, matched by
 * CurrentParentId, are placed right after them. ChangeSerialNoStageAsync resets the stocks linked
 * to a Dc item to a status and first stage chosen from the Dc's type and transfer flag, then
 * deletes those link rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : Unibase.Platform.Managers.BaseManager_Ext, IDcManager
    {
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "gettransferserialnobybranchid", AppName = "transact", Description = "gettransferserialnobybranchid", UniqueName = "galmelio_transact_Dcs_gettransferserialnobybranchid", MethodName = "gettransferserialnobybranchid", ModuleName = "dcs", PackageName = "galmelio", ParamName1 = "serialno", ParamName2 = "branchid", ParamName3 = "itemid")]
        public async Task<SelectResponse<List<Infos.Stock>>> GetTransferSerialNobyBranchIdAsync(SelectRequest request
            , string SerialNo
            , long BranchId
            , long ItemId)
        {
            List<Infos.Stock> data = new List<Infos.Stock>();
            // Start from the caller's filter and narrow it to this item and serial.
            Unibase.Data.Expressions.Exp? exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.ItemId.ToString(), ItemId);
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.SerialNo.ToString(), SerialNo);
            request.Filter(exp);
            SelectResponse<Infos.Stock> result = await base.GetSingleAsync<Infos.Stock>(request);
            if (result.Result!=null)
            {
                // A serial that exists in any status other than 9 gets the same message as a
                // missing one.
                if (result.Result.StockStatusId != 9)
                {
                    return SelectResponse<List<Infos.Stock>>.CreateErrorResponse("Failed","Serial Number Not Found");
                }
                if (result.Result.StockTypeId == 2)
                {
                    // For a parent stock (type 2), the request filter is set to a status-9
                    // condition alone before the child lookup, replacing the item and serial
                    // match.
                    Unibase.Data.Expressions.Exp? exp1 = Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.StockStatusId.ToString(), 9);
                    request.Filter(exp1);
                    var itemstcokinfo = await this.GetStocksbyParentStockIdAsync(request, result.Result.StockId);
                    data.Add(result.Result);
                    // Keep only direct children, so the list is the parent first and then its
                    // children.
                    List<Infos.Stock> dt = itemstcokinfo.Result.FindAll(x => x.CurrentParentId == result.Result.StockId);
                    data.AddRange(dt);
                }
                else
                {
                    data.Add(result.Result);
                }
            }
            else
            {
                return SelectResponse<List<Infos.Stock>>.CreateErrorResponse("Failed", "Serial Number Not Found");
            }
            // TotalRecords counts the parent plus its children, so a parent with three children
            // gives 4.
            var responseResult = new SelectResponse<List<Infos.Stock>> { Result = data, TotalRecords = data.Count };
            return responseResult;
        }

        /// <summary>
        /// Rebuilds the serial list of one Dc item from its DcStock rows, putting child stocks
        /// right after their parent.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "gettransferedstocks", AppName = "transact", Description = "gettransferedstocks", UniqueName = "galmelio_transact_Dcs_gettransferedstocks", MethodName = "gettransferedstocks", ModuleName = "dcs", PackageName = "galmelio", ParamName1 = "dcitemid")]
        public async Task<SelectResponse<List<Stock>>> GetTransferedStocksAsync(SelectRequest request, long DcItemId)
        {
            Unibase.Data.Expressions.Exp? exp = request.Filter();
            List<Stock> data = new List<Stock>();
            List<Stock> info = new List<Stock>();
            exp &= Unibase.Data.Expressions.Exp.Eq(DcStock.Property.DcItemId.ToString(), DcItemId);
            request.Filter(exp);
            SelectResponse<List<DcStock>> Info = await base.GetListAsync<DcStock>(request);

            // Example: DcStock rows hold stocks 11 and then 10, where 10 is type 2 and 11 is its
            // child on this item. The pass for 11 adds 11 and any children it has. The pass for 10
            // finds 11 among its children on the item, removes the earlier 11, then adds 10 and
            // 11, giving [10, 11].
            foreach (long stockid in Info.Result.Select(x => x.StockId).ToList())
            {
                var stockinfo = await this.GetStockbyStockIdAsync(request, stockid);
                if (stockinfo.Result.StockTypeId==2)
                {
                    var itemstcokinfo = await this.GetStocksbyParentStockIdAsync(request, stockid);
                    // The item's DcStock rows are fetched here so that only children also on this
                    // Dc item are kept.
                    var i = await this.GetDcStocksbydcItemIdAsync(request, DcItemId);
                    var dcstockinfo = i;
                    info = itemstcokinfo.Result.Where(x => dcstockinfo.Result.Exists(y => y.StockId == x.StockId)).ToList();
                    // Children added on their own in an earlier pass are removed, so each appears
                    // once, after its parent.
                    List<Stock> data_Exsit = data.Where(x => info.Exists(y => y.StockId == x.StockId)).ToList();
                    if (data_Exsit.Count > 0)
                    {
                        data.RemoveAll(item => data_Exsit.Contains(item));
                    }
                    data.Add(stockinfo.Result);
                    List<Stock> dt = info.FindAll(x => x.CurrentParentId == stockid);
                    data.AddRange(dt);
                }
                else
                {
                    // This list is empty only when no entry in data already has this stock id, so
                    // a stock added earlier as a child is not added twice.
                    List<Stock> Serialno_Exsit = data.Where(x => data.Exists(y => y.StockId == stockid)).ToList();
                    if (Serialno_Exsit.Count == 0)
                    {
                        // A stock that is not type 2 is still added together with any stocks whose
                        // CurrentParentId points to it.
                        var itemstockinfo = await this.GetStocksbyParentStockIdAsync(request, stockid);
                        data.Add(stockinfo.Result);
                        List<Stock> dt = itemstockinfo.Result.FindAll(x => x.CurrentParentId == stockid);
                        data.AddRange(dt);
                    }
                }
        
            }

            var responseResult = new SelectResponse<List<Stock>> { Result = data,TotalRecords=data.Count };
            return responseResult;

        }

        /// <summary>
        /// Looks up the item's serial in status 7 and returns the platform response unchanged when
        /// a row is found.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "getinactiveserialnobyitemidandbranchid", AppName = "transact", Description = "getinactiveserialnobyitemidandbranchid", UniqueName = "galmelio_transact_Dcs_getinactiveserialnobyitemidandbranchid", MethodName = "getinactiveserialnobyitemidandbranchid", ModuleName = "dcs", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "serialno")]
        public async Task<SelectResponse<Stock>> GetInActiveSerialNobyItemIdandBranchIdAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo)
        {
            Unibase.Data.Expressions.Exp? exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.ItemId.ToString(), ItemId);
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.StockStatusId.ToString(), 7);
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.SerialNo.ToString(), SerialNo);
            request.Filter(exp);
            SelectResponse<Infos.Stock> info = await base.GetSingleAsync<Infos.Stock>(request);
            if (info.Result != null)
            {
                return info;
            }
            return SelectResponse<Stock>.CreateErrorResponse("Failed", "Serial Number Not Found");

        }

        /// <summary>
        /// Among active stocks (IsActive 1) for the item and serial, status 1 is returned and
        /// status 7 gets "Please Validate First". Any other status, or no match, gets "Serial
        /// Number Not Found".
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "getactiveserialnobyitemidandbranchid", AppName = "transact", Description = "getactiveserialnobyitemidandbranchid", UniqueName = "galmelio_transact_Dcs_getactiveserialnobyitemidandbranchid", MethodName = "getactiveserialnobyitemidandbranchid", ModuleName = "dcs", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "serialno")]
        public async Task<SelectResponse<Stock>> GetActiveSerialNobyItemIdandBranchIdAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo)
        {
            Unibase.Data.Expressions.Exp? exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.ItemId.ToString(), ItemId);
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.SerialNo.ToString(), SerialNo);
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.IsActive.ToString(), 1);
            request.Filter(exp);
            SelectResponse<Infos.Stock> info = await base.GetSingleAsync<Infos.Stock>(request);
            if (info.Result != null)
            {
                if (info.Result.StockStatusId == 1 || info.Result.StockStatusId == 7)
                {
                    if (info.Result.StockStatusId == 1) return info;
                    else return SelectResponse<Stock>.CreateErrorResponse("Failed", "Please Validate First");
                }
            }
            return SelectResponse<Stock>.CreateErrorResponse("Failed", "Serial Number Not Found");

        }

        /// <summary>
        /// Returns the scanned serial followed by every status-5 stock of the item whose
        /// CurrentParentName equals that serial.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "getitemserialnosbyparentname", AppName = "transact", Description = "get item serialnos by parentname", UniqueName = "galmelio_transact_Dcs_getitemserialnosbyparentname", MethodName = "getitemserialnosbyparentname", ModuleName = "dcs", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "serialno")]
        public async Task<SelectResponse<List<Stock>>> GetItemSerialNosByparentNameAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo)
        {
            List<Stock> List = new List<Stock>();
            Unibase.Data.Expressions.Exp? exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.ItemId.ToString(), ItemId);
            exp &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.SerialNo.ToString(), SerialNo);
            request.Filter(exp);

            SelectResponse<Infos.Stock> result = await base.GetSingleAsync<Infos.Stock>(request);
            List.Add(result.Result);
            if (result.Result==null)
            {
                return SelectResponse<List<Stock>>.CreateErrorResponse("Failed","SerialNo Not Found");
            }
            // A serial in any status other than 5 is rejected with a scan message and is not
            // expanded.
            if (result.Result.StockStatusId != 5)
            {
                return SelectResponse<List<Stock>>.CreateErrorResponse("Failed", "Please Scan Allocated Serial Number");
            }
            Unibase.Data.Expressions.Exp? exp1 = request.Filter();
            exp1 &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.ItemId.ToString(), ItemId);
            // Children are matched by the parent's serial text in CurrentParentName, not by a
            // stock id.
            exp1 &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.CurrentParentName.ToString(), SerialNo);
            exp1 &= Unibase.Data.Expressions.Exp.Eq(Infos.Stock.Property.StockStatusId.ToString(), 5);
            request.Filter(exp1);
            SelectResponse<List<Infos.Stock>> info = await base.GetListAsync<Infos.Stock>(request);
            List.AddRange(info.Result);
            return new SelectResponse<List<Stock>> { Result= List } ;

        }
        

        /// <summary>
        /// ANDs the Dc item id onto the caller's filter and lists the matching DcStock rows. The
        /// request keeps this changed filter after the call.
        /// </summary>
        public async Task<SelectResponse<List<DcStock>>> GetDcStocksbydcItemIdAsync(SelectRequest request, long DcItemId)
        {
            var exp = request.Filter();
            exp &= Unibase.Data.Expressions.Exp.Eq(DcStock.Property.DcItemId.ToString(), DcItemId);
            request.Filter(exp);
            return await base.GetListAsync<DcStock>(request);
        }

        /// <summary>
        /// Only obj[0].DcItemId is read, so the list must hold at least one entry. Every stock
        /// linked to that Dc item is reset, not only those in obj.
        /// </summary>
        public async Task<ActionResponse<Stock>> ChangeSerialNoStageAsync(ActionRequest request, List<DcStock> obj)
        {
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<DcItem> dciteminfo = await this.GetDcItemAsync(srequest, obj[0].DcItemId);
            SelectResponse<Dc> dcinfo = await this.GetDcAsync(srequest, dciteminfo.Result.DcId);
            long StageId = 0;
            int StockStatusId = 0;
            // The status stays 0 unless the serial-number app is installed. If it is, DcTypeId 1
            // gives 9 for a transfer and 1 otherwise, and DcTypeId 2 gives 5.
            if (serialNumberAppinfo.Result != null)
            {
                if (dcinfo.Result.DcTypeId == 1)
                {
                    if (dcinfo.Result.IsTransfer == true)
                    {
                        StockStatusId = 9;
                    }
                    else
                    {
                        StockStatusId = 1;
                    }
                }
                if (dcinfo.Result.DcTypeId == 2)
                {
                    StockStatusId = 5;
                }
            }

            // The stage written to the stocks is the app's first stage for the chosen status.
            SelectResponse<Stage> stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, StockStatusId);
            StageId = stageinfo.Result.StageId;
            var stocksinfo = await GetStockbyDCitemAsync(srequest, obj[0].DcItemId);
            if (stocksinfo.Result != null)
            {
                var stockslist = stocksinfo.Result.Where(x => x.StockStatusId == 5).ToList();
                // For a transfer with DcTypeId 2, any stock on the item still in status 5 stops
                // the whole change with a 417 error before anything is written.
                if (dcinfo.Result.DcTypeId == 2 && dcinfo.Result.IsTransfer == true && stockslist.Count > 0)
                {
                    return ActionResponse<Stock>.CreateErrorResponse("417", "Serial No is Allocated. You can't Change Stage to Void");
                }
            }

            // Updates every stock joined through a dcstocks row for this Dc item. It sets the new
            // status and stage, zeroes the inward and outward Dc item links, and makes the
            // requesting user the incharge and the branchid setting the warehouse.
            var itemmaster_sql = " update galmeliotransact_stocks set stockstatusid="+StockStatusId.ToString()+ ",lastupdateddate=now(),OutwardDcItemId=0,InwardDCItemId=0,currentinchargeid=" + request.Identity.UserId.ToString() + ", currentwarehouseid = " + Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue).ToString() + ",  stageid = "+StageId.ToString()+" from galmeliotransact_dcstocks tp where tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + obj[0].DcItemId.ToString() + " ";
            var connection = base.GetConnectionAsync(request);
            await BaseManager._dbContext.ExecuteAsync(connection, itemmaster_sql, Unibase.Data.Enums.InstructionType.Text);
            // The link rows are deleted only after the update, because the update finds its stocks
            // through these rows.
            var dcstocksdel = " delete from galmeliotransact_dcstocks  where dcitemid=" + obj[0].DcItemId.ToString() + " ";
            await BaseManager._dbContext.ExecuteAsync(connection, dcstocksdel, Unibase.Data.Enums.InstructionType.Text);
            return ActionResponse<Stock>.CreateSuccessResponse("SerialNo Deleted Successfully");
        }
    }
}
