/*
 * Describes a series setting as read for lists: a Property enum, a default sort on
 * SeriesSettingId, and GetQuery. GetQuery selects the setting's columns from the settings table,
 * joined to the series table for the series name, manual numbering flag and series status.
 * __TableName names a view while GetQuery names the base tables, so the two describe the source
 * separately.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;
using System.Data.Common;

namespace Galmelio.Transact.Automation.Infos
{
    [Serializable]
    public class SeriesSetting : BaseInfo, IInfo
    {
        #region Enums
        /// <summary>
        /// The enum also names AppIsActive, JournalTypeId and other values that have no property in
        /// this class.
        /// </summary>
        public enum Property
        {
            SeriesSettingId,
            LobId,
            LobName,
            SeriesId,
            SeriesName,
            BranchId,
            TenantId,
            InstalledAppId,
            SeriesRuleId,
            GroupId,
            TypeId,
            StatusId,
            SeriesRuleStatus,
            AppKeyId,
            AppInstalledAppId,
            PaymentModeId, AppIsActive, JournalTypeId
        }
        #endregion
        public long SeriesSettingId { get; set; }
        public long LobId { get; set; }
        public string LobName { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public long BranchId { get; set; }
        public string BranchName { get; set; }
        public long CompanyId { get; set; }
        public string CompanyName { get; set; }
        public long InstalledAppId { get; set; }
        public long AppInstalledAppId { get; set; }
        public long SeriesRuleId { get; set; }
        public long ItemIndex { get; set; }
        public long SeriesRuleStatus { get; set; }
        public long GroupId { get; set; }
        public long TypeId { get; set; }
        public int SeriesStatusId { get; set; }
        public bool ManualNumbering { get; set; }
        public long AppKeyId { get; set; }
        public int PaymentModeId { get; set; }

        public string __TableName => "vw_GalmelioTransact_SeriesSettingsInfo"; 

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            var defaultSortOrder = new Unibase.Data.Sorting.SortList();
            // The sort has one key, ascending on the text SeriesSettingId, and a new list is built
            // on each call.
            defaultSortOrder.Add(new Unibase.Data.Sorting.Sort(Property.SeriesSettingId.ToString(), Unibase.Data.Enums.SortOrder.Asc));
            return defaultSortOrder;
        }

        public override Select GetQuery()
        {
            // Only these columns are selected, so properties with no entry here, such as LobName,
            // BranchName, CompanyName, SeriesRuleId, GroupId and AppKeyId, get no value from this
            // query.
            string[] columns = new string[]
            {
                "ss.appinstalledappid",
                "ss.branchid",
                "ss.lobid",
                "ss.createdby",
                "ss.code",
                "ss.description",
                "ss.name",
                "ss.seriesid",
                "ss.seriessettingid",
                "ss.tenantid",
                "ss.versionguid",
                "ss.statusid",
                "ss.createddate",
                "ss.lastupdateddate",
                "ss.lastupdatedby",
                "ss.latid",
                "ss.lngid",
                "ss.ownerid",
                "ss.remoteid",
                "ss.sourceid",
                "ss.ipaddress",
                "ss.deviceid",
                "ss.installedappid",
                "ss.paymentmodeid",
                "s.seriesname",
                "s.manualnumbering",
                "s.statusid as seriesstatusid"
            };

            // The inner join on seriesid drops any setting with no matching series row. The series
            // status is aliased to seriesstatusid so it does not collide with ss.statusid, and it
            // lines up with SeriesStatusId apart from case.
            return new Select("galmeliotransact_seriessettings ss")
               .Columns(columns).InnerJoin("unibase_series s", Exp.EqColumns("ss.seriesid", "s.seriesid"));


        }
    }
}
