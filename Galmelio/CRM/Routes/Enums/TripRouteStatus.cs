/*
 * Trip route states, stored as 1 for started and 2 for completed.
 */
namespace Galmelio.CRM.Routes.Enums
{
    public enum TripRouteStatus
    {
        Started = 1,
        Completed = 2,
    }
}
