/*
 * Holds one tax allocation record, whose source name and default sort are fixed by the class. A
 * single type carries both invoice-wide fields (the Property enum members) and per-item fields
 * such as ItemId, InvoiceItemId and TaxAmount. The two lists of the same type let one allocation
 * carry child allocations of the same shape. No GetQuery override is declared here.
 */
using Galmelio.Transact.Invoices.Requests;
using System;
using System.Collections.Generic;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using InventoryInfo = Galmelio.Transact.Inventory.Infos;
namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Tax totals for one tax code across a whole invoice. The nested lists hold the per-line
    /// breakdown.
    /// </summary>
    public class InvoiceTaxAllocation : BaseInfo, IInfo
    {
        /// <summary>
        /// Only the first eight properties have an enum entry; the per-item fields, lists, Index,
        /// Qty and InvoiceItem do not.
        /// </summary>
        public enum Property
        {
            InvoiceTaxAllocationId,
            InvoiceId,
            TaxCodeId,
            MfgAmount,
            TotalAmount,
            Adjustment,
            IsExcise,
            Notes
        }
        public long InvoiceTaxAllocationId { set; get; }
        public long InvoiceId { set; get; }
        public long TaxCodeId { set; get; }
        public decimal MfgAmount { set; get; }
        public decimal TotalAmount { get; set; }
        public decimal Adjustment { set; get; }
        public bool IsExcise { set; get; }
        public string Notes { set; get; }
        /// <summary>
        /// InvoiceTaxAllocId is a separate property from InvoiceTaxAllocationId, and nothing in
        /// this class copies one into the other.
        /// </summary>
        public long InvoiceTaxAllocId { get; set; }
        public long ItemId { get; set; }
        public long InvoiceItemId { get; set; }
        public decimal AssessableAmt { get; set; }
        //for individual item
        public decimal TaxAmount { get; set; } 
        public decimal TaxAdjustment { get; set; }
        public decimal AssesableAdjustment { get; set; }
        public string TaxCodeName { get; set; }
        public long TaxGroupId { get; set; }
        public string TaxCodes { get; set; }
        public long LedgerId { set; get; }

        /// <summary>
        /// Neither list has an initializer, so both stay null until assigned and callers must check
        /// before iterating.
        /// </summary>
        public List<InvoiceTaxAllocation> InvItemTaxAllocs { set; get; }
        public List<InvoiceTaxAllocation> TaxAllocs { get;set;}
        //Calculateable***************    
        public int Index { get; set; }
        public long InvoiceAllocationId { get; set; }
        public long OrderItemId { get; set; }
        /// <summary>
        /// Qty is stored as a count of packs, not as units.
        /// </summary>
        public decimal Qty { get; set; } //Packs
        /// <summary>
        /// The linked item is a plain settable property with no loading logic in this class.
        /// </summary>
        public InvoiceItem InvoiceItem { set; get; }
        public string __TableName { get { return "vw_GalmelioTransact_InvoiceTaxAllocationsInfo"; } }

        public SortList GetDefaultSort()
        {
            // No SortOrder is passed, so the direction is whatever Sort uses by default.
            return new SortList { new Sort("InvoiceTaxAllocationId") };
        }
    }
}
