/*
 * Stores each debit or credit line of a journal as one row, with ledger, contact, tax group,
 * payment, cheque, bank and reconcile fields on the line itself. Allocations against a line live
 * in the allocation table, which points back through JournalEntryId.
 */
using System;
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.Transact.Accounting.Entities
{
    /// <summary>
    /// One debit or credit line of a journal, stored in GalmelioTransact_JournalEntries and linked
    /// to its journal through JournalId.
    /// </summary>
    public class JournalEntryEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public long JournalId { get; set; }
        public long LedgerId { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public bool CanInclude { get; set; }
        public string Description { get; set; }
        public long ContactId { get; set; }
        public string RefNo { get; set; }
        public long TaxGroupId { get; set; }
        /// <summary>
        /// The JournalEntry request also has EntryIndex, so the value can pass between request and
        /// row under the same name.
        /// </summary>
        public int EntryIndex { get; set; }
        public int PaymentModeId { get; set; }
        public DateTime RefDate { get; set; }
        public string ChequeNo { get; set; }
        public DateTime ChequeDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public int PaymentSettingTypeId { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }
        public long InstalledAppId { get; set; }
        public string __TableName => "GalmelioTransact_JournalEntries";
        public string __PkColumn => "JournalEntryId";
    }
}
