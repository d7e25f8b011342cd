/*
 * Maps journal entries to ledger postings. Each posting has a ledger name, credit, debit, a signed
 * amount, contact, reference number, journal entry id and tax rate. GetQuery joins each entry to
 * its ledger and, where there is one, to its tax group. GetDefaultSort keeps the entries in
 * entryindex order. A Tax, bank allocations and bill allocations are attached to each entry as
 * child objects.
 */
using System;
using System.Collections.Generic;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    [Serializable]
    public class LedgerEntry:BaseInfo, IInfo
    {
        public long JournalId { get; set; }
        public string LedgerName { get; set; }
        public long LedgerId { get; set; }
        public string LedgerGroupName { get; set; }
        /// <summary>
        /// This is computed in SQL as credit minus debit. A credit of 250 with no debit gives 250,
        /// and a debit of 250 with no credit gives -250.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal Credit { get; set; }
        public decimal Debit { get; set; }
        public string IsDeemedPositive { get; set; }

        public long ContactId { get; set; }
        public string CostCenter { get; set; }
        public string Naration { get; set; }
        public string IsPartyLedger { get; set; }

       public int UnitPrice { get; set; }
       public long TaxGroupId { get; set; }

        // Child items
        public Tax Tax { get; set; }
        public List<BankAllocation> BankAllocations { get; set; }
        public List<BillAllocation> BillAllocations { get; set; }

        public string RefNo { get; set; }
        public long JournalEntryId { get; set; }
        /// <summary>
        /// This is zero when the entry has no tax group, because the tax group is left-joined and
        /// its rate is coalesced to 0.
        /// </summary>
        public decimal TaxRate { get; set; }
        public enum Property
        {
            JournalId,UnitPrice,RefNo,Amount, LedgerId
        }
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
            // This sorts on the entryindex column, which GetQuery selects but which has no
            // property in this class.
            sortOrder.Add(new Sort("entryindex", Unibase.Data.Enums.SortOrder.Ascending));

            return sortOrder;
        }
        public override Select GetQuery()
        {
            // The inner join on ledgerid drops any journal entry whose ledger row is missing.
            Select query = new Select("galmeliotransact_journalentries je")
                           .Columns
                           (
                                "journalid",
                                "ledgername",
                                "je.description",                             
                                "je.ledgerid",                              
                                "credit-debit as amount",
                                "credit",
                                "debit",
                                "je.entryindex",
                                "je.contactid",
                                "je.refno",
                                "je.journalentryid",
                                "Coalesce(tg.rate, 0) as taxrate"
                         )
                          .InnerJoin("galmeliotransact_ledgers l", Exp.EqColumns("je.ledgerid", "l.ledgerid"))
                          .LeftOuterJoin("galmeliotransact_taxgroups tg", Exp.EqColumns("tg.taxgroupid", "je.taxgroupid"));



                return query;
        }

        public LedgerEntry()
        {
        }
    }
}
