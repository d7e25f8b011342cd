/*
 * Describes one order line and builds the SQL that loads it, along with two small holders for an
 * order's totals and for a stored order request. OrderItem supplies a default sort and two Select
 * builders. Both builders read the order-items table joined to its order, item, product and base
 * unit, and look up the HSN, tax group and alternate unit where they exist. Each builder first
 * reads the tenant's roundoff setting and uses it as the scale of every numeric cast, so amounts
 * come back already rounded. Column names are made by lower-casing Property and related enum
 * names, which is how result columns line up with the properties here. GetQuery returns the stored
 * packs and pieces, while PrintQuery works them out from quantity.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Taxes.Infos;
using System;
using System.Collections.Generic;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// One order line. It is read through the view named by __TableName or through the explicit
    /// joins in GetQuery and PrintQuery. Most fields are filled only when the query selects a
    /// matching column.
    /// </summary>
    public class OrderItem : BaseInfo, IInfo
    {
        /// <summary>
        /// Primary key of the line. GetDefaultSort uses it as the tie-breaker, and the focitems
        /// subquery looks for it inside other lines' reforderitemids text.
        /// </summary>
        public long OrderItemId { get; set; }
        public long DcItemId { get; set; }
        public long OrderId { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public string MappingKey { get; set; }
        public string SKU { get; set; }
        public string SKU_Old { get; set; }
        /// <summary>
        /// This is the line's own description column (oi.description). The catalogue item's
        /// description is returned separately as ItemDescription.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Filled from i.description through the itemdescription alias, so it shows the item
        /// record, not the line.
        /// </summary>
        public string ItemDescription { get; set; }
        /// <summary>
        /// Both queries cast quantity to the roundoff scale, so with the default scale of 2 a
        /// stored 2.3456 comes back as 2.35.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal ConfirmedQty { get; set; }
        /// <summary>
        /// The queries also return unitprice_abs and unitpricewithdiscount = UnitPrice − (UnitPrice
        /// × DiscountPercent / 100 + DiscountValue), so percent and flat discounts stack: a price
        /// of 200 with 5% and 3 off gives 200 − (10 + 3) = 187.
        /// </summary>
        public decimal UnitPrice { get; set; }
        /// <summary>The price before an offer changed it (0 when none; RefreshTotalsAsync) and the
        /// order line this line was made from (SaveOrderItemsAsync).</summary>
        public decimal OriginalPrice { get; set; }
        public long ParentItemId { get; set; }
        public decimal UnitPrice_PackWise { get; set; }
        public decimal UnitPrice_PieceWise { get; set; }
        public bool HideOnInvoice { get; set; }
        public bool ExchangeDC { get; set; }
        /// <summary>
        /// The queries also return discountaspercent. When DiscountValue is nonzero it is
        /// DiscountValue / UnitPrice × 100, with a zero or null price read as 1. Otherwise it is
        /// DiscountPercent. The result is rounded to one decimal, so 10 off a price of 200 gives
        /// 5.0.
        /// </summary>
        public decimal DiscountPercent { get; set; }
        public decimal DiscountValue { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// Besides RowTotal, the queries return rowtotalwithdiscount = |RowTotal − rowdiscount| and
        /// rowtotalwithdiscountandtax = |RowTotal − rowdiscount + TaxTotal|. For example, 1000 − 50
        /// + 90 gives 1040, and the absolute value turns a negative result positive.
        /// </summary>
        public decimal RowTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal ScrapDiscountAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal GrossAmount { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal RowDiscount { get; set; }
        /// <summary>
        /// Only GetQuery fills this, as a second alias of oi.rowdiscount, so it equals RowDiscount.
        /// Lines loaded by PrintQuery leave it at 0.
        /// </summary>
        public decimal OverAllDiscount { get; set; }
        public decimal ExciseAmount { get; set; }
        /// <summary>
        /// Null when the line's tax group id matches no tax group row, because that join is a left
        /// outer join. TaxGroupId still holds the line's stored id.
        /// </summary>
        public string TaxGroupName { get; set; }
        /// <summary>
        /// UnitName and UnitId come from the product's base unit through p.unitid, not from the
        /// line's alternate unit.
        /// </summary>
        public string UnitName { get; set; }
        public long UnitId { get; set; }
        public decimal DeliveredPacks { get; set; }
        public long TaxGroupId { get; set; }
        /// <summary>
        /// OrderNo and OrderDate are read from the order header row, not from the line.
        /// </summary>
        public string OrderNo { get; set; }
        public DateTime OrderDate { get; set; }
        public int OrderTypeId { get; set; }
        /// <summary>
        /// PackSize and PackCount come from the item row. PrintQuery uses their product as the
        /// quantity in one pack and PackSize alone as the quantity in one piece. A null size counts
        /// as 1 in that split, but a zero size makes both results 0.
        /// </summary>
        public decimal PackSize { get; set; }
        public decimal PackCount { get; set; }
        public decimal ExpectedPrice { get; set; }
        public int DeliveryDays { get; set; }
        public decimal InvoicedPacks { get; set; }
        public decimal InvoicedPieces { get; set; }
        public decimal InvoicedQty { get; set; }
        public decimal ReturnedQty { get; set; }
        public decimal DcPacks { get; set; }
        public decimal DcPieces { get; set; }
        public decimal DcQty { get; set; }
        public decimal In_DcQty { get; set; }
        public decimal Out_DcQty { get; set; }
        /// <summary>
        /// Read from the order header (o.lobid), so every line of one order carries the same value.
        /// </summary>
        public long LobId { get; set; }
        public string LobName { get; set; }
        public long DiscountGroupId { get; set; }
        public string DiscountGroupName { get; set; }
        /// <summary>
        /// GetQuery fills Packs and Pieces from the stored oi.packs and oi.pieces. PrintQuery
        /// derives them instead. It divides quantity by DefaultSize, then packs is the floor of
        /// that over PackSize × PackCount, and pieces is the floor of the remainder over PackSize.
        /// For quantity 255, DefaultSize 1, PackSize 10 and PackCount 12: packs = floor(255/120) =
        /// 2 and pieces = floor(15/10) = 1.
        /// </summary>
        public decimal Packs { get; set; }
        public decimal Pieces { get; set; }
        public string TariffNo { get; set; }
        public bool IsAfterTax { get; set; }
        /// <summary>
        /// Zero when the product row has no inventory type, because both queries wrap it in
        /// COALESCE(..., 0).
        /// </summary>
        public long InventoryTypeId { get; set; }
        public bool IsFoc { get; set; }
        public bool EnableMRP { get; set; }
        public bool EnableBatch { get; set; }
        public int StockJournalType { get; set; }
        public string ItemSKU { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal AvailableQty { get; set; }
        public decimal AvailablePacks { get; set; }
        public decimal OrderItemPendingQty { get; set; }
        public long MrpId { get; set; }
        public bool IsBoMItem { get; set; }
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        /// <summary>
        /// Neither query in this class fills Item or Order. They hold whatever the caller assigns.
        /// </summary>
        public Item Item { get; set; }
        public decimal InwardOrderPacks { get; set; }
        public decimal InwardOrderQty { get; set; }
        public decimal InwardDeliveredQty { get; set; }
        public decimal OutwardOrderPacks { get; set; }
        public decimal OutwardOrderQty { get; set; }
        public decimal OutwardDeliveredQty { get; set; }
        public decimal AvailQty { get; set; }
        public decimal MinPacks { get; set; }
        public decimal ReorderPacks { get; set; }
        /// <summary>
        /// Name of the database view that backs this info when no explicit query is used.
        /// </summary>
        public virtual string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_OrderItemsInfo";
            }
        }
        public decimal SuggestedPacks { get; set; }
        public decimal SuggestedQuantity { get; set; }
        public decimal AvgPacks { get; set; }
        public decimal LeadTime { get; set; }
        public decimal SDLeadTime { get; set; }
        public decimal ServiceLevel { get; set; }
        public Order Order { get; set; }
        public decimal DeliveredQuantity { get; set; }
        public long BatchId { get; set; }
        /// <summary>
        /// SalesDiscountId and PurchaseDiscountId are read from the item row, not from the line.
        /// </summary>
        public long SalesDiscountId { get; set; }
        public long PurchaseDiscountId { get; set; }
        public int PriceTypeId { get; set; }
        public long PriceListId { get; set; }
        /// <summary>
        /// PriceCodeId and IsTaxInclusive are read from the order header, while PriceListId comes
        /// from the line itself.
        /// </summary>
        public long PriceCodeId { get; set; }
        public bool IsTaxInclusive { get; set; }
        public string RefItemIds { get; set; }
        public string RefOrderItemIds { get; set; }
        public long RefOrderItemId { get; set; }
        /// <summary>
        /// Holds comma-joined orderitemid:itemid pairs for each line whose reforderitemids text
        /// contains this line's id. string_agg gives null when no line matches, so the value is
        /// then null rather than empty.
        /// </summary>
        public string FocItems { get; set; }
        /// <summary>
        /// Read in two ways when building AlternateUnitName. It is treated as a UOM schema detail
        /// id when the product has multiple UOMs, and directly as a unit id otherwise, including
        /// when that flag is null.
        /// </summary>
        public long AlternateUnitId { get; set; }
        /// <summary>
        /// PrintQuery divides quantity by this before the pack split. A value of 0 or null counts
        /// as 1.
        /// </summary>
        public decimal DefaultSize { get; set; }
        public string SourceName { get; set; }
        public bool IsOfferChargeApplied { get; set; }
        public long ProductId { get; set; }
        public decimal AvailablePieces { get; set; }
        public decimal TotalAvailablePieces { get; set; }
        public decimal AvailableQuantity { get; set; }
        public bool IsOfferAvailable { get; set; }
        public long OfferId { get; set; }
        public string OfferName { get; set; }
        public decimal TaxRateAmount { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxPercentage { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal Total_OutwardQuantity { get; set; }
        public decimal Total_InwardQuantity { get; set; }
        public bool IsManualEntry { get; set; }
        public decimal MinQty { get; set; }
        public decimal ReorderQty { get; set; }
        public decimal AvgQty { get; set; }
        public int LoadTypeId { get; set; }
        public long EstimateId { get; set; }
        public decimal ConfirmedPacks { get; set; }
        public decimal ConfirmedPieces { get; set; }
        public decimal ConfirmedUnitPrice { get; set; }
        public decimal ConfirmedDiscountValue { get; set; }
        public decimal ConfirmedDiscountPercent { get; set; }
        public decimal ConfirmedDiscountAmount { get; set; }
        public decimal RowGrossAmount { get; set; }
        public decimal RowAccessableAmount { get; set; }
        public bool IsSelectAll { get; set; }
        public bool IsConfirmed { get; set; }
        /// <summary>
        /// Same value as the line's parentid column, selected a second time under the
        /// parentbomitemid alias.
        /// </summary>
        public long ParentBOMItemId { get; set; }
        public long BranchId { get; set; }
        public long SubscriptionItemType { get; set; }
        /// <summary>
        /// Filled from oi.statusid. GetQuery also returns that same column under a second name,
        /// isdeleted.
        /// </summary>
        public int OrderItemStatusId { get; set; }
        public long PurchaseIndentItemId { get; set; }
        public decimal ConversionQuantity { get; set; }
        /// <summary>
        /// Taken from the product row, not the line.
        /// </summary>
        public bool IsMultipleUOMs { get; set; }
        public bool IsManualUOM { get; set; }
        /// <summary>
        /// Neither query fills this list, so it stays null unless the caller assigns it.
        /// </summary>
        public List<UOMSchemaDetails> MultipleUOMs { get; set; }
        /// <summary>
        /// Read from the line's own categoryname column, not from any category table. It is the
        /// first key of GetDefaultSort.
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// Falls back to the product's base unit name when the alternate-unit lookup finds no row,
        /// so a line without an alternate unit shows its base unit.
        /// </summary>
        public string AlternateUnitName { get; set; }
        public string ItemImage { get; set; }
        public int ItemTypeId { get; set; }
        /// <summary>
        /// Same value as ItemTypeId. Both queries select oi.itemtypeid twice, under the two names.
        /// </summary>
        public int ItemTypeId1 { get; set; }
        /// <summary>
        /// Null when the product has no HSN row, because that join is a left outer join.
        /// </summary>
        public string HSNCode { get; set; }
        /// <summary>
        /// Holds the flat amount when DiscountValue is nonzero, and the percentage otherwise. With
        /// DiscountValue 0 and DiscountPercent 5 it is 5.
        /// </summary>
        public decimal Discount { get; set; }
        /// <summary>
        /// Empty for a flat-value discount and '%' otherwise, which includes lines with no discount
        /// at all.
        /// </summary>
        public string DiscountType { get; set; }
        /// <summary>
        /// Only GetQuery selects isitemlock, so lines loaded through PrintQuery have it false.
        /// </summary>
        public bool IsItemLock { get; set; }
        /// <summary>
        /// Read from the order header, and only by GetQuery.
        /// </summary>
        public long InstalledAppId { get; set; }
        /// <summary>
        /// Both queries return this index, but GetDefaultSort orders by OrderItemId, not by it.
        /// </summary>
        public int OrderItemIndex { get; set; }
        public decimal PacksDiscount { get; set; }
        public decimal PiecesDiscount { get; set; }

        /// <summary>
        /// Lines are listed grouped by category, then in entry order by OrderItemId. The second key
        /// gives lines in the same category a stable order.
        /// </summary>
        public virtual SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // A literal name is used here because Property has no CategoryName member. The queries
            // select this column from oi.categoryname.
            list.Add(new Unibase.Data.Sorting.Sort("CategoryName", Unibase.Data.Enums.SortOrder.Ascending));
            list.Add(new Unibase.Data.Sorting.Sort(OrderItem.Property.OrderItemId.ToString(), Unibase.Data.Enums.SortOrder.Ascending));
            return list;
        }

        /// <summary>
        /// Query for on-screen lines. Amounts are cast to numeric(18,rof) so every line shows the
        /// tenant's number of decimals.
        /// </summary>
        public override Select GetQuery(SelectRequest srequest)
        {
            // A roundoff setting of 0, which also covers an unset value, falls back to 2 decimals.
            // So 12.345 is shown as 12.35 unless the tenant sets another value.
            int rof = srequest.Identity.GetSetting<int>("roundoff");
            // Any nonzero setting passes through unchanged, so a setting of 3 gives numeric(18,3)
            // and shows 12.345 as is.
            rof = rof == 0 ? 2 : rof;
            // Columns added here must exist as properties or be read by name downstream. Keep
            // GetQuery and PrintQuery in step, because most of their columns are the same.
            return new Select("galmeliotransact_orderitems oi")
                    .Columns(new[]
                    {"oi." + OrderItem.Property.OrderItemId.ToString().ToLower(),
                  "oi." + OrderItem.Property.OrderId.ToString().ToLower(),
                  "oi." + OrderItem.Property.ItemId.ToString().ToLower(),
                  "i." + Item.Property.ItemName.ToString().ToLower(),
                  "i." + Item.Property.SKU.ToString().ToLower(),
                  $"coalesce(i.{Item.Property.InternalName.ToString().ToLower()}, '') as {Item.Property.InternalName.ToString().ToLower()}",
                  $"oi.{OrderItem.Property.Quantity.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.Quantity.ToString().ToLower()}",
                  $"oi.packs as {OrderItem.Property.Packs.ToString().ToLower()}",
                  $"oi.pieces as {OrderItem.Property.Pieces.ToString().ToLower()}",
                  $"oi.{OrderItem.Property.UnitPrice.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.UnitPrice.ToString().ToLower()}",
                  $"abs(oi.{OrderItem.Property.UnitPrice.ToString().ToLower()}::numeric(18,{rof.ToString()})) AS unitprice_abs",
                  $"(oi.{OrderItem.Property.UnitPrice.ToString().ToLower()} - (oi.unitprice * oi.discountpercent / 100::numeric + oi.discountvalue))::numeric(18,{rof.ToString()}) AS unitpricewithdiscount",
                  $"oi.{OrderItem.Property.DiscountPercent.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.DiscountPercent.ToString().ToLower()}",
                  $"oi.{OrderItem.Property.DiscountValue.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.DiscountValue.ToString().ToLower()}",
                  $"round(case when(CAST(oi.DiscountValue as Decimal(18,{rof.ToString()})) !=0) then (CAST(oi.DiscountValue as Decimal(18, {rof.ToString()}))/(case when unitprice = 0 then 1 else coalesce(unitprice, 1) end)) * 100 else CAST(oi.DiscountPercent as Decimal(18,{rof.ToString()})) end, 1) as discountaspercent",
                  $"case when oi.discountvalue = 0 then oi.discountpercent else oi.discountvalue::numeric(18,{rof.ToString()}) end AS discount",
                  $"case when oi.discountvalue != 0 then '' else '%' end AS discounttype",
                  "oi." + OrderItem.Property.RefNo.ToString().ToLower(),
                  $"oi.{OrderItem.Property.RowTotal.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.RowTotal.ToString().ToLower()}",
                  $"abs(oi.{OrderItem.Property.RowTotal.ToString().ToLower()} - oi.rowdiscount)::numeric(18,{rof.ToString()}) AS rowtotalwithdiscount",
                  $"abs(oi.{OrderItem.Property.RowTotal.ToString().ToLower()} - oi.rowdiscount + oi.{OrderItem.Property.TaxTotal.ToString().ToLower()})::numeric(18,{rof.ToString()}) AS rowtotalwithdiscountandtax",
                  $"oi.{OrderItem.Property.ExciseAmount.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.ExciseAmount.ToString().ToLower()}",
                  "tg." + TaxGroup.Property.TaxGroupName.ToString().ToLower(),
                  "uom." + Uom.Property.UnitName.ToString().ToLower(),
                  "uom." + Uom.Property.UnitId.ToString().ToLower(),
                  "oi." + OrderItem.Property.TaxTotal.ToString().ToLower(),
                  "oi." + OrderItem.Property.Description.ToString().ToLower(),
                  "o." + Order.Property.OrderNo.ToString().ToLower(),
                  "o." + Order.Property.OrderDate.ToString().ToLower(),
                  "oi.pricetypeid",
                  "o.ordertypeid",
                  "oi.taxgroupid",
                  "i.packsize",
                  "i.packcount",
                  "oi.expectedprice",
                  "oi.deliverydays",
                  "i.tariffno",
                  "oi.pricelistid",
                  "oi.invoicedqty",
                  "oi.returnedqty",
                  "oi.dcqty",
                  "oi.in_dcqty",
                  "oi.out_dcqty",
                  "oi.hideoninvoice",
                  "oi.exchangedc",
                  "o.lobid",
                  "oi.discountgroupid",
                  "oi.rowdiscount",
                  "oi.rowdiscount as overalldiscount",
                  "oi.isfoc",
                  "COALESCE(p.inventorytypeid, 0) AS inventorytypeid",
                  "i.enablemrp",
                  "oi.stockjournaltype",
                  "i.salesdiscountid",
                  "i.purchasediscountid",
                  $"oi.pricelistid",
                  $"o.pricecodeid",
                  $"o.istaxinclusive",
                  $"oi.refitemids",
                  $"oi.reforderitemids",
                  $"oi.reforderitemid",
                  $"(select string_agg(orderitemid || ':' || itemid, ',') from galmeliotransact_orderitems where reforderitemids ilike '%' || oi.orderitemid || '%') as focitems",
                  $"oi.alternateunitid",
                  $"oi.defaultsize",
                  $"oi.confirmedqty",
                  $"oi.parentid",
                  $"oi.parentid as parentbomitemid",
                  $"hsn.hsncode",
                  $"tg.displaypercent as taxgroup_displaypercent",
                  $"i.description as itemdescription",
                  $"i.subscriptionitemtype",
                  $"oi.statusid as orderitemstatusid",
                  $"oi.statusid as isdeleted", // 3 once deleteorderitem removed the line: OrderManager's readers leave those out
                  $"i.imageurl as itemimage",
                  $"p.ismultipleuoms",
                  $"oi.conversionquantity",
                  $"oi.categoryname",
                  $"oi.itemtypeid",
                  $"oi.itemtypeid as itemtypeid1",
                  $"case when p.ismultipleuoms = true then coalesce(alt_uom.unitname, uom.unitname) else coalesce(alt_uom_manual.unitname, uom.unitname) end as alternateunitname",
                  $"p.ismanualuom",
                  $"oi.isitemlock",
                  $"o.installedappid",
                  $"oi.orderitemindex",
                  $"oi.lastupdateddate",
                  $"o.orderstatusid as refstatusid" // the order's status (OrderManager's claim lines filter on it)
                    })
                    .InnerJoin("galmeliotransact_orders o", Exp.EqColumns("oi.orderid", "o.orderid"))
                    .InnerJoin("galmeliotransact_items i", Exp.EqColumns($"oi.{OrderItem.Property.ItemId.ToString().ToLower()}", "i.itemid"))
                    .InnerJoin("galmeliotransact_products p", Exp.EqColumns("i.productid", "p.productid"))
                    .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "p.unitid"))
                    .LeftOuterJoin("galmeliotransact_hsns hsn", Exp.EqColumns("hsn.hsnid", "p.hsnid"))
                    .LeftOuterJoin("galmeliotransact_taxgroups tg", Exp.EqColumns("oi.taxgroupid", "tg.taxgroupid"))
                    .LeftOuterJoin("galmeliotransact_uomschemadetails alt_uomsd", Exp.EqColumns("oi.alternateunitid", "alt_uomsd.schemadetailid"))
                    .LeftOuterJoin("galmeliotransact_unitofmeasurement alt_uom", Exp.EqColumns("alt_uomsd.alternateunitid", "alt_uom.unitid"))
                    .LeftOuterJoin("galmeliotransact_unitofmeasurement alt_uom_manual", Exp.EqColumns("oi.alternateunitid", "alt_uom_manual.unitid"));
        }

        /// <summary>
        /// Query for printing. It returns the same lines as GetQuery, but the packs and pieces
        /// columns are recomputed from quantity and pack sizes, not read from stored values. The
        /// stored values come back as orderitempacks and orderitempieces. The query also adds the
        /// item's sales and purchase descriptions.
        /// </summary>
        public Select PrintQuery(SelectRequest srequest)
        {
            // Same rounding rule as GetQuery: a roundoff of 0 means 2 decimals.
            int rof = srequest.Identity.GetSetting<int>("roundoff");
            rof = rof == 0 ? 2 : rof;
            // The joins match GetQuery. The inner joins to order, item, product and base unit drop
            // any line that lacks one of them, while the HSN, tax group and both alternate-unit
            // lookups are left joins that leave their columns null. Unlike GetQuery, this query
            // does not select overalldiscount, isdeleted, isitemlock, installedappid,
            // lastupdateddate or refstatusid.
            return new Select("galmeliotransact_orderitems oi")
                    .Columns(new[]
                    {"oi." + OrderItem.Property.OrderItemId.ToString().ToLower(),
                  "oi." + OrderItem.Property.OrderId.ToString().ToLower(),
                  "oi." + OrderItem.Property.ItemId.ToString().ToLower(),
                  "i." + Item.Property.ItemName.ToString().ToLower(),
                  "i." + Item.Property.SKU.ToString().ToLower(),
                  $"coalesce(i.{Item.Property.InternalName.ToString().ToLower()}, '') as {Item.Property.InternalName.ToString().ToLower()}",
                  $"oi.{OrderItem.Property.Quantity.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.Quantity.ToString().ToLower()}",
                  $"oi.packs as orderitempacks",
                  $"oi.pieces as orderitempieces",
                  $"Floor(CASE WHEN i.packsize = 0::numeric OR i.packcount = 0::numeric THEN 0 ELSE ((oi.quantity / (CASE WHEN coalesce(oi.defaultsize, 1) = 0 then 1 else coalesce(oi.defaultsize, 1) end)) / (COALESCE(i.packsize, 1::numeric) * COALESCE(i.packcount, 1::numeric))) end) as packs",
                  $"Floor(CASE WHEN i.packsize = 0::numeric OR i.packcount = 0::numeric THEN 0 ELSE (((oi.quantity / (CASE WHEN coalesce(oi.defaultsize, 1) = 0 then 1 else coalesce(oi.defaultsize, 1) end)) % (COALESCE(i.packsize, 1::numeric) * COALESCE(i.packcount, 1::numeric))) / COALESCE(i.packsize, 1::numeric)) end) as pieces",
                  $"oi.{OrderItem.Property.UnitPrice.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.UnitPrice.ToString().ToLower()}",
                  $"abs(oi.{OrderItem.Property.UnitPrice.ToString().ToLower()}::numeric(18,{rof.ToString()})) AS unitprice_abs",
                  $"(oi.{OrderItem.Property.UnitPrice.ToString().ToLower()} - (oi.unitprice * oi.discountpercent / 100::numeric + oi.discountvalue))::numeric(18,{rof.ToString()}) AS unitpricewithdiscount",
                  $"oi.{OrderItem.Property.DiscountPercent.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.DiscountPercent.ToString().ToLower()}",
                  $"oi.{OrderItem.Property.DiscountValue.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.DiscountValue.ToString().ToLower()}",
                  $"round(case when(CAST(oi.DiscountValue as Decimal(18,{rof.ToString()})) !=0) then (CAST(oi.DiscountValue as Decimal(18, {rof.ToString()}))/(case when unitprice = 0 then 1 else coalesce(unitprice, 1) end)) * 100 else CAST(oi.DiscountPercent as Decimal(18,{rof.ToString()})) end, 1) as discountaspercent",
                  $"case when oi.discountvalue = 0 then oi.discountpercent else oi.discountvalue::numeric(18,{rof.ToString()}) end AS discount",
                  $"case when oi.discountvalue != 0 then '' else '%' end AS discounttype",
                  "oi." + OrderItem.Property.RefNo.ToString().ToLower(),
                  $"oi.{OrderItem.Property.RowTotal.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.RowTotal.ToString().ToLower()}",
                  $"abs(oi.{OrderItem.Property.RowTotal.ToString().ToLower()} - oi.rowdiscount)::numeric(18,{rof.ToString()}) AS rowtotalwithdiscount",
                  $"abs(oi.{OrderItem.Property.RowTotal.ToString().ToLower()} - oi.rowdiscount + oi.{OrderItem.Property.TaxTotal.ToString().ToLower()})::numeric(18,{rof.ToString()}) AS rowtotalwithdiscountandtax",
                  $"oi.{OrderItem.Property.ExciseAmount.ToString().ToLower()}::numeric(18,{rof.ToString()}) AS {OrderItem.Property.ExciseAmount.ToString().ToLower()}",
                  "tg." + TaxGroup.Property.TaxGroupName.ToString().ToLower(),
                  "uom." + Uom.Property.UnitName.ToString().ToLower(),
                  "uom." + Uom.Property.UnitId.ToString().ToLower(),
                  "oi." + OrderItem.Property.TaxTotal.ToString().ToLower(),
                  "oi." + OrderItem.Property.Description.ToString().ToLower(),
                  "o." + Order.Property.OrderNo.ToString().ToLower(),
                  "o." + Order.Property.OrderDate.ToString().ToLower(),
                  "oi.pricetypeid",
                  "o.ordertypeid",
                  "oi.taxgroupid",
                  "i.packsize",
                  "i.packcount",
                  "oi.expectedprice",
                  "oi.deliverydays",
                  "i.tariffno",
                  "oi.pricelistid",
                  "oi.invoicedqty",
                  "oi.returnedqty",
                  "oi.dcqty",
                  "oi.in_dcqty",
                  "oi.out_dcqty",
                  "oi.hideoninvoice",
                  "oi.exchangedc",
                  "o.lobid",
                  "oi.discountgroupid",
                  "oi.rowdiscount",
                  "oi.isfoc",
                  "COALESCE(p.inventorytypeid, 0) AS inventorytypeid",
                  "i.enablemrp",
                  "oi.stockjournaltype",
                  "i.salesdiscountid",
                  "i.purchasediscountid",
                  $"oi.pricelistid",
                  $"o.pricecodeid",
                  $"o.istaxinclusive",
                  $"oi.refitemids",
                  $"oi.reforderitemids",
                  $"oi.reforderitemid",
                  $"(select string_agg(orderitemid || ':' || itemid, ',') from galmeliotransact_orderitems where reforderitemids ilike '%' || oi.orderitemid || '%') as focitems",
                  $"oi.alternateunitid",
                  $"oi.defaultsize",
                  $"oi.confirmedqty",
                  $"oi.parentid",
                  $"oi.parentid as parentbomitemid",
                  $"hsn.hsncode",
                  $"tg.displaypercent as taxgroup_displaypercent",
                  $"i.description as itemdescription",
                  $"i.subscriptionitemtype",
                  $"oi.statusid as orderitemstatusid",
                  $"i.imageurl as itemimage",
                  $"p.ismultipleuoms",
                  $"oi.conversionquantity",
                  $"oi.categoryname",
                  $"oi.itemtypeid",
                  $"oi.itemtypeid as itemtypeid1",
                  $"case when p.ismultipleuoms = true then coalesce(alt_uom.unitname, uom.unitname) else coalesce(alt_uom_manual.unitname, uom.unitname) end as alternateunitname",
                  $"p.ismanualuom",
                  $"oi.orderitemindex",
                  $"i.salesdescription",
                  $"i.purchasedescription"
                    })
                    .InnerJoin("galmeliotransact_orders o", Exp.EqColumns("oi.orderid", "o.orderid"))
                    .InnerJoin("galmeliotransact_items i", Exp.EqColumns($"oi.{OrderItem.Property.ItemId.ToString().ToLower()}", "i.itemid"))
                    .InnerJoin("galmeliotransact_products p", Exp.EqColumns("i.productid", "p.productid"))
                    .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "p.unitid"))
                    .LeftOuterJoin("galmeliotransact_hsns hsn", Exp.EqColumns("hsn.hsnid", "p.hsnid"))
                    .LeftOuterJoin("galmeliotransact_taxgroups tg", Exp.EqColumns("oi.taxgroupid", "tg.taxgroupid"))
                    .LeftOuterJoin("galmeliotransact_uomschemadetails alt_uomsd", Exp.EqColumns("oi.alternateunitid", "alt_uomsd.schemadetailid"))
                    .LeftOuterJoin("galmeliotransact_unitofmeasurement alt_uom", Exp.EqColumns("alt_uomsd.alternateunitid", "alt_uom.unitid"))
                    .LeftOuterJoin("galmeliotransact_unitofmeasurement alt_uom_manual", Exp.EqColumns("oi.alternateunitid", "alt_uom_manual.unitid"));
        }
        /// <summary>
        /// Property names are lower-cased into SQL column names by the queries above. Renaming a
        /// member changes the column it refers to.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// The queries and GetDefaultSort use these members only through ToString, so
            /// reordering them changes no column name here.
            /// </summary>
            OrderItemId,
            OrderId,
            ItemId,
            ItemName,
            SKU,
            Description,
            Quantity,
            UnitPrice,
            DiscountPercent,
            DiscountValue,
            RefNo,
            RowTotal,
            TaxTotal,
            ExciseAmount,
            TaxGroupName,
            UnitName,
            DeliveredPacks,
            TaxGroupId,
            /// <summary>
            /// IsEstConfirmed, OrderRefNo and ParentId have no property of that exact name in this
            /// class, so they name columns only.
            /// </summary>
            IsEstConfirmed,
            OrderNo,
            OrderRefNo,
            OrderDate,
            OrderTypeId,
            ExpectedPrice,
            ParentId,
            DeliveryDays,
            PriceListId,
            InvoicedQty,
            DcQty,
            LobId,
            DiscountGroupId,
            RowDiscount,
            ExchangeDC,
            Packs,
            Pieces,
            StockJournalType,
            IsOfferChargeApplied,
            OrderItemStatusId,
            RefOrderItemId,
            ItemTypeId,
            ItemTypeId1,
            /// <summary>
            /// StatusId and IsDeleted lower-case to statusid and isdeleted: the raw column and the
            /// alias GetQuery gives it.
            /// </summary>
            StatusId, // OrderManager
            IsDeleted, // OrderManager
            /// <summary>
            /// Sku lower-cases to the same sku name as SKU, so both members refer to one column.
            /// </summary>
            Sku, // OrderManager
            LCStatus, // OrderManager
            /// <summary>
            /// Lower-cases to refstatusid, the alias GetQuery gives the order's status. PrintQuery
            /// returns no such column.
            /// </summary>
            RefStatusId, // OrderManager
            /// <summary>
            /// Neither query here selects a purchaseindentitemid column, so the property of that
            /// name stays 0 when a line is loaded through them.
            /// </summary>
            PurchaseIndentItemId // OrderManager
        }
    }

    /// <summary>
    /// Totals summed over an order's lines. OrderItems holds the lines they were taken from.
    /// </summary>
    public class OrderTotals
    {
        /// <summary>
        /// Nothing in this class computes a value. Each total holds whatever the caller assigns and
        /// stays 0 until then.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal TotalQuantity { get; set; }
        public decimal TotalAmountWithDiscount { get; set; }
        public decimal TotalPacks { get; set; }
        public decimal TotalPieces { get; set; }
        public decimal GrossAmount { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalScrapDiscountAmount { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal NetTotal { get; set; }
        /// <summary>
        /// Maps one id to another, item to tax group as the name suggests. The key is a long, so
        /// each item has at most one tax group.
        /// </summary>
        public Dictionary<long, long> ItemWiseTaxGroups { get; set; }
        /// <summary>
        /// Null until assigned, like ItemWiseTaxGroups, because nothing in this class creates
        /// either collection.
        /// </summary>
        public List<OrderItem> OrderItems { get; set; }
    }

    /// <summary>
    /// Raw order request as stored: RequestObject holds the serialized request, with the form,
    /// tenant and creation date it came with.
    /// </summary>
    public class Order1
    {
        public long OrderId { get; set; }
        public long FormId { get; set; }
        /// <summary>
        /// Kept as one unparsed string. Nothing here reads it, so any consumer must deserialize it
        /// in the format it was written in.
        /// </summary>
        public string RequestObject { get; set; }
        public string UnibaseId { get; set; }
        public int TenantId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
