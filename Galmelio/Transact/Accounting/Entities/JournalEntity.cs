/*
 * Holds one journal header row as flat properties: ledgers, totals, bank and reconcile fields. Its
 * entries live in separate tables that point back through JournalId. The DateTime properties are
 * non-nullable, so an unset date stays DateTime.MinValue rather than null.
 */
using System;
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.Transact.Accounting.Entities
{
    /// <summary>
    /// Row for one journal, stored in GalmelioTransact_Journals with JournalId as the key; the
    /// database assigns the key because __IsIdentity is true, so a value set on __Id before insert
    /// does not become the stored id.
    /// </summary>
    public class JournalEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public DateTime JournalDate { get; set; }
        public DateTime RefDate { get; set; }
        public int JournalTypeId { get; set; }
        public string RefId { get; set; }
        public string RefNo { get; set; }
        public string JournalNo { get; set; }
        public string TempJournalNo { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long SeriesId { get; set; }
        public decimal TotalAmount { get; set; }
        public long FirstLedgerId { get; set; }
        public long SecondLedgerId { get; set; }
        public long BranchId { get; set; }
        public int JournalStatusId { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public int PaymentModeId { get; set; }
        public long ContactId { get; set; }
        /// <summary>
        /// DecimalPoints is an int kept per journal alongside the amounts; nothing in this type
        /// applies it to them.
        /// </summary>
        public int DecimalPoints { get; set; }
        public string Notes { get; set; }
        public string OperatorType { get; set; }
        /// <summary>
        /// The Journal request type has no property named remoteid or TaxClassificationId, so these
        /// two columns have no counterpart there.
        /// </summary>
        public string remoteid { get; set; }
        public long InstalledAppId { get; set; }
        public int TaxClassificationId { get; set; }
        public decimal ConversionRate { get; set; }
        public long CurrencyId { get; set; }
        public string __TableName => "GalmelioTransact_Journals";
        public string __PkColumn => "JournalId";
        public override bool __IsIdentity => true;
    }
}
