/*
 * Carries the input for one attendance entry, with its ids, approval and status fields.
 */
using Unibase.Platform.Data;
using System;

namespace Galmelio.HRMS.Leaves.Requests
{
    public class AttendanceRequest : BaseRequest
    {
        /// <summary>
        /// CheckIn and CheckOut arrive as strings, while Date is a DateTime. They must be parsed
        /// before they can fill Attendance's DateTime fields.
        /// </summary>
        public string CheckIn { get; set; }
        public string CheckOut { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public long EmployeeId { get; set; }
        public long AttendanceId { get; set; }
        public long RefId { get; set; }
        public bool FromRegularization { get; set; }
        public bool IsApproved { get; set; }
        public long AttendanceTypeId { get; set; }
        public long RegularizationapprovalId { get; set; }
        public long ShiftId { get; set; }
        public int StatusId { get; set; }

    }
}
