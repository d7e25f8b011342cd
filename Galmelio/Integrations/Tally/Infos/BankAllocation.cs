/*
 * Holds one bank transaction line: its dates, instrument and reference numbers, payment mode,
 * party and bank names, and an amount, typed by TransactionType. LedgerEntry keeps a list of these
 * in BankAllocations. The field names match those of PaymentBankAllocation, whose query reads such
 * values from payments and journals.
 */
using System;
using Galmelio.Integrations.Tally.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class BankAllocation : BaseInfo, IInfo
    {
        public DateTime Date { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime BankerDate { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// TransactionType is the enum from Galmelio.Integrations.Tally.Enums, not a string like
        /// the other descriptive fields.
        /// </summary>
        public TransactionType TransactionType { get; set; }
        public string PaymentFavouring { get; set; }
        public string InstrumentNumber { get; set; }
        public string UniqueReferenceNo { get; set; }
        public string PaymentMode { get; set; }
        public string BankPartyName { get; set; }
        public string BankName { get; set; }
        //Other fields
        public decimal Amount { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("InvoiceId", Unibase.Data.Enums.SortOrder.Desc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] keys = new string[] {
            };

            return new Unibase.Data.Sql.Select();
        }
    }
}
