/*
 * Lookup queries for the item manager. Most methods build a filter expression for items, item
 * aliases, products, HSN codes or serial-number series settings. They set that filter on the
 * caller's SelectRequest and pass the request to the base GetSingleAsync or GetListAsync. Only
 * some of them AND the new condition with a filter the request already carries. Two methods
 * instead run raw SQL that totals delivered quantities on delivery documents for one item at one
 * branch and return a single decimal. GetItemSettingAsync loads an item, then rewrites its batch
 * and MRP flags from an order setting fetched through the order manager.
 */
namespace Galmelio.Transact.Inventory.Managers
{
    using System;
    using System.Threading.Tasks;
    using Galmelio.Transact.Inventory.Infos;
    using Unibase.Dependency;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;
    using System.Collections.Generic;
    using Unibase.Data.Expressions;
    using System.Linq;
    using Unibase.Data.Sql;
    using System.Data;
    using Unibase.Data;
    using Unibase.Platform.DataSources.Attributes;
    using Galmelio.Transact.Orders.Infos;
    using Galmelio.Transact.Orders.Managers;

    internal partial class ItemManager : BaseManager, IItemManager
    {
        #region ItemAlias

        /// <summary>
        /// Requires both the item id and the contact id to match, and returns one alias. The filter
        /// built here is set on the request without reading any filter the request already holds.
        /// </summary>
        public async Task<SelectResponse<ItemAlias>> GetItemAliasAsync(SelectRequest request, long itemId, long contactId)
        {

            Exp exp = Exp.Eq(ItemAlias.Property.ItemId.ToString(), itemId);
            exp &= Exp.Eq(ItemAlias.Property.ContactId.ToString(), contactId);

            request.Filter(exp);

            return await GetSingleAsync<ItemAlias>(request);
        }

        public async Task<SelectResponse<List<ItemAlias>>> GetItemAliasListAsync(SelectRequest request, string itemIds, long contactId)
        {

            // The contact condition always applies. When itemIds is null or empty, every alias for
            // the contact is returned.
            Exp exp = Exp.Eq(ItemAlias.Property.ContactId.ToString(), contactId);
            if (!string.IsNullOrEmpty(itemIds))
            {
                // Empty entries from stray commas are dropped, so "5,,7," becomes ["5","7"]. The
                // next line's long.Parse throws a FormatException on any non-numeric entry, which
                // fails the whole call.
                string[] Items = itemIds.Split(',').Where(x=>!string.IsNullOrEmpty(x)).ToArray();
                long[] Item_Ids = Array.ConvertAll(Items, s => long.Parse(s));
                exp &= Exp.In(ItemAlias.Property.ItemId.ToString(), Item_Ids);
            }           
            request.Filter(exp);

            return await GetListAsync<ItemAlias>(request);
        }
        
        public async Task<SelectResponse<Item>> GetItemBySKUAsync(SelectRequest request, string SKU)
        {

            // The caller's existing filter is kept by ANDing the SKU condition onto it, or the SKU
            // condition is used alone when the request has no filter.
            Exp exp = Exp.EqString(Item.Property.SKU.ToString(), SKU);
            exp = request.Filter() == null ? exp : request.Filter() & exp;

            request.Filter(exp);

            return await GetSingleAsync<Item>(request);
        }

        public async Task<SelectResponse<Item>> GetItemBySKUandLobAsync(SelectRequest request, string SKU,long LobId)
        {

            // Both the SKU and the LobId must match. Unlike GetItemBySKUAsync, this compares the
            // SKU with Exp.Eq and does not fold in the request's current filter.
            Exp exp = Exp.Eq(Item.Property.SKU.ToString(), SKU);
            exp &= Exp.Eq(Item.Property.LobId.ToString(), LobId);


            request.Filter(exp);

            return await GetSingleAsync<Item>(request);
        }

        public async Task<SelectResponse<List<Item>>> GetItemsByLobAsync(SelectRequest request,long LobId)
        {
            // Starts from the request's current filter and ANDs the LobId condition onto it, so
            // conditions supplied by the caller still narrow the list.
            Exp exp = request.Filter();

            exp &= Exp.Eq(Item.Property.LobId.ToString(), LobId);
            
            request.Filter(exp);

            return await GetListAsync<Item>(request);
        }

        /// <summary>
        /// Exposed as the "getavailableqty" select API. Returns the branch stock balance of one
        /// item, or, when isdcqty is set, the value of the query's "outward" column. Returns 0 when
        /// no row comes back.
        /// </summary>
        [SelectMethod(ApiName = "Get AvailableQty", AppName = "transact", Description = "Get AvailableQty by ItemId", UniqueName = "unibase_transact_items_getavailableqty", MethodName = "getavailableqty", ModuleName = "items", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "isclaim", ParamName4 = "isdcqty")]
        public async Task<SelectResponse<decimal>> GetAvailableQtyAsync(SelectRequest srequest, long ItemId, long BranchId,bool isclaim, bool isdcqty)
        {
            // fromDate is the current UTC date with the time dropped, made by formatting and
            // re-parsing. toDate is now plus one day minus one second, not the end of today.
            // Called at 14:30 UTC, the window runs from 00:00 today to 14:29:59 tomorrow.
            DateTime date = DateTime.UtcNow;
            DateTime fromDate = Convert.ToDateTime(date.ToString("yyyy/MM/dd"));
            DateTime toDate = DateTime.UtcNow.AddDays(1).AddSeconds(-1);
            int inwardTypeId = 1;
            int outwardTypeId = 2;
            // isclaim switches the delivery document type ids counted from 1 (in) and 2 (out) to 3
            // and 4. Both the opening and the in-window subqueries use these ids.
            if (isclaim)
            {
                inwardTypeId = 3;
                outwardTypeId = 4;
            }
            // Four grouped subqueries are left-joined to the item. The two inward ones sum
            // In_DeliveredQty on documents shipped to the branch, one dated before fromDate
            // (opinward) and one dated within [fromDate, toDate). The two outward ones sum
            // Out_DeliveredQty on documents shipped from the branch, split the same way. Documents
            // whose stage status has refstatusid 1 or 5 are skipped. balance = opinward −
            // opoutward + inward − outward; with 100, 30, 20 and 5 that gives 85. The outer
            // "inward" and "outward" columns are aliases of the opening totals opinward and
            // opoutward. A row only appears for an item of the caller's tenant whose product has
            // InventoryTypeId 1.
            var sqlquery = "select  Galmeliotransact_items.itemId,Galmeliotransact_items.itemname ,galmeliocmn_lobs.lobname, coalesce(opinward.opinward, 0) - coalesce(opoutward.opoutward, 0) as OB, coalesce(opinward.opinward, 0) as inward, coalesce(opoutward.opoutward, 0) as outward, (coalesce(opinward.opinward, 0) - coalesce(opoutward.opoutward, 0) + coalesce(inward.inward, 0) - coalesce(outward.outward, 0)) as balance, Galmeliotransact_items.SKu,Galmeliotransact_items.PackSize,Galmeliotransact_items.PackCount from GalmelioTransact_Products, galmeliocmn_lobs,Galmeliotransact_items left join " +
            " (select Galmeliotransact_items.itemid, sum(opinwarddcitems.In_DeliveredQty) as opinward FROM GalmelioTransact_OrderItems AS inwardoitems RIGHT OUTER JOIN GalmelioTransact_Items INNER JOIN " +
            " GalmelioTransact_Dcs AS opinwarddcs join unibase_stages on unibase_Stages.stageid=opinwarddcs.stageid join unibase_stagestatus on unibase_Stages.stagestatusid=unibase_stagestatus.stagestatusid INNER JOIN GalmelioTransact_DcItems AS opinwarddcitems ON opinwarddcs.DcId = opinwarddcitems.DcId  ON GalmelioTransact_Items.ItemId = opinwarddcitems.ItemId ON inwardoitems.OrderItemId = opinwarddcitems.OrderItemId " +
            " where(opinwarddcs.dctypeid in (@inwardTypeId))  and unibase_stagestatus.refstatusid not in (1,5)  and opinwarddcs.dcDate < @fromdate " +
            " and opinwarddcs.ShipToAddressId = @BranchId " +
            " group by Galmeliotransact_items.itemid " +
            " ) opinward  on (opinward.itemid = Galmeliotransact_items.ItemId) " +
            " left join " +
            " (select Galmeliotransact_items.itemid, sum(inwarddcitems.In_DeliveredQty) as inward FROM GalmelioTransact_OrderItems AS inwardoitems RIGHT OUTER JOIN GalmelioTransact_Items INNER JOIN " +
            " GalmelioTransact_Dcs AS inwarddcs join unibase_stages on unibase_Stages.stageid=inwarddcs.stageid join unibase_stagestatus on unibase_Stages.stagestatusid=unibase_stagestatus.stagestatusid " +
            " INNER JOIN GalmelioTransact_DcItems AS inwarddcitems ON inwarddcs.DcId = inwarddcitems.DcId ON GalmelioTransact_Items.ItemId = inwarddcitems.ItemId ON inwardoitems.OrderItemId = inwarddcitems.OrderItemId " +
            " where(inwarddcs.dctypeid in (@inwardTypeId))  and unibase_stagestatus.refstatusid not in (1,5) and inwarddcs.dcDate >= @fromdate and inwarddcs.dcDate < @toDate " +
            " and inwarddcs.ShipToAddressId = @BranchId " +
            " group by Galmeliotransact_items.itemid " +
            " ) inward on inward.itemid = Galmeliotransact_items.ItemId " +
            " left join " +
            " (SELECT GalmelioTransact_Items.ItemId, SUM(opoutwarddcitems.out_DeliveredQty) AS opoutward FROM " +
            " GalmelioTransact_Dcs AS opoutwarddcs join unibase_stages on unibase_Stages.stageid=opoutwarddcs.stageid join unibase_stagestatus on unibase_Stages.stagestatusid=unibase_stagestatus.stagestatusid" +
            " INNER JOIN GalmelioTransact_DcItems AS opoutwarddcitems ON opoutwarddcs.DcId = opoutwarddcitems.DcId INNER JOIN " +
            " GalmelioTransact_Items ON opoutwarddcitems.ItemId = GalmelioTransact_Items.ItemId LEFT OUTER JOIN GalmelioTransact_OrderItems AS opoutwardoitems ON opoutwarddcitems.OrderItemId = opoutwardoitems.OrderItemId WHERE(opoutwarddcs.DcTypeId IN( @outwardTypeId)) " +
            " and unibase_stagestatus.refstatusid not in (1,5) " +
            " AND (opoutwarddcs.DcDate < @fromdate ) AND(opoutwarddcs.ShipFromAddressId = @BranchId ) GROUP BY GalmelioTransact_Items.ItemId " +
            " ) opoutward " +
            " on opoutward.itemid = Galmeliotransact_items.ItemId " +
            " left join (select Galmeliotransact_items.itemid, sum(outwarddcitems.Out_DeliveredQty) as outward  " +
            " FROM GalmelioTransact_Dcs AS outwarddcs join unibase_stages on unibase_Stages.stageid=outwarddcs.stageid join unibase_stagestatus on unibase_Stages.stagestatusid=unibase_stagestatus.stagestatusid" +
            " INNER JOIN GalmelioTransact_DcItems AS outwarddcitems ON outwarddcs.DcId = outwarddcitems.DcId  INNER JOIN  GalmelioTransact_Items ON outwarddcitems.ItemId = GalmelioTransact_Items.ItemId LEFT OUTER JOIN GalmelioTransact_OrderItems AS outwardoitems ON outwarddcitems.OrderItemId = outwardoitems.OrderItemId " +
            " where outwarddcs.dctypeid in (@outwardTypeId) " +
            " and unibase_stagestatus.refstatusid not in (1,5) " +
            " and outwarddcs.dcDate >= @fromdate and outwarddcs.dcDate <  @toDate and outwarddcs.ShipFromAddressId = @BranchId " +
            " group by Galmeliotransact_items.itemid " +
            " ) outward on outward.itemid = Galmeliotransact_items.ItemId " +
            " where Galmeliotransact_items.ProductId =  GalmelioTransact_Products.ProductId " +
            " and galmeliocmn_lobs.LOBId = GalmelioTransact_Products.LOBId and GalmelioTransact_Products.InventoryTypeId = 1 " +
            " and Galmeliotransact_items.ItemId = @ItemId " +
            " and Galmeliotransact_items.TenantId = @TenantId " +
            " order by Galmeliotransact_items.itemname ";

            // Values are bound by name, not spliced into the SQL text. @TenantId comes from the
            // request identity, so the outer query only matches items of the caller's tenant.
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@ItemId",ItemId));
            parameters.Add(new Parameter("@fromdate", fromDate));
            parameters.Add(new Parameter("@todate", toDate));
            parameters.Add(new Parameter("@BranchId", BranchId));
            parameters.Add(new Parameter("@TenantId", srequest.Identity.TenantId));
            parameters.Add(new Parameter("@inwardTypeId", inwardTypeId));
            parameters.Add(new Parameter("@outwardTypeId", outwardTypeId));

           
            // The raw query is used as the source, and the three columns read back below are named
            // here.
            var sql = new Select().FromQuery(sqlquery).Columns("balance", "itemname", "outward");

            DataTable dt = await GetDataTableAsync(srequest, sql,parameters);
            // new decimal() is 0, which becomes the result when the table is null or empty.
            decimal AvailQty = new decimal();
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is read; ItemId is filtered by equality, so at most one
                    // item matches. coalesce keeps balance and outward non-null, so
                    // Convert.ToDecimal does not meet DBNull. With isdcqty the balance is replaced
                    // by the "outward" column, which is the opening outward total before fromDate.
                    AvailQty = Convert.ToDecimal(dt.Rows[0]["balance"]);
                    if (isdcqty)
                        AvailQty = Convert.ToDecimal(dt.Rows[0]["outward"]);
                    
                }
                

            }
            // A fresh response is built and only Result is set.
            SelectResponse<decimal> response = new SelectResponse<decimal>();
            response.Result = AvailQty;
            return response;
        }
        /// <summary>
        /// Exposed as the "getavailablemrpqty" select API. Returns stock for one MRP record of an
        /// item at a branch, or the outward total when isdcqty is set. Returns 0 when the MRP
        /// record is missing for the item.
        /// </summary>
        [SelectMethod(ApiName = "Get AvailableMRPQty", AppName = "transact", Description = "Get AvailableMRPQty by ItemId", UniqueName = "unibase_transact_items_AvailableMRPQty", MethodName = "getavailablemrpqty", ModuleName = "items", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "mrpid", ParamName4 = "isdcqty")]
        public async Task<SelectResponse<decimal>> GetAvailableMRPQtyAsync(SelectRequest srequest, long ItemId, long BranchId, long MRPId,bool isdcqty)
        {
            // There is no date window, so totals cover all dates. Inward sums In_DeliveredQty on
            // document types 1 and 3 shipped to the branch. Outward sums Out_DeliveredQty on types
            // 2 and 4 shipped from the branch. Both exclude refstatusid 1 and 5, need
            // InventoryTypeId 1, and are grouped per MrpId and ItemId. The plain left join to
            // DcItems can repeat the Mrp row once per document line; distinct collapses those
            // repeats because no selected column comes from that join. Quantity = InQty − OutQty;
            // for example 50 − 12 = 38.
            string sql = "select distinct mrp.MrpId,mrp.Mrp,mrp.ItemId,coalesce( inward.InQty,0) as InQty" + 
" ,coalesce(outward.OutQty,0) as OutQty,coalesce( inward.InQty,0)-coalesce(outward.OutQty,0) as Quantity,mrp.FromDate " +
$" from GalmelioTransact_Mrps as mrp " +
" left join GalmelioTransact_DcItems as dc inner join GalmelioTransact_Dcs on GalmelioTransact_Dcs.dcid = dc.dcid on mrp.MrpId = dc.MrpId "+
$" left join(SELECT        SUM(GalmelioTransact_DcItems.in_DeliveredQty) AS InQty, GalmelioTransact_DcItems.MrpId, GalmelioTransact_DcItems.ItemId " +
$" FROM GalmelioTransact_Items INNER JOIN GalmelioTransact_Products ON GalmelioTransact_Items.ProductId = GalmelioTransact_Products.ProductId INNER JOIN GalmelioCmn_Lobs ON GalmelioTransact_Products.LOBId = GalmelioCmn_Lobs.LobId INNER JOIN GalmelioTransact_Dcs INNER JOIN GalmelioTransact_DcItems ON GalmelioTransact_Dcs.DcId = GalmelioTransact_DcItems.DcId INNER JOIN unibase_Stages ON GalmelioTransact_Dcs.StageId = unibase_Stages.StageId inner join unibase_Stagestatus on unibase_Stagestatus.stagestatusid=unibase_Stages.stagestatusid " +
$" ON GalmelioTransact_Items.ItemId = GalmelioTransact_DcItems.ItemId LEFT OUTER JOIN GalmelioTransact_OrderItems ON GalmelioTransact_DcItems.OrderItemId = GalmelioTransact_OrderItems.OrderItemId "+
$" WHERE(GalmelioTransact_DcItems.ItemId = @ItemId) AND(unibase_Stagestatus.RefStatusId NOT IN(1, 5)) AND(GalmelioTransact_Dcs.DcTypeId IN(1, 3)) AND (GalmelioTransact_Dcs.ShipToAddressId =@BranchId) AND(GalmelioTransact_Products.InventoryTypeId = 1) GROUP BY GalmelioTransact_DcItems.MrpId, GalmelioTransact_DcItems.ItemId) inward on inward.MrpId = mrp.MrpId and inward.ItemId = mrp.ItemId "+ 
$" left join(SELECT coalesce(SUM(GalmelioTransact_DcItems.out_DeliveredQty), 0) AS OutQty, GalmelioTransact_DcItems.MrpId, GalmelioTransact_DcItems.ItemId FROM GalmelioTransact_Dcs INNER JOIN GalmelioTransact_DcItems ON GalmelioTransact_Dcs.DcId = GalmelioTransact_DcItems.DcId INNER JOIN unibase_Stages ON GalmelioTransact_Dcs.StageId = unibase_Stages.StageId inner join unibase_Stagestatus on unibase_Stagestatus.stagestatusid=unibase_Stages.stagestatusid INNER JOIN GalmelioTransact_Items INNER JOIN GalmelioTransact_Products ON GalmelioTransact_Items.ProductId = GalmelioTransact_Products.ProductId INNER JOIN GalmelioCmn_Lobs ON GalmelioTransact_Products.LOBId = GalmelioCmn_Lobs.LobId ON GalmelioTransact_DcItems.ItemId = GalmelioTransact_Items.ItemId LEFT OUTER JOIN GalmelioTransact_OrderItems ON GalmelioTransact_DcItems.OrderItemId = GalmelioTransact_OrderItems.OrderItemId "+
$" WHERE(GalmelioTransact_DcItems.ItemId =@ItemId) AND(unibase_Stagestatus.RefStatusId NOT IN(1, 5)) AND(GalmelioTransact_Dcs.DcTypeId IN(2, 4)) AND (GalmelioTransact_Dcs.ShipFromAddressId = @BranchId) AND(GalmelioTransact_Products.InventoryTypeId = 1) GROUP BY GalmelioTransact_DcItems.MrpId, GalmelioTransact_DcItems.ItemId ) outward "+
$" on outward.MrpId = mrp.MrpId and mrp.ItemId = outward.ItemId where mrp.itemid = @ItemId  and mrp.MrpId =  @MRPId";

            // No tenant parameter is bound here. The query narrows by item, branch and MRP id
            // only.
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@ItemId", ItemId));
            parameters.Add(new Parameter("@BranchId", BranchId));
            parameters.Add(new Parameter("@MRPId", MRPId));

            var sqlquery = new Select().FromQuery(sql).Columns("quantity", "itemid", "OutQty");
            DataTable dt = await GetDataTableAsync(srequest, sqlquery, parameters);
            decimal AvailQty = new decimal();
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // Reads the first row. Quantity and OutQty are both coalesced, so they are
                    // never null. In the example above, isdcqty gives 12 instead of 38.
                    AvailQty = Convert.ToDecimal(dt.Rows[0]["quantity"]);
                    if (isdcqty)
                        AvailQty = Convert.ToDecimal(dt.Rows[0]["OutQty"]);
                }
            }
            SelectResponse<decimal> x = new SelectResponse<decimal>();
            x.Result = AvailQty;
            return x;
        }
        /// <summary>
        /// Exposed as the "getitemsetting" select API. Loads the item, then sets its EnableBatchNo
        /// and EnableMRP flags from the branch's sales or purchase batch setting for the item's
        /// LobId. The changes are made only on the returned object.
        /// </summary>
        [SelectMethod(ApiName = "GetItemSetting", AppName = "transact", Description = "GetItemSetting", UniqueName = "unibase_transact_items_GetItemSetting", MethodName = "getitemsetting", ModuleName = "items", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "type")]
        public async Task<SelectResponse<Item>> GetItemSettingAsync(SelectRequest srequest, long ItemId, long BranchId,int type)
        {
            // If no item is found, Result is null and the response is returned as loaded, with no
            // setting lookup.
            SelectResponse <Item> iteminfo = await GetItemAsync(srequest, ItemId);
            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
            // type 1 selects the purchase setting; any other value, including 0, keeps the sales
            // setting.
            if(type == 1)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";
            }
            // The order manager is resolved from the dependency container on every call, before
            // the item null check.
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            if (iteminfo.Result != null)
            {
                // The setting is looked up by name, the item's LobId and the branch. A missing
                // setting turns both flags off, as the final else below does.
                SelectResponse<OrderSettings> settinginfo = await manager.GetSettingByLobIdAsync(srequest, SettingName, iteminfo.Result.LobId,BranchId);
                if(settinginfo.Result != null)
                {
                    // The batch check comes first. An item with both flags on takes this branch,
                    // so EnableMRP always ends false for it.
                    if (iteminfo.Result.EnableBatchNo)
                    {
                        // Batch stays on only for the exact, case-sensitive value "Batch/MRP". Any
                        // other value turns both flags off.
                        bool batch =settinginfo.Result.SettingValue == "Batch/MRP" ? true:false;
                        if(batch)
                        {
                            iteminfo.Result.EnableBatchNo = true;
                            iteminfo.Result.EnableMRP = false;
                        }
                        else
                        {
                            iteminfo.Result.EnableBatchNo = false;
                            iteminfo.Result.EnableMRP = false;
                        }
                    }
                    else if (iteminfo.Result.EnableMRP)
                    {
                        // Reached only when batch is off. MRP stays on only for the exact value
                        // "MRP"; otherwise both flags are cleared.
                        bool mrp = settinginfo.Result.SettingValue == "MRP" ? true : false;
                        if(mrp)
                        {
                            iteminfo.Result.EnableBatchNo = false;
                            iteminfo.Result.EnableMRP = true;
                        }
                        else
                        {
                            iteminfo.Result.EnableBatchNo = false;
                            iteminfo.Result.EnableMRP = false;
                        }
                    }
                    else
                    {
                        // An item with neither flag set is returned with both explicitly false.
                        iteminfo.Result.EnableBatchNo = false;
                        iteminfo.Result.EnableMRP = false;
                    }
                }
                else 
                {
                    iteminfo.Result.EnableBatchNo = false;
                    iteminfo.Result.EnableMRP = false;
                }
            }
            return iteminfo;
        }
        /// <summary>
        /// Exposed as the "getproduct" select API. The ProductId condition is ANDed with any filter
        /// already on the request, and a single product is returned.
        /// </summary>
        [SelectMethod(ApiName = "getproduct", AppName = "transact", Description = "getproduct", UniqueName = "unibase_transact_items_getproduct", MethodName = "getproduct", ModuleName = "items", PackageName = "galmelio", ParamName1 = "productid")]
        public async Task<SelectResponse<Infos.Product>> GetProductAsync(SelectRequest request, long ProductId)
        {

            Exp exp = Exp.Eq(Infos.Product.Property.ProductId.ToString(), ProductId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;

            request.Filter(exp);

            return await GetSingleAsync<Infos.Product>(request);
        }
        /// <summary>
        /// Matches the product name with Exp.Eq. Any filter already on the request is kept by
        /// ANDing it with the name condition.
        /// </summary>
        public async Task<SelectResponse<Infos.Product>> GetProductbyNameAsync(SelectRequest request, string ProductName)
        {

            Exp exp = Exp.Eq(Infos.Product.Property.ProductName.ToString(), ProductName);
            exp = request.Filter() == null ? exp : request.Filter() & exp;

            request.Filter(exp);

            return await GetSingleAsync<Infos.Product>(request);
        }
        /// <summary>
        /// Exposed as the "gethsncode" select API. Filters on HsnId, combined with any existing
        /// request filter, and returns a single Hsn record.
        /// </summary>
        [SelectMethod(ApiName = "gethsncode", AppName = "transact", Description = "gethsncode", UniqueName = "unibase_transact_items_gethsncode", MethodName = "gethsncode", ModuleName = "items", PackageName = "galmelio", ParamName1 = "hsnid")]
        public async Task<SelectResponse<Hsn>> GetHsnCodeAsync(SelectRequest request, long HsnId)
        {

            Exp exp = Exp.Eq(Hsn.Property.HsnId.ToString(), HsnId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;

            request.Filter(exp);

            return await GetSingleAsync<Infos.Hsn>(request);
        }
        /// <summary>
        /// Returns one serial-number series setting for the item. Any filter already on the request
        /// still applies alongside the ItemId condition.
        /// </summary>
        public async Task<SelectResponse<SNoSeriesSetting>> GetSnoSeriesSettingAsync(SelectRequest request, long ItemId)
        {

            Exp exp = Exp.Eq(SNoSeriesSetting.Property.ItemId.ToString(), ItemId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;

            request.Filter(exp);

            return await GetSingleAsync<Infos.SNoSeriesSetting>(request);
        }

      
        #endregion
    }
}
