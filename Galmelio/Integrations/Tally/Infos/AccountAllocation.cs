/*
 * Describes one journal item as an account allocation. GetQuery reads journal items joined to
 * their journal entries and to those entries' ledgers, and renames the journal and item ids to
 * InvoiceId and InvoiceItemId. GetDefaultSort puts the highest InvoiceItemId first.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class AccountAllocation : BaseInfo, IInfo
    {
        //Foreign Keys
        public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        //Other fields
        public decimal Amount { get; set; }
        public string LedgerName { get; set; }
        public string IsDeemedPositive { get; set; }
        public string IsInvoice { get; set; }
        //Additional Fields
        public decimal UnitPrice { get; set; }
        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("InvoiceItemId", Unibase.Data.Enums.SortOrder.Desc));
            return sl;
        }

        /// <summary>
        /// Both joins are inner, so an item whose journal entry or ledger row is missing is left
        /// out. LedgerName comes from the ledgers table and Amount from the item's rowtotal.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] keys = new string[]{
      "journalid as invoiceid",
      "journalitemid as InvoiceItemId",
      "rowtotal as amount",
      "LedgerName",
      "unitprice"
      };

            return new Unibase.Data.Sql.Select("galmeliotransact_journalitems ji")
              .Columns(keys).InnerJoin("galmeliotransact_journalentries je", Unibase.Data.Expressions.Exp.EqColumns("je.journalentryid", "ji.journalentryid"))
               .InnerJoin("galmeliotransact_ledgers l", Unibase.Data.Expressions.Exp.EqColumns("l.ledgerid", "je.ledgerid"
               ));
        }
       
        /// <summary>
        /// Hides the base Property member with new and lists only InvoiceItemId and UnitPrice.
        /// </summary>
        public new enum Property
        {
            InvoiceItemId,
            UnitPrice
        }
    }
}
