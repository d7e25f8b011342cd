/*
 * Reads individual check-in and check-out log rows from galmeliohrms_attendancelogs, each tied by
 * attendanceid to a parent attendance row. GetQuery inner-joins that parent so the employee id
 * comes from it. GetDefaultSort orders by AttendanceId descending, so logs of the newest
 * attendance come first.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;
using Unibase.Data.Expressions;

namespace Galmelio.HRMS.Infos
{
    public class AttendanceCheckinDetails : BaseInfo, IInfo
    {
        #region IInfo Members

        public long AttendanceId { get; set; }
        public long AttendancelogId { get; set; }
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        public long EmployeeId { get; set; }
        public int TotalMinutes { get; set; }
        /// <summary>
        /// This comes from the parent attendance row's checkin, not from the log's own CheckIn, so
        /// every log of one attendance shares the same CheckInDate. CheckOutDate, by contrast, is
        /// the date of the log's own checkout.
        /// </summary>
        public DateTime CheckInDate { get; set; }
        public DateTime CheckOutDate { get; set; }
        public long AttendanceTypeId { get; set; }
        public string __TableName { get { return "galmeliohrms_attendancelogs"; } }

        public enum Property
        {
            AttendanceId,
            CheckIn,
            CheckOut,
            CheckInDate,
            CreatedDate,
            EmployeeId,
            AttendancelogId,
            CheckOutDate,
            AttendanceTypeId
        }
        public override Select GetQuery()
        {
            // Because the join is inner, a log whose attendanceid has no matching attendance row
            // is left out of the results.
            return new Select("galmeliohrms_attendancelogs").Columns(
            "galmeliohrms_attendancelogs.attendanceid",
            "galmeliohrms_attendancelogs.checkin",
            "galmeliohrms_attendancelogs.attendancelogid",
            "galmeliohrms_attendancelogs.checkout",
            "galmeliohrms_attendancelogs.createddate",
            "galmeliohrms_attendance.employeeid",
            "galmeliohrms_attendancelogs.totalminutes",
            "galmeliohrms_attendancelogs.attendancetypeid",
            "date(galmeliohrms_attendance.checkin) as checkindate",
            "date(galmeliohrms_attendancelogs.checkout) as checkoutdate ")
            .InnerJoin("galmeliohrms_attendance", Exp.EqColumns("galmeliohrms_attendance.attendanceid", "galmeliohrms_attendancelogs.attendanceid"));
        }



        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("AttendanceId", SortOrder.Descending));
            return sorts;
        }

        #endregion
    }
}
