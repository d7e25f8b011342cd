/*
 * Carries a voucher as a journal-shaped request with its JournalEntries lines, adding
 * VoucherTypeId and SeriesName to the header fields. Compared with Journal it lacks StatusId,
 * PlantCode, ConversionRate, isNew, _Id, OperatorType and CurrencyId. It shares StageId and
 * InstalledAppId with VoucherEntity.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Requests
{
    [Serializable]
    public class Voucher : BaseRequest
    {
        public long JournalId { get; set; }
        /// <summary>
        /// JournalDate and the other DateTime properties are non-nullable and default to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime JournalDate { get; set; }
        public int JournalTypeId { get; set; }
        public int VoucherTypeId { get; set; }
        public string RefId { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public string JournalNo { get; set; }
        public string TempJournalNo { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public long BranchId { get; set; }
        public decimal TotalAmount { get; set; }
        public long FirstLedgerId { get; set; }
        public long SecondLedgerId { get; set; }
        public int JournalStatusId { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public int PaymentModeId { get; set; }
        /// <summary>
        /// Not initialized, so it is null unless a caller sets it, the same as in Journal.
        /// </summary>
        public List<JournalEntry> JournalEntries { get; set; }
        public long ContactId { get; set; }
        public int DecimalPoints { get; set; }
        public long StageId { get; set; }
        public string Notes { get; set; }
        public long InstalledAppId { get; set; }
    }
}
