/*
 * Links each DC stock row to its DC item, that item's DC and its stock record, exposing the DC id,
 * transfer flag and stock type beside the row's own columns. GetQuery builds that joined select
 * and GetDefaultSort orders by StockId ascending.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Platform = Unibase.Platform.Data;
using System.Dynamic;

namespace Galmelio.Transact.Inventory.Infos
{
	public class DcStock : BaseInfo, IInfo
	{
		public enum Property
		{
			StockId,
			DcItemId,
			SerialNo,
			DcId, IsTransfer
		}
		public long StockId { get; set; }
		public long DcStockId { get; set; }
		public int Packs { get; set; }
		public long DcItemId { get; set; }
		public string SerialNo { get; set; }
		public long DcId { get; set; }
		/// <summary>
		/// Filled from galmeliotransact_dcs.istransfer through the query's join.
		/// </summary>
		public bool IsTransfer { get; set; }
        /// <summary>
        /// Names a view, separate from the base table galmeliotransact_dcstocks that GetQuery
        /// starts from.
        /// </summary>
        public string __TableName => "vw_galmeliotransact_dcstocks_info";

        //*************************************GetSelectQuery*************************************//

        public override Select GetQuery()
		{
			// All three joins are inner, so a dcstocks row appears only when its DC item, that
			// item's DC and its stock all exist; dcid reaches the row through the DC item, not
			// from dcstocks itself.
			Select select = new Select("galmeliotransact_dcstocks")
				.Columns(
					"galmeliotransact_dcstocks.dcstockid"

					, "galmeliotransact_dcstocks.dcitemid"

					, "galmeliotransact_dcstocks.stockid"

					, "galmeliotransact_dcstocks.parentid"

					, "galmeliotransact_dcstocks.packs"

					, "galmeliotransact_dcstocks.createdby"

					, "galmeliotransact_dcstocks.tenantid"

					, "galmeliotransact_dcstocks.versionguid"

					, "galmeliotransact_dcstocks.statusid"

					, "galmeliotransact_dcstocks.createddate"

					, "galmeliotransact_dcstocks.lastupdateddate"

					, "galmeliotransact_dcstocks.lastupdatedby"

					, "galmeliotransact_dcstocks.latid"

					, "galmeliotransact_dcstocks.lngid"

					, "galmeliotransact_dcstocks.ownerid"

					, "galmeliotransact_dcstocks.remoteid"

					, "galmeliotransact_dcstocks.sourceid"

					, "galmeliotransact_dcstocks.ipaddress"

					, "galmeliotransact_dcstocks.deviceid"

					, "galmeliotransact_dcstocks.installedappid"
					,"galmeliotransact_dcs.dcid"
					,"galmeliotransact_dcs.istransfer",
					"galmeliotransact_stocks.stocktypeid"
					)
				.InnerJoin("galmeliotransact_dcitems", Exp.EqColumns("galmeliotransact_dcstocks.dcitemid", "galmeliotransact_dcitems.dcitemid"))
				.InnerJoin("galmeliotransact_dcs", Exp.EqColumns("galmeliotransact_dcs.dcid", "galmeliotransact_dcitems.dcid"))
				.InnerJoin("galmeliotransact_stocks", Exp.EqColumns("galmeliotransact_dcstocks.stockid", "galmeliotransact_stocks.stockid"));
			
			return select;
		}

		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			// The key is taken with nameof, so it follows the StockId enum member.
			sort.Add(new Sort(nameof(Property.StockId), SortOrder.ASC));
			return sort;
		}
	}
}
