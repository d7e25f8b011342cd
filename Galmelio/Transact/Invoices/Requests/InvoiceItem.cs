/*
 * A serializable data carrier for one invoice line, derived from BaseRequest and holding only
 * auto-properties with no logic. It links to its invoice, term, order item, delivery item and
 * referenced invoice item by numeric id only, never by object reference. Amounts, discounts and
 * taxes are stored as given, and nothing here derives one from another.
 */
using System;
using System.Collections.Generic;

using Galmelio.Transact.Invoices.Enums;
using Unibase.Platform.Data;
using Galmelio.Transact.Taxes.Infos;

namespace Galmelio.Transact.Invoices.Requests
{
    /// <summary>
    /// Request shape for an invoice line, including pricing, discounts, tax breakdown, batch and
    /// BOM links.
    /// </summary>
    [Serializable]
    public class InvoiceItem : BaseRequest
    {
        public long InvoiceItemId { get; set; }
        /// <summary>
        /// InvoiceTermId and InvoiceId are plain ids; a line carries no reference to its Invoice
        /// object, so callers must match them to the header themselves.
        /// </summary>
        public long InvoiceTermId { get; set; }
        public long InvoiceId { get; set; }
        public string Description { get; set; }
        public int InvoiceItemStatusId { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Quantity in the alternate unit named by AlternateUnitId, beside the base Quantity.
        /// </summary>
        public decimal ConversionQuantity { get; set; }
        public decimal UnitPrice { get; set; }
        public long OrderItemId { get; set; }
        public long DcItemId { get; set; }
        public decimal ListPrice { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal OverAllDiscount { get; set; }
        public decimal IncludedQuantity { get; set; }
        public decimal RowDiscount { get; set; }
        /// <summary>
        /// RowDiscount, RowTotal and TotalAmount are independent settable values, so whoever fills
        /// the line must keep them consistent with Quantity and UnitPrice.
        /// </summary>
        public decimal RowTotal { get; set; }
        public string RefNo { get; set; }
        public string RowNo { get; set; }
        public long AccountId { get; set; }
        public decimal ExciseAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// ParentId and ParentBOMItemId tie component rows to a bill-of-materials parent.
        /// </summary>
        public long ParentId { get; set; }
        public long TaxGroupId { get; set; }
        public long DiscountGroupId { get; set; }
        public string DiscountGroupName { get; set; }
        /// <summary>
        /// This InvoiceType is separate from the header's own InvoiceType, and nothing here ties
        /// the two together.
        /// </summary>
        public InvoiceType InvoiceType { get; set; }
        public int Packs { get; set; }
        public int Pieces { get; set; }
        public long MrpId { get; set; }
        public decimal TaxAdjustment { get; set; }
        public decimal AssesableAdjustment { get; set; }
        /// <summary>
        /// TaxAllocAdjustments and InvoiceItemTaxes stay null unless the caller sets them, so code
        /// reading them must handle null.
        /// </summary>
        public List<InvoiceTaxAlloc> TaxAllocAdjustments { get; set; }
        public bool IsUpdate { get; set; }
        public long RefInvoiceItemId { get; set; }
        /// <summary>
        /// VersionGuid is a string here, while the Invoice header holds a Guid, so comparing the
        /// two needs a conversion.
        /// </summary>
        public string VersionGuid { get; set; }
        public long BatchId { get; set; }
        public bool IsFoc { get; set; }
        public long OfferItemId { get; set; }
        /// <summary>
        /// InvoiceItemTaxes lists taxes separately from the numbered Tax fields below, and nothing
        /// here keeps the two in step.
        /// </summary>
        public List<AmountTax> InvoiceItemTaxes { get; set; }
        public decimal ItemAssessableAmount { get; set; }
        public decimal CalculatedPrice { get; set; }
        public decimal TotalDiscountValue { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// Up to five tax components are flattened into numbered name and amount pairs; a sixth has
        /// no slot.
        /// </summary>
        public string Tax1Name { get; set; }
        public string Tax2Name { get; set; }
        public string Tax3Name { get; set; }
        public string Tax4Name { get; set; }
        public string Tax5Name { get; set; }
        public decimal Tax1Amount { get; set; }
        public decimal Tax2Amount { get; set; }
        public decimal Tax3Amount { get; set; }
        public decimal Tax4Amount { get; set; }
        public decimal Tax5Amount { get; set; }
        public long AlternateUnitId { get; set; }
        public decimal DefaultSize { get; set; }
        public long ParentBOMItemId { get; set; }
        public decimal AdditionalDiscountValue { get; set; }
    }
}
