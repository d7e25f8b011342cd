/*
 * Carries one line of a journal request with its JournalAllocations. It adds display names,
 * payment detail and several Portability fields to the columns of JournalEntryEntity. Its
 * JournalId and JournalEntryId tie it to the journal and to the allocations that point back to it.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Requests
{
    [Serializable]
    public class JournalEntry : BaseRequest
    {
        public long JournalEntryId { get; set; }
        public long JournalId { get; set; }
        public long LedgerId { get; set; }
        public bool IsPartyAccount { get; set; }
        public string LedgerName { get; set; }
        public string LedgerGroup { get; set; }
        public string LedgerType { get; set; }
        public string CustomerCode { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public bool CanInclude { get; set; }
        public string Description { get; set; }
        public long ContactId { get; set; }
        public string RefNo { get; set; }
        public long TaxGroupId { get; set; }
        public string TransactonType { get; set; }
        /// <summary>
        /// Null until assigned, so a line with no allocations may arrive with either an empty list
        /// or null.
        /// </summary>
        public List<JournalAlloc> JournalAllocations { get; set; }
        public int PaymentModeId { get; set; }
        public DateTime RefDate { get; set; }
        public string ChequeNo { get; set; }
        /// <summary>
        /// ChequeDate and RefDate are non-nullable DateTime values, so an unset date is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ChequeDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PaymentAmount { get; set; }
        public bool IsPortabilityProvider { get; set; }
        public string ContactName { get; set; }
        /// <summary>
        /// The Portability values, including amounts and dates, are strings rather than decimal or
        /// DateTime, so they hold text and must be parsed before any arithmetic or comparison.
        /// </summary>
        public string PortabilityAmount { get; set; }
        public int PaymentSettingTypeId { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }
        public long InstalledAppId { get; set; }
        public string PortabilityPaymentAmount { get; set; }
        public string PortabilityPaymentModeName { get; set; }
        public string PortabilityAllocType { get; set; }
        public string PortabilityRefDate { get; set; }
        public int EntryIndex { get; set; }
        public long PaymentId { get; set; }
        public string PaymentModeName { get; set; }
        public string BankName { get; set; }
        public string PortabilityChequeDate { get; set; }
        public bool IsIntegrationData { get; set; }
        public long DiscountAccountId { get; set; }
        public string DiscountLedger { get; set; }
        public long BranchId { get; set; }
    }
}
