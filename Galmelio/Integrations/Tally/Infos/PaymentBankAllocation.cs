/*
 * Reads payments as bank allocation rows. GetQuery starts from journals and inner-joins the
 * payment whose paymentid equals the journalid. It left-joins the payment's contact, the payment
 * mode and the journal's bank, so a payment with no contact or bank still appears with null names.
 * CASE columns choose the transaction type, instrument number and instrument date from
 * paymentmodeid. GetDefaultSort orders by PaymentId ascending.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public partial class PaymentBankAllocation : BaseInfo, IInfo
    {
        public long PaymentId { get; set; }

        //Other fields
        public string TransTypeString { get; set; }
        public int PaymentModeId { get; set; }
        public string InstrumentNumber { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime BankerDate { get; set; }
        /// <summary>
        /// Name and UniqueReferenceNo both carry the payment's versionguid, while BankPartyName and
        /// PaymentFavouring both carry the contact's name.
        /// </summary>
        public string Name { get; set; }
        public string UniqueReferenceNo { get; set; }
        public string PaymentFavouring { get; set; }
        public decimal Amount { get; set; }
        public DateTime VoucherDate { get; set; }
        public DateTime Date { get; set; }
        public string PaymentMode { get; set; }
        public string BankPartyName { get; set; }
        public string BankName { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("PaymentId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // paymentmodeid 2 gives 'Cheque', 1 gives 'Cash', 6 gives 'SameBankTransfer', and any
            // other value, such as 3, gives 'Others'. Modes outside 3, 4, 5, 6 and 8 take the
            // instrument number and date from the journal's bankrefno and bankrefdate. Modes in
            // that list take them from refno and journaldate. So mode 2 reads bankrefno, and mode
            // 6 reads refno.
            string[] keys = new string[] {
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
            };

            // The payment modes join adds no columns. The paymentid to journalid join means each
            // row is a journal that has a payment with the same id.
            return new Unibase.Data.Sql.Select("galmeliotransact_journals j")
              .Columns(keys)
               .InnerJoin("galmeliotransact_payments p", Unibase.Data.Expressions.Exp.EqColumns("j.journalid", "p.paymentid"))
            .LeftOuterJoin("galmeliocrm_contacts c", Unibase.Data.Expressions.Exp.EqColumns("p.contactid", "c.contactid"))
            .LeftOuterJoin("galmeliotransact_paymentmodes", Unibase.Data.Expressions.Exp.EqColumns("p.paymentmodeid", "galmeliotransact_paymentmodes.paymentmodeid"))
            .LeftOuterJoin("galmeliotransact_banks b", Unibase.Data.Expressions.Exp.EqColumns("j.bankid", "b.bankid"));
        }

        public new enum Property
        {
            PaymentId
        }
    }
}
