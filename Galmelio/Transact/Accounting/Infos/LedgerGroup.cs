/*
 * Describes a ledger group and builds the query that loads it together with its app key, ledger
 * type, series and parent group. The parent is found by joining the group table to itself under
 * the alias parent. GetDefaultSort orders groups by name when a caller gives none.
 */
using System.Data.Common;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using System.ComponentModel.DataAnnotations;
using Galmelio.Transact.Accounting.Enums;

namespace Galmelio.Transact.Accounting.Infos
{
    /// <summary>
    /// Ledger group record. Groups form a tree through ParentId, and the parent is joined back from
    /// the same table.
    /// </summary>
    public class LedgerGroup: BaseInfo, IInfo
    { 
		/// <summary>
		/// Every member has an explicit number, so changing a value changes which property it
		/// refers to. Providerkey matches the providerkey alias of the app key uniqueid in the
		/// query.
		/// </summary>
		public enum Property: int
		{
			LedgerGroupId = 0,
			GroupName = 1,
			Providerkey = 2,
			TenantId = 3,
			SeriesGroupId = 4,
			CreatedBy = 5,
			CreatedDate = 6,
			LastUpdatedBy = 7,
			LastUpdatedDate = 8,
			StatusId = 9,
			ParentId = 10,
			Description = 11,
			SystemGenerated = 12,
			SeriesGroupName = 13,
			PortalGroupIds = 14,
			VersionGuid = 15,
			LedgerTypeName = 16,
			Code = 17
		}
		
		public string LedgerName { get; set; }
		
		public long LedgerId { get; set; }
		
		public string LedgerGroupName { get; set; }
		
		public string SeriesName { get; set; }
		
		public string Code { get; set; }
		
		public long SeriesId { get; set; }
		
		public long LedgerGroupId { get; set; }
		
		/// <summary>
		/// Filled from the groupname column. The parent's name reaches ParentName through the
		/// parentname alias instead.
		/// </summary>
		public string GroupName { get; set; }
		
		public long ParentId { get; set; }
		
		public string ParentName { get; set; }
		
		public string Description { get; set; }
		
		public bool SystemGenerated { get; set; }
		
		public decimal LatId { get; set; }
		
		public decimal LngId { get; set; }
		
		public int SourceId { get; set; }
		
		public int LedgerTypeId { get; set; }
		
		/// <summary>
		/// Null when the group's ledgertypeid matches no ledger type row.
		/// </summary>
		public string LedgerTypeName { get; set; }
		
		/// <summary>
		/// GetQuery supplies the constant 0 for this property and for OpeningBal, so a loaded group
		/// reads 0 whatever its ledgers hold.
		/// </summary>
		public decimal ClosingBal { get; set; }
		
		public decimal OpeningBal { get; set; }
		
		public string CreateUrl { get; set; }
		
		public string WidgetUrl { get; set; }
		
		public string PortalGroupIds { get; set; }

		public string ProviderClass { get; set; }

		/// <summary>
		/// GetQuery selects from the galmeliotransact_ledgergroups table, not from the view named
		/// here.
		/// </summary>
		public string __TableName
		{
			get 
			{
				return "vw_GalmelioTransact_LedgerGroupInfo";
			}
		}
		
		public SortList GetDefaultSort()
		{
			SortList sl =  new SortList();			
			// Ascending order gives A to Z by group name.
			sl.Add(new Sort("GroupName", SortOrder.Ascending));
			return sl;
		}

		/// <summary>
		/// All joins are outer, so a group is still returned when its app key, type, series or
		/// parent is missing. A top-level group gets a null parentname.
		/// </summary>
		public override Select GetQuery() 
		{
			// The closing and opening balances are fixed at zero here rather than computed. The
			// parent's name comes from the self join alias, and the app key uniqueid is returned
			// as providerkey.
			string[] cols = { "galmeliotransact_ledgergroups.ledgergroupid", "galmeliotransact_ledgergroups.groupname", "galmeliotransact_ledgergroups.tenantid", "galmeliotransact_ledgergroups.parentid", "galmeliotransact_ledgergroups.ischild"
				, "galmeliotransact_ledgergroups.systemgenerated", "galmeliotransact_ledgergroups.seriesid", "galmeliotransact_ledgergroups.parentgroup", "parent.groupname AS parentname", "galmeliotransact_ledgergroups.description", "galmeliotransact_ledgergroups.versionguid", "galmeliotransact_ledgergroups.ledgertypeid", "galmeliotransact_ledgergroups.createddate", "galmeliotransact_ledgergroups.createdby", "galmeliotransact_ledgergroups.lastupdateddate", "galmeliotransact_ledgergroups.lastupdatedby", "galmeliotransact_ledgergroups.statusid", "galmeliotransact_ledgergroups.latid", "galmeliotransact_ledgergroups.lngid", "0 AS closingbal", "0 AS openingbal ",
			"galmeliotransact_ledgergroups.providerkeyid", "galmeliotransact_ledgergroups.createurl", "galmeliotransact_ledgergroups.widgeturl", "galmeliotransact_ledgergroups.providerclass", "unibase_appkeys.uniqueid AS providerkey", "galmeliotransact_ledgergroups.portalgroupids"
			, "galmeliotransact_ledgertypes.ledgertypename", "galmeliotransact_ledgergroups.code", "unibase_series.seriesname","galmeliotransact_ledgergroups.ledgergroupid AS pk_id","galmeliotransact_ledgergroups.installedappid"
			};

			// The parent join matches parentid to another row's ledgergroupid, so a parentid that
			// matches no group leaves parentname null but still returns the row.
			Select sel = new Select("galmeliotransact_ledgergroups").Columns(cols)
			.LeftOuterJoin("unibase_appkeys",Exp.EqColumns("galmeliotransact_ledgergroups.providerkeyid","unibase_appkeys.appkeyid"))
			.LeftOuterJoin("galmeliotransact_ledgertypes",Exp.EqColumns("galmeliotransact_ledgergroups.ledgertypeid","galmeliotransact_ledgertypes.ledgertypeid"))
			.LeftOuterJoin("unibase_series",Exp.EqColumns("galmeliotransact_ledgergroups.seriesid","unibase_series.seriesid"))
			.LeftOuterJoin("galmeliotransact_ledgergroups parent",Exp.EqColumns("galmeliotransact_ledgergroups.parentid","parent.ledgergroupid"));
			return sel;
		}
	}

}
