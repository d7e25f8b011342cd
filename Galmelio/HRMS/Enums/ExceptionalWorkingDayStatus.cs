/*
 * Defines fixed integer codes 1 to 3 for exceptional working day statuses.
 */
namespace Galmelio.HRMS.Enums
{
    public enum ExceptionalWorkingDayStatus : int
    {
        Draft = 1,
        Active = 2,
        Cancelled = 3
    }
}
