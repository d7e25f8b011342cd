/*
 * Lists an item's MRP (price) records and saves or reads item batches, for the order and inventory
 * screens. The MRP lookups first read a sales or purchase MRP setting for the line of business and
 * branch. A setting value of "LIFO" sorts by from-date ascending, and any other value sorts
 * descending. The availability path sums delivered quantities per MRP with raw SQL. The batch save
 * runs in a request transaction, rejects a duplicate batch number for the same item, then reloads
 * the saved row through GetBatchAsync to build its reply.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;

namespace Galmelio.Transact.PriceLists.Managers
{
    partial class PriceListManager : BaseManager, IPriceListManager
    {

        /// <summary>
        /// Returns every MRP of the item in the setting's order, each carrying the net stock held
        /// at the branch. GetMrpsAsync uses it to choose MRPs by availability.
        /// </summary>
        public async Task<SelectResponse<List<Infos.MRP>>> GetMrpsByAvailabilityAsync(SelectRequest srequest, long ItemId, int DcType, long BranchId, long LobId)
        {
            var OrderManager = DependencyConfig.Resolve<Galmelio.Transact.Orders.Managers.IOrderManager>();
            List<MRP> info = new List<MRP>();
            SelectResponse<List<MRP>> List = new SelectResponse<List<MRP>>();
            MRP Mrp = new MRP();
            // DcType 1 reads the purchase setting, and any other DcType reads the sales setting.
            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesMRP";
            if (DcType == 1)
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseMRP";
            var mrpsetting = await OrderManager.GetSettingByLobIdAsync(srequest, SettingName, LobId, BranchId);
            // Net quantity per MRP is inward minus outward delivered quantity. It counts only
            // delivery challans of type 1 or 2 shipped from the branch whose stage status is not 1
            // or 5, for products of inventory type 1. For example, 10 in and 4 out gives 6. An MRP
            // with no matching rows still appears through the left join, and coalesce turns its
            // quantity to 0.
            string sql = @"select * from (select distinct 
                               mrp.MrpId, 
                               mrp.ItemId,
                               mrp.fromdate,
                               mrp.mrp, 
                               coalesce(quantity,0) as quantity 
                           from GalmelioTransact_Mrps as mrp 
                           left join GalmelioTransact_DcItems as dc 
                           inner join GalmelioTransact_Dcs on GalmelioTransact_Dcs.dcid = dc.dcid
                           on mrp.MrpId = dc.MrpId
                           left join (select 
                               mrp.mrpid, 
                               mrp.mrp, 
                               mrp.itemid, 
                               sum(dci.in_deliveredqty) - sum(dci.out_deliveredqty) quantity 
                               from galmeliotransact_mrps mrp 
                               left join galmeliotransact_Dcitems dci on dci.mrpid = mrp.mrpid 
                               join galmeliotransact_items it on it.itemid = dci.itemid 
                               JOIN GalmelioTransact_Products pd ON it.ProductId = pd.ProductId
                               join galmeliotransact_Dcs dcs on dcs.dcid = dci.dcid 
                               join unibase_stages stg on stg.stageid = dcs.stageid 
                               join unibase_stagestatus sts on sts.stagestatusid = stg.stagestatusid 
                               where sts.refstatusid not in (1, 5) 
                               and dctypeid in (1, 2) 
                               and shipbranchid = @branchid 
                               and pd.InventoryTypeId = 1
                               group by mrp.mrpid, 
                               mrp.mrp, 
                               mrp.itemid) Qty on Qty.MrpId = mrp.MrpId and Qty.ItemId = mrp.ItemId )q
                               where q.itemid = @ItemId  ";
            // LIFO sorts by FromDate ascending, and a missing or different setting sorts
            // descending, the same rule GetMrpsAsync applies with SortBy.
            if (mrpsetting.Result != null && mrpsetting.Result.SettingValue == "LIFO")
            {
                sql = sql + "order by FromDate ";
            }
            else
            {
                sql = sql + "order by FromDate Desc ";
            }
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@ItemId", ItemId));
            parameters.Add(new Parameter("@branchid", BranchId));
            // Only quantity, mrpid and mrp are read back, so ItemId and FromDate are not set on
            // the returned MRP objects.
            Select sqlquery = new Select().FromQuery(sql).Columns("quantity", "mrpid", "mrp");
            var dt = await GetDataTableAsync(srequest, sqlquery, parameters);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];
                    // MrpQuantity and Quantity both start as the same net stock figure.
                    Mrp = new MRP()
                    {
                        MrpQuantity = Convert.ToDecimal(row["quantity"]),
                        Quantity = Convert.ToDecimal(row["quantity"]),
                        MrpId = Convert.ToInt64(row["mrpid"]),
                        Mrp = Convert.ToDecimal(row["mrp"]),
                    };
                    info.Add(Mrp);
                }
                // If no table comes back, the response is returned without a Result assigned.
                List = new SelectResponse<List<MRP>>() { Result = info };
            }
            return List;
        }

        /// <summary>
        /// API entry point that returns the MRPs offered for an item on a delivery challan of the
        /// given DcType at a branch.
        /// </summary>
        [SelectMethod(
         UniqueName = "galmelio_transact_pricelist_getmrpslistbyitemid",
         MethodName = "getmrpslistbyitemid",
         ModuleName = "pricelist",
         ApiName = "getmrpsbyitemid",
         PackageName = "galmelio",
         AppName = "transact",
         ParamName1 = "itemid",
         ParamName2 = "dctype",
         ParamName3 = "branchid",
         Description = "getmrpsbyitemid")]
        public async Task<SelectResponse<List<MRP>>> GetMrpsAsync(SelectRequest request, long ItemId, int DcType, long BranchId)
        {
            var itemManager = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IItemManager>();
            var dcManager = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IDcManager>();
            var orderManager = DependencyConfig.Resolve<Galmelio.Transact.Orders.Managers.IOrderManager>();
            List<MRP> MrpList = new List<MRP>();
            var iteminfo = await itemManager.GetItemAsync(request, ItemId);
            // This call also sets the item filter and the from-date sort on the shared request
            // before the availability query runs.
            var mrpinfo = await GetMrpsAsync(request, BranchId, iteminfo.Result.LobId, DcType, ItemId);
            Galmelio.Transact.Orders.Enums.OrderType type = Galmelio.Transact.Orders.Enums.OrderType.Sales;
            if (DcType == 1)
            {
                type = Galmelio.Transact.Orders.Enums.OrderType.Purchase;
            }
            bool IsClaim = false;
            if (DcType == 3 || DcType == 4)
                IsClaim = true;
            var settinginfo = await orderManager.GetInventoryApplyTypeAsync(request, iteminfo.Result.LobId, type, BranchId);
            var setting = settinginfo.Result;
            int Packs = 0;
            int Pieces = 0;
            int TotalPieces = 0;
            // The returned list comes from the availability query, so every entry carries its
            // branch stock.
            var MrpInfo = await GetMrpsByAvailabilityAsync(request, ItemId, DcType, BranchId, iteminfo.Result.LobId);
            MrpList = MrpInfo.Result;
            // For DcType 2 only MRPs with positive stock are kept, so MRPs that are out of stock
            // or show a net negative quantity are dropped.
            if (DcType == 2)
              MrpList = MrpList.Where(x => x.MrpQuantity > 0).ToList();
            SelectResponse<List<MRP>> Mrps = new SelectResponse<List<MRP>>() { Result = MrpList };
            return Mrps;
        }

        /// <summary>
        /// Reads MRP rows for the item through the generic list query instead of raw SQL. It
        /// changes the caller's request by adding the item filter and replacing its sort.
        /// </summary>
        public async Task<SelectResponse<List<MRP>>> GetMrpsAsync(SelectRequest srequest, long BranchId, long LobId, int DcType, long ItemId)
        {

            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesMRP";
            if (DcType == 1)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseMRP";
            }
            var OrderManager = DependencyConfig.Resolve<Galmelio.Transact.Orders.Managers.IOrderManager>();
            // A LobId of 0 means the caller did not supply one, so it is taken from the item
            // record before the setting is read.
            if (LobId == 0)
            {
                var itemManager = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IItemManager>();
                var iteminfo = await itemManager.GetItemAsync(srequest, ItemId);
                LobId = iteminfo.Result.LobId;
            }
            var mrpsetting = await OrderManager.GetSettingByLobIdAsync(srequest, SettingName, LobId, BranchId);
            // The item condition is ANDed onto any filter already on the request, so earlier
            // conditions still apply.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(MRP.Property.ItemId.ToString(), ItemId);
            srequest.Filter(exp);
            if (mrpsetting.Result != null && mrpsetting.Result.SettingValue == "LIFO")
            {
                srequest.SortBy(new SortList { new Sort("fromdate", SortOrder.Ascending)});
            }
            else
            {
                srequest.SortBy(new SortList { new Sort("fromdate", SortOrder.Descending)});
            }
            return await GetListAsync<MRP>(srequest);
        }


        /// <summary>
        /// Works out an item's price for an MRP under a price code. It returns 0 when no price
        /// value exists, or when an itemwise code has no custom price.
        /// </summary>
        public async Task<decimal> GetDefaultPriceAsync(SelectRequest srequest, long ItemId, long MrpId, long PriceCodeId)
        {
            var valueInfo = await GetLatestPriceValueAsync(srequest, ItemId, MrpId);
            if (valueInfo.Result == null)
            {
                return default(decimal);
            }
            SelectResponse<PriceCode> pricecode = null;
            // A PriceCodeId of 0 skips the lookup, so pricecode stays null and the plain list
            // price is returned.
            if (PriceCodeId != 0)
                pricecode = await GetPriceCodeAsync(srequest, PriceCodeId);
            if (pricecode == null)
                return valueInfo.Result.ListPrice;
            if (pricecode.Result.IsItemwise == false)
            {
                // The list price is raised by the code's percentage, then the fixed value is
                // added. For example, list 200, percentage 10 and fixed 5 give 20 + 200 + 5 = 225.
                decimal price = pricecode.Result.Percentage * valueInfo.Result.ListPrice / 100 + valueInfo.Result.ListPrice + pricecode.Result.FixedValue;
                return price;
            }
            else
            {
                SelectResponse<CustomPrice> cpInfo = new SelectResponse<CustomPrice>();
                // Itemwise codes use a stored price keyed by item, price code and the latest price
                // value, not a formula.
                cpInfo = await GetCustomPricesByItemIdandPriceValueId(srequest, ItemId, PriceCodeId, valueInfo.Result.PriceValueId);
                if (cpInfo.Result == null)
                {
                    return default(decimal);
                }
                return cpInfo.Result.PriceValue;
            }
        }

        [ActionMethod(
            UniqueName = "galmelio_transact_savebatch",
            MethodName = "savebatch",
            ModuleName = "pricelists",
            ApiName = "Save Batch",
            PackageName = "galmelio",
            AppName = "transact",
            Description = "save Batch")]
        public async Task<ActionResponse<Galmelio.Transact.Invoices.Infos.Batch>> SaveBatchAsync(ActionRequest request, Galmelio.Transact.Invoices.Requests.Batch obj)
        {
            // Reads and the save share this transaction. Returning early on a duplicate leaves the
            // using block without committing.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // Lookups run on the same transaction and identity, so they see rows written
                // inside it.
                SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                BatchEntity entity;
                // A BatchId of 0 means create. Only creation checks for an existing batch with the
                // same number for the item, so an update can change BatchNo without that check.
                if (obj.BatchId == 0)
                {
                    var OldBatchInfo = await GetBatchByBatchNoandItemIdAsync(rrequest, obj.BatchNo, obj.ItemId);

                    if (OldBatchInfo.Result != null)
                    {
                        // The duplicate is reported as error code "417" and nothing is saved.
                        return ActionResponse<Galmelio.Transact.Invoices.Infos.Batch>.CreateErrorResponse("417", "BatchNo Already Exists");
                    }
                    entity = new BatchEntity();

                    // A zero id together with the new-entity flag makes the repository insert the
                    // row instead of updating it.
                    entity.__Id = 0;
                    entity.__IsNewEntity = true;
                }
                else
                    entity = await _repository.GetAsync<BatchEntity>(rrequest, obj.BatchId);
                entity.BatchNo = obj.BatchNo;
                entity.ExpiryDate = obj.ExpiryDate;
                entity.PackedDate = obj.PackedDate;
                entity.ItemId = obj.ItemId;
                entity.VendorId = obj.VendorId;
                entity.MrpId = obj.MrpId;


                var result = await _repository.SaveAsync(request, entity);
                // The batch is reread through GetBatchAsync by the saved id, so the reply holds
                // stored values such as StatusId and Mrp that the request does not carry.
                var info = await GetBatchAsync(rrequest, result.Result.__Id);
                Galmelio.Transact.Invoices.Infos.Batch sinfo = new Galmelio.Transact.Invoices.Infos.Batch { MrpId = info.Result.MrpId, ItemId = info.Result.ItemId, StatusId = info.Result.StatusId, BatchId = info.Result.BatchId, BatchNo = info.Result.BatchNo, Mrp = info.Result.Mrp };
                // The transaction is committed only when this call started it. When an outer
                // caller owns the transaction, that caller commits.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
                return ActionResponse<Galmelio.Transact.Invoices.Infos.Batch>.CreateSuccessResponse("batch saved successfully", sinfo);
            }
        }

        [SelectMethod(
           UniqueName = "galmelio_transact_pricelist_getbatchbybatchid",
           MethodName = "getbatch",
           ModuleName = "pricelist",
           ApiName = "getbatchbybatchid",
           PackageName = "galmelio",
           AppName = "transact",
           ParamName1 = "batchid",
           Description = "getbatchbybatchid")]
        public async Task<SelectResponse<Galmelio.Transact.Invoices.Infos.Batch>> GetBatchAsync(SelectRequest request, long BatchId)
        {
            // Request.Filter is passed only the batch-id condition here, whereas GetMrpsAsync
            // combines its condition with the existing filter before setting it.
            Exp exp = Exp.Eq(Galmelio.Transact.Invoices.Infos.Batch.Property.BatchId.ToString(), BatchId);
            request.Filter(exp);
            return await GetSingleAsync<Galmelio.Transact.Invoices.Infos.Batch>(request);
        }
    }
}
