/*
 * Carries a quantity and damage figures for an item at a branch and Mrp id, read from the item
 * availability table with the Mrp value joined in. GetQuery supplies the select and GetDefaultSort
 * orders by ItemAvailabilityId descending.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Platform = Unibase.Platform.Data;
using Crm = Galmelio.CRM;
using System;
using System.Dynamic;

namespace Galmelio.Transact.Inventory.Infos
{
	public class ItemAvailability : BaseInfo, IInfo
	{
		public enum Property
		{
			itemavailabilityid,
			ItemId,
			BranchId,
			MrpId,
			Quantity,
			IsClaim
		}
		public long ItemAvailabilityId { get; set; }
		public long ItemId { get; set; }
		public long BranchId { get; set; }
		public long MrpId { get; set; }
		public decimal Quantity { get; set; }
		public DateTime OldLastUpdatedDate { get; set; }
		public bool IsmanualsecData { get; set; }
		public bool IsClaim { get; set; }
		/// <summary>
		/// GetQuery selects no column for Packs, Pieces, TotalPieces, AvailDamagedQty, DmgPacks or
		/// DmgPieces.
		/// </summary>
		public int Packs { get; set; }
		public decimal Pieces { get; set; }
		public int TotalPieces { get; set; }
		/// <summary>
		/// Comes from the joined mrps row and is 0 when no row matches.
		/// </summary>
		public decimal Mrp { get; set; }
		public decimal AvailDamagedQty { get; set; }
		public int DmgPacks { get; set; }
		public decimal DmgPieces { get; set; }

		public string __TableName
		{
			get
			{
				// Names a view; GetQuery starts from the base table
				// galmeliotransact_itemavailability instead.
				return "vw_GalmelioTransact_ItemAvailabilityInfo";
			}
		}
		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			// Sorts on the string ItemAvailabilityId written out, not through the Property enum.
			sort.Add(new Sort("ItemAvailabilityId", SortOrder.DESC));
			return sort;
		}

		//*************************************GetSelectQuery*************************************//

		public override Select GetQuery()
		{
			// The left join keeps every availability row even without an mrps match, and COALESCE
			// turns the missing or null mrp into 0; e.g. an mrpid with no mrps row yields mrp 0
			// rather than dropping the row.
			Select select = new Select("galmeliotransact_itemavailability")
				.Columns(
					"galmeliotransact_itemavailability.createdby",
					"galmeliotransact_itemavailability.itemavailabilityid",
					"galmeliotransact_itemavailability.itemid",
					"galmeliotransact_itemavailability.quantity",
					"galmeliotransact_itemavailability.mrpid",
					"galmeliotransact_itemavailability.branchid",
					"galmeliotransact_itemavailability.oldlastupdateddate",
					"galmeliotransact_itemavailability.ismanualsecdata",
					"galmeliotransact_itemavailability.tenantid",
					"galmeliotransact_itemavailability.versionguid",
					"galmeliotransact_itemavailability.statusid",
					"galmeliotransact_itemavailability.createddate",
					"galmeliotransact_itemavailability.lastupdateddate",
					"galmeliotransact_itemavailability.lastupdatedby",
					"galmeliotransact_itemavailability.latid",
					"galmeliotransact_itemavailability.lngid",
					"galmeliotransact_itemavailability.ownerid",
					"galmeliotransact_itemavailability.remoteid",
					"galmeliotransact_itemavailability.sourceid",
					"galmeliotransact_itemavailability.ipaddress",
					"galmeliotransact_itemavailability.deviceid",
					"galmeliotransact_itemavailability.installedappid",
					"COALESCE(galmeliotransact_mrps.mrp, 0::numeric) AS mrp",
					"galmeliotransact_itemavailability.isclaim"
				).LeftOuterJoin("galmeliotransact_mrps",
				Exp.EqColumns("galmeliotransact_itemavailability.mrpid", "galmeliotransact_mrps.mrpid"));

			return select;
		}
	}
}
