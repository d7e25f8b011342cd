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
		// The POS row of an item with one of its packs (ItemManager.GetRelatedOfferWithPriceAsync)
		public long ItemId { get; set; }
		public string ItemName { get; set; }
		public string UOMName { get; set; }
		public string SKU { get; set; }
		public string ProductGroupName { get; set; }
		/// <summary>The JSON of every pack row of the item and pack item (all their tiers).</summary>
		public string Packs { get; set; }
		public Pack Pack { get; set; }
		/// <summary>The JSON of the item's specifications.</summary>
		public string Specifications { get; set; }
	}
	/// <summary>
	/// A pack of an item sold at the POS: the pack item, how many go in it and its price per pack.
	/// </summary>
	public class Pack
	{
		public long ItemId { get; set; }
		public string ItemName { get; set; }
		public string PackName { get; set; }
		public string Sku { get; set; }
		public int PackCount { get; set; }
		public decimal AmountPerPack { get; set; }
		public List<PriceEntry> PriceEntry { get; set; }
	}
	/// <summary>
	/// One price of a pack item (from its price values).
	/// </summary>
	public class PriceEntry
	{
		public long ItemId { get; set; }
		public long PriceListId { get; set; }
		public decimal UnitPrice { get; set; }
	}
	public class PosItem
	{
		public long ItemId { get; set; }
		public decimal UnitPrice { get; set; }
		public decimal TaxRate { get; set; }
	}
}
