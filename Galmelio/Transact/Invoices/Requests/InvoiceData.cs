/*
 * Holds the shape of an invoice feed. InvoiceData wraps a list of ITP_Invoice headers and an
 * invoice number, each header holds its line items, and each line holds the deliveries and orders
 * behind it plus quantity-and-unit pairs for product, volume and weights. These are plain classes
 * without a base type or Serializable attribute. With name-based serializers the camel-case
 * property names are the field names read and written, so renaming one changes which field it
 * matches.
 */
using System.Collections.Generic;

namespace Galmelio.Transact.Invoices.Requests
{
    public class InvoiceData
    {
        /// <summary>
        /// Null unless supplied, so code that counts invoices must tell a missing list apart from
        /// an empty one.
        /// </summary>
        public List<ITP_Invoice> data { get; set; }
        public string InvoiceNo { get; set; }
    }

    public class ITP_Invoice
    {
        public string source { get; set; }
        public string distributorCode { get; set; }
        public string distributorName { get; set; }
        public string endCustCode { get; set; }
        public string endCustBillToCode { get; set; }
        public string endCustBillToName { get; set; }
        public string endCustBillToAddress { get; set; }
        public string endCustBillToCity { get; set; }
        public string endCustBillToPostalCode { get; set; }
        public string endCustBillToState { get; set; }
        public string endCustBillToCountryCode { get; set; }
        public string endCustPaymentTerms { get; set; }
        public string distSalesOrganisation { get; set; }
        public string endCustSegmentation { get; set; }
        public string endCustSegmentation1 { get; set; }
        public string endCustSegmentation2 { get; set; }
        public string endCustSegmentation3 { get; set; }
        public string endCustSegmentation4 { get; set; }
        public string endCustSegmentation5 { get; set; }
        public string invoiceNum { get; set; }
        /// <summary>
        /// Dates here are strings and are not parsed in this class, so their format is whatever the
        /// producer writes.
        /// </summary>
        public string invoiceDate { get; set; }
        public string invoiceType { get; set; }
        public string invoiceDocCurrencyCode { get; set; }
        public string invoiceLocalCurrencyCode { get; set; }
        /// <summary>
        /// Each total has a document-currency field and a local-currency field; distExchangeRate is
        /// carried beside them, and nothing here converts one into the other.
        /// </summary>
        public decimal totalInvoiceDiscountAmount { get; set; }
        public decimal totalInvoiceTaxesAmount { get; set; }
        public decimal totalInvoiceOtherAmount { get; set; }
        public decimal totalInvoiceDiscountLocalAmount { get; set; }
        public decimal totalInvoiceTaxesLocalAmount { get; set; }
        public decimal RedemptionPercentage { get; set; }
        public decimal totalInvoiceOtherLocalAmount { get; set; }
        public decimal totalInvoiceAmount { get; set; }
        public decimal totalInvoiceLocalAmount { get; set; }
        public string lastInvoiceModifiedDate { get; set; }
        public string paymentDueDate { get; set; }
        public decimal distExchangeRate { get; set; }
        public string distRelatedInvoiceNumber { get; set; }
        public string distInvoiceType { get; set; }
        public string distInvoiceTypeDescription { get; set; }
        public string PONumber { get; set; }
        public string PODate { get; set; }
        public List<InvoiceLineItem> invoiceLineItems { get; set; }
    }

    public class Delivery
    {
        public string deliveryNum { get; set; }
        public string deliveryDate { get; set; }
        public string deliveryLineItemNum { get; set; }
        public string orderNum { get; set; }
        public string orderDate { get; set; }
        public string orderItemNum { get; set; }
    }

    /// <summary>
    /// Same shape as InvoicedVolume but a separate type, so an instance of one cannot be assigned
    /// to a property of the other.
    /// </summary>
    public class InvoicedProduct
    {
        public decimal quantity { get; set; }
        public string uom { get; set; }
    }

    public class InvoicedVolume
    {
        public decimal quantity { get; set; }
        public string uom { get; set; }
    }

    /// <summary>
    /// deliveriesAndOrders lets one invoice line point at several delivery and order lines; it is
    /// null unless supplied.
    /// </summary>
    public class InvoiceLineItem
    {
        public string invoiceLineItemNum { get; set; }
        public List<Delivery> deliveriesAndOrders { get; set; }
        public string custProdCode { get; set; }
        public string custProdDesc { get; set; }
        public InvoicedProduct invoicedProduct { get; set; }
        public InvoicedVolume invoicedVolume { get; set; }
        /// <summary>
        /// Net and gross weight reuse the InvoicedVolume shape, a quantity with a unit of measure.
        /// </summary>
        public InvoicedVolume invoicedNetWeight { get; set; }
        public InvoicedVolume invoicedGrossWeight { get; set; }
        public decimal unitPrice { get; set; }
        public decimal unitLocalPrice { get; set; }
        public decimal amount { get; set; }
        public decimal taxAmount { get; set; }
        public decimal discountAmount { get; set; }
        public decimal otherAmount { get; set; }
        public decimal localAmount { get; set; }
        public decimal taxLocalAmount { get; set; }
        public decimal discountLocalAmount { get; set; }
        public decimal otherLocalAmount { get; set; }
        public string rejectReason { get; set; }
        public decimal internalCost { get; set; }
        public decimal internalLocalCost { get; set; }
        public string lastModifiedDate { get; set; }
        public string EMProductNumber { get; set; }
    }
}
