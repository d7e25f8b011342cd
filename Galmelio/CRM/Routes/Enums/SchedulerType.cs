/*
 * Scheduler kinds stored as 1 to 3 in route schedule payloads.
 */
namespace Galmelio.CRM.Routes.Enums
{
    public enum SchedulerType
    {
        DateWise = 1,
        DayWise = 2,
        WeekWise = 3
    }
}
