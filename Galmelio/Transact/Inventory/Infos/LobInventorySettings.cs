/*
 * Describes per-lob branch settings stored in galmeliotransact_branchsettings, where one row can
 * cover several branches through its branchids list. GetQuery unnests that list so each branch
 * becomes its own row. It then attaches the line of business name and version guid and labels the
 * branch from its address alias. __TableName names a view, while GetQuery selects from the
 * settings table directly; the default sort is by LobId.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Inventory.Infos
{
    /// <summary>
    /// Branch settings per line of business, expanded to one row per branch listed in branchids.
    /// </summary>
    public class LobInventorySettings : BaseInfo, IInfo
    {
        public string BranchName { get; set; }
        public string LobName { get; set; }
        /// <summary>
        /// Carries the line of business versionguid, not the settings row's own versionguid, which
        /// the query also selects.
        /// </summary>
        public string RefGuid { get; set; }
        /// <summary>
        /// Filled from the unnested branchids entry, not from a stored column, so one settings row
        /// yields one object per listed branch, all sharing BranchSettingId and BranchIds.
        /// </summary>
        public long BranchId { get; set; }
        public bool CalculateTax { get; set; }
        public bool AutoCreate { get; set; }
        public string UpdateGuid { get; set; }
        public decimal DeviationQuantity { get; set; }
        public string BranchIds { get; set; }
        public long LobId { get; set; }
        public string SettingValue { get; set; }
        public string SettingName { get; set; }
        public int DcType { get; set; }
        public int OrderTypeId { get; set; }
        /// <summary>
        /// The query also selects this column under the alias ordersettingid, which no property
        /// here matches.
        /// </summary>
        public long BranchSettingId { get; set; }
        public string CompositePriceType { get; set; }
        public string __TableName
        {
            get { return "Vw_GalmelioTransact_LobInventorySettingsInfo"; }
        }
        public override Select GetQuery()
        {
            // Branch id 0 shows as 'All'; any other id takes the address alias, which is null when
            // no address matches.
            string[] columns = { "CASE WHEN b.branchid = 0 THEN 'All'::character varying ELSE bnch.aliasname END AS branchname", "l.lobname", "l.versionguid AS refguid", "b.branchid AS branchid", "b.branchsettingid AS ordersettingid", "b.calculatetax", "b.createdby", "b.autocreate", "b.updateguid", "b.deviationquantity", "b.branchids", "b.lobid", "b.settingvalue", "b.settingname", "b.dctype", "b.ordertypeid", "b.branchsettingid", "b.tenantid", "b.versionguid", "b.statusid", "b.createddate", "b.lastupdateddate", "b.lastupdatedby", "b.latid", "b.lngid", "b.ownerid", "b.remoteid", "b.sourceid", "b.ipaddress", "b.deviceid", "b.installedappid", "b.compositepricetype" };
            // branchids is a '|'-separated list; unnest turns "3|7" into two rows with branchid 3
            // and 7, and each part must parse as bigint or the query fails.
            Select sql = new Select("(select unnest(string_to_array(q.branchids, '|'::text))::bigint as branchid, * from galmeliotransact_branchsettings q) b")
                .Columns(columns)
                .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("b.lobid", "l.lobid"))
                .LeftOuterJoin("galmeliocrm_contactaddress bnch", Exp.EqColumns("b.branchid", "bnch.contactaddressid"));

            return sql;
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Rows sharing a LobId, such as the branches expanded from one settings row, get no
            // order from this sort.
            sortList.Add(new Sort(Property.LobId.ToString()));
            return sortList;
        }
        public enum Property
        {
            BranchName,
            LobName,
            RefGuid,
            BranchId,
            CalculateTax,
            AutoCreate,
            UpdateGuid,
            DeviationQuantity,
            BranchIds,
            LobId,
            SettingValue,
            SettingName,
            DcType,
            OrderTypeId,
            BranchSettingId,
            CompositePriceType,
            VersionGuid // OrderManager
        }
    }
}
