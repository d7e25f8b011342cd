/*
 * Reports one leave balance by UserLeaveId. The counts are decimals, so fractional values such as
 * 0.5 can be represented.
 */
using Unibase.Platform.Data;
using System.Xml.Serialization;

namespace Galmelio.HRMS.Leaves.Requests
{
    public class EmployeeLeaves : BaseRequest
    {
        public long UserLeaveId { get; set; }
        public decimal AvailableLeaves { get; set; }
        public decimal CurrentlyBooked{ get; set; }
        public decimal BalanceLeaves { get; set; }
        public decimal UsedLeaves { get; set; }
    }
}
