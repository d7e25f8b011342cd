/*
 * Supplies the row shape and query for printing journal vouchers: one row per journal entry line,
 * carrying the journal header, ledger, contact, payment, bank, branch, company and currency
 * details. GetQuery reads the "roundoff" setting from the request identity and builds every
 * printed amount column with that many decimal places, so the same request always gives matching
 * precision across debit, credit and totals. GetDefaultSort orders rows by journal id so the lines
 * of one voucher come out together. The properties follow JournalEntry, but the query adds
 * print-only columns that have no property on this class.
 */
namespace Galmelio.Transact.Accounting.Infos
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.ComponentModel.DataAnnotations;
    using Unibase.Platform;
    using Unibase.Platform.Data;
    using Unibase.Data;
    using Unibase.Data.Enums;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;

    /// <summary>
    /// Journal EntryId Info
    /// </summary>
    [Serializable]
    public class PrintVouchers : BaseInfo, IInfo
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
        /// Taken from the journal header through the journals inner join, together with the type
        /// name from the journal types join.
        /// </summary>
        public int JournalTypeId { get; set; }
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
       /// The query has no plain refno column; the journal's and the entry's reference numbers come
       /// back under the aliases journalrefno and entryrefno, so this stays unset unless a caller
       /// fills it.
       /// </summary>
       public string RefNo { get; set; }

        /// <summary>
        /// GetQuery selects no allocation data, so this list stays null unless it is loaded or set
        /// elsewhere.
        /// </summary>
        public List<JournalAlloc> JournalAllocations { get; set; }

        /// <summary>
        /// PaymentModeId : int 
        /// </summary>
        public int PaymentModeId { get; set; }

        /// <summary>
        /// RefDate is the entry's own refdate column, while JRefDate below is the journal header's
        /// refdate, selected under the alias jrefdate.
        /// </summary>
        public DateTime RefDate { get; set; }

        public DateTime JRefDate { get; set; }

        /// <summary>
        /// Cheque number and date are read from the entry line, not from the journal header.
        /// </summary>
        public string ChequeNo { get; set; }
        public DateTime ChequeDate { get; set; }

        /// <summary>
        /// BankId comes from the entry; the bank name comes from a left join, so it is null when
        /// the entry has no matching bank.
        /// </summary>
        public long BankId { get; set; }

        public string BankBranch { get; set; }

        /// <summary>
        /// Filled through a left join on payment mode id, so entries with no payment mode still
        /// appear, with no mode name.
        /// </summary>
        public string PaymentModeName { get; set; }
        public string BankName { get; set; }

        /// <summary>
        /// Derived by the CASE in GetQuery from debit and credit. For example, debit 0 and credit
        /// 500 gives 500; debit 300 and credit 0 gives 300; positive amounts on both sides give
        /// 0.00.
        /// </summary>
        public decimal PaymentAmount { get; set; }

        /// <summary>
        /// Declared decimal, to match the TaxGroupId entry in the Property enum.
        /// </summary>
        public decimal TaxGroupId { get; set; }

        /// <summary>
        /// The payment setting type and the reconciliation number and date are all read from the
        /// entry line.
        /// </summary>
        public int PaymentSettingTypeId { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }

        /// <summary>
        /// The discount, penalty and TDS account ids are not selected by GetQuery and stay zero
        /// unless a caller sets them.
        /// </summary>
        public long DiscountAccountId { get; set; }

        public long PenalityAccountId { get; set; }

        public long TDSAccountId { get; set; }

        /// <summary>
        /// Read from the journal header, not from the entry.
        /// </summary>
        public long InstalledAppId { get; set; }
        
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
            // Sorts by the JournalEntry property name, which matches this class's JournalId
            // column.
            SortList sorts = new SortList();
            // Only the journal id is sorted on, so the order of lines within one voucher is not
            // fixed by this default.
            sorts.Add(new Sort(JournalEntry.Property.JournalId.ToString(), SortOrder.Asc));
            return sorts;
        }

        /// <summary>
        /// Get the Select Query
        /// 
        /// </summary>
        /// <returns></returns>
        public override Select GetQuery(SelectRequest srequest)
        {
            // A roundoff setting of zero, or none at all, falls back to 2 decimal places; for
            // example debit 1234.5678 prints as 1234.57 at the default.
            int roundoff = ((Request)srequest).Identity.GetSetting<int>("roundoff");
            // The resolved value is reused for debit, credit, totalamount, journalamount and the
            // credit branch of paymentamount, so all of these print with the same scale.
            roundoff = roundoff == 0 ? 2 : roundoff;
            // The roundoff value is inserted into the SQL text as an integer, so only numeric
            // precision reaches the query string.
            Select selectQuery = new Select("galmeliotransact_journalentries").
                Columns("galmeliotransact_journalentries.journalentryid", "galmeliotransact_journalentries.journalid", "to_char(galmeliotransact_journals.journaldate,'dd-mm-yyyy') as journaldate", "galmeliotransact_journals.journalno", "galmeliotransact_journalentries.ledgerid", "galmeliotransact_journalentries.debit::numeric(18," + roundoff.ToString() + ") as  debit", "galmeliotransact_journalentries.credit::numeric(18," + roundoff.ToString() + ") as credit", "galmeliotransact_journalentries.caninclude", "galmeliotransact_journalentries.description", "galmeliotransact_journalentries.contactid", "galmeliotransact_journals.journaltypeid", "galmeliotransact_journals.firstledgerid", "galmeliotransact_journals.secondledgerid", "galmeliotransact_journaltypes.journaltypename", "galmeliotransact_journals.refid", "galmeliotransact_journals.refno AS journalrefno", "galmeliocrm_contacts.contactname", "galmeliotransact_journals.refdate AS jrefdate", "galmeliotransact_journals.journalstatusid", "galmeliotransact_journalentries.reconcileno", "galmeliotransact_journalentries.reconciledate", "galmeliotransact_journals.totalamount ::numeric(18," + roundoff.ToString() + ") as totalamount", "galmeliotransact_journalentries.refno AS entryrefno", "galmeliotransact_ledgers.ledgername", "galmeliotransact_journals.bankrefno", "galmeliotransact_journalentries.taxgroupid", "galmeliotransact_journals.decimalpoints", "galmeliotransact_journalentries.tenantid", "galmeliotransact_journalentries.entryindex", "galmeliotransact_journals.branchid", "galmeliotransact_ledgers.ledgerdefinitionid", "galmeliotransact_ledgers.portalids", "galmeliotransact_journalentries.refdate", "galmeliotransact_journalentries.chequeno", "galmeliotransact_journalentries.chequedate", "galmeliotransact_journalentries.bankid", "galmeliotransact_banks.bankname", "galmeliotransact_journalentries.bankbranch", "galmeliotransact_journalentries.paymentmodeid", "galmeliotransact_journalentries.paymentsettingtypeid", "galmeliotransact_paymentmodes.paymentmodename", "CASE WHEN galmeliotransact_journalentries.credit <= 0::numeric THEN galmeliotransact_journalentries.debit WHEN galmeliotransact_journalentries.debit ::numeric(18," + roundoff.ToString() + ") <= 0::numeric THEN galmeliotransact_journalentries.credit::numeric(18," + roundoff.ToString() + ") ELSE 0.00  END AS paymentamount", "galmeliotransact_journals.installedappid", "galmeliotransact_vouchers.templateid","galmeliotransact_journals.notes", "galmeliotransact_journals.totalamount ::numeric(18," + roundoff.ToString() + ") as journalamount", "galmeliocrm_companies.companyname", "galmeliocrm_companies.imageurl", "galmeliocrm_contactaddress.addressname ", "galmeliocrm_contactaddress.addressline1", "galmeliocrm_contactaddress.addressline2", "galmeliocrm_branches.email", "galmeliocrm_branches.phone", "coalesce (fcurr.shortcode,bcurr.shortcode) as currshortcode", "galmeliocrm_contactaddress.aliasname as branchname"," case When galmeliotransact_ledgers.shortcode is null or lower(galmeliotransact_ledgers.shortcode)=lower('Sal')  then galmeliotransact_ledgers.code else    galmeliotransact_ledgers.shortcode  end as refcode")
                .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalentries.journalid", "galmeliotransact_journals.journalid"))
                .LeftOuterJoin("galmeliotransact_vouchers", Exp.EqColumns("galmeliotransact_vouchers.voucherid", "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalentries.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                .InnerJoin("galmeliocrm_branches", Exp.EqColumns("galmeliocrm_branches.branchid", "galmeliotransact_journals.branchid"))
                .InnerJoin("galmeliocrm_companies", Exp.EqColumns("galmeliocrm_companies.companyid", "galmeliocrm_branches.companyid"))
                .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactaddressid", "galmeliocrm_branches.branchid"))
                .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_journalentries.contactid", "galmeliocrm_contacts.contactid"))
                .LeftOuterJoin("galmeliotransact_paymentmodes", Exp.EqColumns("galmeliotransact_paymentmodes.paymentmodeid", "galmeliotransact_journalentries.paymentmodeid"))
                 .LeftOuterJoin("galmeliotransact_banks", Exp.EqColumns("galmeliotransact_journalentries.bankid", "galmeliotransact_banks.bankid"))
                  .LeftOuterJoin("galmeliocrm_contacts as bc", Exp.EqColumns("galmeliocrm_companies.companyid", "bc.contactid"))
                .LeftOuterJoin("unibase_currency bcurr", Exp.EqColumns("bc.currencyid", "bcurr.currencyid"))
                .LeftOuterJoin("unibase_currency as fcurr", Exp.EqColumns("fcurr.currencyid", "galmeliotransact_journals.currencyid"));
            // Because branches and companies are inner joins, an entry drops out of the print
            // whenever its journal's branch, or that branch's company, is missing; ledgers and
            // journal types are inner joins for the same reason. The journal date comes back as
            // dd-mm-yyyy text. The currency code is the journal's own currency when it has one,
            // and otherwise the currency of the company's contact record. The voucher template is
            // matched by voucher id equal to the journal id. The refcode column gives the ledger's
            // shortcode, unless that is null or equals "Sal" in any letter case, in which case it
            // gives the ledger code.
            return selectQuery;
        }
        #endregion IInfo Methods
    }

}
