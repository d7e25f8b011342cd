/*
 * Lists the bill allocations of each payment. GetQuery starts from galmeliotransact_journalallocs
 * and keeps only allocations whose journal is a payment. It follows refallocid to the allocation
 * and journal being settled, so each row can name the bill it adjusts. Left joins keep allocations
 * that reference nothing; their refjournalno, refno and systemname come back null. The aliased
 * journaltype describes the payment's own journal. The unaliased journaltypes join describes the
 * referenced journal and supplies SystemName. GetDefaultSort orders results by PaymentId
 * ascending.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    public class PaymentBillAllocation : BaseInfo, IInfo
    {

        public long PaymentId { get; set; }
        public long JournalAllocId { get; set; }
        public long RefAllocId { get; set; }
        
        public decimal Amount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TdsAmount { get; set; }
        public string Name { get; set; }
        public string BillType { get; set; }
        public string Refno { get; set; }
        public string JournalNo { get; set; }
        public string RefJournalNo { get; set; }
        public decimal AdjustedAmount { get; set; }
        public string SystemName { get; set; }
        public long JournalAllocTypeId { get; set; }

        public enum Property
        {
            PaymentId,
            JournalAllocId,
            RefAllocId
        }

        public override Select GetQuery()
        {
            // When the payment's own journal type has systemname
            // Galmelio_Extension_Transact_Transact_VatPurchases, name is ja.refno. Otherwise name
            // is the referenced journal's refno when that is non-empty, else the payment's
            // journalno. A null refno fails the <> '' test, so an unreferenced allocation falls
            // back to journalno. An allocation type named adjust, in any letter case, is reported
            // as AgstRef. amount is credit minus debit, so a debit of 500 with no credit gives
            // -500.
            var query = new Select("galmeliotransact_journalallocs ja").Columns
            (
                "p.paymentid",                 
                "ja.journalallocid",
                "ja.refallocid",
                "case when journaltype.systemname='Galmelio_Extension_Transact_Transact_VatPurchases' then ja.refno else (case when refjournal.refno <> '' then refjournal.refno else j.journalno end) end as name",
                "case when  lower(alloctype.journalalloctypename)='adjust' then 'AgstRef' else alloctype.journalalloctypename end AS BillType",
                "ja.credit-ja.debit as amount",
                   "ja.discountamount",
                "ja.tdsamount",  
                  "j.journalno",
                    "refjournal.journalno as refjournalno",
                                        "refjournal.refno",
                    "galmeliotransact_journaltypes.systemname",
                    "alloctype.journalalloctypeid"
                
            )
            .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("ja.journalid", "p.paymentid"))
            .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("p.paymentid", "j.journalid"))
            .InnerJoin("galmeliotransact_journaltypes journaltype", Exp.EqColumns("j.journaltypeid", "journaltype.journaltypeid"))         
            .LeftOuterJoin("galmeliotransact_journalallocs refalloc", Exp.EqColumns("ja.refallocid", "refalloc.journalallocid"))
            .LeftOuterJoin("galmeliotransact_journals refjournal", Exp.EqColumns("refalloc.journalid", "refjournal.journalid"))
            .InnerJoin("galmeliotransact_journalalloctypes alloctype", Exp.EqColumns("alloctype.journalalloctypeid", "ja.alloctypeid"))
            .LeftOuterJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journaltypes.journaltypeid", "refjournal.journaltypeid"));

            
            return query;
        }

        public string __TableName
        {
            get { return ""; }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("PaymentId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
