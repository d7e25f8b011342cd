/*
 * Reads Dc items together with their order-item pricing and item name. GetQuery joins each Dc item
 * to its order item with an inner join, and to batches, items and mrps with left outer joins.
 * GetDefaultSort lists rows by DcItemId ascending. The Serializable attribute lets instances go
 * through .NET serialization.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
	[Serializable]
	public class DcInventoryEntry: BaseInfo, IInfo
	{
		//Primary Key
		public long DcItemId { get; set; }

		//Foreign Keys
		public long DcId { get; set; }

		//Other fields
		public string StockItemName { get; set; }
		public decimal In_Quantity { get; set; }
		public decimal Out_Quantity { get; set; }
		public decimal Quantity { get; set; }
		public string Description { get; set; }
		public decimal Rate {get;set;}
		public decimal RowDiscount {get;set;}
        public decimal Amount { get; set; }
        /// <summary>
        /// A single BatchAllocation rather than a list, unlike InventoryEntry, and GetQuery does
        /// not fill it.
        /// </summary>
        public BatchAllocation BatchAllocations { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

		public Unibase.Data.Sorting.SortList GetDefaultSort()
		{
			Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
			sl.Add(new Unibase.Data.Sorting.Sort("DcItemId", Unibase.Data.Enums.SortOrder.Asc));
			return sl;
		}

		public override Unibase.Data.Sql.Select GetQuery()
		{
			// Amount, Rate, RowDiscount and Description come from the order item, not the Dc item,
			// while the in and out quantities come from the Dc item itself.
			string[] keys = new string[]{"dci.dcitemid",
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
                 "oi.description",
			};

			// Only the order-item join can drop a Dc item. StockItemName is null when no item row
			// matches, because that join is left outer, and the batch and mrp joins add no
			// columns.
			return new Unibase.Data.Sql.Select("galmeliotransact_dcitems dci")
				.Columns(keys)
				.InnerJoin("galmeliotransact_orderitems oi", Unibase.Data.Expressions.Exp.EqColumns("dci.orderitemid", "oi.orderitemid"))
                .LeftOuterJoin("galmeliotransact_batches b", Unibase.Data.Expressions.Exp.EqColumns("dci.batchid", "b.batchid"))
                .LeftOuterJoin("galmeliotransact_items i", Unibase.Data.Expressions.Exp.EqColumns("i.itemid", "oi.itemid"))
                .LeftOuterJoin("galmeliotransact_mrps m", Unibase.Data.Expressions.Exp.EqColumns("dci.mrpid", "m.mrpid"));
		}

		public new enum Property
		{
			DcId
		}
	}
}
