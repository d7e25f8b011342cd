/*
 * Sums DC item quantities per DC from the DC items view, picking inbound or outbound columns by DC
 * type, and adds the reference status of the DC's stage. GetQuery builds that grouped select and
 * GetDefaultSort orders rows by DcId descending. The class properties take the summed values, with
 * __TableName naming a separate view.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Platform = Unibase.Platform.Data;
using System.Dynamic;
using System.Linq;

namespace Galmelio.Transact.Inventory.Infos
{
	public class DcItemSummary : BaseInfo, IInfo
	{
		public enum Property
		{
			DcId,
			DeliveredQty,
			DamagedQty,
			MissingQty,
			DcItemsQty,
			OrderId,
			DcTypeId
		}
		public long DcId { get; set; }
		public decimal DeliveredQty { get; set; }
		public decimal DamagedQty { get; set; }
		public decimal MissingQty { get; set; }
		public decimal DcItemsQty { get; set; }
		public bool OrderItemsAvailable { get; set; }
        public string __TableName
		{
			get
			{
				return "vw_GalmelioTransact_DcItemSummaryInfo";
			}
		}

		//*************************************SortOrder*************************************//

		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			sort.Add(new Sort(nameof(Property.DcId), SortOrder.DESC));
			return sort;
		}

		//*************************************GetSelectQuery*************************************//

		public override Select GetQuery()
		{
			// Each CASE reads the in_ columns when dctypeid is 1, the out_ columns when it is 2,
			// and gives NULL for any other type; e.g. type 1 lines with in_quantity 10 and 4 and
			// in_deliveredqty 8 and 4 give quantity 14, deliveredqty 12 and missingqty 2.
			Select select = new Select("vw_galmeliotransact_dcitemsinfo dcitems")
				.Columns(

					"dcitems.dcid",
					"CASE WHEN dcitems.dctypeid = 1 THEN "
					+ "sum(dcitems.in_quantity) WHEN"
					 +" dcitems.dctypeid = 2 THEN "
					 +"sum(dcitems.out_quantity) "
					 +"ELSE NULL::numeric " +
					" END AS quantity ",
					"CASE WHEN dcitems.dctypeid = 1 THEN "
					+ "sum(dcitems.in_deliveredqty) WHEN"
					+" dcitems.dctypeid = 2 THEN "
					+"sum(dcitems.out_deliveredqty) "
					+"ELSE NULL::numeric " +
					" END AS deliveredqty ",
					"CASE WHEN dcitems.dctypeid = 1 THEN "
					+ "sum(dcitems.in_damagedqty) WHEN"
					+" dcitems.dctypeid = 2 THEN "
					+"sum(dcitems.out_damagedqty) "
					+"ELSE NULL::numeric " +
					" END AS damagedqty ",
					"CASE WHEN dcitems.dctypeid = 1 THEN "
					+ "sum(dcitems.in_quantity - dcitems.in_deliveredqty) WHEN"
					+" dcitems.dctypeid = 2 THEN "
					+"sum(dcitems.out_quantity - dcitems.out_deliveredqty) "
					+"ELSE NULL::numeric " +
					" END AS missingqty ",
					"dcitems.orderid",
					"dcitems.dctypeid",
					"unibase_stagestatus.refstatusid",
					"dcitems.parentid"
				)
			.InnerJoin("galmeliotransact_dcs dcs", Exp.EqColumns("dcitems.dcid", "dcs.dcid"))
			.LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "dcs.stageid"))
			.LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"))
			.GroupBy("dcitems.dcid","dcitems.orderid","dcitems.dctypeid", "unibase_stagestatus.refstatusid","dcitems.parentid");

			
			// Rows group by dcid, orderid, dctypeid, stage status and parentid, so one DC yields
			// several rows when its lines differ in parentid; the inner join drops lines with no
			// galmeliotransact_dcs row, and the left joins leave refstatusid null when the DC has
			// no stage.
			return select;
		}
	}
}
