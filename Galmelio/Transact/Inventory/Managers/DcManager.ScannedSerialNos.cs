/*
 * Manages the serial-numbered stock rows attached to a dc item: listing the boxes and loose
 * serials scanned against it, listing a box's child serials, reading the delete permission, and
 * removing serials from the item. Stock rows live in galmeliotransact_stocks and are tied to a dc
 * item through link rows in galmeliotransact_dcstocks. Boxes have stocktypeid 2, and their child
 * serials have stocktypeid 1 and point to the box through currentparentid. Both delete actions
 * pick a stock status from the dc's type and transfer flag and look up the first stage for that
 * status in the serial numbers app. They refuse the removal when a transfer dispatch already has
 * stock out for delivery, and otherwise rewrite the affected stock rows before deleting their
 * links.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using DcItem = Galmelio.Transact.Inventory.Infos.DcItem;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// Removes the box stock obj.StockId and its child serials from the dc item obj.DCItemId.
        /// It resets their stock rows, deletes their link rows and recounts the item's scannedqty.
        /// When the stock is not found or its StockTypeId is not 2, nothing is written and the
        /// success response is still returned.
        /// </summary>
        [ActionMethod(AppName = "transact", ApiName = "deleteserialno",  Description="delete serialno", ModuleName = "dc", PackageName = "galmelio", UniqueName = "galmelio_transact_SerialNo_deleteserialno", MethodName = "deleteserialno")]
        public async Task<ActionResponse<Infos.DcStock>> DeleteSerialNoAsync(ActionRequest request, Galmelio.Transact.Inventory.Requests.DcStock obj)
        {
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectRequest srequest = SelectRequest.FromRequest((Request)request);
            // The serial numbers app is looked up by its unique name. Whether it is installed
            // decides if a status is chosen at all, and its InstalledAppId feeds the stage lookup
            // further down.
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            // The dc item is read only to reach its DcId. The dc's DcTypeId and IsTransfer then
            // drive the status, the warehouse and the allocation guard.
            SelectResponse<DcItem> dciteminfo = await this.GetDcItemAsync(srequest, obj.DCItemId);
            SelectResponse<Galmelio.Transact.Inventory.Infos.Dc> dcinfo = await this.GetDcAsync(srequest, dciteminfo.Result.DcId);
            long StageId = 0;
            int StockStatusId = 0;
            // Picks the status written back to the released stock. DcTypeId 1 gives
            // InTransitForTransferIn for a transfer and Shelved otherwise, and DcTypeId 2 gives
            // OutForDelivery. Any other type, or no installed app, leaves 0. For example, DcTypeId
            // 1 with IsTransfer false yields Shelved.
            if (serialNumberAppinfo.Result != null)
            {
                if (dcinfo.Result.DcTypeId == 1)
                {
                    if (dcinfo.Result.IsTransfer) { StockStatusId = (int)Galmelio.Transact.Inventory.Enums.StockStatus.InTransitForTransferIn; }
                    else { StockStatusId = (int)Galmelio.Transact.Inventory.Enums.StockStatus.Shelved; }
                }
                if (dcinfo.Result.DcTypeId == 2)
                {
                    StockStatusId = (int)Galmelio.Transact.Inventory.Enums.StockStatus.OutForDelivery;
                }
            }
            // The warehouse written back defaults to the caller's "branchid" identity setting. For
            // a DcTypeId 1 transfer, the dc's ShipFromAddressId replaces it.
            long BranchId = Convert.ToInt64(((Request)srequest).Identity.GetSetting("branchid").SettingValue);
            if (dcinfo.Result.DcTypeId == 1)
            {
                if (dcinfo.Result.IsTransfer)
                {
                    BranchId = dcinfo.Result.ShipFromAddressId;
                }
            }
            if (dcinfo.Result.DcTypeId == 2)
            {
                // For a DcTypeId 2 transfer, the removal is refused with code 417 while this
                // stock, linked to this dc item, is still in OutForDelivery status. The count
                // query returns 0 when no such row exists.
                if (dcinfo.Result.IsTransfer)
                {
                    //check condition to allow remove item alone
                    Exp onexpression = Exp.EqColumns("galmeliotransact_stocks.stockid", "galmeliotransact_dcstocks.stockid");

                    Exp qryboundaryexp = Exp.Eq("galmeliotransact_dcstocks.DcItemId", obj.DCItemId);
                    qryboundaryexp = qryboundaryexp & Exp.Eq("galmeliotransact_stocks.stockid", obj.StockId);
                    qryboundaryexp = qryboundaryexp & Exp.Eq("galmeliotransact_stocks.stockstatusid", (int)Galmelio.Transact.Inventory.Enums.StockStatus.OutForDelivery);

                    var selectqry = new Select()
                    .Columns("count(galmeliotransact_stocks.stockid) as stockcount")
                    .From("galmeliotransact_stocks").InnerJoin("galmeliotransact_dcstocks", onexpression)
                    .Where(qryboundaryexp);
                    // Each parameter name repeats, after "@", the column text given to Exp.Eq
                    // above, so a change on one side must be matched on the other.
                    List<Parameter> Sparameters = new List<Parameter>();
                    Sparameters.Add(new Parameter("@galmeliotransact_dcstocks.DcItemId", obj.DCItemId));
                    Sparameters.Add(new Parameter("@galmeliotransact_stocks.stockid", obj.StockId));
                    Sparameters.Add(new Parameter("@galmeliotransact_stocks.stockstatusid", (int)Galmelio.Transact.Inventory.Enums.StockStatus.OutForDelivery));
                    long _Count = 0;
                    DataTable SNodt = await GetDataTableAsync(srequest, selectqry, Sparameters);
                    // An empty result leaves the count at 0, so the removal goes ahead.
                    if (SNodt != null && SNodt.Rows.Count > 0)
                        _Count = Convert.ToInt64(SNodt.Rows[0]["stockcount"].ToString());

                    if (_Count > 0)
                        return ActionResponse<Infos.DcStock>.CreateErrorResponse("417", "Serial No is Allocated. You can't Delete");
                }
            }
            // The first stage for the chosen status in the serial numbers app supplies the stageid
            // written to every stock row updated below.
            SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, StockStatusId);
            StageId = stageinfo.Result.StageId;
            // One connection is obtained here and passed to every statement that follows.
            ConnectionInfo connection = base.GetConnectionAsync((Request)request);
            SelectResponse<Galmelio.Transact.Inventory.Infos.Stock> stockinfo = await GetStockbyStockIdAsync(srequest, obj.StockId);
            if (stockinfo.Result != null)
            {
                if (stockinfo.Result.StockTypeId == 2)
                {
                    // Child serials are reset before the box row: both updates join through
                    // galmeliotransact_dcstocks, so the links must still exist when they run, and
                    // the deletes below come after.
                    string updateitemsql = " update galmeliotransact_stocks set stockstatusid=" + StockStatusId.ToString() + ",lastupdateddate=now(),OutwardDcItemId=0,InwardDCItemId=0,currentinchargeid=" + ((Request)request).Identity.UserId.ToString() + ", currentwarehouseid = " + BranchId.ToString() + ",  stageid = " + StageId.ToString() + " from  galmeliotransact_dcstocks tp where tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + obj.DCItemId.ToString() + " and galmeliotransact_stocks.currentparentid=" + obj.StockId.ToString();
                    await _dbContext.ExecuteAsync(connection, updateitemsql, InstructionType.Text);

                    string updatemastersql = " update galmeliotransact_stocks set stockstatusid=" + StockStatusId.ToString() + ",lastupdateddate=now(),OutwardDcItemId=0,InwardDCItemId=0,currentinchargeid=" + ((Request)request).Identity.UserId.ToString() + ", currentwarehouseid = " + BranchId.ToString() + ",  stageid = " + StageId.ToString() + " from  galmeliotransact_dcstocks tp where tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + obj.DCItemId.ToString() + " and galmeliotransact_stocks.stockid=" + obj.StockId.ToString();
                    await _dbContext.ExecuteAsync(connection, updatemastersql, InstructionType.Text);

                    // The subquery selects only link rows for this dc item whose stock has the box
                    // as currentparentid. Children of the box linked to other dc items keep their
                    // links.
                    string deleteitemsql = " delete from galmeliotransact_dcstocks   where dcstockid in(select dcstockid from galmeliotransact_dcstocks tp inner join galmeliotransact_stocks  on tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + obj.DCItemId.ToString() + " and galmeliotransact_stocks.currentparentid = " + obj.StockId.ToString() + ")";
                    await _dbContext.ExecuteAsync(connection, deleteitemsql, InstructionType.Text);

                    string deletemastersql = " delete from galmeliotransact_dcstocks   where dcstockid in(select dcstockid from galmeliotransact_dcstocks tp inner join galmeliotransact_stocks  on tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + obj.DCItemId.ToString() + " and galmeliotransact_stocks.stockid = " + obj.StockId.ToString() + ")";
                    await _dbContext.ExecuteAsync(connection, deletemastersql, InstructionType.Text);

                    // scannedqty is recounted from the links that remain and counts only
                    // stocktypeid 1 rows, so boxes never add to it. For example, after removing a
                    // box with 3 children from an item that also has 2 loose serials linked,
                    // scannedqty becomes 2.
                    string updatescannedsql = "update galmeliotransact_dcitems set scannedqty=tp.scancount,lastupdateddate=now(),lastupdatedby=" + ((Request)request).Identity.UserId.ToString() + " from (select count(*) as scancount from galmeliotransact_stocks dcs inner join galmeliotransact_dcstocks ds on ds.stockid = dcs.stockid where dcs.stocktypeid = 1 and dcitemid = " + obj.DCItemId.ToString() + ") tp where galmeliotransact_dcitems.dcitemid = " + obj.DCItemId.ToString();
                    await _dbContext.ExecuteAsync(connection, updatescannedsql, InstructionType.Text);
                }
            }
            return ActionResponse<Infos.DcStock>.CreateSuccessResponse("Serial Numbers Deleted Successfully", null);
        }
        /// <summary>
        /// Adds a DcItemId equality to whatever filter the request already carries and writes it
        /// back onto the request. The caller's request therefore keeps the narrowed filter after
        /// the call.
        /// </summary>
        public async Task<SelectResponse<List<Infos.Stock>>> GetStocksbyDcItemIdAsync(SelectRequest request, long DcItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.Stock.Property.DcItemId.ToString(), DcItemId);
            request.Filter(exp);
            return await base.GetListAsync<Infos.Stock>(request);
        }
        /// <summary>
        /// Narrows the request's existing filter by ItemId and SerialNo and returns the single
        /// match, leaving the narrowed filter on the request. When nothing matches, an error
        /// response "Failed" / "Serial Number Not Found" is returned instead of an empty result.
        /// </summary>
        public async Task<SelectResponse<Infos.Stock>> GetSerialNobyItemIdandBranchIdAsync(SelectRequest request, long ItemId, long BranchId, string SerialNo)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.Stock.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(Infos.Stock.Property.SerialNo.ToString(), SerialNo);
            request.Filter(exp);
            var info = await base.GetSingleAsync<Infos.Stock>(request);
            if (info.Result != null)
            {
                return info;
            }
            else
            {
                return SelectResponse<Infos.Stock>.CreateErrorResponse("Failed", "Serial Number Not Found");
            }
        }
        /// <summary>
        /// Lists what was scanned against a dc item at the top level: every box linked to it, plus
        /// the loose serials linked to it whose currentparentid is not one of those boxes. For
        /// example, box B with children C1 and C2 and loose serial L, all linked, gives B and L.
        /// GetItemScannedSerialNosAsync then lists C1 and C2 for B.
        /// </summary>
        [SelectMethod(AppName = "transact", ApiName = "getscannedserialnosbydcitemid", ParamName1 = "dcitemid", Description = "get scanned serialnos by dcitemid", ModuleName = "dcs", PackageName = "galmelio", UniqueName = "galmelio_transact_Dcs_getscannedserialnosbydcitemid", MethodName = "getscannedserialnosbydcitemid")]
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Stock>>> GetScannedSerialNosbyDcitemIdAsync(SelectRequest srequest, long DcItemId)
        {
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

            List<Galmelio.Transact.Inventory.Infos.Stock> data = new List<Galmelio.Transact.Inventory.Infos.Stock>();

            // The two UNION ALL branches filter on different stocktypeid values, so a box and a
            // loose serial never come from the same branch. Children of a box in this dc item are
            // excluded by the NOT IN subquery.
            string sql = "select * from (select s.stockid,s.serialno,s.currentparentname,s.currentparentid,s.stocktypeid from galmeliotransact_stocks s inner join " +
                " galmeliotransact_dcstocks dcs on s.stockid = dcs.stockid where stocktypeid = 2 " + " and dcitemid = " + DcItemId.ToString() + ")q" +
                " union  all select s1.stockid,s1.serialno,s1.currentparentname,s1.currentparentid" +
                ",s1.stocktypeid from galmeliotransact_stocks s1 inner join " +
                " galmeliotransact_dcstocks dcs on s1.stockid = dcs.stockid  where dcitemid = " + DcItemId.ToString() +
                " and currentparentid not in (select s.stockid from galmeliotransact_stocks s inner join " +
                " galmeliotransact_dcstocks dcs on s.stockid = dcs.stockid where stocktypeid = 2 " +
                " and dcitemid = " + DcItemId.ToString() + ")" +
                " and stocktypeid = 1 ";
            DataTable res = await GetDataTableAsync(srequest, sql, null);
            if (res != null && res.Rows.Count > 0)
            {
                data = res.Rows.Cast<System.Data.DataRow>().Select(dr =>
                new Galmelio.Transact.Inventory.Infos.Stock
                {
                    StockId = Convert.ToInt64(dr["stockid"]),
                    SerialNo = Convert.ToString(dr["serialno"]),
                    StockTypeId = Convert.ToInt32(dr["stocktypeid"]),
                    CurrentParentId = Convert.ToInt64(dr["currentparentid"]),
                    CurrentParentName = Convert.ToString(dr["currentparentname"]),
                }).ToList();
                // Permissions are attached only to the first list element, and only when rows
                // exist and the serial numbers app is installed. Callers read the delete
                // permission from data[0].
                Unibase.Platform.Data.SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                if (serialNumberAppinfo.Result != null)
                {

                    Unibase.Platform.Data.SelectResponse<Dictionary<string, string>> Permissions = await GetSerialNoDeletePermissionsAsync(srequest, serialNumberAppinfo.Result.InstalledAppId);
                    data[0].Permissions = Permissions.Result;

                }
            }

            // When no rows come back, the result is an empty list with no permissions.
            return new SelectResponse<List<Infos.Stock>> { Result = data };
        }

        /// <summary>
        /// Returns a dictionary with at most one entry: "ShowDeleteSerialNo" mapped to the
        /// PermissionLevel name, found through the app permission named "Show Delete SerialNo". The
        /// dictionary stays empty when the installed app or the permission is not found.
        /// </summary>
        public async Task<SelectResponse<Dictionary<string, string>>> GetSerialNoDeletePermissionsAsync(SelectRequest srequest, long InstalledAppId)
        {
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            Unibase.Platform.Data.SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> AppInfo = await _appManager.GetInstalledAppAsync(srequest, InstalledAppId);
            Dictionary<string, string> values = new Dictionary<string, string>();
            string SystemName = "ShowDeleteSerialNo";
            string SettingName = "Show Delete SerialNo";
            if (AppInfo.Result != null)
            {
                Unibase.Platform.Data.SelectResponse<Unibase.Platform.Data.AppPermission> AppPermissionInfo = await _appManager.GetAppPermissionAsync(srequest, InstalledAppId, SettingName);
                if (AppPermissionInfo.Result != null)
                {
                    // CheckPermissionAsync works from the permission set on the request, so
                    // AppPermissionId must be assigned first. The assignment stays on the caller's
                    // srequest afterwards.
                    srequest.AppPermissionId = AppPermissionInfo.Result.PermissionId;
                    Unibase.Platform.Data.Enums.PermissionLevel permission = await CheckPermissionAsync(srequest);
                    values.Add(SystemName, permission.ToString());
                }
            }
            return new SelectResponse<Dictionary<string, string>> { Result = values };
        }
        /// <summary>
        /// Releases the stocks linked to DcItemId and removes the link rows of StockId. It uses the
        /// same status and stage rules as DeleteSerialNoAsync, but the warehouse always comes from
        /// the branchid setting, with no ship-from override.
        /// </summary>
        [ActionMethod(AppName = "transact", ApiName = "deleteitemserialnoasync",  Description="Delete SerialNo Stage", ModuleName = "dc", PackageName = "galmelio", UniqueName = "galmelio_transact_SerialNo_deleteitemserialnoasync", MethodName = "deleteitemserialnoasync")]
        public async Task<ActionResponse<Galmelio.Transact.Inventory.Infos.Stock>> DeleteItemSerialNoAsync(ActionRequest request, long DcItemId, long StockId)
        {
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            SelectRequest srequest = SelectRequest.FromRequest((Request)request);
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> serialNumberAppinfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
            SelectResponse<DcItem> dciteminfo = await this.GetDcItemAsync(srequest, DcItemId);
            SelectResponse<Galmelio.Transact.Inventory.Infos.Dc> dcinfo = await this.GetDcAsync(srequest, dciteminfo.Result.DcId);
            long StageId = 0;
            int StockStatusId = 0;
            if (serialNumberAppinfo.Result != null)
            {
                if (dcinfo.Result.DcTypeId == 1)
                {
                    if (dcinfo.Result.IsTransfer) { StockStatusId = (int)Galmelio.Transact.Inventory.Enums.StockStatus.InTransitForTransferIn; }
                    else { StockStatusId = (int)Galmelio.Transact.Inventory.Enums.StockStatus.Shelved; }
                }
                if (dcinfo.Result.DcTypeId == 2)
                {
                    StockStatusId = (int)Galmelio.Transact.Inventory.Enums.StockStatus.OutForDelivery;
                }
            }
            SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageinfo = await _stageManager.GetFirstStageAsync(srequest, serialNumberAppinfo.Result.InstalledAppId, StockStatusId);
            StageId = stageinfo.Result.StageId;
            // The guard checks every stock returned for the dc item. For a DcTypeId 2 transfer, a
            // single stock in OutForDelivery is enough to refuse with 417.
            SelectResponse<List<Infos.Stock>> stocksinfo = await this.GetStockbyDCitemAsync(srequest, DcItemId);
            if (stocksinfo.Result != null)
            {
                List<Infos.Stock> stockslist = stocksinfo.Result.Where(x => x.StockStatusId == (int)Galmelio.Transact.Inventory.Enums.StockStatus.OutForDelivery).ToList();
                if (dcinfo.Result.DcTypeId == 2 && dcinfo.Result.IsTransfer && stockslist.Count > 0)
                {
                    return ActionResponse<Infos.Stock>.CreateErrorResponse("417", "Serial No is Allocated. You can't Change Delete");
                }
            }


            // This update touches every stock linked to DcItemId, not only StockId. It resets
            // status, stage, warehouse, in-charge and both dc item ids.
            string sql = " update galmeliotransact_stocks set stockstatusid=" + StockStatusId.ToString() + ",lastupdateddate=now(),OutwardDcItemId=0,InwardDCItemId=0,currentinchargeid=" + ((Request)request).Identity.UserId.ToString() + ", currentwarehouseid = " + Convert.ToInt64(((Request)srequest).Identity.GetSetting("branchid").SettingValue).ToString() + ",  stageid = " + StageId.ToString() + " from galmeliotransact_dcstocks tp where tp.stockid = galmeliotransact_stocks.stockid and tp.dcitemid = " + DcItemId.ToString() + " ";
            ConnectionInfo connection = base.GetConnectionAsync((Request)request);
            await _dbContext.ExecuteAsync(connection, sql, InstructionType.Text);

            // This delete removes every link row of StockId, whichever dc item it belongs to.
            // scannedqty is not recounted here.
            string dcstocksdel = " delete from galmeliotransact_dcstocks  where stockid=" + StockId.ToString() + " ";
            await _dbContext.ExecuteAsync(connection, dcstocksdel, InstructionType.Text);

            return ActionResponse<Infos.Stock>.CreateSuccessResponse("SerialNo Deleted Successfully", null);
        }
        /// <summary>
        /// Lists the child serials of ParentStockId that are linked to DcItemId. The box row itself
        /// is not included unless its own currentparentid equals ParentStockId.
        /// </summary>
        [SelectMethod(AppName = "transact", ApiName = "getitemscannedserialnos", ParamName1 = "dcitemid", ParamName2 = "parentstockid", Description = "get item scanned serialnos", ModuleName = "dcs", PackageName = "galmelio", UniqueName = "galmelio_transact_Dcs_getitemscannedserialnos", MethodName = "getitemscannedserialnos")]
        public async Task<SelectResponse<List<Galmelio.Transact.Inventory.Infos.Stock>>> GetItemScannedSerialNosAsync(SelectRequest srequest, long DcItemId, long ParentStockId)
        {
            List<Galmelio.Transact.Inventory.Infos.Stock> data = new List<Galmelio.Transact.Inventory.Infos.Stock>();

            Exp onexpression = Exp.EqColumns("dct.stockid", "st.stockid");

            Exp exp1 = Exp.Eq("currentparentid", ParentStockId);
            exp1 &= Exp.Eq("dcitemid", DcItemId);
            var selectqry = new Select()
            .Columns("st.stockid,st.serialno,st.currentparentname,st.currentparentid ,st.stocktypeid")
            .From("galmeliotransact_stocks st").InnerJoin("galmeliotransact_dcstocks dct", onexpression)
            .Where(exp1);
            // The query is rendered to SQL text and run with parameters named "@" plus the column
            // text given to Exp.Eq, so the two must stay in step.
            string sql = selectqry.ToString();
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@currentparentid", ParentStockId));
            parameters.Add(new Parameter("@dcitemid", DcItemId));
            DataTable res = await GetDataTableAsync(srequest, sql, parameters);
            // When no rows come back, the empty list created above is returned.
            if (res != null && res.Rows.Count > 0)
                data = res.Rows.Cast<System.Data.DataRow>().Select(dr =>
                new Galmelio.Transact.Inventory.Infos.Stock
                {
                    StockId = Convert.ToInt64(dr["stockid"]),
                    SerialNo = Convert.ToString(dr["serialno"]),
                    StockTypeId = Convert.ToInt32(dr["stocktypeid"]),
                    CurrentParentId = Convert.ToInt64(dr["currentparentid"]),
                    CurrentParentName = Convert.ToString(dr["currentparentname"]),

                }).ToList();

            return new SelectResponse<List<Infos.Stock>> { Result = data };
        }
    }
}
