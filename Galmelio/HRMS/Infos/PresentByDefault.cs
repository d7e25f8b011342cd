/*
 * Describes a default-attendance group for the data layer: its name, an apply type, designation
 * and custom-user text fields, and an effective date range. GetQuery selects these columns from
 * the one table with no joins or filters, and GetDefaultSort orders the rows by group id from
 * highest to lowest.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;

namespace Galmelio.HRMS.Infos
{
    /// <summary>
    /// Represents a object of the table galmeliohrms_defaultattendgroups
    /// </summary>
    public class PresentByDefault : BaseInfo, IInfo
    {
        #region IInfo Members

        public long AttendGroupID { get; set; }
        public string GroupName { get; set; }
        public long ApplyTypeID { get; set; }
        public string Designations { get; set; }
        public string Customusers { get; set; }
        /// <summary>
        /// Both range ends are non-nullable DateTime values, so an open-ended range cannot be held
        /// as null here.
        /// </summary>
        public DateTime EffectiveFrom { get; set; }
        public DateTime EffectiveTo { get; set; }
        public string __TableName { get { return "galmeliohrms_defaultattendgroups"; } }

        public enum Property
        {
            AttendGroupID,
            GroupName,
            ApplyTypeID,
            Designations,
            Customusers,
            EffectiveFrom,
            EffectiveTo
        }
        /// <summary>
        /// Attendgroupid is written mixed case here and in the default sort, while the other
        /// columns are lowercase.
        /// </summary>
        public override Select GetQuery()
        {
            // With no condition on effectivefrom or effectiveto, every group is returned whether
            // or not its range includes today.
            return new Select("galmeliohrms_defaultattendgroups").Columns(
            "galmeliohrms_defaultattendgroups.Attendgroupid",
            "galmeliohrms_defaultattendgroups.groupname",
            "galmeliohrms_defaultattendgroups.applytypeid",
            "galmeliohrms_defaultattendgroups.designations",
            "galmeliohrms_defaultattendgroups.customusers",
            "galmeliohrms_defaultattendgroups.effectivefrom",
            "galmeliohrms_defaultattendgroups.effectiveto");
        }



        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            // The key is spelled exactly as the column is selected in GetQuery; descending order
            // puts the highest group id first.
            sorts.Add(new Sort("Attendgroupid", SortOrder.Descending));
            return sorts;
        }

        #endregion
    }
}
