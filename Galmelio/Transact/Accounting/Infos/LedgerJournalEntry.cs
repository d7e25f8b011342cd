/*
 * Describes a ledger statement line and builds the select that lists journal entries with their
 * journal, ledger, journal type, contact, series, branch address, invoice, payment and stage. For
 * each entry it picks the ledger on the other side of the journal from the journal's first and
 * second ledgers, keeps a running balance per ledger and chooses a reference number. Property
 * names the fields, PagedRow and PagedList hold rows of string cells with a total count for paged
 * output, __TableName names a view, and GetDefaultSort orders by LedgerName.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using System;
using System.Collections.Generic;

namespace Galmelio.Transact.Accounting.Infos
{
    [Serializable]
    public class LedgerJournalEntry : BaseInfo, IInfo
    {
        public enum Property
        {
            JournalEntryId,
            JournalId,
            JournalDate,
            JournalNo,
            LedgerId,
            LedgerName,
            Debit,
            Credit,
            CanInclude,
            Description,
            ContactId,
            ContactName,
            AliasName,
            JournalTypeId,
            SystemNotes,
            JournalStatusId,
            BranchId,
            EntryIndex,
            JournalRefNo,
            AccountName,
            ReconcileNo,
            ReconcileDate,
            JournalNofilter,
            BranchName,
            IsOrderStatus
        }
        /// <summary>
        /// One output row: an id plus the row's values as strings in Cells; the parameterless
        /// constructor leaves Id at 0 and Cells null.
        /// </summary>
        public class PagedRow
        {
            public PagedRow()
            {
            }
            /// <summary>
            /// Stores the array reference it is given, not a copy, so later changes to that array
            /// show in the row.
            /// </summary>
            public PagedRow(long id, string[] _cells)
            {
                this.Id = id;
                this.Cells = _cells;
            }
            public long Id { get; set; }
            public string[] Cells { get; set; }

        }

        [Serializable]
        public class PagedList
        {
            /// <summary>
            /// The constructor does not create this list, so it is null until a caller assigns one.
            /// </summary>
            public List<PagedRow> _rows { get; set; }
            int _pageIndex;
            int _pageSize;
            public int _totalRecords { get; set; }
            public PagedList()
            {

            }
        }

        public long JournalEntryId { get; set; }
        public long JournalId { get; set; }
        public int JournalTypeId { get; set; }
        public string JournalTypeName { get; set; }
        public DateTime JournalDate { get; set; }
        public string JournalNo { get; set; }
        public string JournalRefNo { get; set; }
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        public string LedgerAliasName { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public bool CanInclude { get; set; }
        public string Description { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public string AliasName { get; set; }
        /// <summary>
        /// The journal's two ledgers; GetQuery returns whichever one is not this entry's ledger as
        /// LedgerId.
        /// </summary>
        public long FirstLedgerId { get; set; }
        public long SecondLedgerId { get; set; }
        public string FirstLedgerName { get; set; }
        public string SystemNotes { get; set; }
        /// <summary>
        /// Fed by SecLedger.LedgerName through the SecLedgerName alias, the name of the journal's
        /// second ledger.
        /// </summary>
        public string SecLedgerName { get; set; }
        /// <summary>
        /// Comes from a CASE on Credit: a line with credit 0, such as debit 100, gets the second
        /// ledger's name, and any line with a nonzero credit gets the first ledger's name.
        /// </summary>
        public string AccountName { get; set; }
        /// <summary>
        /// Taken from the journal's BankRefNo column, renamed ChequeNo in the query.
        /// </summary>
        public string ChequeNo { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }
        public int JournalStatusId { get; set; }
        public long BranchId { get; set; }
        public int EntryIndex { get; set; }
        public string RefNo { get; set; }
        public string SecondLedgerName { get; set; }
        public string LedgerAddress { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }

        /// <summary>
        /// GetQuery does not read this view name; it selects from the base tables itself.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_LedgerJournalEntries";
            }
        }

        /// <summary>
        /// LedgerId is the counter ledger, not the entry's own: with first ledger 10 and second
        /// ledger 20, an entry on ledger 10 yields 20, and an entry on 20 or on any other ledger
        /// yields 10. The entry's own ledger appears only as ledgername.
        /// </summary>
        public override Select GetQuery()
        {
            // Bal sums credit minus debit over entries of the same ledger ordered by journal id,
            // giving a running balance: a credit of 100 and then a debit of 30 in a later journal
            // give 100 and 70. Entries of one ledger sharing a journal id are peers under the
            // default window frame, so they show the same total. JournalRefNo takes the journal's
            // refno unless it is empty or null, then the entry's refno. IsOrderStatus is always
            // null, cast to varchar so the column has a text type.
            string[] columns = new string[]{
                "galmeliotransact_journals.JournalId",
                "galmeliotransact_journals.JournalDate",
                "galmeliotransact_journals.JournalNo",
                "CASE WHEN galmeliotransact_journalentries.ledgerid = FirstLedger.LedgerId THEN SecLedger.ledgerid " +
                " ELSE FirstLedger.LedgerId " +
                " END AS LedgerId",
                "galmeliotransact_journalentries.Debit",
                "galmeliotransact_journalentries.Credit",
                "sum(galmeliotransact_journalentries.Credit- galmeliotransact_journalentries.Debit) " +
                " OVER (PARTITION BY galmeliotransact_journalentries.ledgerid " +
                " ORDER BY galmeliotransact_journals.journalid) AS Bal",
                "galmeliotransact_journalentries.CanInclude",
                "galmeliotransact_journalentries.Description",
                "galmeliotransact_journalentries.ContactId",
                "galmeliocrm_contacts.ContactName",
                "galmeliotransact_journals.JournalTypeId",
                "galmeliotransact_ledgers.ledgername",
                "galmeliotransact_journals.FirstLedgerId",
                "galmeliotransact_journals.SecondLedgerId",
                "galmeliotransact_journaltypes.JournalTypeName",
                "galmeliotransact_journals.RefId",
                "case when galmeliotransact_journals.refno='' or galmeliotransact_journals.refno is null then " +
                "galmeliotransact_journalentries.refno else galmeliotransact_journals.refno end as JournalRefNo",
                "unibase_series.SeriesName",
                "galmeliotransact_journalentries.TenantId",
                "CASE WHEN Credit = 0 THEN SecLedger.LedgerName ELSE FirstLedger.LedgerName END AS AccountName",
                "galmeliotransact_journalentries.ReconcileNo",
                "galmeliotransact_journalentries.ReconcileDate",
                "galmeliotransact_journals.TotalAmount",
                "galmeliotransact_journals.JournalStatusId",
                "galmeliotransact_journals.RefDate",
                "SecLedger.LedgerName AS SecLedgerName",
                "FirstLedger.LedgerName AS FirstLedgerName",
                "galmeliotransact_journals.BankRefNo AS ChequeNo ",
                "COALESCE(galmeliotransact_invoices.SystemNotes, '') AS SystemNotes",
                "galmeliotransact_journalentries.EntryIndex",
                "FirstLedger.LedgerGroupId AS FirstLedgerGroupId",
                "SecLedger.LedgerGroupId AS SecLedgerGroupId",
                "galmeliotransact_journals.installedappid",
                "galmeliotransact_payments.decideddate",
                "galmeliotransact_payments.paymenttypeid",
                "unibase_stages.stagename",
                "galmeliotransact_journals.branchid",
	            "galmeliotransact_journalentries.journalentryid",
                "galmeliotransact_journals.JournalNo AS JournalNofilter",
                "galmeliocrm_contactaddress.AliasName AS BranchName",
                "NULL::varchar AS IsOrderStatus",
            };
            // The SecLedger and FirstLedger inner joins drop any entry whose journal has no
            // matching first or second ledger. The invoice and payment joins both match on the
            // journal id, and the stage is reached through the payment's stageid, so it is null
            // whenever no payment matches.
            return new Select("galmeliotransact_journalentries")
                .Columns(columns)
                .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalentries.journalid",
                "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalentries.ledgerid",
                "galmeliotransact_ledgers.ledgerid"))
                .LeftOuterJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid",
                "galmeliotransact_journaltypes.journaltypeid"))
                .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliotransact_journals.branchid",
                "galmeliocrm_contactaddress.contactaddressid"))
                .LeftOuterJoin("GalmelioCrm_Contacts", Exp.EqColumns("galmeliotransact_journalentries.contactid",
                "GalmelioCrm_Contacts.ContactId"))
                .LeftOuterJoin("unibase_series", Exp.EqColumns("galmeliotransact_journals.seriesid",
                "unibase_series.seriesid"))
                .LeftOuterJoin("galmeliotransact_paymentmodes", Exp.EqColumns("galmeliotransact_paymentmodes.paymentmodeid",
                "galmeliotransact_journalentries.paymentmodeid"))

                .InnerJoin("galmeliotransact_ledgers AS SecLedger", Exp.EqColumns("SecLedger.LedgerId",
                "galmeliotransact_journals.SecondLedgerId"))
                .InnerJoin("galmeliotransact_ledgers AS FirstLedger", Exp.EqColumns("FirstLedger.LedgerId",
                "galmeliotransact_journals.FirstLedgerId"))
                .LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journals.journalid",
                "galmeliotransact_invoices.invoiceid"))

                .LeftOuterJoin("galmeliotransact_payments", Exp.EqColumns("galmeliotransact_payments.paymentid",
                "galmeliotransact_journals.journalid"))
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid",
                "galmeliotransact_payments.stageid"));
        }

        /// <summary>
        /// Sorts by LedgerName, which in the query is the ledger table's ledgername, the entry's
        /// own ledger, not the counter ledger that the LedgerId column returns.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("LedgerName", SortOrder.Asc));
            return sortList;
        }

    }
}
