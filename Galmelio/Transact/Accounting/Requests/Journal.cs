/*
 * Carries a journal and its lines in one request: header fields much like JournalEntity, plus a
 * JournalEntries list of JournalEntry requests. Beyond the entity's columns it adds StatusId,
 * PlantCode, StageId, isNew and _Id, and it lacks the entity's remoteid and TaxClassificationId.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Requests
{
    [Serializable]
    public class Journal : BaseRequest
    {
        public long JournalId { get; set; }
        /// <summary>
        /// StatusId and JournalStatusId are two separate ints; only JournalStatusId has a column on
        /// JournalEntity.
        /// </summary>
        public int StatusId { get; set; }
        public DateTime JournalDate { get; set; }
        public int JournalTypeId { get; set; }
        public string RefId { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public string JournalNo { get; set; }
        public string TempJournalNo { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long SeriesId { get; set; }
        public long BranchId { get; set; }
        public string PlantCode { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal ConversionRate { get; set; }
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
        /// Not initialized, so it is null until a caller assigns a list; code that reads it must
        /// allow for null.
        /// </summary>
        public List<JournalEntry> JournalEntries { get; set; }
        public long ContactId { get; set; }
        public int DecimalPoints { get; set; }
        public long StageId { get; set; }
        public long InstalledAppId { get; set; }
        public string Notes { get; set; }
        public bool isNew { get; set; }
        public long _Id { get; set; }
        public string OperatorType { get; set; }
        public long CurrencyId { get; set; }
    }
}
