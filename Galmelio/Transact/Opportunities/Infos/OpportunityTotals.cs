/*
 * Container for aggregate figures of an opportunity: amounts before and after discount, quantity,
 * packs, pieces, discounts, assessable amount, tax and net total. It has no base class, table name
 * or query, and only carries values.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;  

namespace  Galmelio.Transact.Opportunities.Infos
{
	public class OpportunityTotals
	{
		
		public decimal TotalAmount  { get; set; }
		public decimal TotalQuantity  { get; set; }
		public decimal TotalAmountWithDiscount  { get; set; }
		public decimal TotalPacks  { get; set; }
		public decimal TotalPieces  { get; set; }
		public decimal GrossAmount  { get; set; }
		public decimal TotalDiscount  { get; set; }
		public decimal TotalScrapDiscountAmount  { get; set; }
		public decimal AssessableAmount  { get; set; }
		public decimal TotalTax  { get; set; }
		public decimal NetTotal  { get; set; }

	}
}
