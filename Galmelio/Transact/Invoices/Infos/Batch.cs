/*
 * Describes a stock batch as read for listing. GetQuery joins MRP rows to their batches on mrpid
 * and to the MRP's item on itemid, and returns the batch number, dates, MRP value and item name.
 * GetDefaultSort orders the results by BatchId. Because both joins are inner, a batch whose MRP
 * row, or whose MRP's item row, is absent yields no row.
 */
using System;
using Galmelio.Transact.Accounting.Entities;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Galmelio.Transact.Invoices.Entities;
using Unibase.Platform.Data;


namespace Galmelio.Transact.Invoices.Infos
{
    public class Batch : BaseInfo, IInfo
    {
        public long BatchId { get; set; }
        public string BatchNo { get; set; }
        public long ItemId { get; set; }
        public DateTime PackedDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public long VendorId { get; set; }
        public long MrpId { get; set; }
        public decimal Mrp { get; set; }
        public decimal Quantity { get; set; }
        public decimal BatchQuantity { get; set; }

        public string __TableName
        {
            get { return "vw_galmeliotransact_batches"; }
        }
        public override Select GetQuery()
        {
            string[] cols = { $"galmeliotransact_batches.batchid", $"galmeliotransact_batches.batchno", $"galmeliotransact_batches.itemid", $"galmeliotransact_batches.mrpid", $"galmeliotransact_batches.expirydate", $"galmeliotransact_batches.packeddate", $"galmeliotransact_mrps.mrp", $"galmeliotransact_items.itemname" };
            // The query starts from the MRP table, so the mrp value and the item name come through
            // the batch's MRP row rather than from the batch's own itemid column.
            return new Select("galmeliotransact_mrps").
             Columns(cols).
              InnerJoin("galmeliotransact_batches", Exp.EqColumns($"galmeliotransact_batches.mrpid", "galmeliotransact_mrps.mrpid"))
              .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "galmeliotransact_mrps.itemid"));
        }
        /// <summary>
        /// BatchId is 0 and the rest count up from it, so BranchId is 4; GetDefaultSort uses the
        /// member's name, not its number.
        /// </summary>
        public enum Property
        {
            BatchId = 0,
            BatchNo,
            ItemId,
            MrpId,
            BranchId,
        }

        public SortList GetDefaultSort()
        {
            SortList sortParam = new SortList();
            // Highest BatchId first, with the sort key being the string "BatchId".
            sortParam.Add(new Sort(Property.BatchId.ToString(), SortOrder.Descending));
            return sortParam;
        }
    }
}
