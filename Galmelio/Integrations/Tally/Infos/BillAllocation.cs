/*
 * Reads journal allocations joined to their journals. Each row gets the journal's number as Name
 * and credit minus debit as Amount. GetDefaultSort orders by JournalId descending, and LedgerEntry
 * holds a list of these.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
  public  class BillAllocation : BaseInfo, IInfo
    {
    //Foreign Keys
    public long JournalId { get; set; }
        //Other fields
        public decimal Amount { get; set; }
        public string Name { get; set; }
        public string BillType { get; set; }
        //Helpers
        public string __TableName { get { return String.Empty; } }

    public Unibase.Data.Sorting.SortList GetDefaultSort()
    {
      Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
      sl.Add(new Unibase.Data.Sorting.Sort("JournalId", Unibase.Data.Enums.SortOrder.Desc));
      return sl;
    }

    public override Unibase.Data.Sql.Select GetQuery()
    {
      // The amount is signed: credit 0 with debit 250 gives -250, and credit 250 with debit 0
      // gives 250.
      string[] keys = new string[]{"ja.journalid",
        "journalno as name",
        "credit-debit as amount"
        
      };

      return new Unibase.Data.Sql.Select("galmelioTransact_JournalAllocs ja")
        .Columns(keys).InnerJoin("galmeliotransact_journals j",Unibase.Data.Expressions.Exp.EqColumns("j.journalid","ja.journalid"));
    }

    public new enum Property
    {
      JournalId
    }
  }
}
