/*
 * Describes each order line together with its order, item, product, unit and tax group, plus sums
 * over its delivery challan lines for delivered, damaged, missing, pack and pending figures.
 * GetQuery groups by the order line's fields and also by challan item status, challan type,
 * transfer flag and lock fields, and CASE expressions pick inward or outward sums by order type
 * and the exchange flag. The Models properties take the columns whose names or aliases match
 * theirs, and GetDefaultSort names its sort column through the Property enum.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// Read model for one order line, aggregated over all of its delivery challan lines, with
    /// order, item, tax and unit details.
    /// </summary>
    public class OrderItemSummary : BaseInfo, IInfo
    {
        #region Auto Generated Code

        /// <summary>
        /// Column names for this model; GetDefaultSort takes OrderItemId from here with nameof, so
        /// renaming that member changes the sort key string.
        /// </summary>
        public enum Property
        {
            OrderItemId,
            OrderId,
            ItemId,
            ItemName,
            SKU,
            UnitName,
            OrderQty,
            DiscountPercent,
            ReturnedQty,
            DiscountValue,
            DeliveredQty,
            ChallanQty,
            DamagedQty,
            MissingQty,
            InvoicedQty,
            ExchangeDC,
            HideOnInvoice,
            RowDiscount,
            IsFoc,
            ParentId,
            OrderItemStatusId,
            DcTypeId,
            StatusId, // OrderManager
            RefStatusId, // OrderManager
            OrderStatusId // OrderManager
        }
        #endregion

        #region Models

        /// <summary>
        /// Grouping key; because challan status, challan type and transfer flag are grouped as
        /// well, the same id can appear on several rows.
        /// </summary>
        public long OrderItemId { get; set; }

        public long OrderId { get; set; }

        public long ItemId { get; set; }

        /// <summary>
        /// ItemName and Sku come from the items table, which is inner joined, so an order line
        /// whose item row is missing yields no row.
        /// </summary>
        public string ItemName { get; set; }

        public string Sku { get; set; }

        /// <summary>
        /// Reached through the product's unit id by two left joins, so it is null when either the
        /// product row or the unit row is missing.
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// Read from the order line's quantity column through the alias orderedqty; Quantity
        /// carries the same column unaliased.
        /// </summary>
        public decimal OrderedQty { get; set; }

        /// <summary>
        /// Read from the order line's packs column through the alias orderedpacks.
        /// </summary>
        public decimal OrderedPacks { get; set; }

        public decimal OrderedPieces { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal DiscountPercent { get; set; }

        public decimal DiscountValue { get; set; }

        public decimal RowDiscount { get; set; }

        public decimal RowTotal { get; set; }

        public decimal TaxTotal { get; set; }

        /// <summary>
        /// Order type 1 sums inward delivered quantity on exchange lines and outward delivered
        /// quantity otherwise; order type 2 does the reverse. Only groups whose challan status is
        /// not 4 are summed, and a status-4 group, a null exchange flag or any other order type
        /// gives 0. Example: order type 1, no exchange, two challan lines with the same status
        /// delivering 5 and 3 give 8. A line with no challan reads as status 0 and sums to 0.
        /// </summary>
        public decimal DeliveredQty { get; set; }

        /// <summary>
        /// The order line's own dcqty column, not a challan sum.
        /// </summary>
        public decimal DcQty { get; set; }

        /// <summary>
        /// Ordered quantity that each pending figure subtracts from.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// In_DcQty and Out_DcQty are stored on the order line and read with null replaced by 0;
        /// they are not challan sums.
        /// </summary>
        public decimal In_DcQty { get; set; }

        public decimal Out_DcQty { get; set; }

        /// <summary>
        /// Outward damaged quantity summed over the group's challan lines, whatever their status.
        /// </summary>
        public decimal DamagedQty { get; set; }

        /// <summary>
        /// Outward quantity minus outward delivered quantity, both summed over the group; 10 sent
        /// and 7 delivered give 3, and no challan lines give 0 - 0 = 0.
        /// </summary>
        public decimal MissingQty { get; set; }

        /// <summary>
        /// Each challan line's outward delivered quantity is divided by PackSize, multiplied by
        /// PackCount and rounded to two decimals, then summed; a zero or null factor makes that
        /// line count 0. It uses outward quantities whatever the order type. Example: 30 delivered,
        /// PackSize 10 and PackCount 1 give 3.00.
        /// </summary>
        public decimal DeliveredPacks { get; set; }

        public int DcPacks { get; set; }

        public int DcPieces { get; set; }

        /// <summary>
        /// Same pack conversion as DeliveredPacks, applied to the outward damaged quantity.
        /// </summary>
        public decimal DamagedPacks { get; set; }

        /// <summary>
        /// Read from the order line's invoicedqty column through the alias invoicedquantity.
        /// </summary>
        public decimal InvoicedQuantity { get; set; }

        public decimal AvailableQty { get; set; }

        /// <summary>
        /// Branches are tried in order. Order type 2 on a type-2 transfer challan gives Quantity
        /// minus the group's outward delivered sum. An exchange line of order type 1 with status
        /// not 4 gives Quantity minus the group's inward delivered sum. Otherwise types 1 and 2
        /// with status not 4 run a subquery over all non-status-4 challan lines of the order line,
        /// so every row of that line shows the same value: for type 1, 10 ordered, 6 out and 1 in
        /// give 10 - 6 + 1 = 5, and type 2 swaps the sums. Anything else gets the full Quantity.
        /// </summary>
        public decimal PendingQty { get; set; }

        /// <summary>
        /// 0 for order type 1; for any other type it is Quantity minus the group's inward delivered
        /// sum with no status test, so 10 ordered and 4 received give 6.
        /// </summary>
        public decimal In_PendingQty { get; set; }

        /// <summary>
        /// For order type 1 it is Quantity minus the group's outward delivered sum with no status
        /// test; it is 0 for every other type.
        /// </summary>
        public decimal Out_PendingQty { get; set; }

        /// <summary>
        /// Switches DeliveredQty and the exchange branch of PendingQty between inward and outward
        /// sums; a null flag equals neither true nor false, so DeliveredQty falls to 0.
        /// </summary>
        public bool ExchangeDC { get; set; }

        public bool HideOnInvoice { get; set; }

        /// <summary>
        /// PackCount and PackSize come from the item row and are the multiplier and the divisor in
        /// the pack conversions.
        /// </summary>
        public decimal PackCount { get; set; }

        public decimal PackSize { get; set; }

        /// <summary>
        /// Only values 1 and 2 have their own branches; any other type gives DeliveredQty 0,
        /// Out_PendingQty 0 and PendingQty equal to Quantity.
        /// </summary>
        public int OrderTypeId { get; set; }

        public DateTime OrderDate { get; set; }

        public string OrderName { get; set; }

        /// <summary>
        /// Order number from the orders row, which is inner joined to the line.
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// LobId and InventoryTypeId come from the product, which is left joined, so they are null
        /// in SQL when the item has no product row.
        /// </summary>
        public long LobId { get; set; }

        public bool IsFoc { get; set; }

        public long InventoryTypeId { get; set; }

        public bool IsFlexibleQty { get; set; }

        public decimal AvailablePacks { get; set; }

        public int AvailablePieces { get; set; }

        public decimal TaxAmount { get; set; }

        public decimal Mrp { get; set; }

        public decimal ListPrice { get; set; }

        public decimal ExcisePrice { get; set; }

        public decimal ExcisePercent { get; set; }

        public long PriceListId { get; set; }

        public decimal ExpectedPrice { get; set; }

        public decimal PendingPacks { get; set; }

        public int PendingPieces { get; set; }

        public string Description { get; set; }

        public decimal ExciseAmount { get; set; }

        public string RefNo { get; set; }

        public long DcItemId { get; set; }

        public long MrpId { get; set; }

        public decimal Packs { get; set; }

        public decimal Pieces { get; set; }

        public long OldDcItemId { get; set; }

        public string ItemSKU { get; set; }
        /// <summary>
        /// Looked up through the order line's tax group id by a left join, so it is null when the
        /// line has no matching tax group.
        /// </summary>
        public string TaxGroupName { get; set; }
        public string ItemType { get; set; }

        public decimal TotalPieces { get; set; }
        public bool IsMultipleUOMs { get; set; }

        /// <summary>
        /// AlternateUnitId and DefaultSize are read from the order line as stored.
        /// </summary>
        public long AlternateUnitId { get; set; }

        public decimal DefaultSize { get; set; }

        public decimal AlternateSize { get; set; }

        public string DefaultUnitName { get; set; }

        public string AlternateUnitName { get; set; }

        public long ParentId { get; set; }

        public bool IsBoMItem { get; set; }

        /// <summary>
        /// Challan line status with null replaced by 0, so 0 marks a row with no challan line; 4 is
        /// the status that DeliveredQty and most PendingQty branches skip.
        /// </summary>
        public int DcItemStatusId { get; set; }

        public int OrderItemStatusId { get; set; }

        /// <summary>
        /// Challan type with null replaced by 0; type 2 on a transfer challan of an order of type 2
        /// selects the first PendingQty branch.
        /// </summary>
        public long DcTypeId { get; set; }

        public int ItemTypeId { get; set; }

        /// <summary>
        /// True whenever the order is fully dispatched; otherwise it is the line's own lock flag,
        /// and null on either flag reads as false.
        /// </summary>
        public bool IsItemLock { get; set; }

        #endregion

        #region Sql Table Structure

        /// <summary>
        /// Table name the platform uses for this model; the query below is built from GetQuery, not
        /// from this name.
        /// </summary>
        public string __TableName => "vw_galmeliotransact_orderitemsummaryinfo";

        /// <summary>
        /// Sorts descending by the string OrderItemId, which nameof yields from the enum member.
        /// </summary>
        public SortList GetDefaultSort()
        {
            // Newest order lines first by id.
            var sortColumns = new SortList { new Sort(nameof(Property.OrderItemId), SortOrder.Desc) };
            // A new list is built on every call, so a caller that changes it does not alter later
            // defaults.
            return sortColumns;
        }

        /// <summary>
        /// Sums over challan lines are per group, and the challan item status, challan type and
        /// transfer flag are in the GROUP BY, so one order line can produce several rows, one per
        /// distinct status, type and transfer value.
        /// </summary>
        public override Select GetQuery()
        {
            // Status 4 is left out of the delivered and pending figures, but the challan, damaged,
            // missing and pack sums still include every status.
            string[] columns =
            {
                "galmeliotransact_orderitems.orderitemid",
                "galmeliotransact_orderitems.orderid",
                "galmeliotransact_orderitems.itemid",
                "galmeliotransact_orderitems.quantity AS orderedqty",
                "galmeliotransact_orderitems.packs AS orderedpacks",
                "galmeliotransact_orderitems.pieces",
                "galmeliotransact_items.sku",
                "galmeliotransact_items.itemname",
                "galmeliotransact_orderitems.unitprice",
                "galmeliotransact_orderitems.discountpercent",
                "galmeliotransact_orderitems.discountvalue",
                "galmeliotransact_orderitems.taxtotal",
                "galmeliotransact_orderitems.rowtotal",
                "galmeliotransact_orderitems.exciseamount",
                "galmeliotransact_orderitems.alternateunitid",
                "galmeliotransact_orderitems.orderitemstatusid",
                "galmeliotransact_orderitems.defaultsize",
                "sum(COALESCE(galmeliotransact_dcitems.out_quantity, 0::numeric)) AS challanqty",
                "case when galmeliotransact_orders.ordertypeid = 1 and galmeliotransact_orderitems.exchangedc = true and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4)then "+
                "sum(COALESCE(galmeliotransact_dcitems.in_deliveredqty, 0::numeric)) when "+
                "galmeliotransact_orders.ordertypeid = 2 and galmeliotransact_orderitems.exchangedc = true and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4) then "+
                "sum(COALESCE(galmeliotransact_dcitems.out_deliveredqty, 0::numeric)) when "+
                "galmeliotransact_orders.ordertypeid = 1 and galmeliotransact_orderitems.exchangedc = false and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4) then "+
                "sum(COALESCE(galmeliotransact_dcitems.out_deliveredqty, 0::numeric)) when "+
                "galmeliotransact_orders.ordertypeid = 2 and galmeliotransact_orderitems.exchangedc = false and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4) then "+
                "sum(COALESCE(galmeliotransact_dcitems.in_deliveredqty, 0::numeric)) else 0 end AS deliveredqty",
                "sum(COALESCE(galmeliotransact_dcitems.out_damagedqty, 0::numeric)) AS damagedqty",
                "sum(COALESCE(galmeliotransact_dcitems.out_quantity, 0::numeric)) - sum(COALESCE(galmeliotransact_dcitems.out_deliveredqty, 0::numeric)) AS missingqty",
                "sum(COALESCE(galmeliotransact_dcitems.packs, 0)) AS challanpacks",
                "sum(COALESCE(galmeliotransact_dcitems.pieces, 0)) AS challanpieces",
                "sum(COALESCE((COALESCE(galmeliotransact_dcitems.out_deliveredqty, 0::numeric) / NULLIF(galmeliotransact_items.packsize, 0::numeric) * NULLIF(galmeliotransact_items.packcount, 0::numeric))::numeric(10,2), 0::numeric)) AS deliveredpacks",
                "sum(COALESCE((COALESCE(galmeliotransact_dcitems.out_damagedqty, 0::numeric) / NULLIF(galmeliotransact_items.packsize, 0::numeric) * NULLIF(galmeliotransact_items.packcount, 0::numeric))::numeric(10,2), 0::numeric)) AS damagedpacks",
                "galmeliotransact_orderitems.invoicedqty AS invoicedquantity",
                "CASE WHEN galmeliotransact_orders.ordertypeid = 1 THEN galmeliotransact_orderitems.quantity - sum(COALESCE(galmeliotransact_dcitems.out_deliveredqty, 0::numeric)) ELSE 0::numeric END AS out_pendingqty",
                "CASE WHEN galmeliotransact_orders.ordertypeid = 1 THEN 0::numeric ELSE galmeliotransact_orderitems.quantity - sum(COALESCE(galmeliotransact_dcitems.in_deliveredqty, 0::numeric)) END AS in_pendingqty",
                "galmeliotransact_unitofmeasurement.unitname",
                "galmeliotransact_orderitems.hideoninvoice",
                "galmeliotransact_orderitems.exchangedc",
                "galmeliotransact_items.packcount",
                "galmeliotransact_items.packsize",
                "galmeliotransact_orderitems.rowdiscount",
                "galmeliotransact_products.lobid",
                "galmeliotransact_orders.orderno",
                "galmeliotransact_orders.ordertypeid",
                "galmeliotransact_orderitems.isfoc",
                "galmeliotransact_products.inventorytypeid",
                "galmeliotransact_orderitems.expectedprice",
                "galmeliotransact_taxgroups.taxgroupname",
                "galmeliotransact_orderitems.createddate",
                "galmeliotransact_orderitems.parentid",
                "galmeliotransact_orderitems.itemtypeid",
                "CASE when galmeliotransact_orders.ordertypeid = 2 and galmeliotransact_dcs.dctypeid=2 and galmeliotransact_dcs.istransfer=true THEN galmeliotransact_orderitems.quantity - sum(COALESCE(galmeliotransact_dcitems.out_deliveredqty, 0::numeric)) " +
                "WHEN galmeliotransact_orderitems.exchangedc = true AND galmeliotransact_orders.ordertypeid = 1 and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4) THEN galmeliotransact_orderitems.quantity - sum(COALESCE(galmeliotransact_dcitems.in_deliveredqty, 0::numeric)) " +
                "WHEN galmeliotransact_orders.ordertypeid = 1  and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4) THEN (select oi.quantity - sum(COALESCE(di.out_deliveredqty,0::numeric))+ sum(COALESCE(di.in_deliveredqty,0::numeric)) from galmeliotransact_orderitems oi "+
                "left outer join galmeliotransact_dcitems "+
                " di on oi.orderitemid=di.orderitemid "+
                " where oi.orderitemid=galmeliotransact_orderitems.orderitemid "+
                " and COALESCE(di.dcitemstatusid,0::numeric) not in (4) group by oi.quantity ) " +
                "WHEN galmeliotransact_orders.ordertypeid = 2  and COALESCE(galmeliotransact_dcitems.dcitemstatusid,0::numeric) not in(4) THEN (select oi.quantity - sum(COALESCE(di.in_deliveredqty,0::numeric))+sum(COALESCE(di.out_deliveredqty,0::numeric)) from galmeliotransact_orderitems oi "+
                "left outer join galmeliotransact_dcitems "+
                " di on oi.orderitemid=di.orderitemid "+
                " where oi.orderitemid=galmeliotransact_orderitems.orderitemid "+
                "and COALESCE(di.dcitemstatusid,0::numeric) not in (4) group by oi.quantity ) "+
                "else galmeliotransact_orderitems.quantity " +
                "END AS pendingqty",
                "galmeliotransact_orderitems.quantity",
                "galmeliotransact_orderitems.dcqty",
                "COALESCE(galmeliotransact_orderitems.in_dcqty, 0) as in_dcqty",
                "COALESCE(galmeliotransact_orderitems.out_dcqty, 0) as out_dcqty",
                "COALESCE(galmeliotransact_dcitems.dcitemstatusid,0) as dcitemstatusid",
                "COALESCE(galmeliotransact_dcs.dctypeid,0) as dctypeid",
                "case when coalesce(galmeliotransact_orders.isfullydispatch,false)=true then true else coalesce(galmeliotransact_orderitems.isitemlock,false) end as isitemlock"
            };
            
            // Every non-aggregated column in the select list has to appear here or PostgreSQL
            // rejects the query; the last entry carries several columns in one comma-joined
            // string.
            string[] groupBy =
            {
                "galmeliotransact_orderitems.orderitemid",
                "galmeliotransact_orderitems.orderid",
                "galmeliotransact_orderitems.itemid",
                "galmeliotransact_orderitems.quantity",
                "galmeliotransact_items.sku",
                "galmeliotransact_items.itemname",
                "galmeliotransact_orderitems.unitprice",
                "galmeliotransact_orderitems.discountpercent",
                "galmeliotransact_orderitems.discountvalue",
                "galmeliotransact_orderitems.taxtotal",
                "galmeliotransact_orderitems.rowtotal",
                "galmeliotransact_orderitems.exciseamount",
                "galmeliotransact_unitofmeasurement.unitname",
                "galmeliotransact_orderitems.invoicedqty",
                "galmeliotransact_orderitems.hideoninvoice",
                "galmeliotransact_orderitems.exchangedc",
                "galmeliotransact_items.packcount",
                "galmeliotransact_items.packsize",
                "galmeliotransact_orderitems.packs",
                "galmeliotransact_orderitems.pieces",
                "galmeliotransact_orderitems.rowdiscount",
                "galmeliotransact_products.lobid",
                "galmeliotransact_orders.orderno",
                "galmeliotransact_orders.ordertypeid",
                "galmeliotransact_orderitems.isfoc",
                "galmeliotransact_products.inventorytypeid",
                "galmeliotransact_orderitems.expectedprice",
                "galmeliotransact_taxgroups.taxgroupname",
                "galmeliotransact_orderitems.createddate,galmeliotransact_dcitems.dcitemstatusid,galmeliotransact_dcs.istransfer,galmeliotransact_dcs.dctypeid,galmeliotransact_orderitems.isitemlock,galmeliotransact_orders.isfullydispatch"
            };

            // Orders and order lines are inner joined, so an order with no lines yields no rows;
            // challan lines are left joined, so a line with no challans still appears with zero
            // sums.
            return new Select("galmeliotransact_orders").Columns(columns).InnerJoin("galmeliotransact_orderitems", Exp.EqColumns("galmeliotransact_orders.orderid", "galmeliotransact_orderitems.orderid")).InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "galmeliotransact_orderitems.itemid")).LeftOuterJoin("galmeliotransact_taxgroups", Exp.EqColumns("galmeliotransact_orderitems.taxgroupid", "galmeliotransact_taxgroups.taxgroupid")).LeftOuterJoin("galmeliotransact_products", Exp.EqColumns("galmeliotransact_items.productid", "galmeliotransact_products.productid")).LeftOuterJoin("galmeliotransact_unitofmeasurement", Exp.EqColumns("galmeliotransact_products.unitid", "galmeliotransact_unitofmeasurement.unitid")).LeftOuterJoin("galmeliotransact_dcitems", Exp.EqColumns("galmeliotransact_orderitems.orderitemid", "galmeliotransact_dcitems.orderitemid")).LeftOuterJoin("galmeliotransact_dcs", Exp.EqColumns("galmeliotransact_dcs.dcid", "galmeliotransact_dcitems.dcid")).LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_dcs.stageid")).LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid")).GroupBy(groupBy);
        }
        #endregion
    }
}
