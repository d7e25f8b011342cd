/*
 * Builds one bank-allocation row per payment. GetQuery starts from galmeliotransact_journals and
 * inner-joins galmeliotransact_payments on journalid = paymentid, so only journals that are
 * payments remain. It left-joins the contact and the bank, so a missing contact or bank leaves
 * those columns null instead of dropping the payment. Several properties come from one column:
 * contactname fills both BankPartyName and PaymentFavouring, versionguid fills Name and
 * UniqueReferenceNo, and journaldate fills VoucherDate and Date. GetDefaultSort orders results by
 * PaymentId ascending.
 */
using System;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    public class PaymentBankAllocation: BaseInfo, IInfo
    {
        public  long PaymentId {  get; set; }

        public string TransTypeString { get; set; }
        public int PaymentModeId { get; set; }
        public string InstrumentNumber { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime BankerDate { get; set; }
        public string Name { get; set; }
        public string UniqueReferenceNo { get; set; }
        public string PaymentFavouring { get; set; }
        public decimal Amount { get; set; }
        public DateTime VoucherDate { get; set; }
        public DateTime Date { get; set; }
        public string PaymentMode { get; set; }
        public string BankPartyName { get; set; }

        public string BankName { get; set; }
        public enum Property
        {
            PaymentId
        }
        public override Select GetQuery()
        {
            // transtypestring maps paymentmodeid 2 to Cheque, 1 to Cash, 6 to SameBankTransfer,
            // and every other id, null included, to Others. For mode ids outside 3, 4, 5, 6 and 8,
            // the instrument number and date come from the journal's bankrefno and bankrefdate.
            // Otherwise they come from refno and journaldate. So a mode-2 cheque reports
            // bankrefno, while mode 6 reports refno.
            var query = new Select("galmeliotransact_journals j").Columns
            (
                "p.paymentid",
                "case when p.paymentmodeid=2 then 'Cheque' when p.paymentmodeid=1 then 'Cash' when p.paymentmodeid=6 then 'SameBankTransfer' else 'Others' end transtypestring",
                "p.paymentmodeid",
                "case when p.paymentmodeid not in (3,4,5,6,8) then j.bankrefno else j.refno end as instrumentnumber",
                
                "case when p.paymentmodeid not in (3,4,5,6,8) then j.bankrefdate else j.journaldate end as instrumentdate",
                "p.decideddate as bankerdate",
                "c.contactname as bankpartyname",
                "p.versionguid as name",
                "p.versionguid as uniquereferenceno",
                "c.contactname as paymentfavouring",
                "j.totalamount as amount",
                "j.journaldate as voucherdate",
                "j.journaldate as date",                
                "b.bankname"
            )
                  .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("j.journalid", "p.paymentid"))
                  .LeftOuterJoin("galmeliocrm_contacts c", Exp.EqColumns("p.contactid", "c.contactid"))
                  .LeftOuterJoin("galmeliotransact_paymentmodes", Exp.EqColumns("p.paymentmodeid", "galmeliotransact_paymentmodes.paymentmodeid"))
                  .LeftOuterJoin("galmeliotransact_banks b", Exp.EqColumns("j.bankid", "b.bankid"));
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
