/*
 * Lists the ledger lines of each payment journal. GetQuery reads galmeliotransact_journalentries
 * and inner-joins the ledger, the journal and the payment, so only entries of payment journals
 * with a known ledger remain. It left-joins the payment's line of business to fill CostCenter, so
 * every entry of one payment shares the same cost centre. Amount is credit minus debit per entry,
 * so a debit of 1000 gives -1000. The query does not fill BankAllocations and BillAllocations;
 * they hold the allocation rows that share the entry's PaymentId.
 */
using System.Collections.Generic;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    public class PaymentLedgerEntry: BaseInfo, IInfo
    {

        public long PaymentId { get; set; }

        public long ContactId { get; set; }
        public string LedgerGroupName { get; set; }
        public decimal Amount { get; set; }
        public string LedgerName { get; set; }
        public string IsDeemedPositive { get; set; }

        public string CostCenter { get; set; }
        public string IsPartyLedger { get; set; }

        public List<PaymentBankAllocation> BankAllocations { get; set; }
        public List<PaymentBillAllocation> BillAllocations { get; set; }
        public enum Property
        {
            PaymentId
        }
        public override Select GetQuery()
        {
            var query = new Select("galmeliotransact_journalentries je").Columns
            (
                "p.paymentid",                
                "je.credit-je.debit as amount",                
                "lob.lobname as costcenter",                
                "l.ledgername as ledgername",
                "l.contactid",
                "je.entryindex"
            )
                  .InnerJoin("galmeliotransact_ledgers l", Exp.EqColumns("l.ledgerid", "je.ledgerid"))
                  .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("je.journalid", "j.journalid"))
                  .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("j.journalid", "p.paymentid"))
                  .LeftOuterJoin("galmeliocrm_contacts spoc", Exp.EqColumns("p.contactid", "spoc.contactid"))     
                  .LeftOuterJoin("galmeliocmn_lobs lob", Exp.EqColumns("p.lobid", "lob.lobid"));
            return query;
        }

        public string __TableName
        {
            get { return ""; }
        }

        /// <summary>
        /// Results are ordered by the selected entryindex column alone, not by PaymentId, so
        /// entries of different payments with the same index sit next to each other.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("entryindex", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
