/*
 * Works out stock on hand for items at branches from delivered quantities on delivery-document
 * lines, then splits each net quantity into packs and loose pieces using the item's PackCount and
 * PackSize. The availability methods extend the request filter with document type, stage status
 * and inventory type conditions. They then run a summed query over dcitems joined to their
 * documents, stages, stage statuses, items and products, and load the item records with
 * GetItemAsync or GetItemsAsync for the pack figures. When IsClaim is set, document types 3 and 4
 * are counted instead of 1 and 2. The mrpid overload takes its quantity from
 * GetAvailableMRPQtyAsync instead and adds the Mrp from the price-list manager.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.PriceLists.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        /// <summary>
        /// Returns net quantity, packs and pieces for one item at one ship branch. If the query
        /// gives no table or no row, every figure stays zero.
        /// </summary>
        [SelectMethod(ApiName = "Get Item Availability", AppName = "transact", Description = "Get Item AvailableQty by ItemId and branchid", UniqueName = "unibase_transact_items_GetItemAvailability", MethodName = "getitemavailability", ModuleName = "items", PackageName = "galmelio", ParamName1 = "ItemId", ParamName2 = "BranchId", ParamName3 = "IsClaim")]

        public async Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemId, long BranchId,bool IsClaim)

        {
            List<string> groupcolumnList = new List<string>();
            groupcolumnList.Add("ItemId");
          
            // request.Filter() holds the caller's filter, and each condition below is ANDed onto
            // it, so caller filters narrow the result further.
            var exp = request.Filter();

            exp &= Exp.And(Exp.Eq("dci.itemid", ItemId), Exp.Eq("ShipBranchId", BranchId));

            // By default document types 1 and 2 count, lines whose stage status has RefStatusId 1
            // or 5 are left out, and only inventory types 1 and 4 are included.
            long[] DcTypeIds = { 1, 2 }, RefStatusIds = {1,5},InventoryTypeIds = { 1,4 };
            if (IsClaim)
            {
                DcTypeIds = new[] { 3L, 4L };
            }
            exp &= Exp.In("DcTypeId", DcTypeIds);
            exp &= !Exp.In("ss.RefStatusId", RefStatusIds);
            exp &= Exp.In("inventorytypeid", InventoryTypeIds);

            // Net quantity is the sum of in_deliveredqty minus the sum of out_deliveredqty over
            // all matching lines. With no GroupBy the aggregate yields one row even when no line
            // matches, and coalesce turns the empty sums into 0.
            var select = new Select("galmeliotransact_dcitems dci")
                        .InnerJoin("galmeliotransact_dcs dcs", Exp.EqColumns("dcs.dcid", "dci.dcid"))
                        .InnerJoin("unibase_stages st", Exp.EqColumns("st.stageid", "dcs.stageid"))
                        .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "st.stagestatusid"))
                        .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "dci.itemid"))
                        .InnerJoin("galmeliotransact_products pd", Exp.EqColumns("pd.productid", "it.productid"))
                        .Columns("coalesce(sum (dci.in_deliveredqty), 0) - coalesce(sum (dci.out_deliveredqty), 0) as quantity")
                        .Where(exp);
            var result = await GetDataTableAsync(request, select,
               select.GetParameters(SqlDialect.Default()));

            // The item record supplies PackCount (pieces per pack) and PackSize (quantity per
            // piece), as the formulas below use them.
            var iteminfo = await GetItemAsync(request,ItemId);

            // A zero PackCount or PackSize is replaced by 1 on the loaded item object so the
            // divisions below never divide by zero. With both at 1, a whole quantity of 7 gives 7
            // packs and 0 pieces.
            if(iteminfo.Result.PackCount==0)
            {
                iteminfo.Result.PackCount = 1;
            }
            if (iteminfo.Result.PackSize == 0)
            {
                iteminfo.Result.PackSize = 1;
            }

            ItemAvailability info = new ItemAvailability();
            int Packs = 0, TotalPieces = 0; decimal Pieces=0, Quantity=0;
            if (result != null)
            { 
            if (result.Rows.Count > 0)
            {
                    
                    DataRow row = result.Rows[0];
                    Quantity = Convert.ToDecimal(row[0]);
                    // Example: PackCount 10 and PackSize 2 make one pack 20 units, so a quantity
                    // of 46 gives 46 / 20 = 2.3. That is rounded by the request's rule, and the
                    // int cast drops any fraction left, giving 2 packs.
                    Packs = (int)RoundHelper.AwayFromZero(request, Convert.ToDecimal(Quantity) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                    // The remainder after whole packs is 46 − 2 × 10 × 2 = 6, and dividing by
                    // PackSize 2 gives 3 pieces. Pieces stays decimal here and is rounded by the
                    // request's rule.
                    Pieces = RoundHelper.AwayFromZero(request,(Convert.ToDecimal(Quantity) - (Convert.ToDecimal(Packs) * iteminfo.Result.PackCount * iteminfo.Result.PackSize)) / iteminfo.Result.PackSize);
                    // Continuing the example, 10 × 2 + 3 = 23 total pieces. Convert.ToInt32 rounds
                    // any fractional Pieces to the nearest integer, with ties going to the even
                    // number.
                    TotalPieces = Convert.ToInt32((iteminfo.Result.PackCount * Convert.ToDecimal(Packs)) + Convert.ToDecimal(Pieces));
                }
            }
            info = new ItemAvailability();
            info.Packs = Packs;
            info.Pieces = Pieces;
            info.Quantity = Quantity;
            info.TotalPieces = TotalPieces;
            // Only Result is set on this response; no count or message is filled in.
            var dr = new SelectResponse<ItemAvailability>();
            dr.Result = info;
            var data = dr;
            return data;

        }

        /// <summary>
        /// Batch version for comma-separated item ids and branch ids. It returns one entry per item
        /// that GetItemsAsync loads, in that order, with zeros for items that have no matching
        /// lines. Quantities from all the listed branches are added together because grouping is by
        /// item only.
        /// </summary>
        [SelectMethod(ApiName = "getitemsavailability", AppName = "transact", Description = "getitemsavailability", UniqueName = "galmelio_transact_items_getitemsavailability", ParamName1 = "itemids", ParamName2 = "branchids",ParamName3 = "isclaim",MethodName = "getitemsavailability", ModuleName = "items", PackageName = "galmelio")]
        public async Task<SelectResponse<List<ItemAvailability>>> GetItemsAvailabilityAsync(SelectRequest request, string ItemIds, string BranchIds,bool IsClaim)
        {
            ActionRequest arequest = ActionRequest.FromRequest(request);
            List<string> groupcolumnList = new List<string>();
            groupcolumnList.Add("dci.ItemId");

            var exp = request.Filter();
            // Empty segments, as in "5,,7,", are dropped, and long.Parse throws on any non-numeric
            // entry. When no ids remain, no item condition is added and the query covers every
            // item.
            string[] Items_Array = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (Items_Array.Length > 0)
            {
                long[] Item_Ids = Array.ConvertAll(Items_Array, s => long.Parse(s));
                exp &= Exp.In("dci.itemid", Item_Ids);
            }

            // '|' is accepted as a separator as well, so "1|2,3" gives branches 1, 2 and 3. An
            // empty list adds no branch condition.
            string[] Branches_Array = BranchIds.Replace("|", ",").Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (Branches_Array.Length > 0)
            {
                long[] Branch_Ids = Array.ConvertAll(Branches_Array, s => long.Parse(s));
                exp &= Exp.In("ShipBranchId", Branch_Ids);
            }
            long[] DcTypeIds = { 1, 2 }, RefStatusIds = { 1, 5 }, InventoryTypeIds = { 1,4 };
            if(IsClaim)
            {
                DcTypeIds = new[]{ 3L, 4L };
            }
            exp &= Exp.In("DcTypeId", DcTypeIds);
            exp &= !Exp.In("ss.RefStatusId", RefStatusIds);
            exp &= Exp.In("inventorytypeid",InventoryTypeIds);

            // Grouping by dci.ItemId gives one row per item, with a quantity column and an itemid
            // column.
            var select = new Select("galmeliotransact_dcitems dci")
                        .InnerJoin("galmeliotransact_dcs dcs", Exp.EqColumns("dcs.dcid", "dci.dcid"))
                        .InnerJoin("unibase_stages st", Exp.EqColumns("st.stageid", "dcs.stageid"))
                        .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "st.stagestatusid"))
                        .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "dci.itemid"))
                        .InnerJoin("galmeliotransact_products pd", Exp.EqColumns("pd.productid", "it.productid"))
                        .Columns("coalesce(sum (dci.in_deliveredqty), 0) - coalesce(sum (dci.out_deliveredqty), 0) as quantity, dci.itemid")
                        .GroupBy(groupcolumnList.ToArray())
                        .Where(exp);
            var result = await GetDataTableAsync(request, select,
               select.GetParameters(SqlDialect.Default()));

            // The raw ItemIds string is passed on unchanged. The items loaded here, not the query
            // rows, drive the loop below.
            var itemsinfo = await GetItemsAsync(request, ItemIds);

            List<ItemAvailability> ItemAvailInfo = new List<ItemAvailability>();
            if(itemsinfo.Result!=null)
            {
                foreach (var it in itemsinfo.Result)
                {
                    Item iteminfo = new Item();
                    iteminfo = it;

                    // Zero pack figures are set to 1 on each loaded item object, for the same
                    // divide-by-zero reason as the single-item method.
                    if (iteminfo.PackCount == 0)
                    {
                        iteminfo.PackCount = 1;
                    }
                    if (iteminfo.PackSize == 0)
                    {
                        iteminfo.PackSize = 1;
                    }
                    ItemAvailability info = new ItemAvailability();
                    // Here Pieces is an int rounded to zero decimals, unlike the single-item
                    // method, which keeps a decimal rounded by the request's rule.
                    int Packs = 0, Pieces = 0, TotalPieces = 0;
                    decimal Quantity = 0;
                    if (result != null)
                    {
                        if (result.Rows.Count > 0)
                        {
                            // DataTable column names match case-insensitively, so "ItemId" finds
                            // the itemid column and "Quantity" the quantity column. Grouping
                            // leaves at most one row per id, and the first match is used.
                            var drarr = result.Select("ItemId = " + iteminfo.ItemId.ToString());

                            if (drarr.Length > 0)
                            {
                                Quantity = Convert.ToDecimal(drarr[0]["Quantity"]);
                                Packs = (int)RoundHelper.AwayFromZero(request, Convert.ToDecimal(Quantity) / (iteminfo.PackCount * iteminfo.PackSize));
                                // Example: a remainder of 7 with PackSize 2 gives 3.5, which
                                // rounds away from zero to 4 pieces.
                                Pieces = (int)RoundHelper.AwayFromZero((Convert.ToDecimal(Quantity) - (Convert.ToDecimal(Packs) * iteminfo.PackCount * iteminfo.PackSize)) / iteminfo.PackSize, 0);
                                TotalPieces = Convert.ToInt32((iteminfo.PackCount * Convert.ToDecimal(Packs)) + Convert.ToDecimal(Pieces));
                            }
                        }
                    }
                    info = new ItemAvailability();
                    info.Packs = Packs;
                    info.Pieces = Pieces;
                    info.Quantity = Quantity;
                    info.ItemId = iteminfo.ItemId;
                    info.TotalPieces = TotalPieces;
                    ItemAvailInfo.Add(info);

                }
            }
            var jvo = new SelectResponse<List<ItemAvailability>>();

            jvo.Result = ItemAvailInfo;
           
            var data = jvo;
            // Returns a success response carrying a copy of the list and its count.
            return SelectResponse<List<ItemAvailability>>.CreateSuccessResponse("", ItemAvailInfo.ToList(), ItemAvailInfo.Count);
           


        }
        /// <summary>
        /// Availability for several items at a single branch, counting only inventory type 1. The
        /// loop runs over the query rows, so items without matching lines are absent and the order
        /// follows the rows.
        /// </summary>
        public async Task<SelectResponse<List<ItemAvailability>>> GetItemAvailabilityByItemIdsAsync(SelectRequest request, string ItemIds, long BranchId, bool IsClaim)

        {
            List<ItemAvailability> ItemAvailInfo = new List<ItemAvailability>();
            var iteminfo = await GetItemsAsync(request, ItemIds);
            List<string> groupcolumnList = new List<string>();
            groupcolumnList.Add("dci.ItemId");

            var exp = request.Filter();

            // The branch condition is always added; there is no case that skips the branch filter.
            exp &= Exp.Eq("ShipBranchId", BranchId);

            string[] Items_Array = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (Items_Array.Length > 0)
            {
                long[] Item_Ids = Array.ConvertAll(Items_Array, s => long.Parse(s));
                exp &= Exp.In("dci.itemid", Item_Ids);
            }

            // There is no inventory type list here; the condition further down keeps inventory
            // type 1 only.
            long[] DcTypeIds = { 1, 2 }, RefStatusIds = { 1, 5 };

            if (IsClaim)
            {
                DcTypeIds = new[] { 3L, 4L };
            }
            exp &= Exp.In("DcTypeId", DcTypeIds);
            exp &= !Exp.In("ss.RefStatusId", RefStatusIds);
            exp &= Exp.Eq("inventorytypeid", 1);

            var select = new Select("galmeliotransact_dcitems dci")
                        .InnerJoin("galmeliotransact_dcs dcs", Exp.EqColumns("dcs.dcid", "dci.dcid"))
                        .InnerJoin("unibase_stages st", Exp.EqColumns("st.stageid", "dcs.stageid"))
                        .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "st.stagestatusid"))
                        .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "dci.itemid"))
                        .InnerJoin("galmeliotransact_products pd", Exp.EqColumns("pd.productid", "it.productid"))
                        .Columns("coalesce(sum (dci.in_deliveredqty), 0) - coalesce(sum (dci.out_deliveredqty), 0) as quantity,dci.itemid")
                        .GroupBy(groupcolumnList.ToArray())
                        .Where(exp);
            var result = await GetDataTableAsync(request, select,
               select.GetParameters(SqlDialect.Default()));


            // These are declared outside the loop, and each row overwrites all four before they
            // are stored.
            int Packs = 0,TotalPieces = 0; decimal Pieces = 0, Quantity = 0;
            for (int itm = 0; itm < result.Rows.Count; itm++)
            {
                Item ItemInfo = new Item();

                DataRow row = result.Rows[itm];
                // Column positions follow the Columns list: index 0 is quantity and index 1 is
                // itemid.
                long ItemId =Convert.ToInt64(row[1]);
                // Pack figures come from the items loaded at the start of the method, matched by
                // id.
                ItemInfo = iteminfo.Result.Find(i=> i.ItemId == ItemId);

                if (ItemInfo.PackCount == 0)
                {
                    ItemInfo.PackCount = 1;
                }
                if (ItemInfo.PackSize == 0)
                {
                    ItemInfo.PackSize = 1;
                }

                if (result != null)
                {
                    if (result.Rows.Count > 0)
                    {
                        DataRow r = result.Rows[itm];
                            // Same derivation as the single-item method, with Pieces kept as a
                            // decimal rounded by the request's rule.
                            Quantity = Convert.ToDecimal(r[0]);
                            Packs = (int)RoundHelper.AwayFromZero(request, Convert.ToDecimal(Quantity) / (ItemInfo.PackCount * ItemInfo.PackSize));
                            Pieces = RoundHelper.AwayFromZero(request,(Convert.ToDecimal(Quantity) - (Convert.ToDecimal(Packs) * ItemInfo.PackCount * ItemInfo.PackSize)) / ItemInfo.PackSize);
                            TotalPieces = Convert.ToInt32((ItemInfo.PackCount * Convert.ToDecimal(Packs)) + Convert.ToDecimal(Pieces));
                        
                    }

                        ItemAvailability info = new ItemAvailability();
                        info.Packs = Packs;
                        info.Pieces = Pieces;
                        info.Quantity = Quantity;
                        info.TotalPieces = TotalPieces;
                        info.ItemId = ItemId;
                        ItemAvailInfo.Add(info);

                }
            }

           
            var dr = new SelectResponse<List<ItemAvailability>>();
            dr.Result = ItemAvailInfo;
            var data = dr;
            return data;

        }
     

        /// <summary>
        /// Despite its name, returns the Item record for itemid. The ItemId condition is written
        /// back into the request so that GetSingleAsync reads it, and the request keeps that filter
        /// afterwards.
        /// </summary>
        [SelectMethod(ApiName = "Get GeneralSetting by Id", AppName = "transact",
            Description = "Get GeneralSetting by id", UniqueName = "unibase_transact_items_Getitem",
            MethodName = "getgeneralSetting", ModuleName = "items", PackageName = "unibase", HasIdValue = true)]
        public async Task<SelectResponse<Item>> GetGeneralSettingAsync(SelectRequest request, long itemid)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Item.Property.ItemId.ToString(), itemid);
            request.Filter(exp);

            return await GetSingleAsync<Item>(request);
        }
        /// <summary>
        /// Availability of one item at one MRP for a branch. TotalPieces is left at its default,
        /// and Mrp is copied from the price list when one is found.
        /// </summary>
        [SelectMethod(ApiName = "Get itemavailability", AppName = "transact", Description = "Get itemavailability",
         UniqueName = "unibase_transact_items_getitemavailability", MethodName = "getitemavailability",
         ModuleName = "items", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "branchid", ParamName3 = "mrpid")]
        public async Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long ItemId, long BranchId,long mrpid)
        {
            List<string> groupcolumnList = new List<string>();
            groupcolumnList.Add("ItemId");

            // The task is not awaited. result.Result below waits for it to finish, and the inner
            // Result holds the quantity value.
            var result =  GetAvailableMRPQtyAsync(request, ItemId, BranchId, mrpid,false);
            var iteminfo =await GetItemAsync(request, ItemId); 
            ItemAvailability info = new ItemAvailability();
            int Packs = 0, Pieces = 0;
            if (iteminfo.Result.PackCount == 0)
            {
                iteminfo.Result.PackCount = 1;
            }
            if (iteminfo.Result.PackSize == 0)
            {
                iteminfo.Result.PackSize = 1;
            }
            decimal Quantity = 0;
            if (result.Result != null)
            {
              
                // Only a Success status fills in the quantity; otherwise packs, pieces and
                // quantity stay 0.
                if (result.Result.Status == ResponseStatus.Success)
                {
                   
                    var value = result.Result.Result;

                    Quantity = Convert.ToDecimal(value);
                      Packs = (int)RoundHelper.AwayFromZero(request,Convert.ToDecimal(Quantity) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                      // Pieces is rounded to zero decimals, so a remainder of 7 with PackSize 2
                      // gives 4 pieces.
                      Pieces = (int) RoundHelper.AwayFromZero((Convert.ToDecimal(Quantity) - (Convert.ToDecimal(Packs) * iteminfo.Result.PackCount * iteminfo.Result.PackSize)) / iteminfo.Result.PackSize,0);
                   
                
                }
            }


            info = new ItemAvailability();
            info.Packs = Packs;
            info.Pieces = Pieces;
            info.Quantity = Quantity;
            info.ItemId = ItemId;
            info.MrpId = mrpid;

            // The price-list manager is resolved from the dependency container on every call.
            var manager = Unibase.Dependency.DependencyConfig.Resolve<IPriceListManager>();
            var mrpinfo = await manager.GetMrpAsync(request, mrpid);
            // When no MRP record is returned, Mrp keeps its default value.
            if (mrpinfo.Result != null)
            {
                info.Mrp = mrpinfo.Result.Mrp;
            }
            var dr = new SelectResponse<ItemAvailability>();
            dr.Result = info;
            var data = dr;
            return data;
        }

       
    }
}
