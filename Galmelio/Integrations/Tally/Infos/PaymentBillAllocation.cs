/*
 * Describes how a payment is allocated against earlier invoices and builds the SQL for those rows.
 * Each row is a journal allocation of a payment that points, through refallocid, at an allocation
 * belonging to an invoice. GetDefaultSort orders results by PaymentId, so the rows of one payment
 * sit together.
 */
using System;
using Galmelio.Integrations.Tally.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace  Galmelio.Integrations.Tally.Infos
{
    public class PaymentBillAllocation : BaseInfo, IInfo
    {
        public enum Property
        {
            PaymentId
        }
		public long PaymentId {get;set;}
		public decimal Amount {get;set;}
		public string Name {get;set;}
		/// <summary>
		/// Text rather than the BillType enum; the query always fills it with 'AgstRef'.
		/// </summary>
		public string BillType {get;set;}
		public string Refno {get;set;}

		public string RefJournalNo {get;set;}


		public new string __TableName => "";
		
		public new Unibase.Data.Sorting.SortList GetDefaultSort()
		{
			var sorts = new Unibase.Data.Sorting.SortList();
			sorts.Add(new Unibase.Data.Sorting.Sort(Property.PaymentId.ToString()));
			return sorts;
		}
		public override Select GetQuery()
		{
			// The joins to the referenced allocation and the invoice are inner, so allocations
			// with no reference, or with one outside an invoice, are dropped. When the journal
			// type's system name is the VatPurchases one, name takes the allocation's refno and
			// refno takes the journal number. Otherwise name is the invoice journal's refno, or
			// the payment journal number when that refno is empty or the outer join found nothing.
			// For amount, debit 200 with credit 0 gives -200, and debit 0 with credit 150 gives
			// -150.
			return (new Select("galmeliotransact_journalallocs ja")
                               .Columns("p.paymentid", "case when journaltype.systemname='Galmelio_Extension_Transact_Transact_VatPurchases' then ja.refno else (case when refjournal.refno <> '' then refjournal.refno else j.journalno end) end as name", "case when journaltype.systemname='Galmelio_Extension_Transact_Transact_VatPurchases' then j.journalno else ja.refno end as refno", "'AgstRef' as billtype", "case when ja.debit>0 then ja.credit-ja.debit else -1*(ja.credit-ja.debit) end as amount", "j.journalno", "refjournal.journalno as refjournalno")
                               .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("ja.journalid", "p.paymentid"))
                               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("p.paymentid", "j.journalid"))
                               .InnerJoin("galmeliotransact_journaltypes journaltype", Exp.EqColumns("j.journaltypeid", "journaltype.journaltypeid"))
                               .InnerJoin("galmeliotransact_journalallocs refalloc", Exp.EqColumns("ja.refallocid", "refalloc.journalallocid"))
                               .InnerJoin("galmeliotransact_invoices inv", Exp.EqColumns("refalloc.journalid", "inv.invoiceid"))
                               .LeftOuterJoin("galmeliotransact_journals refjournal", Exp.EqColumns("inv.invoiceid", "refjournal.journalid"))
            );
		}
    }
}
