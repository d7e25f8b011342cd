/*
 * Carries the keys one invoice line needs: the order, delivery and item lines it comes from,
 * addresses, price list, MRP, invoice type and mode, LOB and contact, and the invoice date.
 */
using System;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Requests;
using Unibase.Data;
using Unibase.Platform.Data;
using Exp = Unibase.Data.Expressions.Exp;

namespace Galmelio.Transact.Requests.Invoices
{
    [Serializable]
    public class InvoiceRow : BaseRequest
    {
        public long OrderItemId { get; set; }
        public long DcItemId { get; set; }
        public long ItemId { get; set; }
        public long InvoiceItemId { get; set; }
        public long BillingAddressId { get; set; }
        public long BillFromAddressId { get; set; }
        public long DefaultPriceListId { get; set; }
        /// <summary>
        /// InvoiceType is a plain int here, while InvoiceMode is the enum, named in full from the
        /// invoices Enums namespace.
        /// </summary>
        public int InvoiceType { get; set; }
        public long MrpId { get; set; }
        public Galmelio.Transact.Invoices.Enums.InvoiceMode InvoiceMode { get; set; }
        public bool isCform { get; set; }
        public long LobId { get; set; }
        public long ContactId { get; set; }
        public int InvoiceApplyType { get; set; }
        public long ShipFromAddressId { get; set; }
        public long ShipToAddressId { get; set; }
        public bool AutoDC { get; set; }
        public DateTime InvoiceDate { get; set; }
        public long RefInvoiceId { get; set; }
    }
}
