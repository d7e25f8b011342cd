/*
 * Saves one line of a DC or GRN document, chosen by DcTypeId: types 1 and 3 write the In_ quantity
 * columns and types 2 and 4 the Out_ columns. After checking the request, a new line is merged
 * into a matching line already on the same DcId, and a missing unit price is taken from the latest
 * purchase journal or an earlier inward line. The order stage, order-quantity caps and invoiced
 * quantity are checked before the save. The write runs inside a request transaction, derives
 * status and packs, rereads the line and checks stock, and for AutoCreateDC links the journal item
 * to the saved line.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Platform.Data;
using Unibase.Data.Sql;

using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Entities;

using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using System.Numerics;
using Unibase.Platform.Helpers;
using System.Net.Http.Headers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;

using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;



namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager, IManager
    {

        /// <summary>
        /// Exposed as the "savedcitem" action of the "dc" module. Every rejection returns an error
        /// response instead of throwing, and success carries the line as read back after the save.
        /// </summary>
        [ActionMethod(ApiName = "save DcItem", AppName = "transact", Description = "save DcItem", UniqueName = "galmelio_transact_save_dcItem", MethodName = "savedcitem", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<ActionResponse<DcItem>> SaveDcItemAsync(ActionRequest request, Galmelio.Transact.Inventory.Requests.DcItem obj)
        {
            // Filled only after a successful save by rereading the line, so it carries joined
            // fields such as InventoryTypeId and ItemName that the entity lacks.
            SelectResponse<DcItem> dciteminfo = new SelectResponse<DcItem>();
            // The item, price list, order and invoice managers are resolved from the dependency
            // container on every call.
            IItemManager ItemManager = Unibase.Dependency.DependencyConfig.Resolve<IItemManager>();
            IPriceListManager PricelistManager = Unibase.Dependency.DependencyConfig.Resolve<IPriceListManager>();
            IOrderManager OrderManager = Unibase.Dependency.DependencyConfig.Resolve<IOrderManager>();
            IInvoiceManager invmanager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
            // This one SelectRequest goes to every lookup below, including after the batch and
            // price filters are applied to it.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Both start empty so that the later Result checks find nothing when the line has no
            // order item.
            SelectResponse<OrderItem> orderitemInfo = new SelectResponse<OrderItem>();
            SelectResponse<List<DcItem>> DcItems = new SelectResponse<List<DcItem>>();

            // Missing LoB, branch or type ids are rejected with code "1" before any lookup or
            // transaction starts.
            if (obj.LobId == 0)
            {
                return ActionResponse<DcItem>.CreateErrorResponse("1", "Lob not found");
            }

            if (obj.BranchId == 0)
            {
                return ActionResponse<DcItem>.CreateErrorResponse("1", "Branch Not Found");
            }
            if (obj.DcTypeId == 0)
            {
                return ActionResponse<DcItem>.CreateErrorResponse("1", "DcType should not be zero");
            }
            // The label only feeds error messages: types 1 and 3 read "GRN", and every other type,
            // including unknown ones, reads "DC".
            obj.DcTypeName = (obj.DcTypeId == 1 || obj.DcTypeId == 3) ? "GRN" : "DC";

            // The MRP is looked up only for a type 1 line whose LoB works by MRP, has MRP enabled
            // and gives no MrpId. The first result returned is used, and with no result the id
            // stays 0.
            if (obj.LoBMRP == "MRP" && obj.EnableMrp && obj.MrpId == 0 && obj.DcTypeId == 1)
            {
                var mrpinfo = await PricelistManager.GetMrpsAsync(srequest, obj.BranchId, obj.LobId, obj.DcTypeId, obj.ItemId);
                if (mrpinfo.Result.Count > 0)
                {
                    obj.MrpId = mrpinfo.Result[0].MrpId;
                }
                else
                    obj.MrpId = 0;
            }
            // Holds the incoming quantity before any merge, so the order-stage check can tell
            // whether the quantity grew.
            decimal Qty = obj.Quantity;
            // Quantity already on a matched line; the alternate-unit scaling later leaves this
            // part unscaled.
            decimal StoredQty = decimal.Zero;
            DcItemEntity entity;
            // A zero id asks for a new line, but the lookup below may turn it into an update of an
            // existing line.
            if (obj.DcItemId == 0)
            {
                entity = new DcItemEntity();
                entity.DcId = obj.DcId;
                entity.__IsNewEntity = true;
                // The batch filter is added only when a batch is given, so that lines of other
                // batches are not matched.
                if (obj.BatchId != 0)
                    srequest.Filter(Exp.Eq(DcItem.Property.BatchId.ToString(), obj.BatchId));
                // A line on the same DcId with the same order item, item and MRP absorbs the new
                // entry instead of adding a row. For example, a stored 10 plus an incoming 5 gives
                // obj.Quantity 15, with StoredQty 10 and Qty 5. Packs, pieces and delivered
                // quantity are added in the same way.
                var olddciteminfo = await this.GetDcItemsAsync(srequest, obj.DcId, obj.OrderItemId, obj.ItemId, obj.MrpId);
                if (olddciteminfo.Result != null)
                {
                    entity.__Id = olddciteminfo.Result.DcItemId;
                    // Setting obj.DcItemId also matters later: the order totals leave out this
                    // line's stored values, and the availability checks treat it as an edit.
                    obj.DcItemId = olddciteminfo.Result.DcItemId;
                    entity.__IsNewEntity = false;
                    StoredQty = olddciteminfo.Result.Quantity;
                    obj.Quantity = obj.Quantity + olddciteminfo.Result.Quantity;
                    obj.Packs = obj.Packs + olddciteminfo.Result.Packs;
                    obj.Pieces = obj.Pieces + olddciteminfo.Result.Pieces;
                    obj.DeliveredQty = obj.DeliveredQty + olddciteminfo.Result.DeliveredQty;
                }
                // A zero price means none was given, so one is derived: first from purchase
                // journals, then from earlier inward lines.
                if (obj.UPrice == decimal.Zero)
                {
                    // The DC header supplies the address and the date that bound the price search.
                    var dinfo = await this.GetDcAsync(srequest, obj.DcId);

                    // Finds the latest purchase journal item (InvoiceTypeId 2) for the item, dated
                    // no later than the DC. It must be shipped from the DC's ship-to address, have
                    // a nonzero price and a ref status other than 1 or 6. With an operator type,
                    // eval applies the operator and conversion rate to the price, then adds the
                    // summed per-unit landing cost. For example, price 100, operator "*", rate 2
                    // and landing cost 5 give 205. Without one, the price and landing cost are
                    // just added.
                    string sql = "select case when  " + "UnitPrice is not null and " +
                               " j.operatortype != ''" +
                               " then eval((UnitPrice) || ' ' || j.operatortype || ' ' || j.conversionrate)" +
                               "+coalesce(sum(plc.perunitcost),0) when " +
                               " UnitPrice is not null " +
                               " then (coalesce(sum(plc.perunitcost),0)" +
                               "+UnitPrice)  else UnitPrice end::decimal(18,3) as unitprice " +
                               "from GalmelioTransact_JournalItems ji inner join " +
                                        "GalmelioTransact_JournalEntries je on ji.journalentryid = je.journalentryid " +
                                        "inner join GalmelioTransact_Journals j on j.journalid = je.journalid inner " +
                                        "join GalmelioTransact_Invoices i on i.invoiceid = j.journalid " +
                                        "left join galmeliotransact_productlandingcost plc on ji.journalitemid=plc.journalitemid " +
                                        "inner join unibase_stages s on s.stageid=i.stageid " +
                                        "inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid " +
                                        "where refstatusid not in (1,6) and " +
                                        "InvoiceTypeId = " + 2 + " and " +
                                        "UnitPrice <> 0 and ji.ItemId = " + obj.ItemId.ToString() + "  and i.shipfromaddressid=" + dinfo.Result.ShipToAddressId.ToString() +
                                        " and journaldate <= '" + dinfo.Result.DcDate.ToString("yyyy-MM-dd 00:00:00") + "' " +
                                        "group by ji.journalitemid,j.operatortype,j.conversionrate,j.journaldate " +
                                        " order by j.journaldate desc limit 1";

                    // A result of zero or less counts as no price found and falls through to the
                    // next source.
                    var unitprice = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql, InstructionType.Sql);
                    if (unitprice > 0)
                    {
                        entity.UPrice = Convert.ToDecimal(unitprice);
                    }
                    else if (dinfo.Result.IsTransfer)
                    {
                        sql = "select case when  " + "UnitPrice is not null and " +
                               " j.operatortype != ''" +
                               " then eval((UnitPrice) || ' ' || j.operatortype || ' ' || j.conversionrate)" +
                               "+coalesce(sum(plc.perunitcost),0) when " +
                               " UnitPrice is not null " +
                               " then (coalesce(sum(plc.perunitcost),0)" +
                               "+UnitPrice)  else UnitPrice end::decimal(18,3) as unitprice " +
                               "from GalmelioTransact_JournalItems ji inner join " +
                                        "GalmelioTransact_JournalEntries je on ji.journalentryid = je.journalentryid " +
                                        "inner join GalmelioTransact_Journals j on j.journalid = je.journalid inner " +
                                        "join GalmelioTransact_Invoices i on i.invoiceid = j.journalid " +
                                        "left join galmeliotransact_productlandingcost plc on ji.journalitemid=plc.journalitemid " +
                                        "inner join unibase_stages s on s.stageid=i.stageid " +
                                        "inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid " +
                                        "where refstatusid not in (1,6) and " +
                                        "InvoiceTypeId = " + 2 + " and " +
                                        "UnitPrice <> 0 and ji.ItemId = " + obj.ItemId.ToString() + "  and i.shipfromaddressid=" + dinfo.Result.ShipFromAddressId.ToString() +
                                        " and journaldate <= '" + dinfo.Result.DcDate.ToString("yyyy-MM-dd 00:00:00") + "' " +
                                        "group by ji.journalitemid,j.operatortype,j.conversionrate,j.journaldate " +
                                        " order by j.journaldate desc limit 1";
                        unitprice = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql, InstructionType.Sql);
                        if (unitprice > 0)
                        {
                            entity.UPrice = Convert.ToDecimal(unitprice);
                        }
                        else
                        {
                            // Last source for a transfer: an earlier type 1 line, dated no later
                            // than the DC and received at the ship-from address, with a nonzero
                            // price. Lines already matched by a type 3 invoice are left out.
                            Exp exp = Exp.Eq(DcItem.Property.DcTypeId.ToString(),1);

                            exp &= Exp.Le(DcItem.Property.DcDate.ToString(), dinfo.Result.DcDate);
                            exp &= Exp.Eq(DcItem.Property.ShipToAddressId.ToString(), dinfo.Result.ShipFromAddressId);
                            exp &= !Exp.Eq(DcItem.Property.UPrice.ToString(), 0);
                            // A journal item matches a DC line when both have the same DC, item,
                            // MRP and batch.
                            Exp joinCondition = Exp.And(Exp.EqColumns("di.dcid", "d.dcid"), Exp.EqColumns("ji.itemid", "di.itemid"));
                            joinCondition &= Exp.And(Exp.EqColumns("di.mrpid", "ji.mrpid"), Exp.EqColumns("di.batchid", "ji.batchid"));
                            // The subquery collects the ids of DC lines already matched by journal
                            // items of type 3 invoices.
                            Select sq = new Select().Distinct().Columns(new string[] { "di.dcitemid" })
                                                        .From("galmeliotransact_journalitems ji")
                                                        .InnerJoin("galmeliotransact_journalentries je", Exp.EqColumns("je.journalentryid", "ji.journalentryid"))
                                                        .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "je.journalid"))
                                                        .InnerJoin("galmeliotransact_invoices inv", Exp.EqColumns("inv.invoiceid", "j.journalid"))
                                                        .InnerJoin("galmeliotransact_dcs d", Exp.EqColumns("d.dcid", "inv.dcid"))
                                                        .InnerJoin("galmeliotransact_dcitems di", joinCondition)
                                                        .Where("inv.invoicetypeid", 3);
                            exp &= !Exp.InQuery("dcitemid", sq);
                            srequest.Filter(exp);
                            // An item id with DcId 0 is passed; if nothing matches, UPrice keeps
                            // the entity's default.
                            var dciteminfor = await this.GetDCItemsByItemandDcIdAsync(srequest, obj.ItemId, 0);
                            if (dciteminfor.Result != null)
                            {
                                entity.UPrice = dciteminfor.Result.UPrice;
                            }

                        }
                    }
                    else
                    {
                        // Without a transfer, the inward-line fallback searches lines received at
                        // the DC's own ship-to address.
                        Exp exp = Exp.Eq(DcItem.Property.DcTypeId.ToString(),1);

                        exp &= Exp.Le(DcItem.Property.DcDate.ToString(), dinfo.Result.DcDate);
                        exp &= Exp.Eq(DcItem.Property.ShipToAddressId.ToString(), dinfo.Result.ShipToAddressId);
                        exp &= !Exp.Eq(DcItem.Property.UPrice.ToString(), 0);
                        Exp joinCondition = Exp.And(Exp.EqColumns("di.dcid", "d.dcid"), Exp.EqColumns("ji.itemid", "di.itemid"));
                        joinCondition &= Exp.And(Exp.EqColumns("di.mrpid", "ji.mrpid"), Exp.EqColumns("di.batchid", "ji.batchid"));
                        Select sq = new Select().Distinct().Columns(new string[] { "di.dcitemid" })
                                                    .From("galmeliotransact_journalitems ji")
                                                    .InnerJoin("galmeliotransact_journalentries je", Exp.EqColumns("je.journalentryid", "ji.journalentryid"))
                                                    .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "je.journalid"))
                                                    .InnerJoin("galmeliotransact_invoices inv", Exp.EqColumns("inv.invoiceid", "j.journalid"))
                                                    .InnerJoin("galmeliotransact_dcs d", Exp.EqColumns("d.dcid", "inv.dcid"))
                                                    .InnerJoin("galmeliotransact_dcitems di", joinCondition)
                                                    .Where("inv.invoicetypeid", 3);
                        exp &= !Exp.InQuery("dcitemid", sq);
                        srequest.Filter(exp);
                        var dciteminfor = await this.GetDCItemsByItemandDcIdAsync(srequest, obj.ItemId, 0);
                        if (dciteminfor.Result != null)
                        {
                            entity.UPrice = dciteminfor.Result.UPrice;
                        }
                    }
                }
                else
                    entity.UPrice = obj.UPrice;
            }
            else
            {
                // An existing line is loaded by id, so fields the request does not set keep their
                // stored values.
                entity = await _repository.GetAsync<DcItemEntity>(srequest, obj.DcItemId);
                Qty = entity.In_Quantity;
                Qty = entity.Out_Quantity;
                // A zero price in the request keeps the stored price instead of clearing it.
                if (obj.UPrice != decimal.Zero)
                    entity.UPrice = obj.UPrice;
            }
            // New lines, and edits that raise the quantity, are refused with code "417" while the
            // order's RefStatusId is 1 or 2. An order that cannot be found is not checked.
            if (obj.Quantity > Qty || obj.DcItemId == 0)
            {
                var OrderInfo = await OrderManager.GetOrderAsync(srequest, obj.OrderId);
                if (OrderInfo.Result != null)
                {
                    if (OrderInfo.Result.RefStatusId == 2 || OrderInfo.Result.RefStatusId == 1)
                    {
                        return ActionResponse<DcItem>.CreateErrorResponse("417", "Order stage is Approval/Draft you can't modify Quantity");
                    }
                }
            }
            // Without an order, a quantity entered in an alternate unit other than 1 is turned
            // into base units: 3 units of size 12 becomes 36. This runs after the merge, so only
            // the incoming part of a merged total is scaled.
            if (obj.AlternateUnitId != 0 && obj.AlternateUnitId != 1 && obj.OrderId == 0)
            {
                obj.Quantity = (obj.Quantity - StoredQty) * obj.DefaultSize + StoredQty;
            }
            // Loads the order item and all DC lines already raised against it, for the cap checks
            // inside the transaction.
            if (obj.OrderItemId != 0)
            {
                orderitemInfo = await OrderManager.GetOrderItemAsync(srequest, obj.OrderItemId);
                DcItems = await GetDcItemsByOrderItemAsync(srequest, obj.OrderItemId);
            }
            // Normally the invoice raised for this DC is used; with AutoCreateDC it is replaced by
            // the invoice named in the request.
            SelectResponse<Invoice> invoice = await invmanager.GetInvoiceByDcAsync(srequest, obj.DcId);
            if (obj.AutoCreateDC)
            {
                invoice = await invmanager.GetInvoiceAsync(srequest, obj.InvoiceId);
            }
            // StartedLocal shows whether this call opened the transaction, and only then does it
            // roll back or commit. Otherwise the caller's transaction stays in the caller's hands.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // Rounding comes before the totals so that the caps compare the values that are
                // stored.
                obj.DamagedQty = RoundHelper.AwayFromZero(srequest, obj.DamagedQty);
                obj.Quantity = RoundHelper.AwayFromZero(srequest, obj.Quantity);
                obj.DeliveredQty = RoundHelper.AwayFromZero(srequest, obj.DeliveredQty);
                entity.AlternateUnitId = obj.AlternateUnitId;
                entity.DefaultSize = obj.DefaultSize;
                entity.Weight = obj.Weight;
                // Totals across all lines of the order item; they stay zero for a type outside 1
                // to 4 when other lines exist.
                decimal TotDcQuantity = new decimal(); decimal TotDeliveredQty = new decimal(); decimal TotDamagedQty = new decimal();
                if (DcItems.Result != null && DcItems.Result.Count > 0)
                {

                    if (DcItems.Result.Count > 0)
                    {
                        if (obj.DcTypeId == 1 || obj.DcTypeId == 3) //GRN
                        {
                            // Inward total: the net in-minus-out of the other lines plus this
                            // line's new values. For example, others at In 40 and Out 5 give 35,
                            // and with 20 here the total is 55, which is refused against an order
                            // of 50.
                            TotDcQuantity = DcItems.Result.Where(x => x.DcItemId != obj.DcItemId).Sum(x => (x.In_Quantity - x.Out_Quantity)) + obj.Quantity;
                            TotDamagedQty = DcItems.Result.Where(x => x.DcItemId != obj.DcItemId).Sum(x => (x.In_DamagedQty - x.Out_DamagedQty)) + obj.DamagedQty;
                            TotDeliveredQty = DcItems.Result.Where(x => x.DcItemId != obj.DcItemId).Sum(x => (x.In_DeliveredQty - x.Out_DeliveredQty)) + obj.DeliveredQty;

                        }
                        else if (obj.DcTypeId == 2 || obj.DcTypeId == 4) //DC
                        {
                            // Outward types count out-minus-in, so returns reduce the total
                            // shipped against the order.
                            TotDcQuantity = DcItems.Result.Where(x => x.DcItemId != obj.DcItemId).Sum(x => (x.Out_Quantity - x.In_Quantity)) + obj.Quantity;
                            TotDamagedQty = DcItems.Result.Where(x => x.DcItemId != obj.DcItemId).Sum(x => (x.Out_DamagedQty - x.In_DamagedQty)) + obj.DamagedQty;
                            TotDeliveredQty = DcItems.Result.Where(x => x.DcItemId != obj.DcItemId).Sum(x => (x.Out_DeliveredQty - x.In_DeliveredQty)) + obj.DeliveredQty;

                        }
                    }
                }
                else
                {
                    // With no other lines for the order item, or no order item at all, the totals
                    // are just this line.
                    TotDcQuantity = obj.Quantity;
                    TotDeliveredQty = obj.DeliveredQty;
                    TotDamagedQty = obj.DamagedQty;
                }
                
                // The item is read only to name the item and SKU in error messages.
                SelectResponse<Item> iteminfo = await ItemManager.GetItemAsync(srequest, obj.ItemId);

                // Caps apply only when the line belongs to an order item. Each of quantity,
                // delivered and damaged is checked on its own against the ordered quantity.
                if (orderitemInfo.Result != null)
                {
                    if (TotDcQuantity > orderitemInfo.Result.Quantity)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<DcItem>.CreateErrorResponse("1", obj.DcTypeName + " Quantity,can't greater than Order Quantity for this "+iteminfo.Result.ItemName + " - "+ iteminfo.Result.SKU);
                    }
                    if (TotDeliveredQty > orderitemInfo.Result.Quantity)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<DcItem>.CreateErrorResponse("1", obj.DcTypeName + " Delivered Quantity,can't greater than Order Quantity for this " + iteminfo.Result.ItemName + " - " + iteminfo.Result.SKU);
                    }
                    if (TotDamagedQty > orderitemInfo.Result.Quantity)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<DcItem>.CreateErrorResponse("1", obj.DcTypeName + " Damaged Quantity,can't greater than Order Quantity this " + iteminfo.Result.ItemName + " - " + iteminfo.Result.SKU);
                    }
                }

                // Once the DC has an invoice, its quantity cannot drop below the quantity invoiced
                // for the same item and order item.
                if (invoice.Result != null)
                {
                    SelectResponse<InvoiceItem> InvItem = null;
                    if(invoice.Result!=null)
                        InvItem = await invmanager.GetInvoiceItemAsync(srequest, invoice.Result.InvoiceId, obj.ItemId, obj.OrderItemId);

                    if (InvItem.Result != null && obj.Quantity < InvItem.Result.Quantity)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<DcItem>.CreateErrorResponse("1", obj.DcTypeName + " quantiy can't less than invoiced quantity " + InvItem.Result.Quantity.ToString() + "for this item " + iteminfo.Result.ItemName + " - " + iteminfo.Result.SKU);
                    }
                }
                // The status sent in the request is overwritten by the status derived below.
                entity.DcItemStatusId = obj.DcItemStatusId;
                entity.ParentId = obj.ParentId;
                entity.Packs = obj.Packs;
                entity.Pieces = obj.Pieces;
                entity.MrpId = obj.MrpId;
                entity.BatchId = obj.BatchId;
                entity.ItemId = obj.ItemId;
                entity.OrderItemId = obj.OrderItemId;
                // Direction decides the columns: inward types fill In_ and outward types fill
                // Out_. Any other type leaves both unchanged.
                if (obj.DcTypeId == 1 || obj.DcTypeId == 3)
                {
                    entity.In_Quantity = obj.Quantity;
                    entity.In_DamagedQty = obj.DamagedQty;
                }
                else if (obj.DcTypeId == 2 || obj.DcTypeId == 4)
                {
                    entity.Out_Quantity = obj.Quantity;
                    entity.Out_DamagedQty = obj.DamagedQty;
                }
                // A direct DC counts the whole quantity as delivered; otherwise the delivered
                // quantity from the request is used.
                if ((obj.DcItemId == 0 || obj.DcItemId != 0) && obj.IsDirectDc)
                {
                    if (obj.DcTypeId == 1 || obj.DcTypeId == 3)
                        entity.In_DeliveredQty = obj.Quantity;
                    else
                        entity.Out_DeliveredQty = obj.Quantity;
                }
                else
                {
                    if (obj.DcTypeId == 1 || obj.DcTypeId == 3)
                        entity.In_DeliveredQty = obj.DeliveredQty;
                    else
                        entity.Out_DeliveredQty = obj.DeliveredQty;
                }
                // Status 3 means fully delivered and 2 means partly delivered. Status 1 is kept
                // when the delivered amount exceeds the quantity. Types other than 1 and 3 are
                // judged on the Out_ columns.
                int StatusId = 1;
                if (obj.DcTypeId == 1 || obj.DcTypeId == 3)
                {
                    if (entity.In_Quantity == entity.In_DeliveredQty)
                        StatusId = 3;
                    else if (entity.In_Quantity > entity.In_DeliveredQty)
                        StatusId = 2;
                }
                else
                {
                    if (entity.Out_Quantity == entity.Out_DeliveredQty)
                        StatusId = 3;
                    else if (entity.Out_Quantity > entity.Out_DeliveredQty)
                        StatusId = 2;
                }
               
                entity.DcItemStatusId = StatusId;


                // Packs and pieces are derived only when neither was given and something has been
                // delivered. A zero pack size or count is treated as 1 so that the division cannot
                // fail.
                if (entity.Packs == decimal.Zero && entity.Pieces == decimal.Zero && (entity.In_DeliveredQty > decimal.Zero || entity.Out_DeliveredQty > decimal.Zero))
                {
                    decimal packsize = obj.PackSize;
                    decimal packcount = obj.PackCount;
                    if (packsize == decimal.Zero) packsize = decimal.One;
                    if (packcount == decimal.Zero) packcount = decimal.One;
                    
                    decimal DeliveredQty = entity.In_DeliveredQty;
                    // Types 2 and 4 read the outward delivered amount here; types 1 and 3 use the
                    // inward column.
                    if (obj.DcTypeId == 2 || obj.DcTypeId == 4)
                        DeliveredQty = entity.Out_DeliveredQty;

                    // The pack count is truncated, so 4.5 packs and 4.9 packs both become 4.
                    entity.Packs = (int)(DeliveredQty / (packsize * packcount));
                    // The remainder after whole packs is counted in pack-size units and rounded
                    // away from zero. For example, 55 delivered with pack size 1 and count 12
                    // gives 4 packs and 7 pieces.
                    entity.Pieces = (int)RoundHelper.AwayFromZero((DeliveredQty - (entity.Packs * packcount * packsize)) / packsize, 0);
                }

                // The save runs inside the transaction; on failure the transaction is rolled back
                // if this call opened it.
                var result = await _repository.SaveAsync(request, entity);

                if (result.Status == ResponseStatus.Success)
                {
                    // The saved entity replaces the local one, so its id and stored values drive
                    // the reread and the stock checks.
                    entity = result.Result;
                    dciteminfo = await GetDcItemAsync(srequest, entity.__Id);
                }
                else
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<DcItem>.CreateErrorResponse("1", "Dc item could not be saved");
                }
                if (dciteminfo.Result != null)
                {
                    // Stock is checked only for lines whose item has InventoryTypeId 1, a nonzero
                    // ItemId and CheckAvailbility set.
                    if (dciteminfo.Result.InventoryTypeId == 1)
                    {
                        bool checkavailbility = obj.CheckAvailbility;
                        if (result.Result.ItemId != 0)
                        {
                            bool Claim = false;
                            // Types 3 and 4 are passed to the availability query as a claim.
                            if (obj.DcTypeId == 3 || obj.DcTypeId == 4) Claim = true;
                            if (checkavailbility)
                            {
                                // Availability is read after the save, so a negative result means
                                // this line has overdrawn the stock.
                                SelectResponse<decimal> Quantity = await CheckAvailableQtyAsync(srequest, result.Result.ItemId, obj.BranchId, result.Result.MrpId, Claim);
                                // Raised for an edit of a type 2 line, which includes a merged
                                // line because obj.DcItemId was set by the merge.
                                if ((obj.DcItemId != 0 && obj.DcTypeId == 2) & checkavailbility && Quantity.Result < decimal.Zero)
                                {
                                    if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync();
                                    return ActionResponse<DcItem>.CreateErrorResponse("1", "Dc Quantity,can't greater than Available Quantity For this " + dciteminfo.Result.ItemName + " - " + dciteminfo.Result.Sku);
                                }

                                // Raised when an edited type 1 receipt would leave negative stock.
                                if (Quantity.Result < decimal.Zero && obj.DcItemId != 0 && obj.DcTypeId == 1 && checkavailbility)
                                {
                                    return ActionResponse<DcItem>.CreateErrorResponse("1", "Stock Delivered For this  " + dciteminfo.Result.ItemName + " - " + dciteminfo.Result.Sku);
                                }

                                // Raised for any type 2 line with an MRP that leaves the MRP's
                                // stock negative.
                                if (Quantity.Result < decimal.Zero && obj.DcTypeId == 2 && checkavailbility && result.Result.MrpId != 0)
                                {
                                    if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync();
                                    return ActionResponse<DcItem>.CreateErrorResponse("1", "MRP Quantity,can't greater than MRP Available Quantity For this " + dciteminfo.Result.ItemName + " - " + dciteminfo.Result.Sku);
                                }
                            }
                        }
                    }
                                
                    // With AutoCreateDC, the journal item named by InvoiceItemId is pointed at the
                    // saved line and its order item, and is stamped with the user and UTC time.
                    if (obj.AutoCreateDC)
                    {
                        var _Invvalues = new Dictionary<string, object>()
                    {
                        { "lastupdatedby",request.Identity.UserId },
                        { "lastupdateddate",DateTime.UtcNow },
                        {"dcitemid",dciteminfo.Result.DcItemId },
                        { "orderitemid",dciteminfo.Result.OrderItemId }
                    };
                        Update _Invresult = new Update("galmeliotransact_journalitems").Values(_Invvalues).Where(Exp.Eq("journalitemid", obj.InvoiceItemId));
                        await _repository.ExecuteAsync(request, _Invresult);
                    }

                }
                // Reached only when no check failed; the commit happens here only if this call
                // opened the transaction.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            }

            // Success is reported with the saved line as read back; the returned item is null
            // when it cannot be read.
            return ActionResponse<DcItem>.CreateSuccessResponse("Dc item updated successfully.", dciteminfo.Result);

        }
    }
}
