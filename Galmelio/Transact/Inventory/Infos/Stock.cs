/*
 * Describes one stock unit by serial number with its item, status, warehouse, stage and the DC it
 * went out on. GetQuery joins the stock table to its outward DC item, its item and its stage, and
 * GetDefaultSort orders by StockId ascending.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.Collections.Generic;
using System.Dynamic;

namespace Galmelio.Transact.Inventory.Infos
{
	public class Stock : BaseInfo , IInfo
	{
		public enum Property
		{
			StockId,
			SerialNo,
			DcId,
			ItemId,
			StockTypeId,
			StockStatusId,
			CurrentParentId,
			CurrentParentName,
			InwardDcItemId,
			CurrentWarehouseId,
			RefId,
			SKU,
			VersionGuid,
			OutwardDcItemId, AliasSerialNo,
			DcItemId, IsActive, CurrentPortalId, // the line, active flag and branch portal DcManager filters stock by
			ExternalSerialNo // the outside serial number ItemManager finds stock by

		}
		public long StockId { get; set; }
		/// <summary>
		/// Filled from the outward DC item's dcid, so it is 0 when the stock has no matching
		/// outward DC item.
		/// </summary>
		public long DcId { get; set; }
		public long ItemId { get; set; }
		public long InwardDcItemId { get; set; }
		public long OutwardDcItemId { get; set; }
		public long DcItemId { get; set; }
		public bool IsActive { get; set; }
		public long CurrentPortalId { get; set; }
		public long CurrentParentId { get; set; }
		public long CurrentInchargeId { get; set; }
		public int StockTypeId { get; set; }
		/// <summary>
		/// Comes from the item row, not the stock row.
		/// </summary>
		public int PackCount { get; set; }
		public int StockStatusId { get; set; }
		public int Packs { get; set; }
		public decimal Quantity { get; set; }
		public string SerialNo { get; set; }
		public string CurrentParentName { get; set; }
		/// <summary>
		/// TotalSerialNos, ScannedSerialNos, RemainingSerialNos, Permissions, IsActive,
		/// CurrentPortalId, DcItemId, Packs and Quantity have no column in GetQuery.
		/// </summary>
		public  long TotalSerialNos { get; set; }
		public long ScannedSerialNos { get; set; }
		public long RemainingSerialNos { get; set; }
		public long CurrentWarehouseId { get; set; }
		public long StageId { get; set; }
		/// <summary>
		/// Built as itemname, ' - ' and size; e.g. Bolt and 10mm give 'Bolt - 10mm', and in
		/// PostgreSQL a null size makes the whole value null.
		/// </summary>
		public string ItemName { get; set; }
		public string SKU { get; set; }
		public string AliasSerialNo { get; set; }
		public string StageName { get; set; } // the stock's stage name (unibase_stages.stagename of the query)
		public long RefId { get; set; }
		public Dictionary<string, string> Permissions { get; set; }
		/// <summary>
		/// Names a view; GetQuery builds its own select from galmeliotransact_stocks.
		/// </summary>
		public string __TableName => "vw_galmeliotransact_Stocksinfo";

        public SortList GetDefaultSort()
		{
			var sort = new SortList();

			sort.Add(new Sort(nameof(Property.StockId), SortOrder.ASC));
			return sort;
		}

		//*************************************GetSelectQuery*************************************//

		public override Select GetQuery()
		{
			// The left join on outwarddcitemid keeps stock never sent out, with dcid then
			// coalesced to 0; the inner join to items drops stock whose item row is missing; the
			// left join to stages leaves stagename null when stageid matches no stage.
			Select select = new Select("galmeliotransact_stocks")
				.Columns(
					"galmeliotransact_stocks.stockid",
					"galmeliotransact_stocks.inwarddcitemid",
					"galmeliotransact_stocks.serialno",
					"COALESCE(galmeliotransact_dcitems.dcid, 0::bigint) AS dcid",
					"galmeliotransact_stocks.itemid",
					"galmeliotransact_stocks.stocktypeid",
					"galmeliotransact_items.packcount",
					"galmeliotransact_stocks.stockstatusid",
					"galmeliotransact_stocks.currentparentid",
					"galmeliotransact_stocks.currentwarehouseid",
					"galmeliotransact_stocks.refid",
					"galmeliotransact_stocks.sku",
					"galmeliotransact_stocks.currentparentname",
					"galmeliotransact_stocks.versionguid",
					"galmeliotransact_stocks.outwarddcitemid",
					"(galmeliotransact_items.itemname::text || ' - '::text) || galmeliotransact_items.size::text AS itemname",
					"galmeliotransact_stocks.currentinchargeid",
					"galmeliotransact_stocks.stageid",
					"galmeliotransact_stocks.aliasserialno",
					"unibase_stages.stagename"
				).LeftOuterJoin("galmeliotransact_dcitems",
				Exp.EqColumns("galmeliotransact_stocks.outwarddcitemid", "galmeliotransact_dcitems.dcitemid"))
				.InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "galmeliotransact_stocks.itemid"))
			.LeftOuterJoin("unibase_stages",
				Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_stocks.stageid"));
				return select;
		}
	}
}
