/*
 * Reads check-in and check-out records from galmeliohrms_biometricattendance. Each record names
 * the employee by a string code and the device by AttendanceDeviceId. GetQuery returns the stored
 * date column as it is. GetDefaultSort orders by employeecode descending, since no id column is
 * mapped.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;
using Unibase.Data.Expressions;

namespace Galmelio.HRMS.Infos
{
    public class BiometricAttendance : BaseInfo, IInfo
    {
        #region IInfo Members

        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Sorting on this string uses text order, so "E10" comes before "E9" ascending and after
        /// it in this descending sort.
        /// </summary>
        public string EmployeeCode { get; set; }
        public long AttendanceDeviceId { get; set; }
        public string __TableName { get { return "galmeliohrms_biometricattendance"; } }

        public enum Property
        {
            CheckIn,
            CheckOut,
            Date,
            CreatedDate,
            EmployeeCode,
            AttendanceDeviceId
        }
        public override Select GetQuery()
        {
            return new Select("galmeliohrms_biometricattendance").Columns(
            "galmeliohrms_biometricattendance.checkin",
            "galmeliohrms_biometricattendance.checkout",
            "galmeliohrms_biometricattendance.attendancedeviceid",
            "galmeliohrms_biometricattendance.date",
            "galmeliohrms_biometricattendance.employeecode");

        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("employeecode", SortOrder.Descending));
            return sorts;
        }

        #endregion
    }
}
