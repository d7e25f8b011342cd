/*
 * Plain data holders for one voucher and its nested entries, with no behaviour of their own. A
 * Voucher carries header data (party, dates, type, addresses) and two lists: inventory entries,
 * each with account and batch allocations, and ledger entries, each with bank and bill
 * allocations. Every member is an auto-property, so lists stay null and DateTime values stay
 * DateTime.MinValue until a caller sets them. With XmlSerializer, element names come from the
 * property names, since no member carries an element-naming attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Galmelio.CRM.Places.Infos;

namespace Galmelio.Integrations.Tally.Providers
{
    /// <summary>
    /// The VOUCHER element name applies only when a Voucher is serialized as the document root;
    /// nested elsewhere, the enclosing member's name is used.
    /// </summary>
    [Serializable]
    [XmlRoot("VOUCHER")]
    public class Voucher
    {
        public long VoucherId { get; set; }
        public string VersionId { get; set; }
        public string VoucherNumber { get; set; }
        /// <summary>
        /// These dates are not nullable, so an unset date serializes as DateTime.MinValue rather
        /// than being left out.
        /// </summary>
        public DateTime VoucherDate { get; set; }
        public DateTime RefDate { get; set; }
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        public long OrgContactId { get; set; }
        public long ContactId { get; set; }
        public long OrganizationId { get; set; }
        public string VoucherTypeName { get; set; }
        public string ClassName { get; set; }
        public int PaymentTypeId { get; set; }
        public string RefNo { get; set; }
        public string CostCenter { get; set; }
        public string BranchName { get; set; }
        public string Narration { get; set; }
        public string BillingAddressName { get; set; }
        public string ShippingAddressName { get; set; }
        public long ShipToAddressId { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceTypeName { get; set; }
        public Address BillingAddress { get; set; }
        public Address ShipAddress { get; set; }
        /// <summary>
        /// By default XmlSerializer writes each list as a wrapper element named after the property,
        /// holding one child element per item.
        /// </summary>
        public List<InventoryEntry> InvoiceItems { get; set; }
        public List<LedgerEntry> LedgerEntries { get; set; }
        public dynamic InvoiceItem { get; set; }
    }

    /// <summary>
    /// This root name takes effect only when an InventoryEntry is serialized on its own; items
    /// inside Voucher.InvoiceItems are named from the list's element type instead.
    /// </summary>
    [XmlRoot("ALLINVENTORYENTRIES.LIST")]
    public class InventoryEntry
    {
        public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        public string StockItemName { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// A string rather than a bool, so whatever text the caller sets is written out unchanged
        /// instead of as true or false.
        /// </summary>
        public string IsDeemedPositive { get; set; }
        public decimal Rate { get; set; }
        public decimal BilledQty { get; set; }
        public decimal ActualQty { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountPercent { get; set; }
        public string Description { get; set; }
        public decimal UnitPrice { get; set; }

        public List<AccountAllocation> AccountAllocations { get; set; }
        public List<BatchAllocation> BatchAllocations { get; set; }
    }

    /// <summary>
    /// Carries no XmlRoot, so its element name always comes from the enclosing property or the type
    /// name.
    /// </summary>
    public class LedgerEntry
    {
        public long JournalId { get; set; }
        public string LedgerName { get; set; }

        public string LedgerGroupName { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public string IsDeemedPositive { get; set; }

        public string RefNo { get; set; }

        public long ContactId { get; set; }

        public string CostCenter { get; set; }

        public string Naration { get; set; }

        public bool IsPartyLedger { get; set; }

        public int UnitPrice { get; set; }

        public long TaxGroupId { get; set; }

        public Transact.Integrations.Infos.Tax Tax { get; set; }

        /// <summary>
        /// Both allocation lists are null until assigned, so code that reads them must allow for
        /// null.
        /// </summary>
        public List<BankAllocation> BankAllocations { get; set; }

        public List<BillAllocation> BillAllocations { get; set; }
    }

    public class AccountAllocation
    {
        public long InvoiceId { get; set; }

        public long InvoiceItemId { get; set; }
        public decimal Amount { get; set; }
        public string LedgerName { get; set; }
        public string IsDeemedPositive { get; set; }
        public string IsInvoice { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class BatchAllocation
    {
        public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        public decimal Amount { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class BankAllocation
    {
        public DateTime Date { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime BankerDate { get; set; }
        public string Name { get; set; }
        public string TransactionType { get; set; }
        public string PaymentFavouring { get; set; }
        public string InstrumentNumber { get; set; }
        public string UniqueReferenceNo { get; set; }
        public string PaymentMode { get; set; }
        public string BankPartyName { get; set; }
        public string BankName { get; set; }
        public decimal Amount { get; set; }
    }

    public class BillAllocation
    {
        public long JournalId { get; set; }
        public decimal Amount { get; set; }
        public string Name { get; set; }
        public string BillType { get; set; }
    }
}
