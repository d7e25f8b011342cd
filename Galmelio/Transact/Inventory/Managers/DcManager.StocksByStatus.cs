/*
 * Reads stock rows linked to Dc items and reports serial-number counts for a Dc item. It also
 * starts coupon generation for a Dc. Most queries take the filter already on the request, add
 * conditions with `&=`, write it back with `request.Filter(exp)` and then call `GetListAsync`.
 * Some methods first load the Dc item through `GetDcItemAsync` to get its `ItemId` or
 * `SerialNoCount`. Two methods rebuild their results as groups: a type-2 stock comes first,
 * followed by the rows whose `CurrentParentId` is that stock's `StockId`.
 */
using DCType = Galmelio.Transact.Inventory.Enums.DcType;
using StageStatusType = Unibase.Data.StageStatuses;
using StockType = Galmelio.Transact.Inventory.Enums.StockType;
using StockStatus = Galmelio.Transact.Inventory.Enums.StockStatus;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Stock = Galmelio.Transact.Inventory.Infos.Stock;
using DcStock = Galmelio.Transact.Inventory.Infos.DcStock;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms;
using System.Net.Http;
using Unibase.Platform.Apps.Infos;
using System.Collections.Generic;
using System;
using Unibase.Data;
using System.Linq;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common;
using Unibase.Platform.Apps;
using Unibase.Data.Attributes;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Requests;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.ActionProviders;
using Unibase.Dependency;
using System.Web;
using System.Data;
using Unibase.Platform.Apps.Requests;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Helpers;
using System.Text.Json;
using System.Text.Json.Nodes;
using Galmelio.CRM;

namespace Galmelio.Transact.Inventory.Managers;
internal partial class DcManager : BaseManager_Ext, IDcManager
{
    #region SelectMethod

    [SelectMethod(ApiName = "getallocatedstocks", ParamName1 = "dcitemid", ParamName2 = "stockstatusid", AppName = AppConstants.TRANSACT, Description = "getallocatedstocks", UniqueName = "galmelio_transact_Dcs_getallocatedstocks", MethodName = "getallocatedstocks", ModuleName = "dcs", PackageName = "galmelio")]
    public async Task<SelectResponse<List<Stock>>> GetAllocatedStocksAsync(SelectRequest request, long DcItemId, int StockStatusId)
    {
        // Starts from the filter the caller already set on the request, so the conditions below
        // narrow it rather than replace it.
        Exp exp = request.Filter();
        // Status 2 matches stock on the Dc item's item and on the Dc item. Any other status
        // matches the Dc item with stock statuses 5, 2 or 1, so `StockStatusId` itself never
        // enters the filter here.
        if (StockStatusId == 2)
        {
            // The Dc item is loaded only to read its `ItemId`.
            var dciteminfo = await GetDcItemAsync(request, DcItemId);
            exp &= Exp.Eq(Stock.Property.ItemId.ToString(), dciteminfo.Result.ItemId);
            exp &= Exp.Eq(Stock.Property.DcItemId.ToString(), DcItemId);
        }
        else
        {
            exp &= Exp.Eq(Stock.Property.DcItemId.ToString(), DcItemId);
            var list = new List<int>();
            list.Add(5);
            list.Add(2);
            list.Add(1);
            exp &= Exp.In(Stock.Property.StockStatusId.ToString(), list);
        }
        // The combined expression must be stored on the request before the query, since
        // `GetListAsync` is given only the request.
        request.Filter(exp);

        var Info = await GetListAsync<Stock>(request);
        var data = new List<Stock>();
        // For status 5 with a pack count other than 1, the list is rebuilt as groups. Each type-2
        // stock is followed by its children, e.g. parent 10 with children 11 and 12 gives [10, 11,
        // 12]. Rows that are not type 2 are added only as children of a type-2 row.
        if (StockStatusId == 5)
        {
            var iteminfo = await GetDcItemAsync(request, DcItemId);
            if (iteminfo.Result.PackCount != 1)
            {
                foreach (var stock in Info.Result)
                {
                    if (stock.StockTypeId == 2)
                    {
                        data.Add(stock);
                        var dt = Info.Result.FindAll(x => x.CurrentParentId == stock.StockId);
                        data.AddRange(dt);
                    }
                }
            }
            else
            {
                // With a pack count of 1, the filtered list is returned unchanged.
                data = Info.Result.ToList();
            }
        }
        else
        {
            data = Info.Result.ToList();
        }
        // `TotalRecords` is the size of the returned list, not a count taken from the database.
        var responseResult = new SelectResponse<List<Stock>>
        {
            Result = data,
            TotalRecords = data.Count,
        };

        return responseResult;
    }

    [SelectMethod(ApiName = "getdeliveredstocks", ParamName1 = "dcitemid", ParamName2 = "stockstatusid", AppName = AppConstants.TRANSACT, Description = "getdeliveredstocks", UniqueName = "galmelio_transact_Dcs_getdeliveredstocks", MethodName = "getdeliveredstocks", ModuleName = "dcs", PackageName = "galmelio")]
    public async Task<SelectResponse<List<Stock>>> GetDeliveredStocksAsync(SelectRequest request, long DcItemId, int StockStatusId)
    {
        Exp exp = request.Filter();
        var data = new List<Stock>();
        var info = new List<Stock>();
        // Only statuses 2 and 9 produce rows. Any other status returns an empty list with
        // `TotalRecords` 0.
        if (StockStatusId == 2 || StockStatusId == 9)
        {
            // Here the filter applies to the `DcStock` link rows of this Dc item rather than to
            // `Stock` itself.
            exp &= Exp.Eq(DcStock.Property.DcItemId.ToString(), DcItemId);
            request.Filter(exp);
            var Info = await GetListAsync<DcStock>(request);
            // Each linked stock is loaded separately, so the number of lookups grows with the
            // number of links.
            foreach (var stockid in Info.Result.Select(x => x.StockId).ToList())
            {
                var stockinfo = await GetStockbyStockIdAsync(request, stockid);
                // For a type-2 stock, its children are fetched and kept only if they are also
                // linked to this Dc item.
                if (stockinfo.Result.StockTypeId == 2)
                {
                    var itemstcokinfo = await GetStocksbyParentStockIdAsync(request, stockid);
                    var dcstockinfo = await GetDcStocksbydcItemIdAsync(request, DcItemId);
                    info = itemstcokinfo.Result.Where(x => dcstockinfo.Result.Exists(y => y.StockId == x.StockId)).ToList();
                    // Children already added earlier, for example as their own link through the
                    // other branch, are removed so they appear once, right after their parent.
                    var data_Exsit = data.Where(x => info.Exists(y => y.StockId == x.StockId)).ToList();
                    if (data_Exsit.Count > 0)
                    {
                        data.RemoveAll(item => data_Exsit.Contains(item));
                    }
                    data.Add(stockinfo.Result);
                    var dt = info.FindAll(x => x.CurrentParentId == stockid);
                    data.AddRange(dt);
                }
                else
                {
                    // The `Where` yields all of `data` when some row already has this `StockId`,
                    // and nothing otherwise. A count of 0 therefore means the stock is not in the
                    // list yet.
                    var Serialno_Exsit = data.Where(x => data.Any(y => y.StockId == stockid)).ToList();
                    if (Serialno_Exsit.Count == 0)
                    {
                        // Unlike the type-2 branch, the children here come from the
                        // status-filtered overload and are not checked against the Dc item's
                        // links.
                        var itemstockinfo = await GetStocksbyParentStockIdAsync(request, stockid, StockStatusId);
                        data.Add(stockinfo.Result);
                        var dt = itemstockinfo.Result.FindAll(x => x.CurrentParentId == stockid);
                        data.AddRange(dt);
                    }
                }
            }

        }
        var responseResult = new SelectResponse<List<Stock>>
        {
            Result = data,
            TotalRecords = data.Count,
        };

        return responseResult;
    }

    [SelectMethod(ApiName = "getactivestocks", ParamName1 = "dcitemid", ParamName2 = "stockstatusid", AppName = AppConstants.TRANSACT, Description = "getactivestocks", UniqueName = "galmelio_transact_Dcs_getactivestocks", MethodName = "getactivestocks", ModuleName = "dcs", PackageName = "galmelio")]
    public async Task<SelectResponse<List<Stock>>> GetActiveStocksAsync(SelectRequest request, long DcItemId, int StockStatusId)
    {
        Exp exp = request.Filter();

        // For status 5 the Dc item supplies only its `ItemId`, and `DcItemId` is reset to 0. The
        // result is then every status-5 stock of that item, whatever its Dc item.
        if (StockStatusId == 5)
        {
            var dciteminfo = await GetDcItemAsync(request, DcItemId);
            exp &= Exp.Eq(Stock.Property.ItemId.ToString(), dciteminfo.Result.ItemId);
            DcItemId = 0;
        }

        // A `DcItemId` of 0, whether passed in or reset above, adds no Dc item condition.
        if (DcItemId != 0)
            exp &= Exp.Eq(Stock.Property.DcItemId.ToString(), DcItemId);

        // Unlike `GetAllocatedStocksAsync`, the status filter here is the `StockStatusId` that was
        // passed in.
        exp &= Exp.Eq(Stock.Property.StockStatusId.ToString(), StockStatusId);
        request.Filter(exp);

        return await GetListAsync<Stock>(request);
    }

    /// <summary>
    /// Returns the status-5 stock of one item, within the request's existing filter.
    /// </summary>
    public async Task<SelectResponse<List<Stock>>> GetAllocatedStocksbyItemIdAsync(SelectRequest request, long ItemId)
    {
        Exp exp = request.Filter();
        exp &= Exp.Eq(Stock.Property.ItemId.ToString(), ItemId);
        var list = new List<int>();
        list.Add(5);
        exp &= Exp.In(Stock.Property.StockStatusId.ToString(), list);
        request.Filter(exp);

        return await GetListAsync<Stock>(request);
    }
    #endregion
    #region ActionMethod


    [ActionMethod(ApiName = "generatecouponforsno", AppName = AppConstants.TRANSACT, Description = "save DcItem", UniqueName = "galmelio_transact_generatecouponforsno", MethodName = "generatecouponforsno", ModuleName = "dc", PackageName = "galmelio")]
    public async Task<ActionResponse<Infos.Dc>> GenerateCouponforSNoAsync(ActionRequest request, Requests.Dc obj)
    {

        // The select request shares the action's `Transaction` and `Identity`, so the reads below
        // run in the same transaction.
        SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

        var dcinfo = await GetDcAsync(srequest, obj.DcId);
        // When the Dc is not completed, the current stage of its install app is looked up with
        // stages sorted by `stageid` descending.
        if (dcinfo.Result.StageStatusId != (int)StageStatusType.Completed)
        {
            IStageManager? _stageManager = DependencyConfig.Resolve<IStageManager>();

            srequest.SortBy(new SortList() { new Sort("stageid", SortOrder.Descending) });
            var stageinfo = await _stageManager.GetFirstStageAsync(srequest, dcinfo.Result.DcInstallAppId, (int)StageStatusType.Current);
            ChangeStage ChangeStage = new ChangeStage
            {
                VersionGuid = dcinfo.Result.VersionGuid,
                OldStageId = dcinfo.Result.DcStageId,
                StageId = stageinfo.Result.StageId,
                InstalledAppId = dcinfo.Result.DcInstallAppId
            };
        }
        GenerateCouponforSNoActionProvider Couponobj = new GenerateCouponforSNoActionProvider();



        // The provider receives `OldId` 0 and the Dc's current `DcStageId` as `NewId`.
        DocPropertyActionObj providerObj = new DocPropertyActionObj
        {
            Versionguid = dcinfo.Result.VersionGuid,
            OldId = 0,
            NewId = dcinfo.Result.DcStageId
        };

        // The provider's response decides the outcome. On error its message is returned with code
        // "1".
        var result = await Couponobj.OnChangedAsync(request, providerObj);

        if (result.Status == ResponseStatus.Error)
        {
            return ActionResponse<Infos.Dc>.CreateErrorResponse("1", result.Message);

        }
        else
        {

            // The success response carries the Dc as it was loaded at the start of this method.
            return ActionResponse<Infos.Dc>.CreateSuccessResponse("You will get notification once coupons generated.", dcinfo.Result);
        }
    }
    #endregion
    #region Selectmethod GetDcSerialNosCountbyDcItemIdAsync

    [SelectMethod(ApiName = "getdcserialnoscountbydcitemid", ParamName1 = "dcitemid", ParamName2 = "dctype", ParamName3 = "istransfer", AppName = AppConstants.TRANSACT, Description = "getdcserialnoscountbydcitemid", UniqueName = "galmelio_transact_Dcs_getdcserialnoscountbydcitemid", MethodName = "getdcserialnoscountbydcitemid", ModuleName = "dcs", PackageName = "galmelio")]
    public async Task<SelectResponse<Stock>> GetDcSerialNosCountbyDcItemIdAsync(SelectRequest request, long DcItemId, int DcType, bool IsTransfer)
    {
        // The Dc item supplies `SerialNoCount`, the expected total.
        var dciteminfo = await GetDcItemAsync(request, DcItemId);
        long ScannedCount = 0;
        var parameters = new List<Parameter>();
        var _dbContext = DependencyConfig.Resolve<IDbContext>();
        // Outward copies, and inward copies that are transfers, count serial-number stocks linked
        // to this Dc item through the dcstocks table. Non-transfer inward copies count stocks
        // whose `inwarddcitemid` is this Dc item and whose status is `Allocated` or `InTransit`.
        // Any other type leaves `ScannedCount` at 0.
        if (DcType == (int)DCType.OutwardCopy || (DcType == (int)DCType.InwardCopy && IsTransfer))
        {


            Exp _exp1 = Exp.Eq("dcs.stocktypeid", (int)StockType.Serial_No);

            _exp1 &= Exp.Eq("dcitemid", DcItemId);

            Exp _onexpression = Exp.EqColumns("ds.stockid", "dcs.stockid ");

            // The inner join on `stockid` counts only stocks that have a matching dcstocks row.
            Select _selectqry = new Select().Columns("count(*)").From("galmeliotransact_stocks dcs").InnerJoin("galmeliotransact_dcstocks ds", _onexpression).Where(_exp1);

            parameters.Add(new Parameter("@DcItemId", DcItemId));

            parameters.Add(new Parameter("@dcs.stocktypeid", (int)StockType.Serial_No));

            var infoList_TotalRecords1 = await _dbContext.GetTableAsync(GetConnectionAsync(request), _selectqry.ToString(), InstructionType.Sql, parameters);
            // The count query returns one row with one column.
            ScannedCount = Convert.ToInt64(infoList_TotalRecords1.Rows[0][0]);
        }
        else if (DcType == (int)DCType.InwardCopy && !IsTransfer)
        {
            var list = new List<int>();
            list.Add((int)StockStatus.Allocated);
            list.Add((int)StockStatus.InTransit);

            Exp _exp1 = Exp.Eq("inwarddcitemid", DcItemId);
            _exp1 &= Exp.In("stockstatusid", list);

            Select _selectqry = new Select().Columns("count(*)").From("galmeliotransact_stocks dcs").Where(_exp1);

            parameters.Add(new Parameter("@inwarddcitemid", DcItemId));
            parameters.Add(new Parameter("stockstatusid", list));

            // This branch sends the parameters produced by the `Select` builder itself.
            var infoList_TotalRecords1 = await _dbContext.GetTableAsync(GetConnectionAsync(request), _selectqry.ToString(), InstructionType.Sql, _selectqry.GetParameters(SqlDialect.Default()));
            if (infoList_TotalRecords1 != null)
            {
                ScannedCount = Convert.ToInt64(infoList_TotalRecords1.Rows[0][0]);
            }
        }

        // Remaining is expected minus scanned, e.g. a `SerialNoCount` of 10 with 4 scanned gives
        // 6. It goes negative when more are scanned than expected, and `Convert.ToInt32` throws
        // `OverflowException` outside the int range.
        var info = new Stock()
        {
            TotalSerialNos = Convert.ToInt32(dciteminfo.Result.SerialNoCount),
            ScannedSerialNos = ScannedCount,
            RemainingSerialNos = Convert.ToInt32(dciteminfo.Result.SerialNoCount - ScannedCount)
        };

        var data = new SelectResponse<Stock>()
        {
            Result = info
        };
        return data;
    }
    #endregion

    #region

    /// <summary>
    /// Returns the in-transit stock of one item at one portal, within the request's existing
    /// filter.
    /// </summary>
    public async Task<SelectResponse<List<Stock>>> GetAllocatedSerialNosbyBranchIdAsync(SelectRequest request, long CurrentPortalId, long ItemId)
    {
        Exp exp = request.Filter();
        exp &= Exp.Eq(Stock.Property.ItemId.ToString(), ItemId);
        exp &= Exp.Eq(Stock.Property.CurrentPortalId.ToString(), CurrentPortalId);
        exp &= Exp.Eq(Stock.Property.StockStatusId.ToString(), (int)StockStatus.InTransit);
        request.Filter(exp);

        return await GetListAsync<Stock>(request);
    }
    #endregion
}
