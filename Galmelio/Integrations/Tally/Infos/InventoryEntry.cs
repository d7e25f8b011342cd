/*
 * Builds inventory lines from journal items joined to their items and their journal entries. The
 * journal and item ids are renamed to InvoiceId and InvoiceItemId, the same names
 * AccountAllocation and BatchAllocation give them when reading the same journal items.
 * GetDefaultSort puts the highest InvoiceItemId first.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
	[Serializable]
	public class InventoryEntry: BaseInfo, IInfo
	{
		//Foreign Keys
		public long InvoiceId { get; set; }
		public long InvoiceItemId { get; set; }

		//Other fields
		public string StockItemName { get; set; }
		public decimal RowAmount { get; set; }
		public string IsDeemedPositive { get; set; }
		public decimal Rate { get; set; }
		public decimal Quantity { get; set; }
		public decimal Discount { get; set; }
        public decimal DiscountPercent { get; set; }
        public string Description { get; set; }
        public List<AccountAllocation> AccountAllocations { get; set; }
        public List<BatchAllocation> BatchAllocations { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

		public Unibase.Data.Sorting.SortList GetDefaultSort()
		{
			Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
			sl.Add(new Unibase.Data.Sorting.Sort("InvoiceItemId", Unibase.Data.Enums.SortOrder.Desc));
			return sl;
		}

		public override Unibase.Data.Sql.Select GetQuery()
		{
			// Discount is always a percentage. When discountamount is positive it is converted: an
			// amount of 10 on a unit price of 200 gives (10/200)*100 = 5. Otherwise
			// discountpercent is used as is. Description is qualified with ji so that the journal
			// item's own column is read.
			string[] keys = new string[]{
				"journalid as invoiceid",
				"journalitemid as invoiceitemid",
				"itemname as stockitemname",
				"rowtotal as rowamount",
				"unitprice as rate",
				"quantity",
				"case when discountamount>0 then (discountamount/unitprice)*100 else discountpercent end discount",
                "discountpercent",
                "ji.description",
			};

			// Both joins are inner, so a journal item without an item row or a journal entry is
			// left out.
			return new Unibase.Data.Sql.Select("galmeliotransact_journalitems ji")
				.Columns(keys)
				.InnerJoin("galmeliotransact_items i", Unibase.Data.Expressions.Exp.EqColumns("i.itemid", "ji.itemid"))
				.InnerJoin("galmeliotransact_journalentries je", Unibase.Data.Expressions.Exp.EqColumns("je.journalentryid", "ji.journalentryid"));
        }

        public new enum Property
		{
			InvoiceId,
			InvoiceItemId,
			Rate
		}
	}
}
