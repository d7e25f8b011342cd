/*
 * Maps one allocation row of a journal entry to its table, with scalar properties for ids, amounts
 * and due days, and the table and key column names given by __TableName and __PkColumn. It does
 * not override __IsIdentity, so key generation follows the BaseEntity default.
 */
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.Transact.Accounting.Entities
{
    /// <summary>
    /// Allocation row that ties a journal entry to a ledger, stored in
    /// GalmelioTransact_JournalAllocs with JournalAllocId as the key.
    /// </summary>
    public class JournalAllocEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        /// <summary>
        /// Stored as a plain int; the JournalAlloc request also carries an AllocType enum beside
        /// its own AllocTypeId, and that enum has no column here.
        /// </summary>
        public int AllocTypeId { get; set; }
        public long JournalId { get; set; }
        public long JournalEntryId { get; set; }
        public long LedgerId { get; set; }
        public long RefAllocId { get; set; }
        public string RefNo { get; set; }
        public string Notes { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal AdjustedAmount { get; set; }
        public decimal ClearanceAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal ExchangeRateDifference { get; set; }
        public decimal TDSAmount { get; set; }
        public long InstalledAppId { get; set; }
        public int DueDays { get; set; }
        public string __TableName => "GalmelioTransact_JournalAllocs";
        public string __PkColumn => "JournalAllocId";
    }
}
