/*
 * Describes one invoice line and builds the two SQL selects that fill such records, one for
 * listing and one for printing. GetQuery and PrintQuery both start at the invoice items table and
 * go to the journal item with the same id. From there they reach the journal entry, invoice, tax
 * group, item, product, HSN and base unit, and each adds its own extra joins and computed columns.
 * Each reads the integer "roundoff" setting from the request's identity on every call and writes
 * it into the SQL text as the scale for round, trunc and numeric casts. ToRequest copies some of a
 * record's fields onto an update request, and GetDefaultSort orders by invoice item id.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Taxes.Infos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using static Galmelio.Transact.Invoices.Infos.InvoiceItem;

namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Record for one invoice line. Its fields come from the journal item and invoice item behind
    /// it, plus item, tax, unit and order data.
    /// </summary>
    [Serializable]
    public class InvoiceItem : BaseInfo, IInfo
    {
        #region Enums        
        #endregion

        #region Public Properties
        /// <summary>
        /// Field InvoiceItemId.
        /// </summary>        
        public long InvoiceItemId { get; set; }

        /// <summary>
        /// Field JournalItemId.
        /// </summary>        
        public long JournalItemId { get; set; }

        /// <summary>
        /// Field Description.
        /// </summary>        
        public string Description { get; set; }

        /// <summary>
        /// Field InvoiceItemStatusId.
        /// </summary>        
        public int InvoiceItemStatusId { get; set; }

        /// <summary>
        /// Field Quantity.
        /// </summary>        
        public decimal Quantity { get; set; }

        /// <summary>
        /// Field UnitPrice.
        /// </summary>        
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Field OrderItemId.
        /// </summary>        
        public long OrderItemId { get; set; }

        /// <summary>
        /// Field DcItemId.
        /// </summary>        
        public long DcItemId { get; set; }

        /// <summary>
        /// Field ListPrice.
        /// </summary>        
        public decimal ListPrice { get; set; }

        /// <summary>
        /// Field DiscountAmount.
        /// </summary>        
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Field DiscountPercent.
        /// </summary>        
        public decimal DiscountPercent { get; set; }

        /// <summary>
        /// Field OverAllDiscount.
        /// </summary>        
        public decimal OverAllDiscount { get; set; }
        /// <summary>
        /// Field IncludedQuantity.
        /// </summary>        
        public decimal IncludedQuantity { get; set; }

        /// <summary>
        /// Field RowDiscount.
        /// </summary>        
        public decimal RowDiscount { get; set; }

        /// <summary>
        /// Field InvoiceTermId.
        /// </summary>        
        public long InvoiceTermId { get; set; }

        /// <summary>
        /// Field InvoiceId.
        /// </summary>        
        public long InvoiceId { get; set; }

        /// <summary>
        /// Field RefNo.
        /// </summary>        
        public string RefNo { get; set; }
        /// <summary>
        /// Field RowNo.
        /// </summary>        
        public string RowNo { get; set; }

        /// <summary>
        /// Field ItemId.
        /// </summary>        
        public long ItemId { get; set; }

        /// <summary>
        /// Field ItemName.
        /// </summary>        
        public string ItemName { get; set; }

        /// <summary>
        /// Field SKU.
        /// </summary>        
        public string SKU { get; set; }
        /// <summary>
        /// Field UnitName.
        /// </summary>        
        public string UnitName { get; set; }

        /// <summary>
        /// Field TaxGroupId.
        /// </summary>        
        public long TaxGroupId { get; set; }
        /// <summary>
        /// Field TotalAmount.
        /// </summary>        
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Field TaxGroupName.
        /// </summary>        
        public string TaxGroupName { get; set; }

        /// <summary>
        /// Field PackSize.
        /// </summary>        
        public decimal PackSize { get; set; }

        /// <summary>
        /// Field PackCount.
        /// </summary>        
        public decimal PackCount { get; set; }
        /// <summary>
        /// Row amount before discount. GetQuery returns the stored value as it is and also uses it
        /// for itemassessableamount, calculatedprice, totaldiscountvalue and taxamount. PrintQuery
        /// truncates it to the roundoff scale.
        /// </summary>
        public decimal RowTotal { get; set; }

        /// <summary>
        /// Field TariffNo.
        /// </summary>        
        public string TariffNo { get; set; }

        /// <summary>
        /// Field ExciseAmount.
        /// </summary>        
        public decimal ExciseAmount { get; set; }

        /// <summary>
        /// Field LedgerId.
        /// </summary>        
        public long LedgerId { get; set; }

        /// <summary>
        /// Field LedgerName.
        /// </summary>        
        public string LedgerName { get; set; }

        /// <summary>
        /// Field DiscountGroupId.
        /// </summary>        
        public long DiscountGroupId { get; set; }

        /// <summary>
        /// Count of packs. GetQuery reads the stored journal item value, while PrintQuery works it
        /// out as quantity divided by pack size times pack count, cast to the roundoff scale. For
        /// example, quantity 24, pack size 6 and pack count 2 give 2.00. A fractional value
        /// survives here but not in ToRequest.
        /// </summary>
        public decimal Packs { get; set; }
        /// <summary>
        /// Field DiscountGroupName.
        /// </summary>        
        public string DiscountGroupName { get; set; }

        public decimal OrderItemPendingQty { get; set; }

        public long ContactId { get; set; }

        /// <summary>
        /// Field PlanId.
        /// </summary>        
        public long PlanId { get; set; }

        /// <summary>
        /// Field Pieces.
        /// </summary>        
        public int Pieces { get; set; }

        public DateTime InvoiceDate { get; set; }

        /// <summary>
        /// Field IsTaxInclusive.
        /// </summary>        
        public bool IsTaxInclusive { get; set; }
        /// <summary>
        /// Field IsExcise.
        /// </summary>        
        public bool IsExcise { get; set; }

        /// <summary>
        /// Field IsFoc.
        /// </summary>        
        public bool IsFoc { get; set; }
        /// <summary>
        /// Field RefInvoiceItemId.
        /// </summary>        
        public long RefInvoiceItemId { get; set; }
        /// <summary>
        /// Field ReturnedQty.
        /// </summary>        
        public decimal ReturnedQty { get; set; }

        /// <summary>
        /// Field InventoryTypeId.
        /// </summary>        
        public long InventoryTypeId { get; set; }

        /// <summary>
        /// Field MrpId.
        /// </summary>        
        public long MrpId { get; set; }

        /// <summary>
        /// Field TaxAdjustment.
        /// </summary>        
        public decimal TaxAdjustment { get; set; }

        /// <summary>
        /// Field AssesableAdjustment.
        /// </summary>         
        public decimal AssesableAdjustment { get; set; }
        /// <summary>
        /// Internal item name. GetQuery returns it as stored, which may be null. PrintQuery returns
        /// it as item_internalname and turns null into an empty string.
        /// </summary>
        public string InternalName { get; set; }
        public int FromStateId { get; set; }
        public int ToStateId { get; set; }
        /// <summary>
        /// GetQuery takes this from the invoice header, so every line of one invoice carries the
        /// same value. ToRequest does not copy it.
        /// </summary>
        public long InvoiceTypeId { get; set; }
        public decimal IGST { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        /// <summary>
        /// Tax group rate as a percentage. Both queries divide it by 100 before applying it to the
        /// row amount after discount.
        /// </summary>
        public decimal Rate { get; set; }
        /// <summary>
        /// In GetQuery this is row total minus row discount plus the assessable adjustment, e.g.
        /// 100 - 10 + 1.5 = 91.5. PrintQuery works it out another way: unit price times quantity,
        /// rounded to the roundoff scale, minus the row discount, with no adjustment. The two
        /// values can therefore differ for the same line.
        /// </summary>
        public decimal ItemAssessableAmount { get; set; }
        /// <summary>
        /// PrintQuery fills the itemsku column from the item alias whose contact id equals the
        /// invoice's organization id. It is null when no such alias row exists. The item's own code
        /// stays in SKU.
        /// </summary>
        public string ItemSKU { get; set; }
        public long PriceListId { get; set; }
        public long AccountId { get; set; }
        public string AccountName { get; set; }
        public decimal AvailableQty { get; set; }
        public decimal AvailablePacks { get; set; }
        public List<InvoiceTaxAllocation> InvItemTaxAdjustments { get; set; }
        public Item Item { get; set; }
        public TaxClass TaxClass { get; set; }
        public List<InvoiceTaxAllocation> InvoiceAllocations { get; set; }

        /// <summary>
        /// Field AddlDiscountPercent.
        /// </summary>         
        public decimal AddlDiscountPercent { get; set; }

        /// <summary>
        /// Field AddlDisountValue.
        /// </summary> 
        public decimal AddlDisountValue { get; set; }

        /// <summary>
        /// Field BatchId.
        /// </summary>        
        public long BatchId { get; set; }

        public long BranchId { get; set; }

        /// <summary>
        /// Field OfferItemId.
        /// </summary>        
        public long OfferItemId { get; set; }
        /// <summary>
        /// Field TaxAmount.
        /// </summary>        
        public decimal TaxAmount { get; set; }
        public bool EnableMRP { get; set; }
        public bool EnableBatch { get; set; }
        public List<AmountTax> InvoiceItemTaxes { get; set; }

        /// <summary>
        /// Field AlternateUnitId.
        /// </summary>         
        public long AlternateUnitId { get; set; }

        /// <summary>
        /// Field UnitId.
        /// </summary>        
        public long UnitId { get; set; }

        /// <summary>
        /// Field IsMultipleUOMs.
        /// </summary>         
        public bool IsMultipleUOMs { get; set; }

        /// <summary>
        /// Field IsManualUOM.
        /// </summary>        
        public bool IsManualUOM { get; set; }

        public List<UOMSchemaDetails> MultipleUOMs { get; set; }
        /// <summary>
        /// GetQuery reads this from the journal item; PrintQuery does not select it.
        /// </summary>
        public decimal DefaultSize { get; set; }

        /// <summary>
        /// Field ParentBOMItemId.
        /// </summary>         
        public long ParentBOMItemId { get; set; }

        /// <summary>
        /// Field HSNCode.
        /// </summary>        
        public string HSNCode { get; set; }

        /// <summary>
        /// Field InvoiceRefStatusId.
        /// </summary>        
        public long InvoiceRefStatusId { get; set; }

        /// <summary>
        /// Field ConversionQuantity.
        /// </summary>         
        public decimal ConversionQuantity { get; set; }

        /// <summary>
        /// Field AlternateUnitName.
        /// </summary>        
        public string AlternateUnitName { get; set; }

        /// <summary>
        /// Field IsItemLock.
        /// </summary>        
        public bool IsItemLock { get; set; }

        /// <summary>
        /// Names a database view, yet GetQuery and PrintQuery build their selects on the base
        /// invoice items table with explicit joins, not on this view.
        /// </summary>
        public string __TableName
        {
            get { return "vw_GalmelioTransact_InvoiceIteminfo"; }
        }
        #endregion
        #region Constructors        
        #endregion

        #region Properties
        /// <summary>
        /// Specifies fields of the InvoiceItem table.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// Members take values from zero in the order they are declared, so inserting or
            /// reordering names changes the number of every later member. The list does not match
            /// the property set one for one.
            /// </summary>
            InvoiceItemId,
            Description,
            InvoiceItemStatusId,
            Quantity,
            UnitPrice,
            OrderItemId,
            ListPrice,
            DiscountAmount,
            DiscountPercent,
            IncludedQuantity,
            RowDiscount,
            InvoiceTermId,
            InvoiceId,
            RefNo,
            RowNo,
            ItemId,
            ItemName,
            SKU,
            TaxGroupId,
            TaxGroupName,
            /// <summary>
            /// TaxId has no matching property in this class, unlike the members around it.
            /// </summary>
            TaxId,
            PackSize,
            PackCount,
            UnitName,
            TariffNo,
            ExciseAmount,
            LedgerId,
            LedgerName,
            DiscountGroupId,
            DiscountGroupName,
            Packs,
            Pieces,
            /// <summary>
            /// FromStateId, ToStateId, IGST, CGST and SGST have matching properties, but neither
            /// query here selects columns with those names.
            /// </summary>
            FromStateId,
            ToStateId,
            IGST,
            CGST,
            SGST,
            Rate,
            ItemAssessableAmount,
            DcItemId,
            InventoryTypeId,
            InvoiceTypeId,
            /// <summary>
            /// StatusId has no matching property in this class.
            /// </summary>
            StatusId // OrderManager
        }
        #endregion

        #region Public Methods        

        /// <summary>
        /// Builds a new list on each call with a single ascending sort on the invoice item id. A
        /// caller can therefore add sorts to the result without changing what other calls receive.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new();
            sorts.Add(new Sort("InvoiceItemId", SortOrder.Asc));
            return sorts;
        }
        /// <summary>
        /// Copies fields onto an update request. LedgerId is sent as AccountId, and Packs is cast
        /// to int, which drops any fraction, e.g. 2.75 packs become 2.
        /// </summary>
        public Requests.InvoiceItem ToRequest(InvoiceItem info)
        {
            // Reads only from the info argument and never from the instance it is called on.
            // Fields such as ListPrice, RowDiscount, TaxAmount, UnitId, AlternateUnitId and
            // ConversionQuantity are not copied, so the request holds whatever its own type gives
            // them.
            Requests.InvoiceItem request = new()
            {
                InvoiceItemId = info.InvoiceItemId,
                InvoiceTermId = info.InvoiceTermId,
                Description = info.Description,
                InvoiceItemStatusId = info.InvoiceItemStatusId,
                Quantity = info.Quantity,
                UnitPrice = info.UnitPrice,
                OrderItemId = info.OrderItemId,
                DiscountAmount = info.DiscountAmount,
                DiscountPercent = info.DiscountPercent,
                IncludedQuantity = info.IncludedQuantity,
                RefNo = info.RefNo,
                RowNo = info.RowNo,
                TaxGroupId = info.TaxGroupId,
                ExciseAmount = info.ExciseAmount,
                DiscountGroupId = info.DiscountGroupId,
                Packs=(int)info.Packs,
                Pieces = info.Pieces,
                AccountId=info.LedgerId,
                ItemId=info.ItemId,
                MrpId=info.MrpId,
                BatchId=info.BatchId,
                OverAllDiscount=info.OverAllDiscount
            };
                
            return request;
        }
        /// <summary>
        /// Builds the list query. Tax amount and discount columns are rounded to the tenant's
        /// roundoff setting, which is read on every call.
        /// </summary>
        public override Select GetQuery(SelectRequest srequest)
        { 

        // A roundoff setting of zero, or none at all, falls back to two decimal places; the value
        // is put straight into the SQL text of round().
        int RoundOff = srequest.Identity.GetSetting<int>("roundoff");
        // A negative setting passes through unchanged, and PostgreSQL's round then works to the
        // left of the decimal point, e.g. -1 turns 1234.5 into 1230.
        RoundOff = (RoundOff == 0) ? 2 : RoundOff;          
            // Selects rowdiscount twice, raw as rowdiscount1 and rounded as rowdiscount.
            // calculatedprice is rowtotal when isseperatediscountaccount is true, else rowtotal
            // minus rowdiscount; with 100 and 10 that gives 100 or 90. taxamount applies the rate
            // to the amount after discount: (100 - 10) * 18 / 100 = 16.20. isitemlock is true for
            // a fully dispatched order, otherwise it takes the order item's flag, and it is false
            // when the left joins find no order or order item. The journal entry id comes back
            // named invoicetermid.
            string[] columns = new string[] { "galmeliotransact_invoiceitems.invoiceitemid",
            "galmeliotransact_journalitems.description",
            "galmeliotransact_journalitems.quantity",
            "galmeliotransact_journalitems.unitprice",
            "galmeliotransact_journalitems.orderitemid",
            "galmeliotransact_journalitems.discountamount",
            "galmeliotransact_journalitems.rowdiscount AS rowdiscount1",
            $"round(galmeliotransact_journalitems.rowdiscount, {RoundOff.ToString()}) AS rowdiscount",
            "galmeliotransact_journalitems.journalentryid AS invoicetermid",
            "galmeliotransact_invoices.invoiceid",
            "galmeliotransact_journalitems.refno",
            "galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount + galmeliotransact_journalitems.assesableadjustment AS itemassessableamount",
            "galmeliotransact_journalitems.rowtotal",
            "CASE WHEN galmeliotransact_invoices.isseperatediscountaccount = true THEN galmeliotransact_journalitems.rowtotal ELSE galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount END AS calculatedprice",
            "galmeliotransact_journalitems.discountpercent",
            "galmeliotransact_taxgroups.taxgroupname",
            "galmeliotransact_journalentries.ledgerid",
            "galmeliotransact_ledgers.ledgername",
            "galmeliotransact_journalentries.taxgroupid",
            "galmeliotransact_journalitems.packs",
            "galmeliotransact_journalitems.pieces",
            "galmeliotransact_journalitems.rowtax",
            "galmeliotransact_invoiceitems.listprice",
            "galmeliotransact_journalitems.returnedqty",
            "galmeliotransact_invoices.invoicetypeid",
            "galmeliotransact_journalitems.refjournalitemid",
            "galmeliotransact_items.salesdescription AS variantsalesdescription",
            "galmeliotransact_items.description as itemlevel_description",
            "galmeliotransact_invoices.istaxinclusive",
            "galmeliotransact_products.inventorytypeid",
            "galmeliotransact_journalitems.taxadjustment",
            "galmeliotransact_journalitems.assesableadjustment",
            "galmeliotransact_items.internalname",
            "galmeliotransact_journalitems.mrpid",
            "galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount AS totaldiscountvalue",
            "galmeliotransact_journals.journalno AS invoiceno",
            "galmeliotransact_journals.journaldate",
        
            "galmeliotransact_items.itemid",
            "galmeliotransact_items.sku",
            "galmeliotransact_items.itemname",
            "galmeliotransact_items.packsize",
            "galmeliotransact_items.packcount",
            "galmeliotransact_products.ismultipleuoms",
            "galmeliotransact_products.ismanualuom",
            "galmeliotransact_journalitems.conversionquantity",
            $"round((galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount) * (galmeliotransact_taxgroups.rate / 100::numeric), {RoundOff.ToString()}) AS taxamount",
            "galmeliotransact_journalitems.batchid",
            "galmeliotransact_journalitems.dcitemid",
            "galmeliotransact_invoiceitems.isfoc",
            "galmeliotransact_invoiceitems.offeritemid",
            "galmeliotransact_journalitems.refjournalitemid AS refinvoiceitemid",
            "galmeliotransact_invoices.tenantid",
             "galmeliotransact_taxgroups.rate",
            "galmeliotransact_invoiceitems.rowno",
            "galmeliotransact_journalitems.alternateunitid",
            "galmeliotransact_journalitems.defaultsize",
            "galmeliotransact_hsns.hsncode",
            "galmeliotransact_journalitems.parentbomitemid",
            "galmeliotransact_unitofmeasurement.unitname",
            "galmeliotransact_unitofmeasurement.unitid",
             "altuom.unitname as alternateunitname",
             "unibase_stagestatus.refstatusid as invoicerefstatusid",
             "case when coalesce(galmeliotransact_orders.isfullydispatch,false)=true then true else coalesce(galmeliotransact_orderitems.isitemlock,false) end as isitemlock",
             "galmeliotransact_journalitems.overalldiscount"
            };

            // Inner joins drop any invoice line that lacks a stage, tax group, ledger, item,
            // product, HSN, unit, bill-from city or either address. Order, order item, alternate
            // unit and bill-to city are left joins, so lines without them are kept and those
            // columns are null.
            Select query = new Select(("galmeliotransact_invoiceitems"))
            .Columns(columns)
            .InnerJoin("galmeliotransact_journalitems", Exp.EqColumns("galmeliotransact_journalitems.journalitemid", "galmeliotransact_invoiceitems.invoiceitemid"))
            .InnerJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalitems.journalentryid", "galmeliotransact_journalentries.journalentryid"))
            .InnerJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journalentries.journalid"))
            .InnerJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid","galmeliotransact_invoices.stageid"))
            .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
            .InnerJoin("galmeliotransact_taxgroups", Exp.EqColumns("galmeliotransact_taxgroups.taxgroupid", "galmeliotransact_journalentries.taxgroupid"))
            .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalentries.ledgerid", "galmeliotransact_ledgers.ledgerid"))
            .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
            .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_journalitems.itemid", "galmeliotransact_items.itemid"))
            .InnerJoin("galmeliotransact_products", Exp.EqColumns("galmeliotransact_products.productid", "galmeliotransact_items.productid"))
            .InnerJoin("galmeliotransact_hsns", Exp.EqColumns("galmeliotransact_products.hsnid", "galmeliotransact_hsns.hsnid"))
            .LeftOuterJoin("galmeliotransact_orderitems", Exp.EqColumns("galmeliotransact_invoiceitems.orderitemid", "galmeliotransact_orderitems.orderitemid"))
            .InnerJoin("galmeliocrm_contactaddress billfrom", Exp.EqColumns("galmeliotransact_invoices.billfromaddressid", "billfrom.contactaddressid"))
            .InnerJoin("galmeliocrm_cities billfrom_city", Exp.EqColumns("billfrom.cityid", "billfrom_city.cityid")   )
            .InnerJoin("galmeliocrm_contactaddress billto", Exp.EqColumns("galmeliotransact_invoices.billtoaddressid", "billto.contactaddressid"))
            .LeftOuterJoin("galmeliocrm_cities billto_city", Exp.EqColumns("billto.cityid", "billto_city.cityid"))
            .InnerJoin("galmeliotransact_unitofmeasurement", Exp.EqColumns("galmeliotransact_unitofmeasurement.unitid", "galmeliotransact_products.unitid"))
            .LeftOuterJoin("galmeliotransact_unitofmeasurement altuom", Exp.EqColumns("altuom.unitid", "galmeliotransact_journalitems.alternateunitid"))
            .LeftOuterJoin("galmeliotransact_orders", Exp.EqColumns("galmeliotransact_orders.orderid", "galmeliotransact_invoices.orderid"))
            ;
            // The query has no invoice filter of its own; the caller adds conditions to it.
            return query;
        }
        /// <summary>
        /// Builds the print query. Most amounts are cut with trunc rather than rounded, so printed
        /// values can be lower than the rounded ones from GetQuery; e.g. 12.349 prints as 12.34.
        /// </summary>
        public Select PrintQuery(SelectRequest srequest)
        {
            // Same default as GetQuery: zero or no setting gives two decimal places.
            int RoundOff = srequest.Identity.GetSetting<int>("roundoff");
            RoundOff = (RoundOff == 0) ? 2 : RoundOff;

            // unitpriceinclusivediscount spreads the row discount over the quantity: 50 - 10 / 4 =
            // 47.50. NULLIF makes a zero quantity leave the unit price unchanged.
            // display_discountpercent appends a percent sign, giving just '%' when the percent is
            // null. alternateunitname reads the journal item's alternateunitid as a UOM schema
            // detail id when the product has multiple UOMs and as a unit id otherwise, falling
            // back to the base unit name. tariffno is the HSN code, while shorttariffno is the
            // first four characters of the item's own tariffno.
            string[] columns = new string[] {
            "galmeliotransact_invoiceitems.invoiceitemid",
            "galmeliotransact_journalitems.description AS invoiceitem_description",
            "galmeliotransact_invoiceitems.invoiceitemstatusid",
            $"trunc(galmeliotransact_journalitems.quantity, {RoundOff.ToString()}) AS quantity",
            $"trunc(galmeliotransact_journalitems.conversionquantity, {RoundOff.ToString()}) AS conversionquantity",
            $"trunc(galmeliotransact_journalitems.unitprice, {RoundOff.ToString()}) AS unitprice",
            "galmeliotransact_invoiceitems.orderitemid",
            "galmeliotransact_invoiceitems.listprice",
            $"trunc(galmeliotransact_journalitems.rowdiscount,{RoundOff.ToString()}) AS rowdiscount",
            "galmeliotransact_journalitems.journalentryid",
            "galmeliotransact_invoices.invoiceid",
            "galmeliotransact_journalitems.refno",
            "galmeliotransact_invoiceitems.rowno",
            "galmeliotransact_journalentries.taxgroupid",
            $"(round((galmeliotransact_journalitems.unitprice*galmeliotransact_journalitems.quantity),{RoundOff.ToString()})-galmeliotransact_journalitems.rowdiscount)::numeric(18,{RoundOff.ToString()}) AS itemassessableamount",
           
            $"trunc(galmeliotransact_journalitems.rowtotal, {RoundOff.ToString()}) AS rowtotal",
            $"trunc(galmeliotransact_journalitems.unitprice*galmeliotransact_journalitems.quantity, {RoundOff.ToString()}) AS itemgrossamount",
            $"trunc(galmeliotransact_journalitems.discountpercent, {RoundOff.ToString()}) AS discountpercent",
            $"trunc(galmeliotransact_journalitems.quantity / galmeliotransact_items.packsize, {RoundOff.ToString()}) AS rowpieces",
            "galmeliotransact_taxgroups.displaytext AS taxgroup_displaytext",
            "galmeliotransact_taxgroups.displaypercent AS taxgroup_displaypercent",
           
            $"trunc(galmeliotransact_journalitems.unitprice - COALESCE(galmeliotransact_journalitems.rowdiscount / NULLIF(galmeliotransact_journalitems.quantity, 0), 0), {RoundOff.ToString()}) AS unitpriceinclusivediscount",
            "galmeliotransact_journalitems.discountamount AS display_discountamount",
            "COALESCE(galmeliotransact_journalitems.discountpercent::text, ''::text) || '%'::text AS display_discountpercent",
            "(SELECT galmeliotransact_itemalias.aliasitemname FROM galmeliotransact_itemalias WHERE galmeliotransact_itemalias.itemid = galmeliotransact_items.itemid AND galmeliotransact_itemalias.contactid = (( SELECT galmeliotransact_invoices.organizationid FROM galmeliotransact_invoices WHERE galmeliotransact_invoices.invoiceid = galmeliotransact_journalentries.journalid LIMIT 1))) AS itemcode",
            $"round(galmeliotransact_items.packsize * galmeliotransact_journalitems.unitprice, {RoundOff.ToString()})::numeric(36, {RoundOff.ToString()}) AS qtyprice",
           
            "(SELECT galmeliotransact_itemalias_2.aliassku FROM galmeliotransact_itemalias galmeliotransact_itemalias_2 WHERE galmeliotransact_itemalias_2.itemid = galmeliotransact_items.itemid AND galmeliotransact_itemalias_2.contactid = ((SELECT galmeliotransact_invoices_1.organizationid FROM galmeliotransact_invoices galmeliotransact_invoices_1 WHERE galmeliotransact_invoices_1.invoiceid = galmeliotransact_journalentries.journalid LIMIT 1))) AS itemsku",
            "galmeliotransact_journalitems.itemid",
            "galmeliotransact_items.itemname AS item_itemname",
            "galmeliotransact_items.sku",
            "COALESCE(galmeliotransact_items.internalname,'') as item_internalname",
            "unit.unitname",
            "galmeliotransact_items.packsize",
            "galmeliotransact_items.packcount",
            "COALESCE(galmeliotransact_items.imageurl,'') as imageurl",
            "hsn.hsncode as tariffno",
            "substring(galmeliotransact_items.tariffno::text, 1, 4) AS shorttariffno",
            "galmeliotransact_journalitems.discountamount",
            $"(galmeliotransact_journalitems.quantity / (galmeliotransact_items.packsize * galmeliotransact_items.packcount))::numeric(18, {RoundOff.ToString()}) AS packs",
            $"(galmeliotransact_items.packsize * galmeliotransact_items.packcount * galmeliotransact_journalitems.unitprice)::numeric(18, {RoundOff.ToString()}) AS packprice",
            $"(galmeliotransact_items.packsize * galmeliotransact_journalitems.unitprice)::numeric(18, {RoundOff.ToString()}) AS pieceprice",
            "galmeliotransact_items.salesdescription AS variantsalesdescription",
            "galmeliotransact_items.description as itemlevel_description",
            "galmeliotransact_mrps.mrp",
            "galmeliotransact_journalitems.mrpid",
            "galmeliotransact_taxgroups.rate",
            $"round((galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount) * (galmeliotransact_taxgroups.rate / 100::numeric), {RoundOff.ToString()}) AS item_taxamount",
            $"round((galmeliotransact_journalitems.rowtotal- galmeliotransact_journalitems.rowdiscount)+ ((galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount) * (galmeliotransact_taxgroups.rate / 100::numeric)), {RoundOff.ToString()})     AS item_total",
            $"round((galmeliotransact_mrps.mrp/galmeliotransact_items.packcount::numeric),{RoundOff.ToString()}) as piecemrp",
            "case when products.ismultipleuoms = true then coalesce(alt_uom.unitname, unit.unitname) else coalesce(manual_uom.unitname, unit.unitname) end as alternateunitname",
            "orderitem.categoryname",
            "products.inventorytypeid",
            "galmeliotransact_journalitems.overalldiscount"
            

            };

            // Joins are the same as in GetQuery where shared. Order item, MRP and both alternate
            // unit lookups are left joins, so lines without them still print.
            return new Select(("galmeliotransact_invoiceitems"))
            .Columns(columns)
            .InnerJoin("galmeliotransact_journalitems", Exp.EqColumns("galmeliotransact_invoiceitems.invoiceitemid", "galmeliotransact_journalitems.journalitemid"))
            .InnerJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalitems.journalentryid", "galmeliotransact_journalentries.journalentryid"))
            .InnerJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journalentries.journalid", "galmeliotransact_invoices.invoiceid"))
            .InnerJoin("galmeliotransact_taxgroups", Exp.EqColumns("galmeliotransact_journalentries.taxgroupid", "galmeliotransact_taxgroups.taxgroupid"))
            .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_journalitems.itemid", "galmeliotransact_items.itemid"))
            .InnerJoin("galmeliotransact_products products", Exp.EqColumns("galmeliotransact_items.productid", "products.productid"))
            .InnerJoin("galmeliotransact_hsns hsn", Exp.EqColumns("hsn.hsnid", "products.hsnid"))
            .InnerJoin("galmeliotransact_unitofmeasurement unit", Exp.EqColumns("products.unitid", "unit.unitid"))
            .LeftOuterJoin("galmeliotransact_OrderItems orderitem", Exp.EqColumns("galmeliotransact_journalitems.orderitemid", "orderitem.orderitemid"))
            .LeftOuterJoin("galmeliotransact_mrps", Exp.EqColumns("galmeliotransact_journalitems.mrpid", "galmeliotransact_mrps.mrpid"))
            .LeftOuterJoin("galmeliotransact_uomschemadetails alt_uomsd", Exp.EqColumns("galmeliotransact_journalitems.alternateunitid", "alt_uomsd.schemadetailid"))
            .LeftOuterJoin("galmeliotransact_unitofmeasurement alt_uom", Exp.EqColumns("alt_uomsd.alternateunitid", "alt_uom.unitid"))
            .LeftOuterJoin("galmeliotransact_unitofmeasurement manual_uom", Exp.EqColumns("galmeliotransact_journalitems.alternateunitid", "manual_uom.unitid"));
        }        
        #endregion
    }
}
