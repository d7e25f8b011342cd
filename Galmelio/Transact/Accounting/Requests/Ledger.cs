/*
 * Carries the fields for one ledger: its group and type, Ob amount, date and journal, credit and
 * debit limits, tax switches, and references to a contact, a series and other ledgers.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Requests
{
    [Serializable]
    public class Ledger : BaseRequest
    {
        public long LedgerId { get; set; }
        public long InstalledAppId { get; set; }
        public string LedgerName { get; set; }
        /// <summary>
        /// LedgerTypeId is a long here while LedgerGroup declares its own LedgerTypeId as an int,
        /// so values pass from here to there only within int range.
        /// </summary>
        public long LedgerGroupId { get; set; }
        public long LedgerTypeId { get; set; }
        public string ShortCode { get; set; }
        public string OBAction { get; set; }
        public string Notes { get; set; }
        public string Description { get; set; }
        public decimal ObAmount { get; set; }
        public DateTime ObDate { get; set; }
        public decimal MinCredit { get; set; }
        public decimal MinDebit { get; set; }
        public decimal MaxCredit { get; set; }
        public decimal MaxDebit { get; set; }
        public long ObJournalId { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long DefaultTaxGroupId { get; set; }
        public Guid RefGuid { get; set; }
        /// <summary>
        /// Typed as object, so any value can be placed here; its shape is decided by whoever sets
        /// and reads it.
        /// </summary>
        public object AddlData { get; set; }
        public string PortalGroupIds { get; set; }
        public string PortalIds { get; set; }
        public bool EnableTDS { get; set; }
        public bool EnableReverseChg { get; set; }
        public bool EnableITC { get; set; }
        public bool EnableTCS { get; set; }
        public long ContactId { get; set; }
        public long ActualLedgerId { get; set; }
        public long DuplicateLedgerId { get; set; }
        public long SeriesId { get; set; }

        public bool checkboxboolean { get; set; }
        public string Code { get; set; }
    }
}
