/*
 * Represents one tax allocation against an invoice line, and its query joins each allocation to
 * its invoice item, the matching journal item and the tax code name. GetQuery reads from base
 * tables even though __TableName names a view. It selects the allocation amounts together with
 * quantity, price, discount, pack and piece columns from the line. Properties that the query does
 * not select keep their defaults.
 */
using System;
using System.Collections.Generic;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using InvoicesContracts = Galmelio.Transact.Invoices.Requests;
namespace Galmelio.Transact.Invoices.Infos
{
    [Serializable]
    public class InvoiceTaxAlloc : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceTaxAllocId,
            InvoiceId,
            InvoiceTermId,
            InvoiceItemId,
            TaxCodeId,
            TaxAmount,
            Adjustment,
        }

        public long InvoiceTaxAllocId { get; set; }
        public long InvoiceId { get; set; }
        public long InvoiceTermId { get; set; }
        public long InvoiceItemId { get; set; }
        public long TaxCodeId { get; set; }
        public decimal AssessableAmt { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Adjustment { get; set; }
        public string Notes { get; set; }
        public string TaxCodeName { get; set; }
        public decimal AssesableAdjustment { get; set; }
        public long LedgerId { get; set; }

        /// <summary>
        /// Holds the request-contract allocation type through the InvoicesContracts alias, not this
        /// info class, so this list and InvItemTaxAllocs hold different types.
        /// </summary>
        public List<InvoicesContracts.InvoiceTaxAlloc> TaxAllocAdjustments { get; set; }
        public List<InvoiceTaxAlloc> InvItemTaxAllocs { get; set; } //Holding InvoiceItemLevelTaxAllocs
        public decimal TaxAdjustment { get; set; }
        public long ItemId { get; set; }
        public string TaxCodes { get; set; }
        public string __TableName { get { return "vw_GalmelioTransact_InvoiceTaxAllocInfo"; } }

        public SortList GetDefaultSort()
        {
            return new SortList { new Sort("InvoiceTaxAllocId") };
        }

        /// <summary>
        /// Because all three joins are inner, an allocation is returned only when its invoice item,
        /// the journal item with the same id, and its tax code all exist.
        /// </summary>
        public override Select GetQuery()
        {
            // InvoiceId, InvoiceTermId, LedgerId, ItemId, TaxCodes and TaxAdjustment are not
            // selected here. Isexcise, quantity, listprice, discountamount, discountpercent, packs
            // and pieces are selected even though this class has no property with those names.
            string[] cols = new string[] 
            {
                "galmeliotransact_invoicetaxallocs.invoiceitemid",
                "galmeliotransact_invoicetaxallocs.invoicetaxallocid", 
                "galmeliotransact_invoicetaxallocs.taxcodeid", 
                "galmeliotransact_invoicetaxallocs.taxamount", 
                "galmeliotransact_invoicetaxallocs.adjustment", 
                "galmeliotransact_invoicetaxallocs.isexcise",
                "galmeliotransact_invoicetaxallocs.notes",
                "galmeliotransact_journalitems.quantity",
                "galmeliotransact_invoiceitems.listprice",
                "galmeliotransact_journalitems.discountamount",
                "galmeliotransact_journalitems.discountpercent",
                "galmeliotransact_journalitems.packs",
                "galmeliotransact_journalitems.pieces",
                "galmeliotransact_invoicetaxallocs.assessableamt",
                "galmeliotransact_taxcodes.taxcodename",
                "galmeliotransact_invoicetaxallocs.assesableadjustment"
            };
            // Invoice items and journal items share one key: invoiceitemid is matched directly to
            // journalitemid.
            return new Select("galmeliotransact_invoicetaxallocs")
                .Columns(cols)
                .InnerJoin("galmeliotransact_invoiceitems", Exp.EqColumns("galmeliotransact_invoicetaxallocs.invoiceitemid", "galmeliotransact_invoiceitems.invoiceitemid"))
                .InnerJoin("galmeliotransact_journalitems", Exp.EqColumns("galmeliotransact_invoiceitems.invoiceitemid", "galmeliotransact_journalitems.journalitemid"))
                .InnerJoin("galmeliotransact_taxcodes", Exp.EqColumns("galmeliotransact_invoicetaxallocs.taxcodeid", "galmeliotransact_taxcodes.taxcodeid"));
                                
        }
    }
}
