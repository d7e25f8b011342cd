/*
 * Describes one allocation line of a payment as a data record. Its properties hold the line's own
 * amounts, the payment journal it belongs to, and the allocation and journal it refers to.
 * GetQuery builds the SQL for these rows: it starts from the allocation table and joins allocation
 * types, payments, journals, contacts and the referenced allocation, and several of its column
 * aliases match property names, such as paymentitemid and refjournalid. GetDefaultSort orders rows
 * by PaymentItemId, and the two computed properties add debit and credit on the line and on its
 * referenced allocation.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;

using Galmelio.Transact.Accounting.Infos;
using Unibase.Data.Enums;


namespace Galmelio.Transact.Payments.Infos
{
    /// <summary>
    /// One allocation line (a journalalloc row) of a payment, together with the referenced
    /// allocation and journal it settles.
    /// </summary>
    [Serializable]
    public class PaymentItem : Unibase.Platform.Data.BaseInfo, IInfo
    {
        #region Enums
        /// <summary>
        /// Holds only some of the property names below, with no member for Debit, Credit or any Ref
        /// amount, and Payment names the nested object rather than a column.
        /// </summary>
        public enum Property
        {
            PaymentItemId,
            JournalId,
            PaymentId,
            RefJournalId,
            RefDocNo,
            Amount,
            DiscountAmount,
            ContactId,
            AllocTypeId,
            Payment,
            IsWallet,
            AdjustedAmount
        }
        #endregion Enums

        #region Properties
        /// <summary>
        /// No column in GetQuery carries this object.
        /// </summary>
        public Payment Payment { get; set; }
        /// <summary>
        /// Filled from journalallocid under the alias paymentitemid, so it is the allocation's own
        /// key and also the default sort key.
        /// </summary>
        public long PaymentItemId { get; set; }
        /// <summary>
        /// No column in GetQuery carries this object.
        /// </summary>
        public JournalAlloc JournalAlloc { get; set; }
        /// <summary>
        /// Comes from the allocation's journalid, which the inner join forces to equal the
        /// payment's paymentid.
        /// </summary>
        public long PaymentId { get; set; }
        /// <summary>
        /// Taken from the payment journal's journalno.
        /// </summary>
        public string PaymentNo { get; set; }
        public int JournalStatusId { get; set; }
        /// <summary>
        /// Comes from the payment journal's contactid, while the query's contactname comes from the
        /// journal entry's contact, so the two can refer to different contacts.
        /// </summary>
        public long ContactId { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        /// <summary>
        /// The query has no column named journalid or amount, because the allocation's journal id
        /// is returned as paymentid.
        /// </summary>
        public long JournalId { get; set; }
        public decimal Amount { get; set; }
        public string RefDocNo { get; set; }
        /// <summary>
        /// Sum of both sides of the line. The query's "totalamount" column uses the same formula,
        /// so for a line with a debit of 0 and a credit of 500, both give 500.
        /// </summary>
        public decimal _Amount
        {
            get
            {
                // Neither side is negated, so debit 200 with credit 0 and debit 0 with credit 200
                // both give 200.
                return Debit + Credit;
            }
        }
        public string JournalAllocTypeName { get; set; }
        public int AllocTypeId { get; set; }
        /// <summary>
        /// Filled from the query's totalamount column, so it matches _Amount for a loaded row.
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// The query returns two columns named discountamount, one from the allocation and one from
        /// the payment, so which one lands here depends on the loader.
        /// </summary>
        public decimal DiscountAmount { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// Taken from the payment journal's journaldate, not from the referenced journal.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// refallocid is the only ref column that the query does not coalesce.
        /// </summary>
        public long RefAllocId { get; set; }
        /// <summary>
        /// Reads 0 when the line has no referenced allocation, because of the COALESCE to
        /// 0::bigint.
        /// </summary>
        public long RefJournalId { get; set; }
        /// <summary>
        /// Falls back to an empty string when there is no referenced journal.
        /// </summary>
        public string RefJournalNo { get; set; }
        /// <summary>
        /// Falls back to a single space rather than an empty string, unlike RefJournalNo, so an
        /// emptiness check does not catch a missing reference here.
        /// </summary>
        public string RefAllocNo { get; set; }
        public DateTime RefJournalDate { get; set; }
        /// <summary>
        /// The query aliases this value as "refadjustmentamount", not "refadjustedamount", so
        /// whether this property is filled depends on how the loader matches names.
        /// </summary>
        public decimal RefAdjustedAmount { get; set; }
        /// <summary>
        /// Filled from the line's own adjustedamount, while RefAdjustedAmount draws on the
        /// referenced allocation.
        /// </summary>
        public decimal AdjustedAmount { get; set; }
        public decimal RefClearanceAmount { get; set; }
        public decimal RefDiscountAmount { get; set; }
        public decimal RefDebit { get; set; }
        public decimal RefCredit { get; set; }
        /// <summary>
        /// No column in GetQuery supplies this flag.
        /// </summary>
        public bool IsWallet { get; set; }
        public string LobName { get; set; }
        /// <summary>
        /// Comes from the payment's lobid, and the query has no column for LobName.
        /// </summary>
        public long LobId { get; set; }
        #region return amount of payments
        /// <summary>
        /// Amount of the referenced allocation. When there is no refalloc, both sides are coalesced
        /// to 0, so this reads as 0.
        /// </summary>
        public decimal RefTotalAmount
        {
            get
            {
                // For a referenced allocation with debit 0 and credit 750, this gives 750.
                return RefDebit + RefCredit;
            }
        }
        #endregion
        #endregion

        #region 

        public string __TableName
        {
            get
            {
                // Names a view, while GetQuery builds its own select over the base allocation
                // table.
                return "Vw_GalmelioTransact_PaymentItemInfo";
            }
        }

        #endregion

        #region GetDefaultSort
        public SortList GetDefaultSort()
        {
            // A new list is built on each call, so a caller can change the returned list without
            // affecting later calls.
            SortList list = new SortList();
            // Descending on the allocation id puts higher ids first, so 42 comes before 17.
            list.Add(new Sort("PaymentItemId", Unibase.Data.Enums.SortOrder.Descending));
            return list;
        }
        #endregion
        #region GetQuery
        /// <summary>
        /// Each row is one journalalloc whose journal is a payment. The ref columns are coalesced
        /// so that lines with no referenced allocation still return values: an empty number, a
        /// 1901-01-01 date and zero amounts.
        /// </summary>
        public override Select GetQuery()
        {
            // The inner joins keep only allocations that have a type, a payment row whose
            // paymentid equals the allocation's journalid, and a journal for that payment. All
            // other joins are left joins, so missing contacts, emails or numbers give nulls
            // instead of dropping the line. spocphone comes from the default number of the contact
            // whose id equals the payment contact's organization id. No address column is
            // selected, and the GROUP BY also lists payments.paymentid, which is not among these
            // columns.
            string[] columns = new string[] {
                "galmeliotransact_journalallocs.journalallocid AS paymentitemid",
                "galmeliotransact_journals.contactid",
                "galmeliocrm_contacts.contactname",
                "galmeliotransact_journalallocs.debit",
                "galmeliotransact_journalallocs.credit",
                "COALESCE(refjournal.journalno, ''::character varying) AS refjournalno",
                "COALESCE(refjournal.journaldate, '1901-01-01 00:00:00'::timestamp without time zone) AS refjournaldate",
                "COALESCE(refalloc.discountamount, 0::numeric) AS refdiscountamount",
                "COALESCE(refalloc.adjustedamount, 0::numeric) AS refadjustmentamount",
                "COALESCE(refalloc.clearanceamount, 0::numeric) AS refclearanceamount",
                "galmeliotransact_journalallocs.discountamount",
                "galmeliotransact_journalallocs.journalid AS paymentid",
                "galmeliotransact_journalallocs.refallocid",
                "COALESCE(refalloc.refno, ' '::character varying) AS refallocno",
                "galmeliotransact_journalallocs.debit + galmeliotransact_journalallocs.credit AS totalamount",
                "galmeliotransact_journalallocs.adjustedamount",
                "galmeliotransact_journalallocs.clearanceamount",
                "galmeliotransact_journals.journaldate AS paymentdate",
                "galmeliotransact_journals.journaltypeid",
                "galmeliotransact_journals.refno AS journalrefno",
                "galmeliotransact_journals.journalno AS paymentno",
                "COALESCE(refalloc.journalid, 0::bigint) AS refjournalid",
                "COALESCE(refalloc.debit, 0::numeric) AS refdebit",
                "COALESCE(refalloc.credit, 0::numeric) AS refcredit",
                "galmeliotransact_journals.journalstatusid",
                "galmeliotransact_journalallocs.alloctypeid",
                "galmeliotransact_journalallocs.refno",
                "galmeliotransact_journalalloctypes.journalalloctypename",
                "galmeliotransact_payments.notes",
                "galmeliotransact_payments.advanceamount",
                "galmeliotransact_payments.lobid",
                "galmeliotransact_payments.paymentaccountid",
                "galmeliotransact_payments.discountamount",
                "galmeliocrm_contactemails.emailaddress",
                "galmeliocrm_contactnumbers.phonenumber",
                "contactnumbers.phonenumber as spocphone"
            };

            // The address is joined one-to-many per contact, which can repeat an allocation
            // row. The GROUP BY collapses those repeats. Every selected expression must also
            // appear in the GROUP BY with exactly the same text, so any column added here needs
            // the same expression added to that list.
            return new Select("galmeliotransact_journalallocs")
                .Columns(columns)
                .InnerJoin("galmeliotransact_journalalloctypes", Exp.EqColumns("galmeliotransact_journalallocs.alloctypeid", "galmeliotransact_journalalloctypes.journalalloctypeid"))
                .InnerJoin("galmeliotransact_payments", Exp.EqColumns("galmeliotransact_journalallocs.journalid", "galmeliotransact_payments.paymentid"))
                .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_payments.paymentid", "galmeliotransact_journals.journalid"))
                .LeftOuterJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalentries.journalentryid", "galmeliotransact_journalallocs.journalentryid"))
                .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_journalentries.contactid", "galmeliocrm_contacts.contactid"))
                .LeftOuterJoin("galmeliotransact_journalallocs refalloc", Exp.EqColumns("galmeliotransact_journalallocs.refallocid", "refalloc.journalallocid"))
                .LeftOuterJoin("galmeliotransact_journals refjournal", Exp.EqColumns("refjournal.journalid", "refalloc.journalid"))
                .LeftOuterJoin("galmeliocrm_contactemails", Exp.EqColumns("galmeliocrm_contacts.defaultemailid", "galmeliocrm_contactemails.contactemailid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
                .LeftOuterJoin("galmeliocrm_organizations organ", Exp.EqColumns("organ.organizationid", "galmeliotransact_payments.contactid"))
                .LeftOuterJoin("galmeliocrm_contacts spoc_con", Exp.EqColumns("spoc_con.contactid", "organ.organizationid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers contactnumbers", Exp.EqColumns("contactnumbers.contactnumberid", "spoc_con.defaultnumberid"))
                .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactid", "galmeliotransact_journals.contactid"))
                .GroupBy(new string[] {
                    @"galmeliotransact_journalallocs.journalallocid,galmeliotransact_journals.contactid, galmeliocrm_contacts.contactname, galmeliotransact_journalallocs.debit, galmeliotransact_journalallocs.credit, COALESCE(refjournal.journalno, ''::character varying), COALESCE(refjournal.journaldate, '1901-01-01 00:00:00'::timestamp without time zone), COALESCE(refalloc.discountamount, 0::numeric), COALESCE(refalloc.adjustedamount, 0::numeric), COALESCE(refalloc.clearanceamount, 0::numeric), galmeliotransact_journalallocs.discountamount, galmeliotransact_journalallocs.journalid, galmeliotransact_journalallocs.refallocid, COALESCE(refalloc.refno, ' '::character varying)  , galmeliotransact_journalallocs.debit + galmeliotransact_journalallocs.credit, galmeliotransact_journalallocs.adjustedamount, galmeliotransact_journalallocs.clearanceamount, galmeliotransact_journals.journaldate , galmeliotransact_journals.journaltypeid, galmeliotransact_journals.refno , galmeliotransact_journals.journalno , COALESCE(refalloc.journalid, 0::bigint) , COALESCE(refalloc.debit, 0::numeric), COALESCE(refalloc.credit, 0::numeric), galmeliotransact_journals.journalstatusid, galmeliotransact_journalallocs.alloctypeid, galmeliotransact_journalallocs.refno, galmeliotransact_journalalloctypes.journalalloctypename, galmeliotransact_payments.notes, galmeliotransact_payments.advanceamount, galmeliotransact_payments.lobid, galmeliotransact_payments.paymentaccountid, galmeliotransact_payments.discountamount, galmeliocrm_contactemails.emailaddress, galmeliocrm_contactnumbers.phonenumber, contactnumbers.phonenumber,galmeliotransact_payments.paymentid"
                });
        }
        #endregion GetQuery
    }
}
