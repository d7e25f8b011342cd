using Unibase.Platform.Data;

namespace Galmelio.CRM.Routes.Requests;

/// <summary>
/// Request class for ChangeRouteManager
/// </summary>
public class ChangeRouteManager : BaseRequest
{
    /// <summary>
    /// Gets or sets the route manager id.
    /// </summary>
    /// <value>
    /// The id of the route manager.
    /// </value>
    public long RouteManagerId { get; set; }

    /// <summary>
    /// Gets or sets the route manager definition id.
    /// </summary>
    /// <value>
    /// The id of the route manager definition.
    /// </value>
    public long RouteManagerDefinitionId { get; set; }

    /// <summary>
    /// Gets or sets the route id.
    /// </summary>
    /// <value>
    /// The id of the route.
    /// </value>
    public long RouteId { get; set; }

    /// <summary>
    /// Optional display name carried with the request; the info class for the same table has no
    /// matching property, so it is not read back from the crm table or the definition join. Null is
    /// allowed and leaves the handover ids and dates unaffected.
    /// </summary>
    public string? RouteName { get; set; }

    /// <summary>
    /// Gets or sets the old dsr id.
    /// </summary>
    /// <value>
    /// The id of the old dsr.
    /// </value>
    public long OldDSRId { get; set; }

    /// <summary>
    /// Gets or sets the new dsr id.
    /// </summary>
    /// <value>
    /// The id of the new dsr.
    /// </value>
    public long NewDSRId { get; set; }

    /// <summary>
    /// Gets or sets the from date.
    /// </summary>
    /// <value>
    /// From date.
    /// </value>
    public DateTime FromDate { get; set; }

    /// <summary>
    /// Gets or sets the to date.
    /// </summary>
    /// <value>
    /// To date.
    /// </value>
    public DateTime ToDate { get; set; }
}
