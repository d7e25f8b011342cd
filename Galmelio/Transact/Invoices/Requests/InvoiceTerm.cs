/*
 * Carries one invoice term with its discount, tax and total amounts and tax details, and ToEntity
 * copies the fields that an InvoiceTermEntity stores.
 */
using System;
using System.Collections.Generic;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Taxes.Infos;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Requests
{
    [Serializable]
    public class InvoiceTerm : BaseRequest
    {
        public long InvoiceTermId { get; set; }
        public long InvoiceId { get; set; }
        public string Description { get; set; }
        public decimal AddlDiscountPercent { get; set; }
        public decimal AddlDiscountValue { get; set; }
        public long TaxGroupId { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxAdjustment { get; set; }
        public decimal AssesableAdjustment { get; set; }
        /// <summary>
        /// Unlike Invoice.InvItemTaxAdjustments, the Infos qualifier selects the Infos namespace's
        /// InvoiceTaxAlloc rather than the one in this Requests namespace.
        /// </summary>
        public List<Infos.InvoiceTaxAlloc> TaxAdjustments { get; set; }
        public long AccountId { get; set; }
        public List<AmountTax> InvoiceItemTaxes { get; set; }
        /// <summary>
        /// Copies from the request argument, not from this instance, and is visible only inside
        /// this assembly; a null argument fails at the first read. TaxGroupId, both adjustments and
        /// the two tax lists are not copied, so they stay on the request.
        /// </summary>
        internal InvoiceTermEntity ToEntity(InvoiceTerm request)
        {
            try
            {
                InvoiceTermEntity entity = new InvoiceTermEntity();
                // The entity's key comes from InvoiceTermId as is.
                entity.__Id = request.InvoiceTermId;
                entity.InvoiceId = request.InvoiceId;
                entity.Description = request.Description;
                entity.AddlDiscountPercent = request.AddlDiscountPercent;
                entity.AddlDiscountValue = request.AddlDiscountValue;
                entity.DiscountAmount = request.DiscountAmount;
                entity.TaxAmount = request.TaxAmount;
                entity.TotalAmount = request.TotalAmount;
                // AccountId lands in LedgerId; the names differ between request and entity.
                entity.LedgerId = request.AccountId;
                return entity;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
