/*
 * Maps order settings rows that come from a query over the branch settings table. That query
 * splits each row's pipe-separated branch id list into one row per branch id, and joins the lines
 * of business, order types and contact addresses to add display names. Because of this split, one
 * stored settings row can come back as several objects that differ only in BranchId and
 * BranchName. GetDefaultSort orders the results by LobId, highest first.
 */
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Orders.Infos
{
    public class OrderSettings : BaseInfo, IInfo
    {
        #region Auto Generated Code

        /// <summary>
        /// Members are passed through nameof to build column names for sorting, and the enum covers
        /// only some of the model's properties.
        /// </summary>
        public enum Property
        {
            OrderSettingId,
            OrderTypeId,
            SettingName,
            LobId,
            DcType,
            BranchId,
            UpdateGuid,
            AutoCreate,
        }
        #endregion

        #region Models

        /// <summary>
        /// Filled from b.branchsettingid aliased as ordersettingid, so it holds the same value as
        /// BranchSettingId and repeats across every branch row split from one settings row.
        /// </summary>
        public long OrderSettingId { get; set; }

        public long BranchSettingId {get;set;}

        public int OrderTypeId { get; set; }

        public int DcType { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }

        public long LobId { get; set; }

        public string LobName { get; set; }

        /// <summary>
        /// Holds one element of the stored branchids list, and a value of 0 makes the query return
        /// 'All' as BranchName.
        /// </summary>
        public long BranchId { get; set; }

        public string BranchName { get; set; }

        public decimal DeviationQuantity { get; set; }

        public string UpdateGuid { get; set; }

        public bool AutoCreate { get; set; }

        public bool CalculateTax { get; set; }

        /// <summary>
        /// The query removes every space from this value, so a stored "a b c" arrives as "abc".
        /// </summary>
        public string CompositePriceType { get; set; }

        #endregion

        #region Sql Table Structure

        public string __TableName => "Vw_GalmelioTransact_OrderSettingsInfo";

        public SortList GetDefaultSort()
        {
            // Rows are ordered by LobId descending, so a LobId of 9 comes before a LobId of 4.
            var sortColumns = new SortList { new Sort(nameof(Property.LobId), SortOrder.Desc) };
            return sortColumns;
        }

        public override Select GetQuery()
        {
            string[] columns =
            {
                "CASE WHEN b.branchid = 0 THEN 'All'::character varying ELSE bnch.aliasname END AS branchname",
                "ot.ordertypename",
                "l.lobname",
                "b.branchid AS branchid",
                "b.branchsettingid AS ordersettingid",
                "b.calculatetax",
                "b.createdby",
                "b.autocreate",
                "b.updateguid",
                "b.deviationquantity",
                "b.branchids",
                "b.lobid",
                "b.settingvalue",
                "b.settingname",
                "b.dctype",
                "b.ordertypeid",
                "b.branchsettingid",
                "b.tenantid",
                "b.versionguid",
                "b.statusid",
                "b.createddate",
                "b.lastupdateddate",
                "b.lastupdatedby",
                "b.latid",
                "b.lngid",
                "b.ownerid",
                "b.remoteid",
                "b.sourceid",
                "b.ipaddress",
                "b.deviceid",
                "b.installedappid",
                "replace(b.compositepricetype, ' ', '') as compositepricetype"
            };
            
            
            // The subquery unnests branchids, so "3|7" yields two rows with branchid 3 and 7, each
            // carrying all of q's columns. The inner join on lobs drops rows whose lobid has no
            // match. The left outer joins keep rows that have no order type or no address, and
            // leave the joined names null.
            return new Select("(select unnest(string_to_array(q.branchids, '|'::text))::bigint as branchid, * from galmeliotransact_branchsettings q) b").Columns(columns).InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("b.lobid", "l.lobid")).LeftOuterJoin("galmeliotransact_ordertypes ot", Exp.EqColumns("b.ordertypeid", "ot.ordertypeid")).LeftOuterJoin("galmeliocrm_contactaddress bnch", Exp.EqColumns("b.branchid", "bnch.contactaddressid"));
        }
        #endregion
    }
}
