/*
 * Describes a subscription setting record with branch, tag group, designation, city, template and
 * descriptive fields. GetQuery reads the setting table under the alias sub with an explicit column
 * list. Results come newest-id first by default.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Subscriptions.Infos
{
    public class SubscribtionSettings : BaseInfo, IInfo
    {
        #region Properties
        public long  SubscriptionSettingId { get; set; }
        public long  BranchId { get; set; }
        public long TagGroupId { get; set; }
        public long  DesignationId { get; set; }
        public string  Name { get; set; }
        public long  CityId { get; set; }
        public string  DefaultAddress { get; set; }
        public int  SettingType { get; set; }
        public string  Description { get; set; }
        public string  Code { get; set; }
        public long TemplateId { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliotransact_subscriptionsetting";
            }
        }

        /// <summary>
        /// Descending on subscriptionsettingid puts the highest id first. For ids 3, 7 and 5, the
        /// order is 7, 5, 3.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("subscriptionsettingid", SortOrder.Descending));
            return sortList;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Selects from a single table with no joins, so each setting row gives exactly one result.
        /// </summary>
        public override Select GetQuery()
        {
            // The list includes sub.seriesid, which has no matching property in this class.
            string[] arrColumns = new string[] { "sub.subscriptionsettingid", "sub.designationid", "sub.branchid","sub.taggroupid","sub.seriesid", "sub.name", "sub.cityid", "sub.defaultaddress", "sub.settingtype", "sub.description", "sub.code", "sub.TemplateId" };

            return (new Select("galmeliotransact_subscriptionsetting sub").Columns(arrColumns));

        }

        /// <summary>
        /// The keys run from 0 to 7.
        /// </summary>
        public enum Property
        {
            SubscriptionSettingId = 0,
            Branchid = 1,
            TagGroupId=2,
            Name = 3,
            CityId = 4,
            DefaultAddress = 5,
            SettingType = 6,
            DesignationId = 7
            
        }

        #endregion
    }
}
