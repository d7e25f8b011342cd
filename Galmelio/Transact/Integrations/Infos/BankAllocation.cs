/*
 * Holds bank transaction details for a ledger entry's bank allocations: transaction, instrument
 * and banker dates, instrument and reference numbers, payment mode, party and bank names, and an
 * amount. LedgerEntry holds a list of these. GetQuery supplies none of these values.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    public class BankAllocation : BaseInfo, IInfo
    {

        public DateTime Date { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime BankerDate { get; set; }
        public string Name { get; set; }
        public Enums.TransactionType TransactionType { get; set; }
        public string PaymentFavouring { get; set; }
        public string InstrumentNumber { get; set; }
        public string UniqueReferenceNo { get; set; }
        public string PaymentMode { get; set; }
        public string BankPartyName { get; set; }
        public string BankName { get; set; }
        public decimal Amount { get; set; }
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
            sortOrder.Add(new Sort("InvoiceId", Unibase.Data.Enums.SortOrder.Descending));

            return sortOrder;
        }
        public override Select GetQuery()
        {
            // The Select is built with no table, columns or joins and is returned as it is, so
            // nothing in this class is filled from a query here.
            Select query =
                         new Select();
             return query;
        }
    }
}
