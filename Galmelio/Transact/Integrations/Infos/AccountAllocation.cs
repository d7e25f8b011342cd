/*
 * Maps journal item rows to allocation records that pair each item's row total and unit price with
 * the ledger posted through its journal entry. GetQuery joins journal items to their journal
 * entries and then to ledgers, and aliases the columns so they line up with the properties.
 * GetDefaultSort then orders the results by that item alias, highest first. InventoryEntry holds a
 * list of these records as child items.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Integrations.Infos
{
    public class AccountAllocation:BaseInfo, IInfo
    {
        public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        public decimal Amount { get; set; }
        public string LedgerName { get; set; }
        public long LedgerId { get; set; }
        /// <summary>
        /// GetQuery selects neither IsDeemedPositive nor IsInvoice, so both keep their defaults
        /// unless they are set elsewhere.
        /// </summary>
        public string IsDeemedPositive { get; set; }
        public string IsInvoice { get; set; }
        public decimal UnitPrice { get; set; }

        public enum Property
        {
            InvoiceItemId, UnitPrice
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
            // InvoiceItemId is the alias of journalitemid, so the journal item with the largest id
            // comes first.
            sortOrder.Add(new Sort("InvoiceItemId", Unibase.Data.Enums.SortOrder.Descending));

            return sortOrder;
        }
        public override Select GetQuery()
        {
            // Both joins are inner joins. A journal item whose journal entry or ledger row is
            // missing gives no row at all.
            Select query =
                         new Select("galmeliotransact_journalitems ji")
                         .Columns(
                                        "journalid as invoiceid",
                                        "journalitemid as InvoiceItemId",
                                        "rowtotal as amount",
                                        "LedgerName",
                                        "l.ledgerid",
                                        "unitprice"
                                    )
                         .InnerJoin("galmeliotransact_journalentries je", Exp.EqColumns("je.journalentryid", "ji.journalentryid"))
                         .InnerJoin("galmeliotransact_ledgers l", Exp.EqColumns("l.ledgerid", "je.ledgerid"));

                        
            return query;
        }

        public AccountAllocation()
        {
        }
    }
}
