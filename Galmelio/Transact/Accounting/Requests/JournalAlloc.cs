/*
 * Carries one allocation against a journal line. It matches JournalAllocEntity for ids and amounts
 * and adds LedgerName, DiscountAccount, PaidAmount, ConversionRate and CurrencyId, which that
 * entity has no column for.
 */
using Galmelio.Transact.Accounting.Enums;
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Requests
{
    [Serializable]
    public class JournalAlloc : BaseRequest
    {
        public long JournalAllocId { get; set; }
        /// <summary>
        /// The enum AllocType and the int AllocTypeId are independent properties, and nothing here
        /// keeps them equal.
        /// </summary>
        public JournalAllocType AllocType { get; set; }
        public long JournalId { get; set; }
        public long JournalEntryId { get; set; }
        public long LedgerId { get; set; }
        public long RefAllocId { get; set; }
        public string RefNo { get; set; }
        public string Notes { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public int AllocTypeId { get; set; }
        /// <summary>
        /// Named Discount here but DiscountAmount on JournalAllocEntity, so a copy by property name
        /// would not carry it across.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal TDSAmount { get; set; }
        public long InstalledAppId { get; set; }
        public int DueDays { get; set; }
        public string DiscountAccount { get; set; }
        public string LedgerName { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal AdjustedAmount { get; set; }
        public decimal ClearanceAmount { get; set; }
        public decimal ExchangeRateDifference { get; set; }
        public decimal ConversionRate { get; set; }
        public long CurrencyId { get; set; }
    }
}
