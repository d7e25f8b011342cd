/*
 * Records a manual leave balance change for one employee and leave type: the balance before, the
 * balance after, when it was made and why.
 */
using Unibase.Platform.Data;
using System;

namespace Galmelio.HRMS.Leaves.Requests
{
    public class EmployeeManualBlance : BaseRequest
    {
        public long EmployeeId { get; set; }
        public long LeaveTypeId { get; set; }
        public decimal ExistingBalance { get; set; }
        public decimal NewBalance { get; set; }
        public DateTime ManualBalanceDate { get; set; }
        public string Reason { get; set; }
    }
}
