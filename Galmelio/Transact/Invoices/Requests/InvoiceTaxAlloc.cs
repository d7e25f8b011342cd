/*
 * Carries one tax allocation for an invoice item: tax code, ledger, assessable and tax amounts
 * with their adjustments, names and notes, and nested allocations.
 */
using System;
using System.Collections.Generic;

using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Requests
{
    [Serializable]
    public class InvoiceTaxAlloc : BaseRequest
    {
        public long InvoiceTaxAllocId { get; set; }
        public long InvoiceItemId { get; set; }
        public long TaxCodeId { get; set; }
        public long LedgerId { get; set; }
        public decimal AssessableAmt { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// Adjustment, TaxAdjustment and AssesableAdjustment are separate values; nothing here sums
        /// or splits them.
        /// </summary>
        public decimal Adjustment { get; set; }
        public decimal TaxAdjustment { get; set; }
        public decimal AssesableAdjustment { get; set; }
        public long ItemId { get; set; }
        public long InvoiceId { get; set; }
        public string Notes { get; set; }
        public string TaxCodeName { get; set; }
        public string TaxCodes { get; set; }
        /// <summary>
        /// Holds allocations of this same type, so allocations can nest to any depth; it is null
        /// unless supplied, and a serializer walking it follows each level.
        /// </summary>
        public List<InvoiceTaxAlloc> InvItemTaxAllocs { get; set; }
        /// <summary>
        /// A whole-document tax allocation by key (CreditDebitNoteInvoiceActionProvider): the tax, its amount,
        /// and the document type, document header and order it belongs to.
        /// </summary>
        public long TaxKey { get; set; }
        public decimal Amount { get; set; }
        public long TransactDctKey { get; set; }
        public long TransactDocHeaderKey { get; set; }
        public long DctOrderKey { get; set; }
    }
}
