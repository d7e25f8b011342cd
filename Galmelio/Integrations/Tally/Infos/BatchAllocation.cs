/*
 * Maps journal items to batch allocation rows. GetQuery selects the ids, rowtotal, quantity and
 * unit price from journal items joined to their journal entries. GetDefaultSort puts the highest
 * InvoiceItemId first. InventoryEntry and DcInventoryEntry hold values of this type.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
	public class BatchAllocation: BaseInfo, IInfo
	{
		//Foreign Keys
		public long InvoiceId { get; set; }
        public long InvoiceItemId { get; set; }
        //Other fields
        public decimal Amount { get; set; }
        public decimal Quantity { get; set; }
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
		/// The journal entry join adds no columns, but because it is an inner join it drops any
		/// item that has no journal entry.
		/// </summary>
		public override Unibase.Data.Sql.Select GetQuery()
		{
			string[] keys = new string[]{
        "journalid as invoiceid",
        "journalitemid as invoiceitemid",
        "rowtotal as amount",
        "quantity",
        "unitprice"
        };

			return new Unibase.Data.Sql.Select("galmeliotransact_journalitems ji")
				.Columns(keys).InnerJoin("galmeliotransact_journalentries je", Unibase.Data.Expressions.Exp.EqColumns("je.journalentryid", "ji.journalentryid"));
		}

		public new enum Property
		{
			InvoiceItemId
		}
	}
}
