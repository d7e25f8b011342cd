using Unibase.Platform.Data;
using Unibase.Platform.Serialization;
using System.Xml.Serialization;
using Unibase.Platform.Mediums.Requests;

namespace Galmelio.HRMS.Leaves.Requests
{
    /// <summary>
    /// Leave balance figures for one user leave record, kept as decimals so half days can be
    /// represented.
    /// </summary>
    public class EmployeeLeaves : BaseRequest
    {
        public long UserLeaveId { get; set; }
        public decimal AvailableLeaves { get; set; }
        public decimal CurrentlyBooked{ get; set; }
        public decimal BalanceLeaves { get; set; }
        public decimal UsedLeaves { get; set; }
    }
}
