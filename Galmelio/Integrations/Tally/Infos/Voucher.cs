/*
 * Holds one Tally voucher as a plain data object under the VOUCHER XML root, with header fields,
 * billing and shipping addresses, and lists of inventory and ledger lines. String fields start
 * empty, and the collections and addresses start as new instances, so a fresh voucher has no null
 * members until a caller assigns one.
 */
using Galmelio.CRM.Places.Infos;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    //<VOUCHER>
    [Serializable]
    [XmlRoot("VOUCHER")]
    public class Voucher : BaseInfo
    {
        public long VoucherId { get; set; } = 0;
        public string VersionId { get; set; } = "";
        public string VoucherNumber { get; set; } ="";
        /// <summary>
        /// Neither date is initialized, so VoucherDate and RefDate hold DateTime.MinValue until
        /// they are assigned.
        /// </summary>
        public DateTime VoucherDate { get; set; }
        public DateTime RefDate { get; set; }
        public string PartyName { get; set; } = "";
        public string PartyLedgerName { get; set; } = "";
        public string VoucherTypeName { get; set; } = "";
        public string RefNo { get; set; } = "";
        public string CostCenter { get; set; } = "";
        public string BranchName { get; set; } = "";
        public string Narration { get; set; } = "";
        public string BillingAddressName { get; set; } = "";
        public string ShippingAddressName { get; set; } = "";
        public long ShipToAddressId { get; set; } = 0;
        /// <summary>
        /// Starts at 1, not 0 like the id fields above.
        /// </summary>
        public int InvoiceTypeId { get; set; } = 1;
        public string InvoiceTypeName { get; set; } = "";
        public Address BillingAddress { get; set; } = new();
        public Address ShipAddress { get; set; } = new();


        public List<InventoryEntry> InventoryEntries { get; set; } = new List<InventoryEntry>();
        public List<LedgerEntry> LedgerEntries { get; set; } = new List<LedgerEntry>();
    }
}
