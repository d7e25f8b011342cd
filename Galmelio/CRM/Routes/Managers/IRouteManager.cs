#nullable disable
namespace Galmelio.CRM.Routes.Managers;

using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Routes.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

/// <summary>
/// The Route manager interface.
/// </summary>
public interface IRouteManager : IManager
{
    #region "Route"

    /// <summary>
    /// Saves the route asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="date">The date.</param>
    /// <param name="routeid">The route identifier.</param>
    /// <returns>the action response.</returns>
    Task<ActionResponse> SaverouteAsync(ActionRequest request, string date, long routeid);

    /// <summary>
    /// Gets the route by identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The select request.</param>
    /// <param name="routeid">The route identifier.</param>
    /// <returns>the route response.</returns>
    Task<SelectResponse<Route>> GetRouetByIdAsync(SelectRequest srequest, long routeid);

    /// <summary>
    /// Deletes the route definition asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="date">The date.</param>
    /// <param name="routeid">The route identifier.</param>
    /// <returns>the delete response.</returns>
    Task<ActionResponse> DeleteRouteAsync(ActionRequest request, string date, long routeid);

    /// <summary>
    /// Saves the date wise scheduler.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="model">The route schedule object.</param>
    /// <returns> the schedule response.</returns>
    Task<ActionResponse<RouteSchedule>> SaveDateWiseSchedulerAsync(ActionRequest request, Requests.RouteSchedule model);

    /// <summary>
    /// Deletes the new schedules asynchronous.
    /// </summary>
    /// <param name="arequest">The request.</param>
    /// <param name="routeId">The route identifier.</param>
    /// <param name="today">The today.</param>
    /// <returns> the schedule response.</returns>
    Task<ActionResponse<RouteSchedule>> DeleteNewSchedulesAsync(ActionRequest arequest, long routeId, System.DateOnly today);

    /// <summary>
    /// Route delete Schedule asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="RouteScheduleId">The schedule identifier.</param>
    /// <returns> the schedule response.</returns>
    Task<ActionResponse<RouteSchedule>> DeleteScheduleAsync(ActionRequest srequest, long RouteScheduleId);

    /// <summary>
    /// Gets the route schedules asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="routeid">The route identifier.</param>
    /// <returns> the schedule response list.</returns>
    Task<SelectResponse<List<RouteSchedule>>> GetSchedulesAsync(SelectRequest srequest, long routeid);

    /// <summary>
    /// Gets the Schedule of a Route
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="RouteScheduleId">Scheduler Id.</param>
    /// <returns> Schedule Response.</returns>
    Task<SelectResponse<RouteSchedule>> GetScheduleAsync(SelectRequest request, long RouteScheduleId);

    /// <summary>
    /// Save the Schedulers For Route
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The Schedules to be saved for route.</param>
    /// <returns> Schedule Response.</returns>
    Task<ActionResponse<RouteSchedule>> SaveScheduleAsync(ActionRequest request, Requests.RouteSchedule obj);

    /// <summary>
    /// Saveweekwiseschedulers the asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="model">The route schedule object.</param>
    /// <returns> the schedule response.</returns>
    Task<ActionResponse<RouteSchedule>> SaveweekwiseschedulerAsync(ActionRequest request, Requests.RouteSchedule model);

    #endregion

    #region "Route Services"

    /// <summary>
    /// Generates the schedule date asynchronous.
    /// </summary>
    /// <param name="DateList">The date list.</param>
    /// <param name="WeekDays">The week days.</param>
    /// <param name="request">The request.</param>
    /// <param name="model">The route schedule object.</param>
    /// <returns> the schedule response.</returns>
    Task<ActionResponse<RouteSchedule>> GenerateScheduleDateAsync(
        Dictionary<string, System.DateTime> DateList, List<string> WeekDays, ActionRequest request, Requests.RouteSchedule model);

    /// <summary>
    /// Gets the assigned route customer asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="routedefinitionid">The route definition identifier.</param>
    /// <returns> the address response.</returns>
    Task<SelectResponse<List<Address>>> GetAssignedRouteCustomerAsync(SelectRequest request, long routedefinitionid);

    /// <summary>
    /// Gets the customers by route asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="RouteId">The route identifier.</param>
    /// <returns>the customer response.</returns>
    Task<SelectResponse<List<Address>>> GetCustomersByRouteAsync(SelectRequest request, long RouteId);

    /// <summary>
    /// Returns the routes for the current caller and takes only the select request, so whose routes
    /// are returned depends on what that request carries rather than on an explicit identifier.
    /// Every other route lookup on this interface takes a route or definition identifier, so this
    /// is the one to use when no route is known yet. The result is a list, and a caller should be
    /// ready for it to be empty when nothing is assigned.
    /// </summary>
    Task<SelectResponse<List<Route>>> GetMyRoutesAsync(SelectRequest srequest);

    Task<ActionResponse<RouteSchedule>> saveWeekdaysSchedulerNewAsync(ActionRequest arequest, Requests.RouteSchedule model);

    Task<SelectResponse<List<ChangeRouteManager>>> GetChangeRouteManagersAsync(SelectRequest srequest, long RouteId);

    Task<SelectResponse<ChangeRouteManagerDefinition>> GetChangeRouteManagerDefinitionByGuidAsync(SelectRequest srequest, string VersionGuid);
    #endregion
}
