/*
 * Reads journal entries, with their ledger names, as ledger entries. Each row carries the journal
 * id, ledger, description, contact, reference number and a signed amount. GetQuery applies its own
 * ordering by je.contactid, separate from GetDefaultSort, which gives JournalId descending.
 * Invoice and Journal each hold a list of these.
 */
using System;
using System.Collections.Generic;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    [Serializable]
    public class LedgerEntry : BaseInfo, IInfo
    {
        //Foreign Keys
        public long JournalId { get; set; }

        //Other fields
        public string LedgerName { get; set; }
        public string LedgerGroupName { get; set; }
        public decimal Amount { get; set; }
        public string IsDeemedPositive { get; set; }
        public long ContactId { get; set; }
        public string CostCenter { get; set; }
        public string Naration { get; set; }
        public string IsPartyLedger { get; set; }
        /// <summary>
        /// An int, unlike the decimal UnitPrice on AccountAllocation and BatchAllocation.
        /// </summary>
        public int UnitPrice { get; set; }
        public long TaxGroupId { get; set; }
        /// <summary>
        /// Tax and both allocation lists are not query columns. TaxGroupId matches the group id
        /// that Tax's own query returns.
        /// </summary>
        public Tax Tax { get; set; }
        public List<BankAllocation> BankAllocations { get; set; }
        public List<BillAllocation> BillAllocations { get; set; }

        //Additional Fields
        public string RefNo { get; set; }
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
            // credit-debit gives a signed amount: credit 100 with debit 0 gives 100, and credit 0
            // with debit 100 gives -100.
            string[] keys = new string[]{
                              "journalid",
                               "ledgername",
                               "je.description",
                               "je.ledgerid",
                               "credit-debit as amount",
                               "je.contactid",
                               "je.refno"
            };

            // The ledger join is inner, so an entry whose ledgerid matches no ledger is left out.
            return new Unibase.Data.Sql.Select("galmeliotransact_journalentries je")
                .Columns(keys)
                .InnerJoin("galmeliotransact_ledgers l", Unibase.Data.Expressions.Exp.EqColumns("je.ledgerid", "l.ledgerid"))
                .OrderBy("je.contactid", false);
        }

        /// <summary>
        /// JournalId and RefNo match selected columns; UnitPrice is listed but is not selected.
        /// </summary>
        public new enum Property
        {
            JournalId,
            UnitPrice,
            RefNo
        }
    }
}
