/*
 * Describes one line of an estimate for the data platform and builds the select that reads such
 * lines. The class holds ordering, pricing, discount, tax and stock fields for a line, along with
 * many members that have no matching column in the query. GetQuery first reads the tenant's
 * roundoff setting through the request's identity, so it needs a SelectRequest that carries one.
 * It then joins estimate items to their estimate, item, product, HSN, item group, unit and tax
 * group rows. GetDefaultSort orders the rows by category name and then by item id, and __TableName
 * gives the view name the model is tied to.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Galmelio.Transact.Inventory.Infos;
using System.Collections.Generic;
using Galmelio.Transact.Inventory.Requests;

namespace Galmelio.Transact.Estimates.Infos
{
    /// <detail>
    /// <general name="Estimate Item" prefix="Estimate Item" icon="transact/estimateitems.png" />
    /// <querycriterias>
    /// <querycriteria text="estimateno" caption="Estimate No" description="Estimate No"></querycriteria>
    /// </querycriterias>
    /// </detail>
    public class EstimateItem : BaseInfo, IInfo
    {
        /// <summary>
        /// Column names the platform can refer to for this model. Each member should match a column
        /// the query returns.
        /// </summary>
        public enum Property
        {
            EstimateItemId,
            EstimateId,
            ItemId,
            /// <summary>
            /// ItemName and SKU come from the left-joined items table, so they are null for a line
            /// whose item row is missing.
            /// </summary>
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
            /// <summary>
            /// Taken from the left-joined tax groups table by the line's own tax group id, so it is
            /// null when that id matches no tax group.
            /// </summary>
            TaxGroupName,
            /// <summary>
            /// The unit is joined through the product's unit id, not through the line, so it
            /// depends on the item having a product.
            /// </summary>
            UnitName,
            EstimateItemStatusId,
            DeliveredPacks,
            TaxGroupId,
            IsEstConfirmed,
            /// <summary>
            /// EstimateNo, EstimateTypeId and EstimateDate are read from the inner-joined estimates
            /// table, not from the line itself.
            /// </summary>
            EstimateNo,
            EstimateRefNo,
            EstimateDate,
            EstimateTypeId,
            ExpectedPrice,
            ParentId,
            DeliveryDays,
            PriceListId,
            InvoicedQty,
            DcQty,            
            PortalId,
            /// <summary>
            /// The query takes lobid from the parent estimate, so every line of one estimate
            /// reports the same value.
            /// </summary>
            LobId,
            DiscountGroupId,
            RowDiscount,
            ExchangeDC,
            Packs,
            Pieces,
            OptOutAmount,
            RowOptOut,
            StockJournalType,
            IndentItemId,
            IsFoc,
            IsExchangeItem, // columns EstimateManager's line lookups filter on
            ItemSerialNoId,
            PurchaseIndentItemId // OrderManager
        }

        /// <summary>
        /// Every property is marked IgnoreProperty, so the platform does not map these members in
        /// its usual way.
        /// </summary>
        [IgnoreProperty]
        public long EstimateItemId { get; set; }
        [IgnoreProperty]
        public long DcItemId { get; set; }
        [IgnoreProperty]
        public long EstimateId { get; set; }
        [IgnoreProperty]
        public long OrgContactId { get; set; }
        [IgnoreProperty]
        public long PortalId { get; set; }
        [IgnoreProperty]
        public long ItemId { get; set; }
        [IgnoreProperty]
        public string ItemName { get; set; }
        [IgnoreProperty]
        public string SKU { get; set; }
        [IgnoreProperty]
        public string Description { get; set; }
        /// <summary>
        /// The query casts quantity to the roundoff precision, and a numeric cast rounds. For
        /// example, a stored 2.456 reads back as 2.46 with the default of two decimals.
        /// </summary>
        [IgnoreProperty]
        public decimal Quantity { get; set; }
        /// <summary>
        /// Returned as stored, with no cast to the roundoff precision.
        /// </summary>
        [IgnoreProperty]
        public decimal ConversionQuantity { get; set; }
        [IgnoreProperty]
        public decimal UnitPrice { get; set; }
        [IgnoreProperty]
        public decimal ListPrice { get; set; }
        [IgnoreProperty]
        public bool HideOnInvoice { get; set; }
        [IgnoreProperty]
        public bool ExchangeDC { get; set; }
        /// <summary>
        /// Feeds unitpricewithdiscount, which is unitprice minus (unitprice times percent over 100,
        /// plus value). For example, a price of 200 with 10 percent and a value of 5 gives 200
        /// minus 25, which is 175.
        /// </summary>
        [IgnoreProperty]
        public decimal DiscountPercent { get; set; }
        /// <summary>
        /// The query also returns display_discountamount, which is an empty string when this value
        /// is 0 and the rounded amount as text otherwise.
        /// </summary>
        [IgnoreProperty]
        public decimal DiscountValue { get; set; }
        [IgnoreProperty]
        public string RefNo { get; set; }
        /// <summary>
        /// rowtotalwithdiscount in the query is rowtotal minus rowdiscount. For example, 700 minus
        /// 50 gives 650.
        /// </summary>
        [IgnoreProperty]
        public decimal RowTotal { get; set; }
        /// <summary>
        /// Returned without rounding, unlike rowtotal. itemtaxamount adds taxtotal divided by
        /// quantity to the discounted unit price. For example, 175 plus 36 over a quantity of 4
        /// gives 184.
        /// </summary>
        [IgnoreProperty]
        public decimal TaxTotal { get; set; }
        [IgnoreProperty]
        public decimal ExciseAmount { get; set; }
        /// <summary>
        /// Missing when no tax group matches, because the tax groups table is left-joined.
        /// </summary>
        [IgnoreProperty]
        public string TaxGroupName { get; set; }
        [IgnoreProperty]
        public int InventoryApplyType { get; set; }
        [IgnoreProperty]
        public string UnitName { get; set; }
        [IgnoreProperty]
        public int EstimateItemStatusId { get; set; }
        [IgnoreProperty]
        public decimal DeliveredPacks { get; set; }
        [IgnoreProperty]
        public long TaxGroupId { get; set; }
        [IgnoreProperty]
        public bool IsEstConfirmed { get; set; }
        [IgnoreProperty]
        public string EstimateNo { get; set; }
        /// <summary>
        /// The estimate reference number is the only member offered as an optional search column.
        /// </summary>
        [SearchColumn(UsageFlag = SearchColumn.Usage.Optional)]
        [IgnoreProperty]
        public string EstimateRefNo { get; set; }
        /// <summary>
        /// Read from the parent estimate through the inner join.
        /// </summary>
        [IgnoreProperty]
        public DateTime EstimateDate { get; set; }
        [IgnoreProperty]
        public int EstimateTypeId { get; set; }
        /// <summary>
        /// Both pack columns default to 0 in the query when the item row or its value is missing,
        /// so they are never null.
        /// </summary>
        [IgnoreProperty]
        public decimal PackSize { get; set; }
        [IgnoreProperty]
        public decimal PackCount { get; set; }
        [IgnoreProperty]
        public long ParentId { get; set; }
        /// <summary>
        /// The query turns a missing expected price into 0.
        /// </summary>
        [IgnoreProperty]
        public decimal ExpectedPrice { get; set; }
        [IgnoreProperty]
        public int DeliveryDays { get; set; }
        [IgnoreProperty]
        public long PriceListId { get; set; }
        /// <summary>
        /// Subtracted from quantity to give totalpendingquantity. Neither value is rounded in that
        /// step.
        /// </summary>
        [IgnoreProperty]
        public decimal InvoicedQty { get; set; }
        [IgnoreProperty]
        public decimal ItemTax { get; set; }
        /// <summary>
        /// The query also returns in_dcqty and out_dcqty from the line alongside dcqty.
        /// </summary>
        [IgnoreProperty]
        public decimal DcQty { get; set; }
        /// <summary>
        /// The lobid column comes from the estimates table, so a line cannot carry a line of
        /// business that differs from its estimate.
        /// </summary>
        [IgnoreProperty]
        public long LobId { get; set; }
        [IgnoreProperty]
        public long DiscountGroupId { get; set; }
        [IgnoreProperty]
        public string DiscountGroupName { get; set; }
        /// <summary>
        /// Subtracted from rowtotal to give rowtotalwithdiscount. rowdiscount itself is returned
        /// unrounded.
        /// </summary>
        [IgnoreProperty]
        public decimal RowDiscount { get; set; }
        [IgnoreProperty]
        public int Packs { get; set; }
        [IgnoreProperty]
        public int Pieces { get; set; }
        [IgnoreProperty]
        public string TariffNo { get; set; }
        [IgnoreProperty]
        public bool IsAfterTax { get; set; }

        [IgnoreProperty]
        public decimal OptOutAmount { get; set; }
        [IgnoreProperty]
        public decimal RowOptOut { get; set; }
        [IgnoreProperty]
        public decimal Volume { get; set; }
        /// <summary>
        /// Comes from the product row and defaults to 0 when the product or its value is missing.
        /// </summary>
        [IgnoreProperty]
        public long InventoryTypeId { get; set; }
        [IgnoreProperty]
        public bool IsFoc { get; set; }
        [IgnoreProperty]
        public bool IsFlexibleQty { get; set; }
        /// <summary>
        /// Read from the parent estimate's pricecodeid, not from the line.
        /// </summary>
        [IgnoreProperty]
        public long PriceCodeId { get; set; }
        /// <summary>
        /// Defaults to false in the query when the item row or its flag is missing.
        /// </summary>
        [IgnoreProperty]
        public bool EnableMRP { get; set; }
        [IgnoreProperty]
        public int StockJournalType { get; set; }
        [IgnoreProperty]
        public long StockJournalMrpId { get; set; }
        [IgnoreProperty]
        public string ItemSKU { get; set; }
        
        [IgnoreProperty]
        public decimal TaxAmount { get; set; }
        [IgnoreProperty]
        public decimal DiscountAmount { get; set; }

        [IgnoreProperty]
        public decimal AvailableQty { get; set; }
        [IgnoreProperty]
        public decimal AvailablePacks { get; set; }
        [IgnoreProperty]
        public decimal EstimateItemPendingQty { get; set; }
        [IgnoreProperty]
        public decimal InvoicedPacks { get; set; }
        
        [IgnoreProperty]
        public string PortalCode { get; set; }
        [IgnoreProperty]
        public string Terms { get; set; }
        [IgnoreProperty]
        public long MrpId { get; set; }
        [IgnoreProperty]
        public bool IsBoMItem { get; set; }

        [IgnoreProperty]
        public long LedgerId { get; set; }

        [IgnoreProperty]
        public string LedgerName { get; set; }

        /// <summary>
        /// No column of the query fills this object. Item fields such as itemname and sku arrive as
        /// flat columns instead.
        /// </summary>
        [IgnoreProperty]
        public Galmelio.Transact.Inventory.Infos.Item Item { get; set; }

        [IgnoreProperty]
        public decimal InwardEstimatePacks { get; set; }

        [IgnoreProperty]
        public decimal OutwardEstimatePacks { get; set; }

        [IgnoreProperty]
        public decimal MinPacks { get; set; }

        [IgnoreProperty]
        public decimal ReEstimatePacks { get; set; }

        [IgnoreProperty]
        public decimal SuggestedPacks { get; set; }

        [IgnoreProperty]
        public decimal AvgPacks { get; set; }

        [IgnoreProperty]
        public decimal LeadTime { get; set; }

        [IgnoreProperty]
        public decimal SDLeadTime { get; set; }

        [IgnoreProperty]
        public decimal ServiceLevel { get; set; }

        [IgnoreProperty]
        public string ContactName { get; set; }

        [IgnoreProperty]
        public decimal DeliveredQuantity { get; set; }

        [IgnoreProperty]
        public string SalesPersonName { get; set; }

        /// <summary>
        /// Holds further items of the same type, so one estimate item can carry a nested list of
        /// rows.
        /// </summary>
        [IgnoreProperty]
        public List<EstimateItem> BulkItems { get; set; }

        [IgnoreProperty]
        public string OrganizationName { get; set; }


        [IgnoreProperty]
        public decimal ReturnedQty { get; set; }

        [IgnoreProperty]
        public long PriceTypeId { get; set; }

        [IgnoreProperty]
        public string RefItemIds { get; set; }

        [IgnoreProperty]
        public string RefEstimateItemIds { get; set; }
        /// <summary>
        /// Unlike the members around them, RowTax and RefOrderNo carry no IgnoreProperty attribute,
        /// and the query returns no column under either name.
        /// </summary>
        public decimal RowTax { get; set; } // the line's tax, that EstimateManager's RefreshTotalsAsync sums
        public string RefOrderNo { get; set; } // the reference EstimateManager matches saved lines on

        /// <summary>
        /// The query turns a missing image url into an empty string, so the value is never null.
        /// </summary>
        [IgnoreProperty]
        public string ItemImageUrl { get; set; }
        [IgnoreProperty]
        public long IndentItemId { get; set; }

        [IgnoreProperty]
        public long AlternateUnitId { get; set; }
        /// <summary>
        /// Read from the line's own categoryname column. It is the first key of the default sort.
        /// </summary>
        [IgnoreProperty]
        public string CategoryName { get; set; }

        /// <summary>
        /// Returned by the query as estimateitemindex. The default sort does not use it.
        /// </summary>
        [IgnoreProperty]
        public int EstimateItemIndex { get; set; }

        /// <summary>
        /// Items are grouped by category name in ascending order, and by estimate item id within a
        /// category. The id gives rows with equal category names a fixed order.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("CategoryName", Unibase.Data.Enums.SortOrder.Asc));
            // The lowercase name matches the column name the query returns. Because ids are
            // distinct, rows that share a category name still get a fixed order.
            sorts.Add(new Sort("estimateitemid"));

            return sorts;
        }

        /// <summary>
        /// Name of the database view behind this model. Other code refers to this name, so it must
        /// stay as it is.
        /// </summary>
        public string __TableName
        {
            get
            {
                // GetQuery does not read this view. It selects from galmeliotransact_estimateitems
                // with its own joins.
                return "vw_GalmelioTransact_EstimateItemsInfo"; //dont change
            }
        }

        /// <summary>
        /// Builds the select used to read estimate items. Money and quantity columns are rounded to
        /// the tenant's "roundoff" setting.
        /// </summary>
        public override Select GetQuery(SelectRequest srequest)
        {
            // The "roundoff" setting gives the number of decimal places used in every numeric(18,
            // n) cast below.
            int round = srequest.Identity.GetSetting<int>("roundoff");
            // An unset or zero setting falls back to two decimals. For example, a setting of 3
            // turns "quantity" into quantity::numeric(18,3), while 0 gives numeric(18,2).
            round = (round == 0 ? 2 : round);
            // Column order does not matter to the query, but every alias must keep its name
            // because rows are read by column name. A division by a zero quantity is avoided
            // through NULLIF, so "itemtaxamount" comes out null for zero-quantity rows. The
            // display columns turn a zero discount into an empty string and add '%' to a non-zero
            // percent. For example, a percent of 5 with two decimals shows as "5.00%".
            // "totalpendingquantity" is quantity minus invoiced quantity. For example, 10 ordered
            // and 4 invoiced gives 6.
            string[] columns = {
                "galmeliotransact_estimateitems.conversionquantity",
                "galmeliotransact_estimateitems.estimateitemid",
                "galmeliotransact_estimateitems.parentid",
                "galmeliotransact_estimateitems.estimateid",
                "galmeliotransact_estimateitems.itemid",
                "galmeliotransact_estimateitems.indentitemid",
                "galmeliotransact_items.itemname",
                "galmeliotransact_items.sku",
                "coalesce(galmeliotransact_items.internalname, '') as internalname",
                "galmeliotransact_estimateitems.quantity::numeric(18," + round.ToString() + ") AS quantity",
                "galmeliotransact_estimateitems.packs",
                "galmeliotransact_estimateitems.unitprice::numeric(18," + round.ToString() + ") AS unitprice",
                "(galmeliotransact_estimateitems.unitprice - (galmeliotransact_estimateitems.unitprice * galmeliotransact_estimateitems.discountpercent / 100::numeric + galmeliotransact_estimateitems.discountvalue))::numeric(18," + round.ToString() + ") AS unitpricewithdiscount",
                "galmeliotransact_estimateitems.discountpercent::numeric(18," + round.ToString() + ") AS discountpercent",
                "galmeliotransact_estimateitems.discountvalue::numeric(18," + round.ToString() + ") AS discountvalue",
                "galmeliotransact_estimateitems.refno",
                "galmeliotransact_estimateitems.rowtotal::numeric(18," + round.ToString() + ") AS rowtotal",
                "(galmeliotransact_estimateitems.rowtotal - galmeliotransact_estimateitems.rowdiscount)::numeric(18," + round.ToString() + ") AS rowtotalwithdiscount",
                "galmeliotransact_estimateitems.exciseamount::numeric(18," + round.ToString() + ") AS exciseamount",
                "galmeliotransact_taxgroups.taxgroupname",
                "galmeliotransact_unitofmeasurement.unitname",
                "galmeliotransact_estimateitems.taxtotal",
                "galmeliotransact_estimateitems.description",
                "galmeliotransact_estimates.estimateno",
                "galmeliotransact_estimates.estimatetypeid",
                "galmeliotransact_estimateitems.taxgroupid",
                "COALESCE(galmeliotransact_items.packsize, 0) as packsize",
                "COALESCE(galmeliotransact_items.packcount, 0) as packcount",
                "galmeliotransact_estimateitems.estimateitemstatusid",
                "coalesce(galmeliotransact_estimateitems.expectedprice,0) as expectedprice",
                "galmeliotransact_estimateitems.deliverydays",
                "galmeliotransact_items.tariffno",
                "hsn.hsncode as hsncode",
                "galmeliotransact_estimateitems.pricelistid",
                "galmeliotransact_estimateitems.invoicedqty",
                "galmeliotransact_estimateitems.dcqty",
                "galmeliotransact_estimates.versionguid",
                "galmeliotransact_estimateitems.hideoninvoice",
                "galmeliotransact_estimateitems.exchangedc",
                "galmeliotransact_estimates.branchid",
                "galmeliotransact_estimates.lobid",
                "galmeliotransact_estimateitems.discountgroupid",
                "galmeliotransact_estimateitems.rowdiscount",
                "galmeliotransact_taxgroups.displaytext AS taxgroup_displaytext",
                "galmeliotransact_taxgroups.displaypercent AS taxgroup_displaypercent",
                "galmeliotransact_estimateitems.in_dcqty",
                "galmeliotransact_estimateitems.out_dcqty",
                "CASE WHEN galmeliotransact_estimateitems.discountvalue = 0::numeric THEN ''::text ELSE galmeliotransact_estimateitems.discountvalue::numeric(18," + round.ToString() + ")::text END AS display_discountamount",
                "CASE WHEN galmeliotransact_estimateitems.discountpercent = 0::numeric THEN ''::text ELSE galmeliotransact_estimateitems.discountpercent::numeric(18," + round.ToString() + ")::text || '%'::text END AS display_discountpercent",
                "galmeliotransact_estimateitems.optoutamount",
                "galmeliotransact_estimateitems.rowoptout",
                "(galmeliotransact_estimateitems.unitprice - (galmeliotransact_estimateitems.unitprice * galmeliotransact_estimateitems.discountpercent / 100::numeric + galmeliotransact_estimateitems.discountvalue))::numeric(18," + round.ToString() + ") + (galmeliotransact_estimateitems.taxtotal / NULLIF(galmeliotransact_estimateitems.quantity, 0::numeric))::numeric(18," + round.ToString() + ") AS itemtaxamount",
                "galmeliotransact_estimateitems.isfoc",
                "COALESCE(galmeliotransact_products.inventorytypeid, 0) as inventorytypeid",
                "galmeliotransact_taxgroups.rate::numeric(18,0) as rate",
                "galmeliotransact_estimateitems.tenantid",
                "galmeliotransact_estimateitems.lastupdatedby",
                "galmeliotransact_estimateitems.lastupdateddate",
                "galmeliotransact_estimateitems.createdby",
                "galmeliotransact_estimateitems.createddate",
                "galmeliotransact_estimates.pricecodeid",
                "COALESCE(galmeliotransact_items.enablemrp, false) as enablemrp",
                "galmeliotransact_items.description as itemdescription",
                "galmeliotransact_estimateitems.stockjournaltype",
                "galmeliotransact_estimateitems.stockjournalmrpid",
                "galmeliotransact_estimateitems.pieces",
                "galmeliotransact_products.itemgroupid",
                "galmeliotransact_itemgroups.itemgroupname",
                "galmeliotransact_estimateitems.quantity - galmeliotransact_estimateitems.invoicedqty AS totalpendingquantity",
                "galmeliotransact_estimates.estimatedate",
                "galmeliotransact_estimateitems.pricetypeid",
                "COALESCE(galmeliotransact_items.imageurl,'') as itemimageurl",
                "galmeliotransact_estimateitems.alternateunitid",
                "galmeliotransact_estimateitems.categoryname",
                "galmeliotransact_products.productname",
                "galmeliotransact_estimateitems.estimateitemindex"
            };

            // The inner join to estimates keeps only items whose estimate row exists. Items,
            // products, item groups, units and tax groups are left joins, so a missing match there
            // yields null columns instead of dropping the item. The COALESCE defaults above cover
            // those nulls for pack size, pack count, inventory type, MRP flag and image url.
            var query = new Select(@"galmeliotransact_estimateitems").Columns(columns)
                                                            .InnerJoin("galmeliotransact_estimates", Exp.EqColumns("galmeliotransact_estimateitems.estimateid", "galmeliotransact_estimates.estimateid"))
                                                            .LeftOuterJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_estimateitems.itemid", "galmeliotransact_items.itemid"))
                                                            .LeftOuterJoin("galmeliotransact_products", Exp.EqColumns("galmeliotransact_products.productid", "galmeliotransact_items.productid"))
                                                            .LeftOuterJoin("galmeliotransact_hsns hsn", Exp.EqColumns("hsn.hsnid", "galmeliotransact_products.hsnid"))
                                                            .LeftOuterJoin("galmeliotransact_itemgroups", Exp.EqColumns("galmeliotransact_products.itemgroupid", "galmeliotransact_itemgroups.itemgroupid"))
                                                            .LeftOuterJoin("galmeliotransact_unitofmeasurement", Exp.EqColumns("galmeliotransact_unitofmeasurement.unitid", "galmeliotransact_products.unitid"))
                                                            .LeftOuterJoin("galmeliotransact_taxgroups", Exp.EqColumns("galmeliotransact_estimateitems.taxgroupid", "galmeliotransact_taxgroups.taxgroupid"));

            // The select has no where clause, so by itself it returns the lines of every estimate.
            // Any narrowing has to be added by the code that receives it.
            return query;
        }      
    }
}
