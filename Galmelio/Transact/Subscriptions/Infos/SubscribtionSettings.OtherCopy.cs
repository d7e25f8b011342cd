/*
 * Describes one subscription setting row, linking a branch, tag group, designation and city to a
 * name, default address and setting type, and supplies its table name, default ordering and base
 * select query. GetQuery overrides the base class and reads eleven columns under the alias sub,
 * including description and code, which the Property enum does not list.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Subscriptions.Infos
{
    /// <summary>
    /// Subscription settings per branch, tag group, city and default address, stored in
    /// galmeliotransact_subscriptionsetting.
    /// </summary>
    public class SubscribtionSettings : BaseInfo, IInfo
    {
        public enum Property
        {
            SubscriptionSettingId,
            Branchid,
            TagGroupId,
            Name,
            CityId,
            DefaultAddress,
            SettingType, DesignationId,
        }
        public long SubscriptionSettingId { get; set; }
        public long BranchId { get; set; }
        public long TagGroupId { get; set; }
        public long DesignationId { get; set; }
        public string Name { get; set; }
        public long CityId { get; set; }

        public string DefaultAddress { get; set; }

        public int SettingType { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public string __TableName
        {
            get { return "galmeliotransact_subscriptionsetting"; }
        }

        public SortList GetDefaultSort()
        {
            var sorts = new SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("subscriptionsettingid", SortOrder.Ascending));
            return sorts;
        }

        public override Select GetQuery()
        {
            // Each column name is the lowercase form of a field, prefixed by the alias sub that
            // the Select below declares.
            string[] columns = new string[] { "sub.subscriptionsettingid", "sub.designationid", "sub.branchid", "sub.taggroupid", "sub.seriesid", "sub.name", "sub.cityid", "sub.defaultaddress", "sub.settingtype", "sub.description", "sub.code" };

            // This literal repeats the value of __TableName, because the query does not read that
            // property, so the two must change together.
            Select query = new Select("galmeliotransact_subscriptionsetting sub")
              .Columns(columns);

            return query;
        }
    }
}
