/*
 * Describes one ledger line of a payment journal for Tally sync and builds the SQL that reads such
 * lines. GetQuery goes from journal entries to their ledger, journal and payment, so only entries
 * of payment journals are returned. GetDefaultSort orders them by PaymentId. Each entry can carry
 * lists of bank and bill allocations.
 */
using System.Collections.Generic;
using Galmelio.Integrations.Tally.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace  Galmelio.Integrations.Tally.Infos
{
    public class PaymentLedgerEntry : BaseInfo, IInfo
    {
        public enum Property
        {
            PaymentId
        }


        public long PaymentId { get; set; }
        /// <summary>
        /// GetQuery returns no column for LedgerGroupName, IsDeemedPositive or IsPartyLedger; the
        /// last two are strings, not booleans.
        /// </summary>
        public string LedgerGroupName { get; set; }
        public decimal Amount { get; set; }
        public string LedgerName { get; set; }
        public string IsDeemedPositive { get; set; }
        public string CostCenter { get; set; }
        public string IsPartyLedger { get; set; }

		public List<PaymentBankAllocation> BankAllocations { get; set; }
		public List<PaymentBillAllocation> BillAllocations { get; set; }

		public new string __TableName => "";
		
		public new Unibase.Data.Sorting.SortList GetDefaultSort()
		{
			var sorts = new Unibase.Data.Sorting.SortList();
			sorts.Add(new Unibase.Data.Sorting.Sort(Property.PaymentId.ToString()));
			return sorts;
		}

		public override Select GetQuery()
		{
			// amount is credit minus debit, so a debit of 300 with no credit gives -300.
			// costcenter is null when the payment has no matching line of business.
			return (new Select("galmeliotransact_journalentries je")
                               .Columns("p.paymentid", "je.credit-je.debit as amount", "lob.lobname as costcenter", "l.ledgername as ledgername")
                               .InnerJoin("galmeliotransact_ledgers l", Exp.EqColumns("l.ledgerid", "je.ledgerid"))
                               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("je.journalid", "j.journalid"))
                               .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("j.journalid", "p.paymentid"))
                               .LeftOuterJoin("galmeliocrm_contacts spoc", Exp.EqColumns("p.contactid","spoc.contactid"))
                               .LeftOuterJoin("galmeliocmn_lobs lob", Exp.EqColumns("p.lobid", "lob.lobid"))
            );
		}
    }
}
