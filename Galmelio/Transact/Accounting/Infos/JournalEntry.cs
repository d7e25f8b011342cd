/*
 * Describes one journal line as it is read for display. It holds the line's own debit, credit,
 * ledger, contact, payment and reconciliation fields, plus fields taken from its parent journal
 * and from the ledger, journal type, contact, payment mode and bank rows. GetQuery builds that
 * joined select, and GetDefaultSort orders the rows by JournalId ascending. __TableName names a
 * view. The Property enum supplies string names for some of the properties, and GetDefaultSort
 * turns one of them into the sort column name with ToString.
 */
namespace Galmelio.Transact.Accounting.Infos
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Unibase.Platform.Data;
    using Unibase.Data.Enums;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data;

    /// <summary>
    /// Journal EntryId Info
    /// </summary>
    [Serializable]
    public class JournalEntry : BaseInfo, IInfo
    {
        #region Enums

        /// <summary>
        /// Property Names JournalEntry 
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// JournalEntryId : long 
            /// </summary>
            JournalEntryId,

            /// <summary>
            /// JournalId : long 
            /// </summary>
            JournalId,

            /// <summary>
            /// JournalDate : DateTime 
            /// </summary>
            JournalDate,

            /// <summary>
            /// JournalNo : string 
            /// </summary>
            JournalNo,

            /// <summary>
            /// LedgerId : long 
            /// </summary>
            LedgerId,

            /// <summary>
            /// LedgerName : string 
            /// </summary>
            LedgerName,

            /// <summary>
            /// Debit : decimal 
            /// </summary>
            Debit,

            /// <summary>
            /// Credit : decimal 
            /// </summary>
            Credit,

            /// <summary>
            /// CanInclude : bool 
            /// </summary>
            CanInclude,

            /// <summary>
            /// Description : string 
            /// </summary>
            Description,

            /// <summary>
            /// ContactId : long 
            /// </summary>
            ContactId,

            /// <summary>
            /// ContactName : string 
            /// </summary>
            ContactName,

            /// <summary>
            /// AliasName
            /// </summary>
            AliasName,

            /// <summary>
            /// JournalTypeId : int 
            /// </summary>
            JournalTypeId,

            /// <summary>
            /// JournalTypeName : string 
            /// </summary>
            JournalTypeName,

            /// <summary>
            /// EntryRefNo : string 
            /// </summary>
            EntryRefNo,

            /// <summary>
            /// EntryIndex
            /// </summary>
            EntryIndex,

            /// <summary>
            /// PaymentModeId : int 
            /// </summary>
            PaymentModeId,

            /// <summary>
            /// TaxGroupId : decimal 
            /// </summary>
            TaxGroupId,
        }
        #endregion Enums

        #region Public Properties

        /// <summary>
        /// JournalEntryId : long 
        /// </summary>
        public long JournalEntryId { get; set; }

        /// <summary>
        /// JournalId : long 
        /// </summary>
        public long JournalId { get; set; }

        /// <summary>
        /// Read in GetQuery from the parent journal's journaltypeid column, so every entry of one
        /// journal carries the same type.
        /// </summary>
        public int JournalTypeId { get; set; }
        /// <summary>
        /// Filled from the journal types join. Because that join is inner, an entry whose journal
        /// points at a missing type does not appear in the query's result at all.
        /// </summary>
        public string JournalTypeName { get; set; }

        /// <summary>
        /// JournalDate : DateTime 
        /// </summary>
        public DateTime JournalDate { get; set; }

        /// <summary>
        /// JournalNo : string 
        /// </summary>
        public string JournalNo { get; set; }

        /// <summary>
        /// LedgerId : long 
        /// </summary>
        public long LedgerId { get; set; }

        /// <summary>
        /// LedgerName : string 
        /// </summary>
        public string LedgerName { get; set; }

        /// <summary>
        /// Debit : decimal 
        /// </summary>
        public decimal Debit { get; set; }

        /// <summary>
        /// Credit : decimal 
        /// </summary>
        public decimal Credit { get; set; }

        /// <summary>
        /// CanInclude : bool 
        /// </summary>
        public bool CanInclude { get; set; }

        /// <summary>
        /// Description : string 
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// ContactId : long 
        /// </summary>
        public long ContactId { get; set; }

        /// <summary>
        /// ContactName : string 
        /// </summary>
        public string ContactName { get; set; }

        /// <summary>
        /// EntryRefNo : string 
        /// </summary>
       public string EntryRefNo { get; set; }

       /// <summary>
       /// GetQuery selects no column named refno. The journal's reference number comes back as
       /// journalrefno and the entry's as entryrefno, and entryrefno matches EntryRefNo.
       /// </summary>
       public string RefNo { get; set; }

        /// <summary>
        /// Has no initializer and no column in GetQuery, so it stays null until a caller assigns a
        /// list.
        /// </summary>
        public List<JournalAlloc> JournalAllocations { get; set; }

        /// <summary>
        /// PaymentModeId : int 
        /// </summary>
        public int PaymentModeId { get; set; }

        /// <summary>
        /// Read from the entry's own refdate column. JRefDate below holds the parent journal's
        /// refdate, selected under the alias jrefdate.
        /// </summary>
        public DateTime RefDate { get; set; }

        public DateTime JRefDate { get; set; }

        /// <summary>
        /// Cheque number and date are selected from the entry row, so two entries of one journal
        /// can carry different cheques.
        /// </summary>
        public string ChequeNo { get; set; }
        public DateTime ChequeDate { get; set; }

        /// <summary>
        /// The banks table is joined with a left outer join, so an entry with no matching bank is
        /// still returned, with a null bankname column.
        /// </summary>
        public long BankId { get; set; }

        public string BankBranch { get; set; }

        /// <summary>
        /// Selected from the payment modes left join, so the paymentmodename column is null when
        /// PaymentModeId matches no mode.
        /// </summary>
        public string PaymentModeName { get; set; }
        public string BankName { get; set; }

        /// <summary>
        /// Matches the computed paymentamount column of GetQuery, which picks whichever side of the
        /// line is set. A worked trace is given at that query.
        /// </summary>
        public decimal PaymentAmount { get; set; }

        /// <summary>
        /// Declared decimal although it holds an id, matching the type the Property enum states.
        /// GetQuery reads it from the entry row.
        /// </summary>
        public decimal TaxGroupId { get; set; }

        public int PaymentSettingTypeId { get; set; }
        /// <summary>
        /// Reconcile number and date are read per entry, so reconciliation is recorded line by line
        /// rather than per journal.
        /// </summary>
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }

        /// <summary>
        /// GetQuery selects no column for this account id, nor for PenalityAccountId, TDSAccountId
        /// or ForeingExchangeAccount below.
        /// </summary>
        public long DiscountAccountId { get; set; }

        public long PenalityAccountId { get; set; }

        public long TDSAccountId { get; set; }

        /// <summary>
        /// Read from the parent journal's installedappid, not from the entry row.
        /// </summary>
        public long InstalledAppId { get; set; }

        public long ForeingExchangeAccount { get; set; }
        #endregion Public Properties

        #region IInfo Methods

        /// <summary>
        /// Get the Table Name
        /// </summary>
        public string __TableName { get { return "vw_GalmelioTransact_JournalEntryInfo"; } }

        /// <summary>
        /// Get the Default Sort Orders
        /// </summary>
        /// <returns>Collection of SortList</returns>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            // Sorting only by JournalId keeps the entries of one journal together. Their order
            // inside the journal is left unset by this sort, even though entryindex is selected.
            sorts.Add(new Sort(JournalEntry.Property.JournalId.ToString(), SortOrder.Asc));
            return sorts;
        }

        /// <summary>
        /// Get the Select Query
        /// 
        /// </summary>
        /// <returns></returns>
        public override Select GetQuery()
        {
            // The three inner joins drop any entry whose journal, ledger or journal type row is
            // missing. The three left outer joins keep the entry and leave the contact, payment
            // mode or bank name null. The paymentamount CASE returns the debit when credit is zero
            // or below, otherwise the credit when debit is zero or below, otherwise 0.00. For
            // example, debit 500 with credit 0 gives 500, debit 0 with credit 300 gives 300, and
            // debit 100 with credit 50 gives 0.00. When both are zero the first branch returns the
            // debit, 0.
            Unibase.Data.Sql.Select selectQuery = new Unibase.Data.Sql.Select("galmeliotransact_journalentries").
                Columns("galmeliotransact_journalentries.journalentryid", "galmeliotransact_journalentries.journalid", "galmeliotransact_journals.journaldate", "galmeliotransact_journals.journalno", "galmeliotransact_journalentries.ledgerid", "galmeliotransact_journalentries.debit", "galmeliotransact_journalentries.credit", "galmeliotransact_journalentries.caninclude", "galmeliotransact_journalentries.description", "galmeliotransact_journalentries.contactid", "galmeliotransact_journals.journaltypeid", "galmeliotransact_journals.firstledgerid", "galmeliotransact_journals.secondledgerid", "galmeliotransact_journaltypes.journaltypename", "galmeliotransact_journals.refid", "galmeliotransact_journals.refno AS journalrefno", "galmeliocrm_contacts.contactname", "galmeliotransact_journals.refdate AS jrefdate", "galmeliotransact_journals.journalstatusid", "galmeliotransact_journalentries.reconcileno", "galmeliotransact_journalentries.reconciledate", "galmeliotransact_journals.totalamount", "galmeliotransact_journalentries.refno AS entryrefno", "galmeliotransact_ledgers.ledgername", "galmeliotransact_journals.bankrefno", "galmeliotransact_journalentries.taxgroupid", "galmeliotransact_journals.decimalpoints", "galmeliotransact_journalentries.tenantid", "galmeliotransact_journalentries.entryindex", "galmeliotransact_journals.branchid", "galmeliotransact_ledgers.ledgerdefinitionid", "galmeliotransact_ledgers.portalids", "galmeliotransact_journalentries.refdate", "galmeliotransact_journalentries.chequeno", "galmeliotransact_journalentries.chequedate", "galmeliotransact_journalentries.bankid", "galmeliotransact_banks.bankname", "galmeliotransact_journalentries.bankbranch", "galmeliotransact_journalentries.paymentmodeid", "galmeliotransact_journalentries.paymentsettingtypeid", "galmeliotransact_paymentmodes.paymentmodename", "CASE WHEN galmeliotransact_journalentries.credit <= 0::numeric THEN galmeliotransact_journalentries.debit WHEN galmeliotransact_journalentries.debit <= 0::numeric THEN galmeliotransact_journalentries.credit ELSE 0.00  END AS paymentamount", "galmeliotransact_journals.installedappid")
                .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalentries.journalid", "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalentries.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_journalentries.contactid", "galmeliocrm_contacts.contactid"))
                .LeftOuterJoin("galmeliotransact_paymentmodes", Exp.EqColumns("galmeliotransact_paymentmodes.paymentmodeid", "galmeliotransact_journalentries.paymentmodeid"))
                 .LeftOuterJoin("galmeliotransact_banks", Exp.EqColumns("galmeliotransact_journalentries.bankid", "galmeliotransact_banks.bankid"));
            return selectQuery;
        }
        #endregion IInfo Methods
    }
}
