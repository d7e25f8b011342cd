/*
 * Maps one attendance row of galmeliohrms_attendance: check-in and check-out times, worked
 * minutes, employee and geofence ids, and the IsLop, presence and half-day flags. GetQuery reads
 * the stored columns and also derives two date-only values from checkin. GetDefaultSort puts the
 * highest AttendanceId first.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;

namespace Galmelio.HRMS.Infos
{
    public class Attendance : BaseInfo, IInfo
    {
        #region IInfo Members

        public long AttendanceId { get; set; }
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        /// <summary>
        /// This is not a stored column. GetQuery fills it with date(checkin), which is the calendar
        /// day of the check-in with the time dropped.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Despite its name and DateTime type, this holds only a date. Checkin is converted with AT
        /// TIME ZONE 'UTC' before date() is taken, so for a check-in near midnight it can differ
        /// from Date.
        /// </summary>
        public DateTime CheckInUTC { get; set; }
        public long EmployeeId { get; set; }
        public long GeoFencingId { get; set; }
        public int TotalMinutes { get; set; }
        public string Description { get; set; }
        public bool IsLop { get; set; }
        public bool IsPresent { get; set; }
        public bool IsHalfDay { get; set; }
        public string __TableName { get { return "galmeliohrms_attendance"; } }

        public enum Property
        {
            AttendanceId,
            CheckIn,
            CheckOut,
            Date,
            CreatedDate,
            EmployeeId,
            CheckInUTC,
            IsLop,
            IsPresent
        }
        public override Select GetQuery()
        {
            return new Select("galmeliohrms_attendance").Columns(
            "galmeliohrms_attendance.attendanceid",
            "galmeliohrms_attendance.checkin",
            "galmeliohrms_attendance.checkout",
            "galmeliohrms_attendance.createddate",
            "galmeliohrms_attendance.employeeid",
            "galmeliohrms_attendance.geofencingid",
            "galmeliohrms_attendance.totalminutes",
            "galmeliohrms_attendance.islop",
            "galmeliohrms_attendance.ispresent",
            "galmeliohrms_attendance.description",
            "galmeliohrms_attendance.ishalfday",
            "date(galmeliohrms_attendance.checkin) as date",
            "date(galmeliohrms_attendance.checkin AT TIME ZONE 'UTC') as checkinutc");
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
