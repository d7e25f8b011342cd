/*
 * Maps one row of galmeliohrms_leaves, tying an employee and a date to a LeaveRequestId. GetQuery
 * truncates leavedate with date(), and GetDefaultSort lists the highest LeaveId first.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;

namespace Galmelio.HRMS.Infos
{
    public class Leave : BaseInfo, IInfo
    {
        #region IInfo Members

        public long LeaveId { get; set; }
        public long LeaveRequestId { get; set; }
        public long EmployeeId { get; set; }
        /// <summary>
        /// Only the date part reaches this property, so two rows for the same employee and day
        /// compare equal on LeaveDate even if their stored times differ.
        /// </summary>
        public DateTime LeaveDate { get; set; }
        public string __TableName { get { return "galmeliohrms_leaves"; } }

        public enum property
        {
            LeaveId,
            LeaveRequestId,
            EmployeeId,
            LeaveDate
        }
        public override Select GetQuery()
        {
            return new Select("galmeliohrms_leaves").Columns(
            "galmeliohrms_leaves.leaveid",
            "galmeliohrms_leaves.LeaveRequestId",
            "galmeliohrms_leaves.employeeid",
            "date(galmeliohrms_leaves.leavedate) as leavedate");
        }



        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("LeaveId", SortOrder.Descending));
            return sorts;
        }

        #endregion
    }
}
