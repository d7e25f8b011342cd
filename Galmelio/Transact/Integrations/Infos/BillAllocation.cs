/*
 * Describes one bill-wise allocation row of a journal. A single select starts from the allocation
 * types and joins each allocation, its journal, the allocation it refers to and that allocation's
 * journal, and the payment term of any invoice sharing the journal's id. GetQuery shapes the name,
 * bill type and amount in SQL, so the properties receive finished values. GetDefaultSort puts
 * higher journal ids first.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Integrations.Infos
{
    /// <summary>
    /// Bill-wise allocation of a journal: the bill name, its type, the amount, and the payment
    /// terms of the invoice behind it.
    /// </summary>
    public class BillAllocation:BaseInfo, IInfo
    {
        /// <summary>
        /// The journal the allocation belongs to, read from
        /// galmeliotransact_journalallocs.journalid.
        /// </summary>
        public long JournalId { get; set; }
        /// <summary>
        /// Points at the allocation this one adjusts; the self join on it supplies refjournal,
        /// whose number becomes Name.
        /// </summary>
        public long RefAllocId { get; set; }  
        public decimal Amount { get; set; }
        public decimal Credit { get; set; }
        public decimal Debit { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The allocation type name with one rename: a type whose lower-cased name is 'adjust',
        /// such as 'Adjust' or 'ADJUST', becomes 'AgstRef'. Any other name passes through as
        /// stored.
        /// </summary>
        public string BillType { get; set; }
        public long JournalAllocTypeId { get; set; }
        public decimal AdjustedAmount { get; set; }

        public string PaymentTermName { get; set; }
        /// <summary>
        /// Nullable because the payment term arrives through left joins. It is null when no invoice
        /// row shares the journal's id, or when that invoice has no payment term.
        /// </summary>
        public int? DueDays { get; set; }

        public enum Property
        {
            /// <summary>
            /// Filtered by JournalId, and by RefAllocId to find allocations that point at another
            /// allocation.
            /// </summary>
            JournalId,RefAllocId
        }
        /// <summary>
        /// Empty, so the class names no table of its own; its data comes only from the joined
        /// select in GetQuery.
        /// </summary>
        public String __TableName
        {
            get
            {
                return "";
            }
        }
        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            // Descending, so the highest JournalId comes first.
            sortOrder.Add(new Sort("JournalId", Unibase.Data.Enums.SortOrder.Descending));


            return sortOrder;
        }

        /// <summary>
        /// Name is the referenced journal's number when the allocation adjusts an earlier bill.
        /// Otherwise it is the journal's own number.
        /// </summary>
        public override Select GetQuery()
        {
            // amount is credit plus debit, so it works only when one side is zero. For example,
            // credit 500 and debit 0 give 500.
            Select query = new Select("galmeliotransact_journalalloctypes")
                           .Columns(
                                        "galmeliotransact_journalallocs.journalid",
                                        "case when refjournal.journalno is null then galmeliotransact_journals.journalno else refjournal.journalno end AS name",
                                        "galmeliotransact_journalallocs.credit",
                                        "galmeliotransact_journalallocs.debit",
                                        "galmeliotransact_journalallocs.credit + galmeliotransact_journalallocs.debit AS amount",
                                        "case when lower(galmeliotransact_journalalloctypes.journalalloctypename)='adjust' then 'AgstRef' else galmeliotransact_journalalloctypes.journalalloctypename end AS BillType",
                                        "galmeliotransact_journalallocs.journalallocid",
                                        "galmeliotransact_journalallocs.refallocid",
                                       "refalloc.journalid AS refjournalid",
                                        "galmeliotransact_journalalloctypes.journalalloctypeid",
                                        "galmeliotransact_journalallocs.adjustedamount",
                                        "paymenttermname",
                                        "paymentterms.duedays"
                                    )
                           .InnerJoin("galmeliotransact_journalallocs", Exp.EqColumns("galmeliotransact_journalalloctypes.journalalloctypeid", "galmeliotransact_journalallocs.alloctypeid"))
                           .LeftOuterJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_journalallocs.journalid"))
                           .LeftOuterJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalentries.journalentryid", "galmeliotransact_journalallocs.journalentryid"))
                          .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))
                           .LeftOuterJoin("galmeliotransact_invoices", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_invoices.invoiceid"))

                           .LeftOuterJoin("galmeliocrm_contacts con", Exp.EqColumns("galmeliotransact_journals.contactid", "con.contactid"))
                           .LeftOuterJoin("galmeliotransact_journalallocs refalloc", Exp.EqColumns("galmeliotransact_journalallocs.refallocid", "refalloc.journalallocid"))
                           .LeftOuterJoin("galmeliotransact_journals refjournal", Exp.EqColumns("refjournal.journalid", "refalloc.journalid"))
                            .LeftOuterJoin("galmeliotransact_paymentterms paymentterms", Exp.EqColumns("paymentterms.paymenttermid", "galmeliotransact_invoices.paymenttermid"));



            // Starting from the type table and inner-joining allocations on alloctypeid means a
            // type with no allocations yields nothing, and each allocation appears under its own
            // type. Journals are left-joined, but journaltypes is inner-joined on the journal's
            // journaltypeid, so an allocation with no journal row is still dropped. The invoice,
            // contact, reference and payment-term joins are outer joins and never drop a row.
            return query;
        }

        /// <summary>
        /// Empty constructor; every field starts at its default, with DueDays null.
        /// </summary>
        public BillAllocation()
        {
        }
    }
}
