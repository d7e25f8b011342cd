/*
 * Maps invoice journal items to stock lines for export. Each line has an item name, amounts, rate,
 * quantity, pack data, discount, tax rate, ledger and inventory type. GetQuery joins each journal
 * item to its item, product, journal entry and the invoice behind that entry. It works out a
 * pre-tax row amount and a discount percent in SQL, and takes the tax rate from the entry's tax
 * group. Account and batch allocations are attached to each entry as child lists, and
 * GetDefaultSort puts the highest item id first.
 */
using System;
using System.Collections.Generic;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;



namespace Galmelio.Transact.Integrations.Infos
{
    [Serializable]
    public class InventoryEntry : BaseInfo, IInfo
    {
        public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        public string StockItemName { get; set; }
        /// <summary>
        /// This is filled from the rowamount column, which takes tax out of tax-inclusive invoices.
        /// For example, rowtotal 118 with taxamount 18 gives 100. On other invoices it is rowtotal
        /// unchanged, and null parts count as zero.
        /// </summary>
        public decimal RowAmount { get; set; }
        public decimal UnitPrice { get; set; }
        public string IsDeemedPositive { get; set; }
        public decimal Rate { get; set; }
        /// <summary>
        /// This is zero when the journal entry has no tax group, because the tax group is
        /// left-joined and its rate is coalesced to 0.
        /// </summary>
        public decimal TaxRate { get; set; }
        public decimal Quantity { get; set; }
        public decimal PackSize { get; set; }
        public decimal PackCount { get; set; }
        /// <summary>
        /// This is filled from the discount column. When discountamount is above zero, the value is
        /// discountamount divided by unitprice times 100, so 5 off a price of 50 gives 10. A zero
        /// unitprice is replaced by 1 as the divisor. Otherwise discountpercent is used as it is.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountAmount { get; set; }
        public string Description { get; set; }

        public bool IsItemWiseTax { get; set; }
        public string Sku { get; set; }
        public long LedgerId { get; set; }
        public long InventoryTypeId { get; set; }
        public bool IsTaxInclusive { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal RowDiscount { get; set; }

        // Child items
        public List<AccountAllocation> AccountAllocations { get; set; }
        public List<BatchAllocation> BatchAllocations { get; set; }
        public enum Property
        {
            TaxRate, InvoiceId, InvoiceItemId,Rate
        }
        public string __TableName
        {
            get
            {
                return "";
            }
        }
        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            sortOrder.Add(new Sort("InvoiceItemId", Unibase.Data.Enums.SortOrder.Descending));

            return sortOrder;
        }
        public override Select GetQuery()
        {
            // stockitemname uses internalname when it is a non-empty string and itemname
            // otherwise. Items, journal entries, invoices and products are all inner-joined, so a
            // journal item missing any of them gives no row. Rate and UnitPrice both read
            // unitprice, but only rate turns null into 0.
            Select query =
                         new Select("galmeliotransact_journalitems ji")
                         .Columns("journalid as invoiceid",
                                       "journalitemid as invoiceitemid",
                                        "case when internalname<>null or internalname<>'' then internalname else itemname end as stockitemname",
                                      "case when inv.istaxinclusive=true then  coalesce(ji.rowtotal,0)-coalesce(ji.taxamount,0) else coalesce(ji.rowtotal,0) end as rowamount",
                                       "coalesce(unitprice,0) as rate",
                                       "coalesce(ji.quantity,0) as quantity",
                                        "i.packcount",
                                                                    "i.packsize",
                                                                      "case when ji.discountamount>0 then (ji.discountamount/ (case when unitprice=0 then 1 else unitprice end))*100 else discountpercent end discount",
                                                                    "discountpercent",
                                                                    "ji.discountamount",
                                                                    "ji.unitprice",
                                                                    "ji.description",
                                                                    "i.sku",
                                                                    "coalesce(tg.rate,0) as taxrate",
                                                                    "je.ledgerid",
                                                                    "p.inventorytypeid",
                                                                    "inv.istaxinclusive",
                                                                    "inv.assessableamount",
                                                                     "coalesce(ji.rowdiscount,0) as rowdiscount"
                                                                    )
                         .InnerJoin("galmeliotransact_items i", Exp.EqColumns("i.itemid", "ji.itemid"))
                         .InnerJoin("galmeliotransact_journalentries je", Exp.EqColumns("je.journalentryid", "ji.journalentryid"))
                         .InnerJoin("galmeliotransact_invoices inv", Exp.EqColumns("inv.invoiceid", "je.journalid"))
                         .LeftOuterJoin("galmeliotransact_taxgroups tg", Exp.EqColumns("tg.taxgroupid", "je.taxgroupid"))
                         .InnerJoin("galmeliotransact_products p", Exp.EqColumns("p.productid", "i.productid"));





            return query;
        }


    }
}
