/*
 * Maps challan item rows to the inventory entries of a Dc. The quantities in and out come from the
 * challan item. The description, unit price (as rate), row discount and row total (as amount) come
 * from the linked order item. GetQuery joins order items with an inner join and items, batches and
 * mrps with left joins. GetDefaultSort lists the entries in ascending challan item id order.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    [Serializable]
    public class DcInventoryEntry:BaseInfo, IInfo
    {
        public long DcItemId { get; set; }
        public long DcId {  get; set;}
        public string StockItemName { get; set; }
        public decimal In_Quantity { get; set; }
        public decimal Out_Quantity { get; set; }
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public decimal Rate { get; set; }
        public decimal RowDiscount { get; set; }
        public decimal Amount { get; set; }
      
        /// <summary>
        /// This holds a single BatchAllocation rather than a list. GetQuery selects no batch
        /// allocation columns, so it stays at its default unless set elsewhere.
        /// </summary>
        public BatchAllocation BatchAllocations { get; set; }

        public enum Property
        {
            DcId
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
            sortOrder.Add(new Sort("DcItemId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortOrder;
        }

        public override Select GetQuery()
        {
            // The inner join on orderitemid drops any challan item whose order item is missing.
            // The item itself is left-joined, so a missing item row leaves stockitemname null
            // instead of dropping the line.
            Select query = new Select("galmeliotransact_dcitems dci").Columns
                           (
                                "dci.dcitemid",
                                "dci.parentid",
                                "dci.dcitemstatusid",
                                "dci.orderitemid",
                                "dci.dcid",
                                 "i.itemname as stockitemname",
                                "dci.in_quantity",
                                "dci.out_quantity",
                                 "oi.rowtotal as amount",
                                  "oi.unitprice as rate",
                                    "oi.rowdiscount",
                                "oi.description"
                           )
                           .InnerJoin("galmeliotransact_orderitems oi", Exp.EqColumns("dci.orderitemid", "oi.orderitemid"))
                           .LeftOuterJoin("galmeliotransact_batches b", Exp.EqColumns("dci.batchid", "b.batchid"))
                           .LeftOuterJoin("galmeliotransact_items i", Exp.EqColumns("i.itemid", "oi.itemid"))
                           .LeftOuterJoin("galmeliotransact_mrps m", Exp.EqColumns("dci.mrpid", "m.mrpid"));
                           
            // Quantity is not selected and keeps its default unless set elsewhere.
            return query;
        }
        public  DcInventoryEntry()
        {
        }
    }

}
