/*
 * Defines fixed integer codes 1 to 5 for leave request statuses.
 */
namespace Galmelio.HRMS.Enums
{
    public enum LeaveRequsetStatus : int
    {
        Draft = 1,
        Approval = 2,
        Approved = 3,
        Rejected = 4,
        Cancelled = 5

    }
}
