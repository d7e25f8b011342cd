using Galmelio.Transact.Offers.Infos;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Items.Infos
{
	/// <summary>
	/// Point-of-sale pricing request: an optional offer plus per-item unit price and tax rate.
	/// ItemDetails is null unless a caller sets it.
	/// </summary>
	public class Pos: BaseInfo
	{
		public PlanVolume Offer { get; set; }
		public List<PosItem> ItemDetails { get; set; }
	}
	public class PosItem
	{
		public long ItemId { get; set; }
		public decimal UnitPrice { get; set; }
		public decimal TaxRate { get; set; }
	}
}
