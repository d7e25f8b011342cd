/*
 * Describes one row per order line, combining the line's own prices, quantities and status with
 * figures from inward, outward, claim-inward and claim-outward views that are each joined on the
 * order line id. GetQuery builds that SQL with the platform's Select builder, and the Models
 * properties take the columns whose names or aliases match theirs. GetDefaultSort returns a
 * descending sort on the order line id and names that column through the Property enum, so the
 * sort key follows the enum member.
 */
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// Read model for one order line with its ordered, inward, outward and claim quantities, built
    /// by joining the order line to per-line aggregate views.
    /// </summary>
    public class OrderItemQuantitySummary : BaseInfo, IInfo
    {
        #region Auto Generated Code

        /// <summary>
        /// Column names for this model; GetDefaultSort takes OrderItemId from here with nameof, so
        /// renaming that member changes the sort key string. The claim quantities have no member
        /// here, so they cannot be named through this enum.
        /// </summary>
        public enum Property
        {
            OrderItemId,
            OrderId,
            ItemId,
            OrderedQty,
            OrderedPacks,
            Pieces,
            ShortCode,
            SKU,
            ItemName,
            UnitPrice,
            DiscountPercent,
            DiscountValue,
            TaxTotal,
            RowTotal,
            ExciseAmount,
            In_DeliveredPacks,
            InvoicedQuantity,
            HideOnInvoice,
            ExchangeDC,
            PackCount,
            PackSize,
            RowDiscount,
            In_DcQty,
            Out_DcQty,
            Inward_DeliveredQty,
            Inward_Quantity,
            Inward_Missing,
            Outward_DeliveredQty,
            Outward_Quantity,
            Outward_Damaged,
            Outward_Missing,
            OrderItemStatusId,
            ProductType // OrderManager
        }
        #endregion

        #region Models

        /// <summary>
        /// Key of the order line; the claim, inward and outward views are all joined on this id.
        /// </summary>
        public long OrderItemId { get; set; }

        public long OrderId { get; set; }

        public long ItemId { get; set; }

        /// <summary>
        /// Read from the order line's quantity column through the alias orderedqty, so it is the
        /// ordered amount, not a delivered one.
        /// </summary>
        public decimal OrderedQty { get; set; }

        /// <summary>
        /// Read from the order line's packs column through the alias orderedpacks.
        /// </summary>
        public int OrderedPacks { get; set; }

        public int Pieces { get; set; }

        public string ShortCode { get; set; }

        /// <summary>
        /// SKU and ItemName come from the items table, which is inner joined, so an order line
        /// whose item row is missing yields no row at all.
        /// </summary>
        public string SKU { get; set; }

        public string ItemName { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal DiscountPercent { get; set; }

        public decimal DiscountValue { get; set; }

        public decimal TaxTotal { get; set; }

        public decimal RowTotal { get; set; }

        public decimal ExciseAmount { get; set; }

        /// <summary>
        /// Inward delivered quantity turned into packs as delivered / PackSize * PackCount, rounded
        /// to two decimals; NULLIF makes any zero input null and COALESCE then gives 0. Example: 24
        /// delivered, PackSize 12 and PackCount 1 give 2.00, while PackSize 0 gives 0.
        /// </summary>
        public decimal In_DeliveredPacks { get; set; }

        /// <summary>
        /// Read from the order line's invoicedqty column through the alias invoicedquantity.
        /// </summary>
        public decimal InvoicedQuantity { get; set; }

        public bool HideOnInvoice { get; set; }

        public bool ExchangeDC { get; set; }

        /// <summary>
        /// PackCount and PackSize come from the item row and are the multiplier and the divisor in
        /// In_DeliveredPacks.
        /// </summary>
        public decimal PackCount { get; set; }

        public decimal PackSize { get; set; }

        public decimal RowDiscount { get; set; }

        /// <summary>
        /// Inward view quantity with null replaced by 0, so a line with no inward row reads 0 here,
        /// while Inward_Quantity carries the same column without that replacement.
        /// </summary>
        public decimal In_DcQty { get; set; }

        /// <summary>
        /// Outward view quantity with null replaced by 0; Outward_Quantity carries the same column
        /// without the replacement.
        /// </summary>
        public decimal Out_DcQty { get; set; }

        /// <summary>
        /// The Inward_ columns are taken from the inward view as is, so in SQL they are null for a
        /// line with no inward row.
        /// </summary>
        public decimal Inward_DeliveredQty { get; set; }

        public decimal Inward_Quantity { get; set; }

        public decimal Inward_Missing { get; set; }

        /// <summary>
        /// The Outward_ columns likewise come straight from the outward view and are null in SQL
        /// when the line has no outward row.
        /// </summary>
        public decimal Outward_DeliveredQty { get; set; }

        public decimal Outward_Quantity { get; set; }

        public decimal Outward_Damaged { get; set; }

        public decimal Outward_Missing { get;set; }

        /// <summary>
        /// Filled from claiminward_quantity through the alias claimin_qty; the claim-inward view is
        /// left joined, so the column is null for a line without a claim-inward row.
        /// </summary>
        public decimal ClaimIn_Qty { get; set; }

        /// <summary>
        /// Filled from claimoutward_quantity through the alias claimout_qty; it is null for order
        /// lines that the right outer join keeps without a claim-outward row.
        /// </summary>
        public decimal ClaimOut_Qty { get; set; }

        /// <summary>
        /// Claim-inward delivered quantity, aliased claimin_dcqty.
        /// </summary>
        public decimal ClaimIn_DcQty { get; set; }

        /// <summary>
        /// Claim-outward delivered quantity, aliased claimout_dcqty.
        /// </summary>
        public decimal ClaimOut_DcQty { get; set; }

        public decimal Pending_ClaimOut_Qty { get; set; }

        public decimal Pending_ClaimIn_Qty { get; set; }

        /// <summary>
        /// Status of the order line itself, read from the order line row rather than from any view.
        /// </summary>
        public int OrderItemStatusId { get; set; }

        #endregion

        #region Sql Table Structure

        /// <summary>
        /// Table name the platform uses for this model; the query below is built from GetQuery, not
        /// from this name.
        /// </summary>
        public string __TableName => "vw_GalmelioTransact_OrderItemQuantitySummary";

        /// <summary>
        /// Sorts descending by the string OrderItemId, which nameof yields from the enum member.
        /// </summary>
        public SortList GetDefaultSort()
        {
            // Newest order lines first, assuming order line ids grow over time.
            var sortColumns = new SortList {new Sort(nameof(Property.OrderItemId), SortOrder.Desc)};
            // A new list is built on every call, so a caller that changes the returned list does
            // not alter later defaults.
            return sortColumns;
        }

        /// <summary>
        /// Every column comes from a join keyed on the order line id, so each order line yields one
        /// row as long as each joined view has at most one row per line.
        /// </summary>
        public override Select GetQuery()
        {
            // Aliases must match the property names, case aside, for the mapper to fill them;
            // ClaimIn_Qty, ClaimOut_Qty and the claim DC quantities are filled only through these
            // aliases.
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
                "galmeliotransact_orderitems.orderitemstatusid",
                "galmeliotransact_orderitems.exciseamount",
                "COALESCE((NULLIF(vw_galmeliotransact_orderiteminward.inward_deliveredqty, 0::numeric) / NULLIF(galmeliotransact_items.packsize, 0::numeric) * NULLIF(galmeliotransact_items.packcount, 0::numeric))::numeric(10,2), 0::numeric) AS in_deliveredpacks",
                "galmeliotransact_orderitems.invoicedqty AS invoicedquantity",
                "galmeliotransact_orderitems.hideoninvoice",
                "galmeliotransact_orderitems.exchangedc",
                "galmeliotransact_items.packcount",
                "galmeliotransact_items.packsize",
                "galmeliotransact_orderitems.rowdiscount",
                "COALESCE(vw_galmeliotransact_orderiteminward.inward_quantity, 0::numeric) AS in_dcqty",
                "COALESCE(vw_galmeliotransact_orderitemoutward.outward_quantity, 0::numeric) AS out_dcqty",
                "vw_galmeliotransact_orderiteminward.inward_deliveredqty",
                "vw_galmeliotransact_orderiteminward.inward_quantity",
                "vw_galmeliotransact_orderiteminward.inward_missing",
                "vw_galmeliotransact_orderitemoutward.outward_deliveredqty",
                "vw_galmeliotransact_orderitemoutward.outward_quantity",
                "vw_galmeliotransact_orderitemoutward.outward_damaged",
                "vw_galmeliotransact_orderitemoutward.outward_missing",
                "vw_galmeliotransact_orderitemclaiminward.claiminward_deliveredqty AS claimin_dcqty",
                "vw_galmeliotransact_orderitemclaiminward.claiminward_quantity AS claimin_qty",
                "vw_galmeliotransact_orderitemclaimoutward.claimoutward_deliveredqty AS claimout_dcqty",
                "vw_galmeliotransact_orderitemclaimoutward.claimoutward_quantity AS claimout_qty",
                "galmeliotransact_orderitems.isflexibleqty"
            };
            // The claim-outward view is the FROM table, but the right outer join keeps every order
            // line even when it has no claim-outward row, so claim columns can come back null.
            return new Select("vw_galmeliotransact_orderitemclaimoutward")
                .Columns(columns)
                .RightOuterJoin("galmeliotransact_orderitems",
                    Exp.EqColumns("vw_galmeliotransact_orderitemclaimoutward.orderitemid",
                        "galmeliotransact_orderitems.orderitemid"))
                .InnerJoin("galmeliotransact_items",
                    Exp.EqColumns("galmeliotransact_items.itemid", "galmeliotransact_orderitems.itemid"))
                .LeftOuterJoin("vw_galmeliotransact_orderitemclaiminward",
                    Exp.EqColumns("galmeliotransact_orderitems.orderitemid",
                        "vw_galmeliotransact_orderitemclaiminward.orderitemid"))
                .LeftOuterJoin("vw_galmeliotransact_orderiteminward",
                    Exp.EqColumns("galmeliotransact_orderitems.orderitemid",
                        "vw_galmeliotransact_orderiteminward.orderitemid"))
                .LeftOuterJoin("vw_galmeliotransact_orderitemoutward",
                    Exp.EqColumns("galmeliotransact_orderitems.orderitemid",
                        "vw_galmeliotransact_orderitemoutward.orderitemid")).LeftOuterJoin("galmeliotransact_products",
                    Exp.EqColumns("galmeliotransact_items.productid", "galmeliotransact_products.productid"));
        }
        #endregion
    }
}
