/*
 * Describes one delivery challan line as a flat record: the properties hold the columns that
 * GetQuery selects, the Property enum names its fields, and GetDefaultSort orders lines by
 * DcItemId. GetQuery starts from the dcitems table and inner-joins the challan, its stage and
 * stage status, the item, product, HSN code and unit. MRP, batch, order item and order rows are
 * left-joined and may be absent. Single-value columns such as quantity, deliveredqty, damagedqty
 * and serialnocount are picked in SQL from the in_ or out_ pair by the challan's dctypeid. The
 * quantity scale comes from the caller's roundoff setting.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Platform = Unibase.Platform.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace Galmelio.Transact.Inventory.Infos
{
	/// <summary>
	/// One delivery challan line. Each row carries both its in_ and out_ quantities, plus single
	/// quantity columns picked by the challan type.
	/// </summary>
	public class DcItem : BaseInfo, IInfo
	{
		/// <summary>
		/// Member names become strings through nameof, as GetDefaultSort does with DcItemId, so
		/// renaming a member changes the key passed to the sort.
		/// </summary>
		public enum Property
		{
			DcItemId,
			Quantity,
			ParentId,
			DcItemStatusId,
			OrderItemId,
			DcId,
			/// <summary>
			/// The deliveredqty column reads in_deliveredqty for dctypeid 1 or 3 and
			/// out_deliveredqty for every other type, so type 3 counts as the in_ side here.
			/// </summary>
			DeliveredQty,
			/// <summary>
			/// The damagedqty column reads in_damagedqty only for dctypeid 1; type 3 and any other
			/// type read out_damagedqty, unlike deliveredqty.
			/// </summary>
			DamagedQty,
			OrderId,
			ItemId,
			ItemName,
			SKU,
			Description,
			UnitPrice,
			DiscountPercent,
			DiscountValue,
			MrpId,
			RefNo,
			RowTotal,
			TaxTotal,
			TaxGroupName,
			TaxGroupId,
			UnitName,
			OrderItemStatusId,
			PackSize,
			PackCount,
			Packs,
			Pieces,
			DcType,
			DcTypeId,
			InvoicedQty,
			TariffNo,
			BatchId,
			DcDate,
			ShipToAddressId,
			UPrice,
			OrderTypeId // OrderManager
		}
		/// <summary>
		/// Several properties, such as TotalQty and MissingQty, are not selected by GetQuery. They
		/// keep their defaults unless something else fills them.
		/// </summary>
		public decimal TotalQty { get; set; }
		public long DcItemId { get; set; }
		public long ItemId { get; set; }
		public long ParentId { get; set; }
		public decimal MissingQty { get; set; }
		public long OrderItemId { get; set; }
		public long DcId { get; set; }
		/// <summary>
		/// Taken from the challan, not the order item, so it is filled even when the line has no
		/// order item.
		/// </summary>
		public long OrderId { get; set; }
		public string ItemName { get; set; }
		public string internalname { get; set; }
		public string Sku { get; set; }
		/// <summary>
		/// Filled from the item's salesdescription, while ItemDescription and OrderItemDescription
		/// take the item's and the order item's description columns.
		/// </summary>
		public string Description { get; set; }
		public string ItemDescription { get; set; }
		public string OrderItemDescription { get; set; }
		/// <summary>
		/// For a transfer challan this is the item's listprice from the price value row with the
		/// highest pricevalueid, or 0 when none exists. Otherwise it is the order item's unitprice
		/// when the line has a nonzero order item, and 0 when it has none.
		/// </summary>
		public decimal UnitPrice { get; set; }
		public decimal DiscountPercent { get; set; }
		public decimal DiscountValue { get; set; }
		public string RefNo { get; set; }
		/// <summary>
		/// Delivered quantity, picked as for DeliveredQty, times the order item's unit price, minus
		/// the order item's discountvalue once for the whole row. For example, 4 delivered at 50
		/// with a discount of 20 gives 4 * 50 - 20 = 180. It never uses the transfer list price,
		/// and with no order item both price and discount count as 0.
		/// </summary>
		public decimal RowTotal { get; set; }
		public decimal TaxTotal { get; set; }
		public string TaxGroupName { get; set; }
		/// <summary>
		/// Comes from the unit of measurement linked to the product, not from the challan line.
		/// </summary>
		public string UnitName { get; set; }
		public long OrderItemStatusId { get; set; }
		public long TaxGroupId { get; set; }
		public decimal PackSize { get; set; }
		public decimal PackCount { get; set; }
		public decimal Packs { get; set; }
		public decimal Pieces { get; set; }
		public long MrpId { get; set; }
		/// <summary>
		/// MrpId and Mrp are 0 when the line has no matching MRP row, through the left join and
		/// COALESCE.
		/// </summary>
		public decimal Mrp { get; set; }
		public long BatchId { get; set; }
		public long InventoryTypeId { get; set; }
		/// <summary>
		/// Null when the line's batchid matches no batch row, since batches are left-joined.
		/// </summary>
		public string BatchNo { get; set; }
		public long LobId { get; set; }
		/// <summary>
		/// Read from the challan; 1 selects the in_ columns and 2 the out_ columns for Quantity and
		/// SerialNoCount.
		/// </summary>
		public int DcTypeId { get; set; }
		public string LobName { get; set; }
		public int DCItemStatusId { get; set; }
		public bool EnableMRP { get; set; }
		public bool EnableBatch { get; set; }
		public decimal InvoicedQty { get; set; }
		public string TariffNo { get; set; }
		/// <summary>
		/// Both the in_ and the out_ triples are selected for every line whatever its dctypeid, so
		/// either side can be read.
		/// </summary>
		public decimal In_Quantity { get; set; }
		public decimal Out_Quantity { get; set; }
		public decimal In_DeliveredQty { get; set; }
		public decimal Out_DeliveredQty { get; set; }
		public decimal In_DamagedQty { get; set; }
		public decimal Out_DamagedQty { get; set; }
		public decimal DamagedQty { get; set; }
		/// <summary>
		/// Cast to decimal(18, roundoff), so with roundoff 2 an in_quantity of 3.456 on a type 1
		/// challan arrives as 3.46.
		/// </summary>
		public decimal Quantity { get; set; }
		public decimal DeliveredQty { get; set; }
		/// <summary>
		/// OrderQty, OrderPacks and OrderPieces come from the order item and are 0 when the line
		/// has none.
		/// </summary>
		public decimal OrderQty { get; set; }
		public decimal OrderPacks { get; set; }
		public decimal OrderPieces { get; set; }
		public long ProductId { get; set; }
		/// <summary>
		/// Equals the in_ delivered quantity for dctypeid 1 and the out_ one for 2. Type 3 gives 0
		/// here, although DeliveredQty reads in_deliveredqty for it.
		/// </summary>
		public decimal SerialNoCount { get; set; }
		/// <summary>
		/// Read straight from the dcitems row, without the refstatusid check applied to the in_ and
		/// out_ columns.
		/// </summary>
		public decimal scannedqty { get; set; }
		public string ItemType { get; set; }
		public decimal PendingPacks { get; set; }
		public decimal PendingPieces { get; set; }
		public decimal PendingQty { get; set; }
		public decimal AvailableQty { get; set; }
		public decimal AvailablePacks { get; set; }
		public decimal AvailablePieces { get; set; }
		public decimal TotalPieces { get; set; }
		public List<UOMSchemaDetails> MultipleUOMs { get; set; }
		public bool IsMultipleUOMs { get; set; }
		public long AlternateUnitId { get; set; }
		public decimal DefaultSize { get; set; }
		public decimal AlternateSize { get; set; }
		public string DefaultUnitName { get; set; }
		public string AlternateUnitName { get; set; }
		/// <summary>
		/// Filled from the item's imageurl column.
		/// </summary>
		public string ItemImage { get; set; }
		public string ProductName { get; set; }
		public bool IsBoMItem { get; set; }
		public bool IsBoMChildItem { get; set; }
		public bool CheckAvailbility { get; set; }
		public long BranchId { get; set; }
		public long InvoiceId { get; set; }
		/// <summary>
		/// The refstatusid of the challan's current stage status, the same value the quantity CASE
		/// expressions test.
		/// </summary>
		public long DcRefStatusId { get; set; }
		/// <summary>
		/// Filled from the item's itemweight column.
		/// </summary>
		public decimal Weight { get; set; }
		public bool IsFoc { get; set; }
		public bool MultipleAddress { get; set; }
		public bool ExchangeDC { get; set; }
		public long InvoiceItemId { get; set; }
		/// <summary>
		/// Read as stored on the dcitems row, unlike UnitPrice, which is worked out from price
		/// values or the order item.
		/// </summary>
		public decimal UPrice { get; set; }
		/// <summary>
		/// True whenever the order is fully dispatched. Otherwise it is the order item's
		/// isitemlock, and a missing order or order item counts as false.
		/// </summary>
		public bool IsItemLock { get; set; }
        public decimal AvgStockVal { get; set; }
        /// <summary>
        /// The framework reads from this view name, while GetQuery builds the select from the base
        /// tables. The trailing space is part of the returned string.
        /// </summary>
        public string __TableName
		{
			get
			{
				return "vw_GalmelioTransact_DcItemsInfo ";
			}
		}

		//*************************************SortOrder*************************************//

		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			// Newest challan lines come first, because DcItemId is sorted descending.
			sort.Add(new Sort(nameof(Property.DcItemId), SortOrder.DESC));
			return sort;
		}

		//*************************************GetSelectQuery*************************************//

		public override Select GetQuery(SelectRequest srequest)
        {
			// The roundoff value is inserted straight into the SQL text as the scale of the
			// decimal cast, so it has to be a small non-negative integer.
			int roundoff = srequest.Identity.GetSetting<int>("roundoff");
			// A stored setting of 0, or no setting at all, falls back to 2 decimal places, so the
			// quantity cast below becomes decimal(18, 2).
			roundoff = roundoff == 0 ? 2 : roundoff;
			// Quantities are taken from the in_ columns when dctypeid is 1 and from the out_
			// columns when it is 2; any other type yields 0 for quantity, and its serialnocount
			// and rowtotal follow the rules below.
			Select select = new Select("galmeliotransact_dcitems")
				.Columns(
					"galmeliotransact_dcs.dcid",
					"galmeliotransact_dcs.refno",
					"galmeliotransact_dcitems.dcitemid",
					"galmeliotransact_dcitems.dcitemstatusid",
					"galmeliotransact_dcitems.itemid",
					"galmeliotransact_dcitems.uprice",
					"galmeliotransact_items.sku",
					"galmeliotransact_items.tariffno",
					"galmeliotransact_items.itemname",
					"galmeliotransact_items.internalname",
					"galmeliotransact_items.imageurl as itemimage",
					"galmeliotransact_dcitems.pieces",
					//in
					"CASE WHEN unibase_stagestatus.refstatusid NOT IN (5) THEN galmeliotransact_dcitems.in_quantity"
					+ " ELSE 0 END AS in_quantity",
					"CASE WHEN unibase_stagestatus.refstatusid NOT IN (5) THEN galmeliotransact_dcitems.in_deliveredqty"
					+ " ELSE 0 END AS in_deliveredqty",
					"CASE WHEN unibase_stagestatus.refstatusid NOT IN (5) THEN galmeliotransact_dcitems.in_damagedqty"
					+ " ELSE 0 END AS in_damagedqty",
					//out	
					"CASE WHEN unibase_stagestatus.refstatusid NOT IN (5) THEN galmeliotransact_dcitems.out_quantity"
					+ " ELSE 0 END AS out_quantity",
					"CASE WHEN unibase_stagestatus.refstatusid NOT IN (5) THEN galmeliotransact_dcitems.out_deliveredqty"
					+ " ELSE 0 END AS out_deliveredqty",
					"CASE WHEN unibase_stagestatus.refstatusid NOT IN (5) THEN galmeliotransact_dcitems.out_damagedqty"
					+ " ELSE 0 END AS out_damagedqty",
					
					"COALESCE(galmeliotransact_mrps.mrpid, 0::bigint) AS mrpid",
					"COALESCE(galmeliotransact_mrps.mrp, 0::numeric) AS mrp",
					"galmeliotransact_dcitems.orderitemid",
					"galmeliotransact_dcitems.alternateunitid",
					"galmeliotransact_dcitems.defaultsize",
					"galmeliotransact_dcs.dctypeid",
					"galmeliotransact_dcs.orderid",
					"galmeliotransact_dcitems.parentid",
					"galmeliotransact_dcitems.batchid",
					"galmeliotransact_batches.batchno",
					
					"galmeliotransact_items.enablemrp",
					"galmeliotransact_products.enablebatchno",
					"galmeliotransact_items.packcount",
					"galmeliotransact_items.packsize",
					"galmeliotransact_products.productname",
					"CASE WHEN galmeliotransact_dcs.dctypeid"
                    + " = 1  and unibase_stagestatus.refstatusid NOT IN (1,5) THEN (galmeliotransact_dcitems.in_quantity"
                    + ")::decimal(18, " + roundoff + ") WHEN  galmeliotransact_dcs.dctypeid"
                    + " =2  and unibase_stagestatus.refstatusid NOT IN (1,5) THEN (galmeliotransact_dcitems.out_quantity"
                    + ")::decimal(18, " + roundoff + ") ELSE 0 END AS quantity",
					"CASE WHEN galmeliotransact_dcs.dctypeid = 1 THEN galmeliotransact_dcitems.in_damagedqty"
					+ " ELSE galmeliotransact_dcitems.out_damagedqty END AS damagedqty",
					"CASE WHEN galmeliotransact_dcs.dctypeid = 1 or " +
                        "galmeliotransact_dcs.dctypeid=3 THEN galmeliotransact_dcitems.in_deliveredqty"
					+ " ELSE galmeliotransact_dcitems.out_deliveredqty END AS deliveredqty",
					"COALESCE(galmeliotransact_orderitems.quantity, 0::numeric) AS orderqty",
					"COALESCE(galmeliotransact_orderitems.packs, 0::numeric) AS orderpacks",
					"COALESCE(galmeliotransact_orderitems.pieces, 0::numeric) AS orderpieces",
					"galmeliotransact_items.productid",
                    "galmeliotransact_products.enableserialno",
                    "case when istransfer=true then coalesce((select listprice from galmeliotransact_pricevalues  where itemid=galmeliotransact_dcitems.itemid order by pricevalueid desc limit 1),0) " +
					"when galmeliotransact_orderitems.orderitemid!=0 then galmeliotransact_orderitems.unitprice else 0 end AS unitprice",
					"galmeliotransact_dcitems.packs",
					"galmeliotransact_dcitems.scannedqty",
					"case WHEN galmeliotransact_dcs.dctypeid = 1 " +
					"then galmeliotransact_dcitems.in_deliveredqty " +
					" when  galmeliotransact_dcs.dctypeid = 2 " +
					"then galmeliotransact_dcitems.out_deliveredqty " +
					"else 0 end as serialnocount ",
					"galmeliotransact_products.inventorytypeid",
					"unibase_stagestatus.refstatusid as dcrefstatusid",
					"galmeliotransact_items.itemweight as weight",
					"hsn.hsncode",
					"unit.unitname",
					"galmeliotransact_items.salesdescription AS description",
					"galmeliotransact_items.description as itemdescription",
					"galmeliotransact_orderitems.description as orderitemdescription",
					"CASE WHEN galmeliotransact_dcs.dctypeid = 1 or galmeliotransact_dcs.dctypeid = 3 then " + "(galmeliotransact_dcitems.in_deliveredqty * " +
									"COALESCE(galmeliotransact_orderitems.unitprice, 0::numeric)" + "-" +
									"COALESCE(galmeliotransact_orderitems.discountvalue, 0::numeric)) " +
                                   "else " + "(galmeliotransact_dcitems.out_deliveredqty* " +
									"COALESCE(galmeliotransact_orderitems.unitprice, 0::numeric)" + "-" +
								    "COALESCE(galmeliotransact_orderitems.discountvalue, 0::numeric))" +
								   "end AS rowtotal",
					"CASE WHEN coalesce(galmeliotransact_orders.isfullydispatch,false)=true then true else coalesce(galmeliotransact_orderitems.isitemlock,false) end as isitemlock",
					"galmeliotransact_dcs.dcdate",
					"galmeliotransact_dcs.shiptoaddressid"
				)
				.InnerJoin("galmeliotransact_dcs", Exp.EqColumns("galmeliotransact_dcitems.dcid", "galmeliotransact_dcs.dcid"))
				.InnerJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_dcs.stageid"))
				.InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
				.InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "galmeliotransact_dcitems.itemid"))
				.LeftOuterJoin("galmeliotransact_mrps", Exp.EqColumns("galmeliotransact_mrps.mrpid", "galmeliotransact_dcitems.mrpid"))
				.LeftOuterJoin("galmeliotransact_batches", Exp.EqColumns("galmeliotransact_batches.batchid", "galmeliotransact_dcitems.batchid"))
				.InnerJoin("galmeliotransact_products", Exp.EqColumns("galmeliotransact_products.productid", "galmeliotransact_items.productid"))
				.LeftOuterJoin("galmeliotransact_orderitems", Exp.EqColumns("galmeliotransact_orderitems.orderitemid", "galmeliotransact_dcitems.orderitemid"))
				.InnerJoin("galmeliotransact_hsns hsn", Exp.EqColumns("hsn.hsnid", "galmeliotransact_products.hsnid"))
				.InnerJoin("galmeliotransact_unitofmeasurement unit", Exp.EqColumns("unit.unitid", "galmeliotransact_products.unitid"))
				.LeftOuterJoin("galmeliotransact_orders", Exp.EqColumns("galmeliotransact_orders.orderid", "galmeliotransact_dcs.orderid"));
			// Refstatusid 5 zeroes all in_ and out_ columns. The quantity column is also zeroed
			// for refstatusid 1, but damagedqty and deliveredqty are never zeroed.
			return select;
        }
	}
}
