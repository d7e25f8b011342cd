/*
 * Describes one journal allocation and builds the select that reads it. Each allocation is
 * inner-joined to its allocation type, ledger, ledger group, journal and journal type. It is
 * left-joined to its journal entry, to an invoice sharing the journal's id, and to the allocation
 * it refers to together with that allocation's journal. The Property enum names the fields, and
 * the two nested enums take their values from the shared Enums types. __TableName names a view,
 * GetDefaultSort orders by allocation id, and GetUserColumns adds UserId to the base user columns.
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
    public class JournalAlloc : BaseInfo, IInfo
    {
        /// <summary>
        /// Members take their integer values from declaration order, so adding a member anywhere
        /// but the end shifts the value of every member after it.
        /// </summary>
        public enum Property
        {
            JournalAllocId,
            AllocTypeId,
            JournalId,
            JournalEntryId,
            RefAllocId,
            RefNo,
            Notes,
            Debit,
            Credit,
            LedgerId,
            TotalAmount,
            AdjustedAmount,
            ClearanceAmount,
            DiscountAmount,
            ContactId,
            JournalDate,
            RefJournalId,
            JournalTypeId,
            JournalNo,
            RefJournalNo,
            RefDebit,
            RefCredit,
            RefRefNo,
            RefAdjustedAmount,
            RefClearanceAmount,
            RefDiscountAmount,
            JournalStatusId,
            JournalTypeName,
            JournalTypeSystemName,
            RefJournalTypeName,
            LobId,
            DueDays,
            PaidAmount,
            BranchId,
            CurrencyId,
            ConversionRate,
            ExchangeRateDifference,
            OperatorType,
            CategoryId, // the contact's category (customer, vendor...) the invoices filter vouchers on
            BizDocId, BizDocTypeId, LinkedInvoiceId, JournalRefId, // the allocation's business document (invoice) the subscription files filter on
            BalanceAmount // the allocation's amount (debit + credit) that the payments' open items compare with what is adjusted
        }

        /// <summary>Allocation types as the payments' open items name them: the item's own line, a line adjusted against it, an advance on account.</summary>
        public enum AllocTypes
        {
            /// <summary>
            /// Each member copies its value from Enums.JournalAllocType, so these values match the
            /// shared codes stored in alloctypeid whatever order the members are declared in.
            /// </summary>
            Against = (int)Enums.JournalAllocType.NewRef,
            Adjustment = (int)Enums.JournalAllocType.Adjust,
            OnAccount = (int)Enums.JournalAllocType.Advance
        }

        /// <summary>Journal statuses whose allocations the payments' open items offer.</summary>
        public enum JournalStatuses
        {
            /// <summary>
            /// Values come from Enums.JournalStatus, so they compare directly with the
            /// journalstatusid column that GetQuery selects from the journal.
            /// </summary>
            Approved = (int)Enums.JournalStatus.Approved,
            Cleared = (int)Enums.JournalStatus.Cleared
        }

        public long JournalAllocId { get; set; }
        public int AllocTypeId { get; set; }
        public string AllocTypeName { get; set; }
        public long JournalId { get; set; }
        public long JournalEntryId { get; set; }
        public string JournalNo { get; set; }
        public long LedgerId { get; set; }
        public DateTime JournalDate { get; set; }
        /// <summary>
        /// Refers to another row of the same allocations table, which GetQuery joins as refalloc;
        /// when it matches no row, every Ref column falls back to its COALESCE default of 0, a
        /// space or the 1901 date.
        /// </summary>
        public long RefAllocId { get; set; }
        public string RefNo { get; set; }
        public string Notes { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal AdjustedAmount { get; set; }
        public decimal ClearanceAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        /// <summary>
        /// Fed by the totalamount column, debit plus credit, so debit 0 and credit 250 give 250;
        /// that sum has no COALESCE, so a null debit or credit makes it null, unlike the amounts
        /// wrapped in COALESCE.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public long ContactId { get; set; }
        public long RefJournalId { get; set; }
        public string RefJournalNo { get; set; }
        public string RefRefNo { get; set; }
        public decimal RefDebit { get; set; }
        public decimal RefCredit { get; set; }
        public decimal RefAdjustmentAmount { get; set; }
        public decimal RefClearanceAmount { get; set; }
        public decimal RefDiscountAmount { get; set; }
        public int JournalStatusId { get; set; }
        /// <summary>
        /// Fed by refjournaldate, which is the fixed 1901-01-01 timestamp when no referenced
        /// journal is joined, so that date marks an allocation without a reference rather than a
        /// real posting date.
        /// </summary>
        public DateTime RefJournalDate { get; set; }
        /// <summary>
        /// Fed by refallocno, the referenced allocation's refno, or a single space when there is no
        /// referenced allocation.
        /// </summary>
        public string RefAllocNo { get; set; }
        public int RefAllocTypeId { get; set; }
        public string JournalTypeName { get; set; }
        public string JournalTypeSystemName { get; set; }
        /// <summary>
        /// Fed by journalrefno, which the query selects from this allocation's own refno, so it
        /// holds the same value as RefNo.
        /// </summary>
        public string JournalRefNo { get; set; }
        public string RefJournalTypeName { get; set; }
        public long JournalTypeId { get; set; }
        public string JournalStatus { get; set; }
        public decimal CurrentAmount { get; set; }
        public bool IsWallet { get; set; }
        /// <summary>
        /// Comes from the invoice whose invoiceid equals this journal's id; it is 0 when no such
        /// invoice exists, as is PaidAmount below.
        /// </summary>
        public long LobId { get; set; }
        public string LobName { get; set; }
        public decimal TDSAmount { get; set; }
        public long InstalledAppId { get; set; }
        public long BranchId { get; set; }
        public int DueDays { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal ExchangeRateDifference { get; set; }
        public long CurrencyId { get; set; }
        public decimal ConversionRate { get; set; }
        public string OperatorType { get; set; }
        /// <summary>
        /// GetQuery does not use this view name; it builds its own select over the base tables.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_JournalAllocInfo";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("JournalAllocId", SortOrder.Asc));
            return sortList;
        }

        /// <summary>
        /// Returns the base default list with one more entry, UserId, flagged as not an employee
        /// column.
        /// </summary>
        public override List<UserColumn> GetUserColumns()
        {
            List<UserColumn> columns = base.GetDefautUserColumns();
            columns.Add(new UserColumn { ColumnName = "UserId", IsEmployee = false });

            return columns;

        }

        /// <summary>
        /// Inner joins on allocation type, ledger, ledger group, journal and journal type mean an
        /// allocation lacking any of these rows is not returned. The left joins keep the allocation
        /// when it has no journal entry, invoice or referenced allocation.
        /// </summary>
        public override Select GetQuery()
        {
            // Each column that can be null after a left join is wrapped in COALESCE with a typed
            // default, so rows without a match still carry values: 0 for ids and amounts, a space
            // or empty string for numbers, and 1901-01-01 for the date; tenantid comes from the
            // ledger group, not the allocation.
            string[] columns = new string[]{            	
            "galmeliotransact_journalallocs.journalallocid",
		    "galmeliotransact_journalallocs.refallocid",
		    "galmeliotransact_journalallocs.alloctypeid",
		    "galmeliotransact_journalallocs.refno",
		    "galmeliotransact_journalallocs.notes",
		    "galmeliotransact_journalallocs.duedays",
		    "galmeliotransact_journalallocs.debit",
		    "galmeliotransact_journalallocs.credit",
		    "galmeliotransact_ledgergroups.tenantid",
            "galmeliotransact_journalallocs.journalid",		    
		    "galmeliotransact_journalallocs.ledgerid",
            "galmeliotransact_journalallocs.tdsamount",            
            "COALESCE(galmeliotransact_journalentries.contactid, 0::bigint) AS contactid",
            "galmeliotransact_journalallocs.debit + galmeliotransact_journalallocs.credit AS totalamount",
            "COALESCE(galmeliotransact_journalallocs.discountamount, 0::numeric) as discountamount",
            "COALESCE(galmeliotransact_journalallocs.adjustedamount, 0::numeric) as adjustedamount",
            "COALESCE(galmeliotransact_journalallocs.clearanceamount, 0::numeric) as clearanceamount",
            "galmeliotransact_journalallocs.exchangeratedifference",
		    "galmeliotransact_journals.journaldate::date",
		    "galmeliotransact_journals.journaltypeid",
            "galmeliotransact_journalallocs.refno AS journalrefno",
		    "galmeliotransact_journals.journalno",
            "COALESCE(refalloc.journalid, 0::bigint) AS refjournalid",
            "COALESCE(refalloc.debit, 0::numeric) AS refdebit",
            "COALESCE(refalloc.credit, 0::numeric) AS refcredit",
            "COALESCE(refjournal.journaldate, '1901-01-01 00:00:00'::timestamp without time zone) AS refjournaldate",
            "COALESCE(refjournal.journalno, ''::character varying) AS refjournalno",
            "COALESCE(refalloc.discountamount, 0::numeric) AS refdiscountamount",
            "COALESCE(refalloc.adjustedamount, 0::numeric) AS refadjustmentamount",
            "COALESCE(refalloc.clearanceamount, 0::numeric) AS refclearanceamount",
		    "galmeliotransact_journals.journalstatusid",
            "galmeliotransact_journals.currencyid",
            "galmeliotransact_journals.conversionrate",
            "galmeliotransact_journals.operatortype",
            "COALESCE(refalloc.refno, ' '::character varying) AS refallocno",            
		    "galmeliotransact_journalalloctypes.journalalloctypename",
            "COALESCE(refalloc.alloctypeid, 0) AS refalloctypeid",
		    "galmeliotransact_journaltypes.journaltypename",
            "galmeliotransact_journaltypes.systemname AS journaltypesystemname",
            "galmeliotransact_journals.branchid",
            "galmeliotransact_journalallocs.journalentryid",
		    "galmeliotransact_ledgers.ledgername",
            "COALESCE(galmeliotransact_invoices.paidamount, 0.0) as paidamount",
            "COALESCE(galmeliotransact_invoices.lobid, 0) AS lobid",
            "COALESCE(refalloc.credit + refalloc.debit, 0.0) AS reftotalamount"                
            };

            // refalloc is joined on this row's refallocid, and refjournal through
            // refalloc.journalid, so the chain yields nulls when refallocid is 0 or matches no
            // row. The invoice join matches the journal id against invoiceid, so invoice values
            // appear only when an invoice carries its journal's id.
            return new Select("galmeliotransact_journalallocs")
                .Columns(columns)
                .InnerJoin("galmeliotransact_journalalloctypes", Exp.EqColumns("galmeliotransact_journalallocs.alloctypeid", "galmeliotransact_journalalloctypes.journalalloctypeid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalallocs.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                .InnerJoin("galmeliotransact_ledgergroups", Exp.EqColumns("galmeliotransact_ledgers.ledgergroupid", "galmeliotransact_ledgergroups.ledgergroupid"))
                .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalallocs.journalid", "galmeliotransact_journals.journalid"))
                .LeftOuterJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalentries.journalentryid", "galmeliotransact_journalallocs.journalentryid"))
                .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                .LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_invoices.invoiceid"))
                .LeftOuterJoin("galmeliotransact_journalallocs refalloc", Exp.EqColumns("galmeliotransact_journalallocs.refallocid", "refalloc.journalallocid"))
                .LeftOuterJoin("galmeliotransact_journals refjournal", Exp.EqColumns("refjournal.journalid", "refalloc.journalid"));
        }
    }
}
