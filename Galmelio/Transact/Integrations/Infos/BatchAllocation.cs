/*
 * Maps journal item rows to batch allocations that carry each item's row total, quantity and unit
 * price together with its journal and item ids. GetQuery joins the items to their journal entries,
 * and GetDefaultSort puts the highest item id first. DcInventoryEntry holds one of these, and
 * InventoryEntry holds a list.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Integrations.Infos
{
    public class BatchAllocation:BaseInfo, IInfo
    {
        public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        public decimal Amount { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public enum Property
        {
            InvoiceItemId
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
            sortOrder.Add(new Sort("InvoiceItemId", Unibase.Data.Enums.SortOrder.Descending));

            return sortOrder;
        }
        public override Select GetQuery()
        {
           // journalid and journalitemid are aliased to invoiceid and invoiceitemid to fill
           // InvoiceId and InvoiceItemId. The inner join keeps only journal items that have a
           // matching journal entry, although no journal entry column is selected.
           Select query = new Select("galmeliotransact_journalitems ji")
                           .Columns
                           (
                                  "journalid as invoiceid",
                                  "journalitemid as invoiceitemid",            
                                  "rowtotal as amount",
                                  "quantity",
                                  "unitprice"
                           )
                           .InnerJoin("galmeliotransact_journalentries je",Exp.EqColumns("je.journalentryid", "ji.journalentryid"));
            return query;
        }


        public BatchAllocation()
        {
        }

    }
}
