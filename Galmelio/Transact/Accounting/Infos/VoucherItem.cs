namespace Galmelio.Transact.Accounting.Infos
{
    using System;
    using Unibase.Platform;
    using Unibase.Platform.Data;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data;
    using Enums;

    /// <summary>
    /// VoucherItem Info
    /// </summary>
    public class VoucherItem : BaseInfo
    {
        #region Public Properties

        /// <summary>
        /// VoucherItemId  : long
        /// </summary>
        public long VoucherItemId { get; set; }

        /// <summary>
        /// JournalId
        /// </summary>
        public long JournalId { get; set; }

        /// <summary>
        /// ContactId
        /// </summary>
        public long ContactId { get; set; }

        /// <summary>
        /// Document ReferenceNo
        /// </summary>
        public string RefDocNo { get; set; }

        /// <summary>
        /// Amount
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Debit
        /// </summary>
        public decimal Debit { get; set; }

        /// <summary>
        /// Credit
        /// </summary>
        public decimal Credit { get; set; }

        /// <summary>
        /// LedgerId
        /// </summary>
        public long LedgerId { get; set; }

        /// <summary>
        /// JournalEntryId
        /// </summary>
        public long JournalEntryId { get; set; }

        /// <summary>
        /// LedgerName
        /// </summary>
        public string LedgerName { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// TransactonType  : string
        /// </summary>
        public string TransactonType { get; set; }

        /// <summary>
        /// DiscountAmount  : Decimal
        /// </summary>
        public decimal DiscountAmount { get; set; }
        
        /// <summary>
        /// JournalAlloc 
        /// </summary>
        public JournalAlloc  JournalAlloc { get; set; }

        /// <summary>
        /// The line of business fields and IsWallet are plain values on the item with no query of
        /// their own here.
        /// </summary>
        public string LobName { get; set; }
        public long LobId { get; set; }
        public bool IsWallet { get; set; }
        #endregion Public Properties
    }
}
